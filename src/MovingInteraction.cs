using System.Collections;
using UnityEngine;

/// <summary>
/// Телепорт камеры на сцену. Запускается на следующем кадре.
/// </summary>
public class MovingInteraction : MonoBehaviour, IInteractable
{
    [SerializeField] private CameraSceneId sceneId;

    public virtual void Interact()
    { StartCoroutine(DelayedStart()); }

    /// <summary>
    /// Waits one frame so the teleport does not happen in the same frame as the click that
    /// triggered it.
    /// </summary>
    private IEnumerator DelayedStart()
    { yield return null; CameraSceneController.Instance.TeleportCameraToSceneByName(sceneId); }
}

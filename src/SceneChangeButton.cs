/*
 * Registers the Button on this object with CameraSceneController in Start, after the controller's
 * Awake has built its scenes and set Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneChangeButton : MonoBehaviour
{
    [SerializeField] private CameraSceneId targetScene;

    void Start()
    {
        if (TryGetComponent(out Button button))
        {
            CameraSceneController.Instance.RegisterButton(button, targetScene);
        }
        else
        {
            Debug.LogError("No Button on " + name + " for scene change.");
        }
    }
}

using UnityEngine;

/// <summary>
/// Форма диалога: переместить камеру к точке выбранной сцены (между уровнями).
/// </summary>
[CreateAssetMenu(fileName = "New Camera Move Frame", menuName = "Dialogs/Camera Move Frame")]
public class CameraMoveFrame : Frame
{
    [SerializeField]
    private CameraSceneId targetScene;

    /// <summary>
    /// The runtime reads this flag to choose between teleport and a smooth move.
    /// </summary>
    [Tooltip("Телепорт к точке входа; иначе плавное перемещение к ближайшей позиции.")]
    [SerializeField]
    private bool teleport = true;

    public CameraSceneId TargetScene => targetScene;

    public bool UseTeleport => teleport;
}

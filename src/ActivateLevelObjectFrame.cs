using UnityEngine;

/// <summary>
/// Включает или выключает набор корневых объектов сцены уровня.
/// </summary>
[CreateAssetMenu(fileName = "New Activate Level Object Frame", menuName = "Dialogs/Activate Level Object Frame")]
public class ActivateLevelObjectFrame : Frame
{
    [SerializeField]
    private bool setActive = true;

    [SerializeField]
    private Frame nextFrameAfterActivation;

    /// <summary>true — включить, false — выключить.</summary>
    public bool SetActive => setActive;

    public Frame NextFrameAfterActivation => nextFrameAfterActivation;
}

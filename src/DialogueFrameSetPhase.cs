using UnityEngine;

/// <summary>
/// One day range mapped to a pool of random visitor dialogues. Both bounds are inclusive.
/// </summary>
[System.Serializable]
public class DialogueFrameSetPhase
{
    [Tooltip("Включительно.")]
    public int MinDayInclusive;

    [Tooltip("Включительно.")]
    public int MaxDayInclusive;

    public DialogueFrameSet FrameSet;
}

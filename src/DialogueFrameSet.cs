using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Designer pool of start frames that random visitors pick from.
/// </summary>
[CreateAssetMenu(fileName = "New Dialogue Frame Set", menuName = "Dialogs/Dialogue Frame Set")]
public class DialogueFrameSet : ScriptableObject
{
    [SerializeField]
    private List<DialogueFrame> dialogueFrames = new();

    public IReadOnlyList<DialogueFrame> DialogueFrames => dialogueFrames;
}

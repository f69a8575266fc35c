using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A story visitor drawn as one whole image whose look can change with the dialogue frame shown.
/// </summary>
[CreateAssetMenu(fileName = "New Special Story Customer", menuName = "Customers/Special Story Customer")]
public class SpecialStoryCustomer : Customer
{
    [SerializeField]
    private DialogueFrame startDialogueFrame;

    [Tooltip("Внешность для кадров, которых нет в списке ниже.")]
    [SerializeField]
    private SpecialCharacterSprites defaultAppearance;

    [Header("Внешность по кадрам диалога")]
    [SerializeField]
    private List<FrameAppearance> frameAppearances = new();

    public DialogueFrame StartDialogueFrame => startDialogueFrame;

    /// <summary>
    /// The first entry listing the frame wins; a null or unlisted frame gets the default look.
    /// </summary>
    public SpecialCharacterSprites ResolveAppearance(DialogueFrame frame)
    {
        if (frame != null && frameAppearances != null)
        {
            foreach (FrameAppearance entry in frameAppearances)
            {
                if (entry != null && entry.Frame == frame)
                {
                    return entry.Appearance;
                }
            }
        }

        return defaultAppearance;
    }

    /// <summary>
    /// The look shown while one dialogue frame is on screen.
    /// </summary>
    [Serializable]
    public class FrameAppearance
    {
        public DialogueFrame Frame;

        public SpecialCharacterSprites Appearance;
    }
}

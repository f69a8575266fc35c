using UnityEngine;

/// <summary>
/// Форма диалога продажи; <see cref="NextFrameAfterSell"/> — форма после продажи.
/// </summary>
[CreateAssetMenu(fileName = "New Sell Frame", menuName = "Dialogs/Sell Frame")]
public class SellFrame : Frame
{
    [SerializeField]
    private Frame nextFrameAfterSell;

    public Frame NextFrameAfterSell => nextFrameAfterSell;
}

/*
 * Shows the dialogue text and speaker name, and can add price and reputation to the text and later
 * restore it.
 */
using TMPro;
using UnityEngine;

public class DialoguePanelUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    private TMP_Text nameText;

    private string originalText;

    public void Setup(string message, string characterName)
    {
        originalText = message;
        text.text = message;

        if (nameText)
        {
            nameText.text = characterName;
        }
    }

    public void UpdatePriceDisplay(int price, int reputation, int stars)
    {
        // The text is built from the stored message each time, so repeated calls replace the
        // suffix instead of stacking it.
        text.text = string.Format("{0} ({1}$ + {2}(<>))", originalText, price, reputation);
    }

    public void ResetPriceDisplay()
    {
        text.text = originalText;
    }
}

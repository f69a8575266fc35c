/*
 * Shows one resource stack: the resource's icon, hidden when it has none, and its count, left
 * blank for counts of 1 or less.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryResourceEntryUI : MonoBehaviour
{
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text countText;

    public void SetData(Resource resource, int count)
    {
        if (iconImage != null)
        {
            if (resource != null && resource.Icon != null)
            {
                iconImage.sprite = resource.Icon;
                iconImage.enabled = true;
                iconImage.preserveAspect = true;
            }
            else
            {
                iconImage.sprite = null;
                iconImage.enabled = false;
            }
        }

        if (countText != null)
        {
            // A single item shows just the icon, and 0 or negative counts also show no number.
            countText.text = count > 1 ? count.ToString() : string.Empty;
        }
    }
}

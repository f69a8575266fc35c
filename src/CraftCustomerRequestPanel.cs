/*
 * Shows or hides a panel with the current customer's request and name. Awake fills in any missing
 * references and starts the panel hidden. Show refreshes the texts before it turns the panel on,
 * so the panel never appears with old content. Refresh asks CurrentCustomerDialogueText, through
 * the dialogue manager, for a message and a customer name.
 */
using TMPro;
using UnityEngine;

public class CraftCustomerRequestPanel : MonoBehaviour
{
    [SerializeField] private GameObject panelRoot;
    [SerializeField] private TMP_Text requestText;
    [SerializeField] private TMP_Text customerNameText;
    [SerializeField] private CustomerDialogueManager customerDialogueManager;
    [SerializeField]
    private string emptyMessage = "Сейчас нет покупателя.";

    /// <summary>
    /// Visibility follows panelRoot's own active flag, so a root turned off from elsewhere also
    /// reads as hidden.
    /// </summary>
    public bool IsVisible => panelRoot != null && panelRoot.activeSelf;

    private void Awake()
    {
        if (panelRoot == null)
            panelRoot = gameObject;

        if (customerDialogueManager == null)
            customerDialogueManager = FindFirstObjectByType<CustomerDialogueManager>();

        Hide();
    }

    public void Toggle()
    {
        if (IsVisible)
        {
            Hide();
            return;
        }

        Show();
    }

    public void Show()
    {
        Refresh();
        if (panelRoot != null)
            panelRoot.SetActive(true);
    }

    public void Hide()
    {
        if (panelRoot != null)
            panelRoot.SetActive(false);
    }

    public void Refresh()
    {
        if (CurrentCustomerDialogueText.TryGet(out string message, out string customerName, customerDialogueManager))
        {
            if (requestText != null)
                requestText.text = message;
            if (customerNameText != null)
                customerNameText.text = customerName;
            return;
        }

        // With no customer, the fallback text is shown and the name is cleared, so a previous
        // customer's name does not remain.
        if (requestText != null)
            requestText.text = emptyMessage;
        if (customerNameText != null)
            customerNameText.text = string.Empty;
    }
}

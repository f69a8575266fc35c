/*
 * Shows a modal reward overlay with an icon, a title, a description and one button, and runs a
 * callback when the button is pressed. The UI can come from a scene hierarchy bound by child
 * names, or it can be built in code by CreateUnder, which returns the panel hidden. Show fills the
 * fields, stores the callback, moves the panel to the front and activates it. A click clears the
 * callback, hides the panel and then invokes the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Overlay panel that shows a crafting reward (icon, title, description) with a claim button.
/// </summary>
public class CraftScrollRewardPanel : MonoBehaviour
{
    /// <summary>
    /// The object switched on and off for visibility; it falls back to this GameObject when unset.
    /// </summary>
    [SerializeField] private GameObject root;
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private Button claimButton;
    [SerializeField] private TMP_Text claimButtonLabel;
    /// <summary>
    /// Default button label, used when Show gets no label or a blank one.
    /// </summary>
    [SerializeField] private string claimButtonText = "Получить";

    /// <summary>
    /// Callback for the current showing; Hide and a click clear it so it runs at most once per
    /// Show.
    /// </summary>
    private Action onClaim;

    public bool IsVisible => root != null && root.activeSelf;

    private void Awake()
    {
        if (root == null)
        {
            root = gameObject;
        }

        TryAutoBindChildren();

        if (claimButton != null)
        {
            // Removing first keeps the handler registered only once when CreateUnder already added
            // it and Awake runs later, for example on first activation under an inactive parent.
            claimButton.onClick.RemoveListener(HandleClaimClicked);
            claimButton.onClick.AddListener(HandleClaimClicked);
        }
    }

    public void TryAutoBindChildren()
    {
        if (root == null)
        {
            root = gameObject;
        }

        if (iconImage == null)
        {
            // transform.Find only matches direct children by name, so panels built by CreateUnder,
            // whose parts sit under RewardPanel, are wired directly instead.
            iconImage = transform.Find("Icon")?.GetComponent<Image>();
        }

        if (titleText == null)
        {
            titleText = transform.Find("Title")?.GetComponent<TMP_Text>();
        }

        if (descriptionText == null)
        {
            descriptionText = transform.Find("Description")?.GetComponent<TMP_Text>();
            if (descriptionText == null)
            {
                // Falls back to the first TMP_Text in the children, inactive ones included, which
                // may be the title or the button label.
                descriptionText = GetComponentInChildren<TMP_Text>(true);
            }
        }

        if (claimButton == null)
        {
            claimButton = transform.Find("ClaimButton")?.GetComponent<Button>();
        }

        if (claimButtonLabel == null && claimButton != null)
        {
            claimButtonLabel = claimButton.GetComponentInChildren<TMP_Text>(true);
        }
    }

    /// <summary>
    /// Builds the full overlay under parent: a dark full-screen blocker holding a fixed-size panel
    /// with an icon, a title, a description and a button. The component goes on the blocker, so
    /// root is the whole overlay.
    /// </summary>
    public static CraftScrollRewardPanel CreateUnder(RectTransform parent, TMP_FontAsset font = null)
    {
        var overlay = new GameObject("CraftRewardOverlay", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform overlayRect = overlay.GetComponent<RectTransform>();
        overlayRect.SetParent(parent, false);
        StretchFull(overlayRect);

        Image overlayImage = overlay.GetComponent<Image>();
        // The semi-transparent image with raycastTarget catches clicks so the UI behind the
        // overlay cannot be pressed.
        overlayImage.color = new Color(0f, 0f, 0f, 0.55f);
        overlayImage.raycastTarget = true;

        var panel = new GameObject("RewardPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform panelRect = panel.GetComponent<RectTransform>();
        panelRect.SetParent(overlayRect, false);
        panelRect.anchorMin = panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        panelRect.pivot = new Vector2(0.5f, 0.5f);
        // In the 620 by 520 panel, the icon spans 36 to 204 below the top and the title spans 216
        // to 268. The description uses 20% to 48% of the height, which is 104 to about 250 above
        // the bottom, and the button spans 32 to 88 above the bottom.
        panelRect.sizeDelta = new Vector2(620f, 520f);
        panel.GetComponent<Image>().color = new Color(0.92f, 0.9f, 0.86f, 0.98f);

        Image icon = CreateIcon(panelRect);
        TMP_Text title = CreateTitle(panelRect, font);
        TMP_Text description = CreateDescription(panelRect, font);
        Button button = CreateClaimButton(panelRect, font, out TMP_Text buttonLabel);

        CraftScrollRewardPanel rewardPanel = overlay.AddComponent<CraftScrollRewardPanel>();
        rewardPanel.root = overlay;
        rewardPanel.iconImage = icon;
        rewardPanel.titleText = title;
        rewardPanel.descriptionText = description;
        rewardPanel.claimButton = button;
        rewardPanel.claimButtonLabel = buttonLabel;
        // Wired here because Awake, if it has already run during AddComponent, had no button to
        // bind.
        button.onClick.AddListener(rewardPanel.HandleClaimClicked);

        // Returned hidden; Show activates it.
        overlay.SetActive(false);
        return rewardPanel;
    }

    public void Show(Sprite icon, string title, string description, Action claimCallback)
    {
        // Defaults to an untinted icon and then to the configured button label.
        Show(icon, title, description, claimCallback, Color.white);
    }

    public void Show(Sprite icon, string title, string description, Action claimCallback, Color iconTint)
    {
        Show(icon, title, description, claimCallback, iconTint, claimButtonText);
    }

    public void Show(Sprite icon, string title, string description, Action claimCallback, Color iconTint, string dismissButtonLabel)
    {
        // Replaces any earlier callback without invoking it.
        onClaim = claimCallback;

        if (iconImage != null)
        {
            iconImage.sprite = icon;
            // With no sprite the Image is disabled rather than drawn as a plain colored rectangle.
            iconImage.enabled = icon != null;
            iconImage.color = iconTint;
        }

        if (titleText != null)
        {
            titleText.text = title ?? string.Empty;
        }

        if (descriptionText != null)
        {
            descriptionText.text = description ?? string.Empty;
        }

        string label = string.IsNullOrWhiteSpace(dismissButtonLabel) ? claimButtonText : dismissButtonLabel;
        if (claimButtonLabel != null)
        {
            claimButtonLabel.text = label;
        }

        if (claimButton != null)
        {
            // Without a callback the button is disabled, so the panel closes only through Hide.
            claimButton.interactable = onClaim != null;
        }

        if (root != null)
        {
            // Becoming the last sibling draws it above its siblings under the same parent.
            root.transform.SetAsLastSibling();
            root.SetActive(true);
        }
    }

    public void Hide()
    {
        onClaim = null;
        if (root != null)
        {
            root.SetActive(false);
        }
    }

    private void HandleClaimClicked()
    {
        // The callback is taken and cleared before Hide, and it runs after the panel is hidden. A
        // callback that calls Show again therefore leaves the new panel visible.
        Action callback = onClaim;
        onClaim = null;
        Hide();
        callback?.Invoke();
    }

    private static Image CreateIcon(RectTransform panelRect)
    {
        var iconObject = new GameObject("Icon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform rect = iconObject.GetComponent<RectTransform>();
        rect.SetParent(panelRect, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0f, -36f);
        rect.sizeDelta = new Vector2(168f, 168f);

        Image image = iconObject.GetComponent<Image>();
        image.preserveAspect = true;
        return image;
    }

    private static TMP_Text CreateTitle(RectTransform panelRect, TMP_FontAsset font)
    {
        var titleObject = new GameObject("Title", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        RectTransform rect = titleObject.GetComponent<RectTransform>();
        rect.SetParent(panelRect, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0f, -216f);
        rect.sizeDelta = new Vector2(540f, 52f);

        TextMeshProUGUI text = titleObject.GetComponent<TextMeshProUGUI>();
        ApplyFont(text, font);
        text.fontSize = 34f;
        text.alignment = TextAlignmentOptions.Center;
        text.color = new Color(0.15f, 0.12f, 0.1f);
        text.fontStyle = FontStyles.Bold;
        return text;
    }

    private static TMP_Text CreateDescription(RectTransform panelRect, TMP_FontAsset font)
    {
        var descriptionObject = new GameObject("Description", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        RectTransform rect = descriptionObject.GetComponent<RectTransform>();
        rect.SetParent(panelRect, false);
        // The box stretches between these anchors with zero offsets, so it scales with the panel
        // rather than having a fixed size.
        rect.anchorMin = new Vector2(0.07f, 0.2f);
        rect.anchorMax = new Vector2(0.93f, 0.48f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);

        TextMeshProUGUI text = descriptionObject.GetComponent<TextMeshProUGUI>();
        ApplyFont(text, font);
        text.fontSize = 26f;
        text.alignment = TextAlignmentOptions.Center;
        text.enableWordWrapping = true;
        // Overflow lets long text spill past the box instead of cutting it off.
        text.overflowMode = TextOverflowModes.Overflow;
        text.color = new Color(0.25f, 0.22f, 0.2f);
        return text;
    }

    private static Button CreateClaimButton(RectTransform panelRect, TMP_FontAsset font, out TMP_Text btnLabel)
    {
        var buttonObject = new GameObject("ClaimButton", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
        RectTransform rect = buttonObject.GetComponent<RectTransform>();
        rect.SetParent(panelRect, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
        rect.pivot = new Vector2(0.5f, 0f);
        rect.anchoredPosition = new Vector2(0f, 32f);
        rect.sizeDelta = new Vector2(280f, 56f);
        buttonObject.GetComponent<Image>().color = new Color(0.35f, 0.55f, 0.38f);

        var labelObject = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        RectTransform labelRect = labelObject.GetComponent<RectTransform>();
        labelRect.SetParent(rect, false);
        StretchFull(labelRect);

        btnLabel = labelObject.GetComponent<TextMeshProUGUI>();
        ApplyFont(btnLabel, font);
        // Show always overwrites this with claimButtonText or the label it is given.
        btnLabel.text = "Получить";
        btnLabel.fontSize = 28f;
        btnLabel.alignment = TextAlignmentOptions.Center;
        btnLabel.color = Color.white;

        return buttonObject.GetComponent<Button>();
    }

    /// <summary>
    /// A null font leaves the default TMP font in place.
    /// </summary>
    private static void ApplyFont(TMP_Text text, TMP_FontAsset font)
    {
        if (text != null && font != null)
        {
            text.font = font;
        }
    }

    /// <summary>
    /// Makes the rect fill its parent exactly.
    /// </summary>
    private static void StretchFull(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);
    }
}

/*
 * Drives one notification card: it finds its UI parts, fills them with an icon, title and amount,
 * fades them through a CanvasGroup, and reports the size a vertical stack should reserve for it.
 * Awake caches the RectTransform and runs TryAutoBind before SetContent, SetAlpha or
 * ResolveStackSize rely on the bound references.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AcquisitionNotificationPanel : MonoBehaviour
{
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private Image iconBackground;

    [SerializeField]
    private TMP_Text titleText;

    [SerializeField]
    private TMP_Text amountText;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    [Tooltip("Размер карточки в стеке. Используется, если корень префаба растянут (stretch).")]
    private Vector2 stackSize = new Vector2(380f, 72f);

    public RectTransform RectTransform { get; private set; }
    public CanvasGroup CanvasGroup => canvasGroup;

    public Vector2 StackSize => stackSize;

    /// <summary>True, если корень префаба растянут (stretch) по anchor'ам.</summary>
    public bool UsesStretchAnchors
    {
        get
        {
            // Unequal anchors mean the rect stretches with its parent, so sizeDelta holds offsets
            // rather than a real width and height.
            return RectTransform != null && RectTransform.anchorMin != RectTransform.anchorMax;
        }
    }

    /// <summary>
    /// Эффективный размер карточки для вертикального стека.
    /// Для stretch-корней использует явный <see cref="stackSize"/>.
    /// </summary>
    public Vector2 ResolveStackSize()
    {
        if (RectTransform == null)
        {
            return stackSize;
        }

        if (UsesStretchAnchors)
        {
            return stackSize;
        }

        Vector2 physical = RectTransform.sizeDelta;
        // A laid-out size of (300, 60) is returned as is; a collapsed (0, 0) or (300, 0) falls
        // back to stackSize, (380, 72) by default.
        if (physical.x > 1f && physical.y > 1f)
        {
            return physical;
        }

        return stackSize;
    }

    private void Awake()
    {
        RectTransform = transform as RectTransform;
        TryAutoBind();
    }

    /// <summary>
    /// Автопоиск ссылок на UI-элементы по именам в префабе.
    /// </summary>
    public void TryAutoBind()
    {
        // TryAutoBind is public and may run before Awake, so it caches the RectTransform itself.
        if (RectTransform == null)
        {
            RectTransform = transform as RectTransform;
        }

        // References already set in the inspector are kept, and only null ones are looked up by
        // child name.
        if (iconImage == null)
        {
            iconImage = transform.Find("Icon")?.GetComponent<Image>();
        }

        if (iconBackground == null)
        {
            iconBackground = transform.Find("IconBackground")?.GetComponent<Image>();
        }

        if (titleText == null)
        {
            titleText = transform.Find("Title")?.GetComponent<TMP_Text>();
        }

        if (amountText == null)
        {
            amountText = transform.Find("Amount")?.GetComponent<TMP_Text>();
        }

        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    public void SetContent(Sprite icon, Color iconTint, string title, string amountLabel)
    {
        if (iconImage != null)
        {
            iconImage.sprite = icon;
            // An Image with no sprite draws a solid rectangle, so the image is hidden when no icon
            // is given.
            iconImage.enabled = icon != null;
            iconImage.color = iconTint;
            iconImage.preserveAspect = true;
        }

        if (iconBackground != null)
        {
            // With an icon, the background takes the icon's tint at 0.22 alpha; without one, it
            // falls back to a faint neutral gray.
            iconBackground.color = icon != null
                ? new Color(iconTint.r, iconTint.g, iconTint.b, 0.22f)
                : new Color(0.2f, 0.2f, 0.2f, 0.15f);
        }

        if (titleText != null)
        {
            titleText.text = title ?? string.Empty;
        }

        if (amountText != null)
        {
            // A null or empty label hides the amount object instead of leaving an empty text field
            // visible.
            bool show = !string.IsNullOrEmpty(amountLabel);
            amountText.gameObject.SetActive(show);
            amountText.text = amountLabel ?? string.Empty;
        }
    }

    public void SetAlpha(float alpha)
    {
        // Without a CanvasGroup, this call has no effect.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = alpha;
        }
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Одна страница разворота (левая или правая): заполнение через Inspector (рекомендуется) и/или автопривязка из корневого GameObject.
/// </summary>
[System.Serializable]
public class GuidebookPageSlot
{
    [SerializeField]
    private TextMeshProUGUI header;

    [SerializeField]
    private TextMeshProUGUI subHeader;

    [SerializeField]
    private Image image;

    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private GameObject root;

    /// <summary>Есть ли хотя бы одна назначенная внутренняя ссылка (не только корневой GameObject).</summary>
    public bool HasAnyBinding =>
        header != null || subHeader != null || image != null || text != null;

    /// <summary>
    /// Привязка вручную (например, для совместимости со старыми полями в <see cref="Guidebook"/> без корневого объекта страницы).
    /// </summary>
    public void Bind(TextMeshProUGUI headerText, TextMeshProUGUI subHeaderText, Image entryImage, TextMeshProUGUI bodyText,
        GameObject pageRoot = null)
    {
        header = headerText;
        subHeader = subHeaderText;
        image = entryImage;
        text = bodyText;
        root = pageRoot;
    }

    /// <summary>
    /// Заполняет внутренние ссылки по имени дочерних объектов.
    /// </summary>
    /// <param name="pageRoot">GameObject страницы.</param>
    /// <returns>Найдена ли хотя бы одна ссылка в корне страницы.</returns>
    public bool TryAutoBindFromRoot(Transform pageRoot)
    {
        if (pageRoot == null)
            return false;

        root = pageRoot.gameObject;

        header = FindChildText(pageRoot, "Header");
        subHeader = FindChildText(pageRoot, "SubHeader");
        text = FindChildText(pageRoot, "Text");

        // В prefab обычно спрайт иллюстрации — child «Sprite»; у записи на ассете есть поле Image (иллюстрация).
        image = FindChildImage(pageRoot, "Sprite") ?? FindChildImage(pageRoot, "Image");

        return HasAnyBinding;
    }

    /// <summary>Показывает запись из ассета; <c>null</c> — пустая страница (нет записей после конца списка).</summary>
    public void Show(Entry entry)
    {
        bool visible = entry != null;
        if (root != null)
            root.SetActive(visible);

        if (!visible)
        {
            ClearVisuals();
            return;
        }

        if (header != null)
            header.text = entry.Header;

        if (subHeader != null)
            subHeader.text = entry.SubHeader;

        if (text != null)
            text.text = entry.Text;

        if (image != null)
        {
            image.sprite = entry.Image;
            // The entry's color tints the image; the definition defaults it to black.
            image.color = entry.Color;
            // The image is hidden when the entry has no sprite.
            image.enabled = entry.Image != null;
        }
    }

    public void ClearVisuals()
    {
        if (header != null)
            header.text = string.Empty;

        if (subHeader != null)
            subHeader.text = string.Empty;

        if (text != null)
            text.text = string.Empty;

        if (image != null)
        {
            image.sprite = null;
            image.enabled = false;
        }
    }

    private static TextMeshProUGUI FindChildText(Transform parent, string childName)
    {
        var t = parent.Find(childName);
        return t != null ? t.GetComponent<TextMeshProUGUI>() : null;
    }

    private static Image FindChildImage(Transform parent, string childName)
    {
        var t = parent.Find(childName);
        return t != null ? t.GetComponent<Image>() : null;
    }
}

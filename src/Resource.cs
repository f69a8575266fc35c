/*
 * Holds the data for one inventory resource as an editor-created asset: name, icon, hover text,
 * guidebook entry and how it appears as a world pickup. The hover getters substitute fallbacks so
 * that callers never get an empty title or a null description.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Resource", menuName = "Inventory/Resource")]
public class Resource : ScriptableObject
{
    [SerializeField] private string resourceName;
    [SerializeField] private Sprite icon;

    [Header("Подсказка при наведении")]
    [SerializeField, TextArea(2, 4), Tooltip("Пусто — подставится имя ресурса.")]
    private string hoverTitle;
    [SerializeField, TextArea(2, 8), Tooltip("Текст подсказки в инвентаре. Заполняется в инспекторе.")]
    private string hoverDescription;

    [Header("Справочник")]
    [SerializeField] private EntryDefinition guidebookEntry;

    [Header("Мир")]
    [Tooltip("Необязательно. Свой префаб в мире (иконка, коллайдер, масштаб). Пусто — общий WorldResource2D.")]
    [SerializeField] private GameObject worldPickupPrefab;
    [Tooltip("Масштаб объекта в мире, если используется общий префаб.")]
    [SerializeField, Min(0.01f)] private float worldPickupScale = 1f;

    public string ResourceName => resourceName;
    public Sprite Icon => icon;
    public GameObject WorldPickupPrefab => worldPickupPrefab;
    public float WorldPickupScale => worldPickupScale;
    public EntryDefinition GuidebookEntry => guidebookEntry;

    /// <summary>
    /// Whitespace-only text counts as empty. The title falls back first to resourceName and then to
    /// the asset's own name.
    /// </summary>
    public string GetHoverTitle()
    {
        if (string.IsNullOrWhiteSpace(hoverTitle))
        {
            if (!string.IsNullOrWhiteSpace(resourceName))
                return resourceName;
            return name;
        }

        return hoverTitle;
    }

    /// <summary>
    /// Returns an empty string instead of null when no description is set.
    /// </summary>
    public string GetHoverDescription()
    {
        return hoverDescription ?? string.Empty;
    }
}

/*
 * Asset describing one ink: its name, colour, the element it supplies, its hover text and its
 * guidebook entry. The hover getters fall back when their text fields are blank: the title uses
 * the asset name and the description uses a line naming the element.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Ink", menuName = "Craft/Ink")]
public class Ink : ScriptableObject
{
    [SerializeField] private string inkName;
    [SerializeField] private Color color;
    [Tooltip("Стихия, которую дают эти чернила (крафт v2).")]
    [SerializeField] private ElementType elementType;
    [Header("Подсказка при наведении")]
    [SerializeField, TextArea(2, 6)]
    [Tooltip("Пусто — подставится только стихия.")]
    private string hoverDescription;

    [Header("Справочник")]
    [SerializeField] private EntryDefinition guidebookEntry;

    public Color Color => color;
    public EntryDefinition GuidebookEntry => guidebookEntry;
    public string InkName => inkName;
    public ElementType ElementType => elementType;

    public string GetHoverTitle()
    {
        if (!string.IsNullOrWhiteSpace(inkName))
            return inkName;
        // A blank or whitespace-only inkName falls back to the asset's own name.
        return name;
    }

    public string GetHoverDescription()
    {
        if (!string.IsNullOrWhiteSpace(hoverDescription))
            return hoverDescription;
        return $"Стихия: {elementType.GetName()}";
    }
}

/*
 * Sigil asset that extends the base symbol with a base price, an id used for orders and scrolls,
 * guidebook text, and rules for which inks it accepts. The ink check and its display text follow
 * the same rules: Any mode or an empty element list accepts every ink, and otherwise the ink's
 * element must be in the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Sigil Symbol", menuName = "Craft/Sigil Symbol")]
public class SigilSymbol : BaseSymbol
{
    [Tooltip("Базовая цена свитка с этим знаком (до звёзд и репутации).")]
    [SerializeField, Min(1)] private int basePrice = 10;

    [Tooltip("Уникальный id знака (для заказов и свитка-сигила). Пусто — имя ассета.")]
    [SerializeField] private string sigilId;
    [SerializeField] private List<ElementType> requiredElements = new List<ElementType>();

    [Header("Совместимость чернил")]
    [SerializeField] private SigilInkRequirementMode inkRequirement = SigilInkRequirementMode.Any;

    [Header("Справочник")]
    [SerializeField, TextArea(4, 16)]
    private string guidebookDescription;
    [SerializeField] private EntryDefinition guidebookEntry;

    /// <summary>
    /// A blank or whitespace id falls back to the asset name, so two assets with the same name and
    /// no id share an id.
    /// </summary>
    public string SigilId => string.IsNullOrWhiteSpace(sigilId) ? name : sigilId;
    /// <summary>
    /// The value is clamped again on read, so a value below 1 in the asset still yields at least 1.
    /// </summary>
    public int BasePrice => Mathf.Max(1, basePrice);
    public string GuidebookDescription => guidebookDescription ?? string.Empty;
    public EntryDefinition GuidebookEntry => guidebookEntry;
    public bool AcceptsAnyInk => inkRequirement == SigilInkRequirementMode.Any;

    public bool IsInkCompatible(Ink ink)
    {
        // A null ink is rejected before any mode check.
        if (ink == null)
            return false;
        if (AcceptsAnyInk)
            return true;
        if (requiredElements == null || requiredElements.Count == 0)
            return true;
        return requiredElements.Contains(ink.ElementType);
    }

    public string GetCompatibilityDisplay()
    {
        if (AcceptsAnyInk)
            return "Все";
        if (requiredElements == null || requiredElements.Count == 0)
            return "Все";
        var names = new List<string>(requiredElements.Count);
        for (int i = 0; i < requiredElements.Count; i++)
            names.Add(requiredElements[i].GetName());
        return string.Join(", ", names);
    }

    public string GetCraftTooltipText()
    {
        return string.Empty;
    }

    public string GetCraftTooltipTitle()
    {
        if (!string.IsNullOrWhiteSpace(Name))
            return Name;
        return name;
    }
}

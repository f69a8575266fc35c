/*
 * Serializable record of a crafted sigil scroll: the element taken from the ink, a star count, and
 * a copy of the symbol's id, name and base price. The constructor is private, so code builds
 * scrolls through CreateSigil. Matching against a symbol compares ids only.
 */
using System;
using UnityEngine;

[Serializable]
public class Scroll
{
    [SerializeField] private ElementType elementType;
    [SerializeField] private int starts;
    [SerializeField] private string sigilSymbolId;
    [SerializeField] private string sigilDisplayName;
    [SerializeField] private int sigilBasePrice;

    public ElementType ElementType => elementType;
    public int Stars => starts;
    public string SigilSymbolId => sigilSymbolId;
    public int SigilBasePrice => sigilBasePrice;

    public static Scroll CreateSigil(SigilSymbol symbol, ElementType elementFromInk, int stars)
    {
        if (symbol == null)
            throw new ArgumentNullException(nameof(symbol));
        return new Scroll(elementFromInk)
        {
            sigilSymbolId = symbol.SigilId,
            sigilDisplayName = symbol.Name,
            sigilBasePrice = symbol.BasePrice,
            starts = Mathf.Max(0, stars)
        };
    }

    private Scroll(ElementType elementType)
    {
        this.elementType = elementType;
    }

    public bool MatchesSigilSymbol(SigilSymbol symbol)
    {
        return symbol != null && symbol.SigilId == sigilSymbolId;
    }

    public string GetDisplayTitle()
    {
        // The title uses the display name, or the id when the name is empty, followed by the
        // element name.
        return $"{(string.IsNullOrEmpty(sigilDisplayName) ? sigilSymbolId : sigilDisplayName)} — {elementType.GetName()}";
    }

    public string GetDisplayDescription()
    {
        return $"Стихия: " + elementType.GetName() + "\nЗвёзды: " + starts;
    }
}

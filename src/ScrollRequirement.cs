using UnityEngine;

/// <summary>
/// What a scroll must carry to be accepted: a sigil, an element and a minimum of stars. Each
/// criterion left open (no sigil, element not required) accepts any scroll on that point.
/// </summary>
[CreateAssetMenu(fileName = "New Scroll Requirement", menuName = "Dialogs/Scroll Requirement")]
public class ScrollRequirement : ScriptableObject
{
    [Tooltip("Знак на свитке. Пусто — любой знак.")]
    [SerializeField]
    private SigilSymbol sigilSymbol;

    [Tooltip("Проверять стихию свитка.")]
    [SerializeField]
    private bool requireElement;

    [SerializeField]
    private ElementType elementType;

    [Tooltip("Минимум звёзд свитка.")]
    [SerializeField, Min(0)]
    private int minStars;

    /// <summary>
    /// The sigil matches by id (Scroll.MatchesSigilSymbol); a null scroll never satisfies.
    /// </summary>
    public bool IsSatisfiedBy(Scroll scroll)
    {
        if (scroll == null)
        {
            return false;
        }

        if (sigilSymbol != null && !scroll.MatchesSigilSymbol(sigilSymbol))
        {
            return false;
        }

        if (requireElement && scroll.ElementType != elementType)
        {
            return false;
        }

        return scroll.Stars >= minStars;
    }
}

/*
 * Describes one dialogue option as an asset: its sprite, label, follow-up frame, optional gates,
 * and the reputation and price values tied to it. The gates cover a scroll or a resource lying on
 * the counter, and money with reputation. Each gate has a flag and an array of requirements. A
 * gate's TryGet method returns false unless the flag is on and the array holds at least one
 * non-null entry; it then returns the first entry, in array order, that the given item or balance
 * satisfies. The Can and Is methods wrap those lookups and drop the matched entry.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Dialogue Button", menuName = "Dialogs/Dialogue Button")]
public class DialogueButton : ScriptableObject
{
    [SerializeField]
    private Sprite sprite;

    [SerializeField]
    private string text;

    [SerializeField]
    private Frame nextFrame;

    [Header("Scroll on counter")]
    [Tooltip("Кнопка активна только если на прилавке лежит подходящий свиток. При нажатии свиток забирается.")]
    [SerializeField]
    private bool requiresCounterScroll;

    [SerializeField]
    private ScrollRequirement[] scrollRequirements;

    [Header("Resource on counter")]
    [Tooltip("Кнопка активна только если на прилавке лежит подходящий ресурс. При нажатии ресурс забирается.")]
    [SerializeField]
    private bool requiresCounterResource;

    [SerializeField]
    private ResourceRequirement[] resourceRequirements;

    [Header("Currency")]
    [Tooltip("Кнопка активна только если хватает денег и репутации по одному из Currency Requirement.")]
    [SerializeField]
    private bool requiresCurrency;

    [SerializeField]
    private CurrencyRequirement[] currencyRequirements;

    /// <summary>
    /// Exposed unchanged through ReputationChange; this class only stores it and PriceReward and
    /// applies neither.
    /// </summary>
    [SerializeField]
    private int reputationChange;

    [SerializeField]
    private int priceReward;

    public Sprite Sprite => sprite;
    public string Text => text;
    public Frame NextFrame => nextFrame;
    public bool RequiresCounterScroll => requiresCounterScroll;
    public ScrollRequirement[] ScrollRequirements => scrollRequirements;
    public bool RequiresCounterResource => requiresCounterResource;
    public ResourceRequirement[] ResourceRequirements => resourceRequirements;
    public bool RequiresCurrency => requiresCurrency;
    public CurrencyRequirement[] CurrencyRequirements => currencyRequirements;
    public int ReputationChange => reputationChange;
    public int PriceReward => priceReward;

    /// <summary>
    /// True when the array holds at least one non-null entry, so [null, r] gives true while null,
    /// an empty array or [null] give false; the resource and currency versions below follow the
    /// same rule.
    /// </summary>
    public bool HasScrollRequirements()
    {
        if (scrollRequirements == null || scrollRequirements.Length == 0)
        {
            return false;
        }

        foreach (ScrollRequirement requirement in scrollRequirements)
        {
            if (requirement != null)
            {
                return true;
            }
        }

        return false;
    }

    public bool CanAcceptCounterScroll(Scroll scroll)
    {
        return TryGetMatchingRequirement(scroll, out _);
    }

    /// <summary>
    /// Checks run from cheapest to costliest: the flag and a null scroll, then whether any entry
    /// exists, then each entry's IsSatisfiedBy. When two entries both fit, the earlier one is
    /// returned, and on every false path requirement stays null.
    /// </summary>
    public bool TryGetMatchingRequirement(Scroll scroll, out ScrollRequirement requirement)
    {
        requirement = null;
        if (!requiresCounterScroll || scroll == null)
        {
            return false;
        }

        if (!HasScrollRequirements())
        {
            return false;
        }

        foreach (ScrollRequirement candidate in scrollRequirements)
        {
            if (candidate != null && candidate.IsSatisfiedBy(scroll))
            {
                requirement = candidate;
                return true;
            }
        }

        return false;
    }

    public bool HasResourceRequirements()
    {
        if (resourceRequirements == null || resourceRequirements.Length == 0)
        {
            return false;
        }

        foreach (ResourceRequirement requirement in resourceRequirements)
        {
            if (requirement != null)
            {
                return true;
            }
        }

        return false;
    }

    public bool CanAcceptCounterResource(Resource resource)
    {
        return TryGetMatchingRequirement(resource, out _);
    }

    /// <summary>
    /// Resource overload of the same lookup, picked by argument type; it uses
    /// requiresCounterResource and resourceRequirements and otherwise matches the scroll version
    /// step by step.
    /// </summary>
    public bool TryGetMatchingRequirement(Resource resource, out ResourceRequirement requirement)
    {
        requirement = null;
        if (!requiresCounterResource || resource == null)
        {
            return false;
        }

        if (!HasResourceRequirements())
        {
            return false;
        }

        foreach (ResourceRequirement candidate in resourceRequirements)
        {
            if (candidate != null && candidate.IsSatisfiedBy(resource))
            {
                requirement = candidate;
                return true;
            }
        }

        return false;
    }

    public bool HasCurrencyRequirements()
    {
        if (currencyRequirements == null || currencyRequirements.Length == 0)
        {
            return false;
        }

        foreach (CurrencyRequirement requirement in currencyRequirements)
        {
            if (requirement != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A false result does not tell whether the currency flag is off or no entry fits the balance;
    /// RequiresCurrency separates those two cases.
    /// </summary>
    public bool IsCurrencySatisfied(int money, int reputation)
    {
        return TryGetMatchingCurrencyRequirement(money, reputation, out _);
    }

    /// <summary>
    /// There is no item argument to reject here; each non-null entry is asked IsSatisfied with both
    /// values, and the first that passes is returned.
    /// </summary>
    public bool TryGetMatchingCurrencyRequirement(int money, int reputation, out CurrencyRequirement requirement)
    {
        requirement = null;
        if (!requiresCurrency)
        {
            return false;
        }

        if (!HasCurrencyRequirements())
        {
            return false;
        }

        foreach (CurrencyRequirement candidate in currencyRequirements)
        {
            if (candidate != null && candidate.IsSatisfied(money, reputation))
            {
                requirement = candidate;
                return true;
            }
        }

        return false;
    }
}

/*
 * Holds a dialogue step's text, its option buttons, and the frame's own scroll, resource and
 * currency requirements. The CanAccept methods try the frame-level requirements first and then ask
 * each button, so an item is accepted when either level has a fitting entry. Unlike
 * DialogueButton, the frame-level lookups have no enabling flag: any non-null entry that the item
 * or balance satisfies counts, and the first one in array order is returned.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Dialogue Frame", menuName = "Dialogs/Dialogue Frame")]
public class DialogueFrame : Frame
{
    [TextArea(10, 20)]
    [SerializeField]
    private string text;

    /// <summary>
    /// The list order is the order in which the runtime spawns and lays out the buttons.
    /// </summary>
    [SerializeField]
    private List<DialogueButton> dialogueButtons;

    [SerializeField]
    private ScrollRequirement[] scrollRequirements;

    [SerializeField]
    private ResourceRequirement[] resourceRequirements;

    [SerializeField]
    private CurrencyRequirement[] currencyRequirements;

    public string Text => text;
    public IReadOnlyList<DialogueButton> DialogueButtons => dialogueButtons;
    public ScrollRequirement[] ScrollRequirements => scrollRequirements;
    public ResourceRequirement[] ResourceRequirements => resourceRequirements;
    public CurrencyRequirement[] CurrencyRequirements => currencyRequirements;

    /// <summary>
    /// True when at least one entry is non-null; a null array, an empty array or one holding only
    /// nulls gives false. The resource and currency versions below follow the same rule.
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

    public bool IsCurrencySatisfied(int money, int reputation)
    {
        return TryGetMatchingCurrencyRequirement(money, reputation, out _);
    }

    /// <summary>
    /// Does not call HasCurrencyRequirements: a null array returns false at once, and an empty or
    /// all-null array falls through the loop to false, so the outcome is the same.
    /// </summary>
    public bool TryGetMatchingCurrencyRequirement(int money, int reputation, out CurrencyRequirement requirement)
    {
        requirement = null;
        if (currencyRequirements == null)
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

    /// <summary>
    /// True, если свиток подходит требованию формы или хотя бы одной кнопки с требованием к свитку на прилавке.
    /// </summary>
    public bool CanAcceptScroll(Scroll scroll)
    {
        // Frame-level requirements are checked before any button, so a fitting frame entry skips
        // the button loop entirely.
        if (TryGetMatchingRequirement(scroll, out _))
        {
            return true;
        }

        if (dialogueButtons == null)
        {
            return false;
        }

        // Null buttons are skipped, and each button applies its own flag, so a button without
        // requiresCounterScroll never accepts. Example: the frame entries reject the scroll,
        // button one has the flag off, and button two has it on with a fitting entry, so the
        // result is true.
        foreach (DialogueButton button in dialogueButtons)
        {
            if (button != null && button.CanAcceptCounterScroll(scroll))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True, если на форме или на кнопке задано требование к ресурсу на прилавке подходящее этому ресурсу.
    /// </summary>
    public bool CanAcceptResource(Resource resource)
    {
        // Resource version of the same two-level check: frame entries first, then each non-null
        // button through CanAcceptCounterResource.
        if (TryGetMatchingRequirement(resource, out _))
        {
            return true;
        }

        if (dialogueButtons == null)
        {
            return false;
        }

        foreach (DialogueButton button in dialogueButtons)
        {
            if (button != null && button.CanAcceptCounterResource(resource))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Первое требование скролла, совпавшее с заполнением данного свитка; на форму при этом не переходит.
    /// </summary>
    public bool TryGetMatchingRequirement(Scroll scroll, out ScrollRequirement requirement)
    {
        // A null scroll or a null array returns false with requirement null; otherwise the first
        // non-null entry whose IsSatisfiedBy passes wins.
        requirement = null;
        if (scroll == null || scrollRequirements == null)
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

    public bool TryGetMatchingRequirement(Resource resource, out ResourceRequirement requirement)
    {
        requirement = null;
        if (resource == null || resourceRequirements == null)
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
}

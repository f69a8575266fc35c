/*
 * Binds one DialogueButton to a dialogue flow. Setup stores the data, caches the normal colors of
 * the visuals, writes the label and wires the click to advance the flow to the button's next
 * frame. UpdateButtonText and UpdateInteractable recompute the label and the enabled state from
 * the flow's current sale item, reputation and requirements, so callers can rerun them when that
 * state changes. A disabled button tints its icon, text and extra images by the Button's disabled
 * color. The tint is always applied to the cached normal colors, so repeated dimming does not
 * compound.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DialogueOptionButton : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text text;
    [SerializeField] private Button button;
    [Tooltip("Доп. картинки рядом с кнопкой, которые тоже тускнеют при disabled.")]
    [SerializeField] private Image[] extraDimImages;

    /// <summary>
    /// Stays white until Setup caches the real colors.
    /// </summary>
    private Color iconNormalColor = Color.white;
    private Color textNormalColor = Color.white;
    private Color[] extraNormalColors;

    /// <summary>
    /// Holds data.NextFrame. Its type picks the label suffix, and a SellFrame also decides
    /// interactability.
    /// </summary>
    private Frame frame;
    private DialogueButton dialogueButton;
    private IDialogueFlow dialogueFlow;

    public void Setup(DialogueButton data, IDialogueFlow flow)
    {
        // A button set up before may still be dimmed, so its normal colors are put back before
        // they are cached again.
        if (dialogueButton != null)
            ApplyDisabledVisuals(false);
        dialogueFlow = flow;
        dialogueButton = data;
        icon.sprite = data.Sprite;
        frame = data.NextFrame;
        CacheNormalColors();
        UpdateButtonText(data);
        // Clears earlier handlers so that a reused button fires only for its latest data.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            // The lambda captures the data parameter, so a click always uses the data from this
            // Setup call.
            dialogueFlow?.NextFrame(data.NextFrame, data);
        });

        UpdateInteractable();
    }

    /// <summary>
    /// Refreshes the label for callers. It does nothing before the first Setup.
    /// </summary>
    public void UpdateButtonText()
    {
        if (dialogueButton != null)
            UpdateButtonText(dialogueButton);
    }

    private void UpdateButtonText(DialogueButton data)
    {
        var buttonText = data.Text;
        var flow = dialogueFlow;

        // The scroll sale is checked first, so the resource branch runs only when there is no
        // current sell scroll.
        if (frame is SellFrame && flow != null && flow.CurrentSellScroll != null)
        {
            var scroll = flow.CurrentSellScroll.ScrollData;
            var price = ScrollPriceCalculator.Instance.CalculatePrice(scroll);
            int rep;
            // Reputation is computed live only for a CustomerDialogueManager with a current
            // dialogue frame and a currency manager. Otherwise it falls back to the button's
            // static ReputationChange.
            if (flow is CustomerDialogueManager cmSell &&
                cmSell.TryGetCurrentDialogueFrame(out var df) &&
                CurrencyManager.Instance != null)
            {
                rep = ShopSaleEconomy.ComputeReputationGainOnSell(
                    df, scroll, CurrencyManager.Instance.GlobalReputation);
            }
            else
            {
                rep = data.ReputationChange;
            }

            // With price 120 and reputation 3, this appends " +120$ +3(<>)".
            buttonText += $" +{price}$ +{rep}(<>)";
        }
        
        else if (frame is SellFrame && flow is CustomerDialogueManager cmRes &&
                 cmRes.CurrentSellResource != null)
        {
            var resource = cmRes.CurrentSellResource.ResourceData;
            var price = cmRes.ResolveResourceSellPrice(resource);
            int rep;
            if (cmRes.TryGetCurrentDialogueFrame(out var df) &&
                CurrencyManager.Instance != null)
            {
                rep = ShopSaleEconomy.ComputeReputationGainOnResourceSell(
                    df, resource, CurrencyManager.Instance.GlobalReputation, data);
            }
            else
            {
                rep = data.ReputationChange;
            }

            buttonText += $" +{price}$ +{rep}(<>)";
        }

        else if (frame is RejectFrame)
        {
            int repDelta;
            if (flow is CustomerDialogueManager && CurrencyManager.Instance != null)
                repDelta = -ShopSaleEconomy.ComputeReputationLossOnRefuse(CurrencyManager.Instance.GlobalReputation);
            else
                repDelta = data.ReputationChange;
            buttonText += $" {repDelta}(<>)";
        }

        text.text = buttonText;
    }

    public void UpdateInteractable()
    {
        var flow = dialogueFlow;
        var interactable = true;
        // Only the first matching branch decides. A SellFrame ignores the button's scroll,
        // resource and currency flags.
        if (frame is SellFrame)
        {
            // This is false when the flow is null.
            interactable = flow is { CanSell: true };
        }
        else if (dialogueButton != null && dialogueButton.RequiresCounterScroll)
        {
            interactable = flow != null && flow.CanFulfillButtonScrollRequirement(dialogueButton);
        }
        else if (dialogueButton != null && dialogueButton.RequiresCounterResource)
        {
            interactable = flow != null && flow.CanFulfillButtonResourceRequirement(dialogueButton);
        }
        else if (dialogueButton != null && dialogueButton.RequiresCurrency)
        {
            interactable = flow != null && flow.CanFulfillButtonCurrencyRequirement(dialogueButton);
        }

        // Независимо от типа кнопки: если текущий кадр требует валюту, а её не хватает —
        // кнопка предложения/отправки затемняется сразу в магазине.
        if (interactable && flow != null && !flow.IsCurrentFrameCurrencySatisfied())
            interactable = false;

        button.interactable = interactable;
        ApplyDisabledVisuals(!interactable);
    }

    private void CacheNormalColors()
    {
        if (icon != null)
            iconNormalColor = icon.color;
        if (text != null)
            textNormalColor = text.color;
        if (extraDimImages == null || extraDimImages.Length == 0)
        {
            extraNormalColors = null;
            return;
        }

        // The array is parallel to extraDimImages. Null slots get white so that the indices stay
        // aligned.
        extraNormalColors = new Color[extraDimImages.Length];
        for (int i = 0; i < extraDimImages.Length; i++)
        {
            var img = extraDimImages[i];
            extraNormalColors[i] = img != null ? img.color : Color.white;
        }
    }

    private Color GetDisabledTint()
    {
        var colors = button.colors;
        float mult = colors.colorMultiplier;
        var d = colors.disabledColor;
        // The disabled color is scaled by colorMultiplier. A gray of 0.5 with a multiplier of 2
        // becomes 1.0.
        return new Color(d.r * mult, d.g * mult, d.b * mult, d.a * mult);
    }

    private void ApplyDisabledVisuals(bool disabled)
    {
        var disabledTint = GetDisabledTint();
        if (icon != null)
            icon.color = disabled ? iconNormalColor * disabledTint : iconNormalColor;
        if (text != null)
            text.color = disabled ? textNormalColor * disabledTint : textNormalColor;
        // extraNormalColors is null when there are no extra images, and then this loop is skipped.
        if (extraDimImages != null && extraNormalColors != null)
        {
            for (int i = 0; i < extraDimImages.Length; i++)
            {
                var img = extraDimImages[i];
                if (img == null) continue;
                img.color = disabled ? extraNormalColors[i] * disabledTint : extraNormalColors[i];
            }
        }
    }
}

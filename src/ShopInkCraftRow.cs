/*
 * One workshop line. It keeps a cart count of craft portions, capped by maxCartQuantity, the
 * resource in stock and the player's money, and shows that count along with the resource and
 * price. The nearest parent ShopController reads CartQuantity and GetLineTotal, resets the cart
 * after a craft, and calls OnResourcesOrMoneyChanged when money or inventory changes. Without a
 * parent controller, the row reads Inventory.Instance, skips the money cap and updates no total.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopInkCraftRow : MonoBehaviour
{
    [SerializeField]
    private Ink resultInk;

    [SerializeField]
    [Min(1)]
    [Tooltip("Сколько чернил выдаётся за одну порцию крафта.")]
    private int inkAmountPerCraft = 100;

    [SerializeField]
    [Tooltip("Ресурс, который тратится за одну порцию крафта.")]
    private Resource requiredResource;

    [SerializeField]
    [Min(1)]
    [Tooltip("Сколько единиц ресурса нужно за одну порцию.")]
    private int resourceAmountPerCraft = 1;

    [SerializeField]
    [Min(0)]
    [Tooltip("Стоимость одной порции крафта в деньгах.")]
    private int craftCost = 100;

    [SerializeField]
    private int maxCartQuantity = 999;

    [SerializeField] private Image itemIcon;
    [SerializeField] private Image resourceIcon;

    [SerializeField]
    [Tooltip("Сколько ресурса нужно за одну порцию крафта.")]
    private TMP_Text requiredResourceAmountText;

    [SerializeField]
    [Tooltip("Опционально: сколько ресурса есть в инвентаре.")]
    private TMP_Text resourceCountText;

    [SerializeField]
    private TMP_Text priceText;

    [SerializeField]
    private TMP_Text quantityText;

    [SerializeField]
    private Button minusButton;

    [SerializeField]
    private Button plusButton;

    /// <summary>
    /// Number of craft portions in the cart, not ink units; it is kept between 0 and
    /// GetMaxCartQuantity.
    /// </summary>
    private int _cartQuantity;
    private ShopController _shop;

    public Ink ResultInk => resultInk;

    public int CartQuantity => _cartQuantity;

    public Resource RequiredResource => requiredResource;

    public int ResourceAmountPerCraft => resourceAmountPerCraft;

    public int CraftCost => craftCost;

    public int InkAmountPerCraft => inkAmountPerCraft;

    private void Awake()
    {
        // The row must sit under a ShopController; a row found elsewhere has a null _shop.
        _shop = GetComponentInParent<ShopController>();

        if (minusButton != null)
        {
            minusButton.onClick.AddListener(() => AddDelta(-1));
        }

        if (plusButton != null)
        {
            plusButton.onClick.AddListener(() => AddDelta(1));
        }
    }

    private void OnEnable()
    {
        RefreshDisplay();
        UpdateQuantityDisplay();
    }

    public void RefreshDisplay()
    {
        Inventory inv = _shop != null ? _shop.TargetInventory : Inventory.Instance;

        if (resourceIcon != null)
        {
            Sprite resSprite = requiredResource != null ? requiredResource.Icon : null;
            resourceIcon.sprite = resSprite;
            resourceIcon.enabled = resSprite != null;
        }

        if (requiredResourceAmountText != null)
        {
            requiredResourceAmountText.text = requiredResource != null
                ? resourceAmountPerCraft.ToString()
                : "—";
        }

        if (resourceCountText != null)
        {
            int count = requiredResource != null && inv != null
                ? inv.GetResourceCount(requiredResource)
                : 0;
            resourceCountText.text = count.ToString();
        }

        if (priceText != null)
        {
            priceText.text = craftCost.ToString();
        }

        if (itemIcon != null && resultInk != null)
        {
            itemIcon.color = resultInk.Color;
        }
    }

    /// <summary>
    /// Takes the smallest of the cap, resource/perCraft and money/cost. For example, with a cap of
    /// 999, 7 resource at 2 per portion gives 3, and 250 money at 100 per portion gives 2, so the
    /// result is 2. Max(0) keeps a negative cap from going below zero.
    /// </summary>
    public int GetMaxCartQuantity()
    {
        int max = maxCartQuantity;
        Inventory inv = _shop != null ? _shop.TargetInventory : Inventory.Instance;

        if (requiredResource != null && inv != null && resourceAmountPerCraft > 0)
        {
            int byResources = inv.GetResourceCount(requiredResource) / resourceAmountPerCraft;
            max = Mathf.Min(max, byResources);
        }

        if (craftCost > 0 && _shop != null)
        {
            int byMoney = _shop.GetMoney() / craftCost;
            max = Mathf.Min(max, byMoney);
        }

        return Mathf.Max(0, max);
    }

    private void AddDelta(int delta)
    {
        int max = GetMaxCartQuantity();
        // When the max has dropped below the current count, even a + press pulls the count down to
        // the max.
        _cartQuantity = Mathf.Clamp(_cartQuantity + delta, 0, max);
        UpdateQuantityDisplay();
        _shop?.RefreshCartTotal();
    }

    private void ClampCart()
    {
        int max = GetMaxCartQuantity();
        // Only lowers the count, never raises it.
        if (_cartQuantity > max)
        {
            _cartQuantity = max;
            UpdateQuantityDisplay();
        }
    }

    private void UpdateQuantityDisplay()
    {
        if (quantityText != null)
        {
            // Shows portions × ink per portion, for example "3×100".
            quantityText.text = _cartQuantity > 0
                ? $"{_cartQuantity}×{inkAmountPerCraft}"
                : "0";
        }
    }

    public int GetLineTotal()
    {
        // For example, 2 portions at a craftCost of 100 give 200.
        return _cartQuantity * craftCost;
    }

    public void ResetCart()
    {
        _cartQuantity = 0;
        UpdateQuantityDisplay();
    }

    public void OnResourcesOrMoneyChanged()
    {
        RefreshDisplay();
        // During checkout only the display refreshes; the cart is left alone because
        // ShopController resets it itself after granting ink.
        if (_shop != null && _shop.IsCartTransaction)
        {
            return;
        }

        ClampCart();
        UpdateQuantityDisplay();
    }
}

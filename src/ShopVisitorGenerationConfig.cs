using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Designer asset for the shop's daily queue: story visitors tied to a day index, plus random
/// visitors whose count grows with reputation and days and whose dialogue pool can change by day
/// range.
/// </summary>
[CreateAssetMenu(fileName = "ShopVisitorGeneration", menuName = "Customers/Shop Visitor Generation")]
public class ShopVisitorGenerationConfig : ScriptableObject
{
    [Header("Сюжет / квест (конкретный день)")]
    [SerializeField]
    private List<ScheduledStoryCustomerEntry> scheduledStoryCustomers = new();

    [Header("Дни только с сюжетом")]
    [Tooltip("Как Day Index в Scheduled Story (0 = первый день). Без рандомных посетителей.")]
    [SerializeField]
    private List<int> questOnlyDayIndices = new();

    [Header("Сколько рандомных посетителей в день")]
    [SerializeField]
    private int baseRandomVisitors = 2;

    [Tooltip("Каждые столько очков репутации дают доп. посетителей.")]
    [SerializeField]
    private int reputationBracketSize = 100;

    [SerializeField]
    private int extraVisitorsPerReputationBracket = 1;

    [Tooltip("0 — без бонуса по дням.")]
    [SerializeField]
    private int extraVisitorsEveryNDays;

    [SerializeField]
    private int bonusVisitorsPerInterval = 1;

    [Header("Рандомные посетители")]
    [SerializeField]
    private RandomCustomer randomVisitorTemplate;

    [Tooltip("Наборы диалогов по диапазону дней; иначе — набор шаблона.")]
    [SerializeField]
    private List<DialogueFrameSetPhase> dialogueFrameSetPhases = new();

    [Tooltip("Сколько последних выбранных за день диалогов не повторять. 0 — без ограничения.")]
    [SerializeField]
    private int randomDialogRecentCooldown = 2;

    public IReadOnlyList<ScheduledStoryCustomerEntry> ScheduledStoryCustomers => scheduledStoryCustomers;

    public int BaseRandomVisitors => baseRandomVisitors;

    public int ReputationBracketSize => reputationBracketSize;

    public int ExtraVisitorsPerReputationBracket => extraVisitorsPerReputationBracket;

    public int ExtraVisitorsEveryNDays => extraVisitorsEveryNDays;

    public int BonusVisitorsPerInterval => bonusVisitorsPerInterval;

    public RandomCustomer RandomVisitorTemplate => randomVisitorTemplate;

    public IReadOnlyList<DialogueFrameSetPhase> DialogueFrameSetPhases => dialogueFrameSetPhases;

    public int RandomDialogRecentCooldown => randomDialogRecentCooldown;

    /// <summary>
    /// Takes CustomerManager.CurrentDay (zero-based). A null or empty list means no day is
    /// quest-only.
    /// </summary>
    public bool IsQuestOnlyDay(int dayIndex)
    {
        return questOnlyDayIndices != null && questOnlyDayIndices.Contains(dayIndex);
    }
}

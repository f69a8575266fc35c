using UnityEngine;

/// <summary>
/// One shop visitor in the day's queue. The name heads the dialogue; the flags tell the queue and
/// the counter how to treat the visitor.
/// </summary>
public abstract class Customer : ScriptableObject
{
    [SerializeField]
    protected string customerName;

    [Tooltip("Не приходит в очередях, собранных после финала игры.")]
    [SerializeField]
    private bool skipAfterEndOfGame;

    [Tooltip("Неверные предметы квестового посетителя не считаются попытками.")]
    [SerializeField]
    private bool isQuestCustomer;

    public string Name => customerName;

    public bool SkipAfterEndOfGame => skipAfterEndOfGame;

    public bool IsQuestCustomer => isQuestCustomer;
}

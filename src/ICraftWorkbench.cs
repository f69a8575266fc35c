/// <summary>
/// Общий контракт столов, через которые выходят в полноэкранное окно крафта.
/// </summary>
public interface ICraftWorkbench
{
    /// <summary>Открыть полноэкранное окно этого стола.</summary>
    void OpenCraftWindow();

    /// <summary>Спрятать UI конкретного стола.</summary>
    void HideCraftWindowUI();

    /// <summary>Блокирует ли стол выход из мастерской, пока окно открыто.</summary>
    bool BlocksWorkbenchExit { get; }
}

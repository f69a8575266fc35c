/// <summary>Счётчик активных «перетаскиваний» предметов мира (скроллы/ресурсы).</summary>
public static class PlayerHeldItemTracker
{
    /// <summary>
    /// Number of drags currently registered; several StartDragging calls can raise it above one.
    /// </summary>
    private static int holdCount;

    public static bool IsHoldingItem => holdCount > 0;

    public static void RegisterHold() => holdCount++;

    public static void UnregisterHold()
    {
        // Clamped at zero so an extra release cannot make the count negative.
        if (holdCount > 0)
            holdCount--;
    }
}

/// <summary>
/// Maps each element type to a display name with a switch; any value not listed gets a fallback
/// label.
/// </summary>
public static class ElementTypeExtensions
{
    public static string GetName(this ElementType type) => type switch
    {
        ElementType.Fire => "Огонь",
        ElementType.Water => "Вода",
        ElementType.Light => "Свет",
        ElementType.Air => "Воздух",
        ElementType.Earth => "Земля",
        ElementType.Nature => "Природа",
        ElementType.Neutral => "Нейтральная",
        _ => "Unknown Element"
    };
}

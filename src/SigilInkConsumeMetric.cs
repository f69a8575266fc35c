/// <summary>
/// Что считается «расходом чернил» у сигила.
/// </summary>
public enum SigilInkConsumeMetric
{
    /// <summary>Сумма сегментов пути линии (world units).</summary>
    DrawDistance,

    /// <summary>Секунды удержания ЛКМ при активном рисовании.</summary>
    DrawTimeWhilePainting
}

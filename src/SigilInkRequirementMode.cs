/// <summary>
/// Как считается требование чернил для текущего сигила.
/// </summary>
public enum SigilInkRequirementMode
{
    /// <summary>Одно число на любой доступный элемент.</summary>
    Any,

    /// <summary>Раздельные требования для каждого элемента.</summary>
    SpecificElements
}

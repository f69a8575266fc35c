using UnityEngine;

/// <summary>
/// The order of the values sets their serialized integers, so reordering changes existing assets.
/// </summary>
public enum ElementType
{
    Fire,
    Water,
    Light,
    Air,
    Earth,
    Nature,
    Neutral
}

/// <summary>
/// Shared name and sprite for symbol assets.
/// </summary>
public abstract class BaseSymbol : ScriptableObject
{
    [SerializeField] protected string NameSymbol;
    [SerializeField] protected Sprite sprite;
    public Sprite Sprite => sprite;
    public string Name => NameSymbol;
}

/*
 * Base asset that gives a symbol a serialized name and sprite, exposed read-only.
 */
using UnityEngine;

public abstract class BaseSymbol : ScriptableObject
{
    [SerializeField] protected string NameSymbol;
    [SerializeField] protected Sprite sprite;
    public Sprite Sprite => sprite;
    public string Name => NameSymbol;
}

using System;
using UnityEngine;

/// <summary>
/// A character drawn as one whole image instead of layers.
/// </summary>
[Serializable]
public class SpecialCharacterSprites
{
    public Sprite Body;
}

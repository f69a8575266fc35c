using System;
using UnityEngine;

/// <summary>
/// The nine layers of a layered character, each with its tint. A missing sprite leaves its layer
/// blank.
/// </summary>
[Serializable]
public class CharacterSprites
{
    public Sprite Body;
    public Color BodyColor = Color.white;

    public Sprite Arm;
    public Color ArmColor = Color.white;

    public Sprite Clothes;
    public Color ClothesColor = Color.white;

    public Sprite ArmCloth;
    public Color ArmClothColor = Color.white;

    public Sprite Accessory;
    public Color AccessoryColor = Color.white;

    public Sprite Legs;
    public Color LegsColor = Color.white;

    public Sprite Eyes;
    public Color EyesColor = Color.white;

    public Sprite PupilsLeft;
    public Color PupilsLeftColor = Color.white;

    public Sprite PupilsRight;
    public Color PupilsRightColor = Color.white;
}

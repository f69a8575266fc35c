using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Template for random visitors: a name, a fallback dialogue pool and, per layer, the sprites and
/// tints a new look is drawn from.
/// </summary>
[CreateAssetMenu(fileName = "New Random Customer", menuName = "Customers/Random Customer")]
public class RandomCustomer : ScriptableObject
{
    [SerializeField]
    private string customerName;

    [Tooltip("Используется, если ни одна фаза в Shop Visitor Generation не подходит к дню.")]
    [SerializeField]
    private DialogueFrameSet dialogueFrameSet;

    [Header("Варианты внешности по слоям")]
    [SerializeField] private LayerPool body = new();
    [SerializeField] private LayerPool arm = new();
    [SerializeField] private LayerPool clothes = new();
    [SerializeField] private LayerPool armCloth = new();
    [SerializeField] private LayerPool accessory = new();
    [SerializeField] private LayerPool legs = new();
    [SerializeField] private LayerPool eyes = new();
    [SerializeField] private LayerPool pupilsLeft = new();
    [SerializeField] private LayerPool pupilsRight = new();

    public string Name => customerName;

    public DialogueFrameSet DialogueFrameSet => dialogueFrameSet;

    /// <summary>
    /// Every call builds a new look, each layer's sprite and tint drawn on their own. An empty
    /// sprite pool leaves the layer blank and an empty tint pool leaves it white.
    /// </summary>
    public CharacterSprites GenerateRandomAppearance()
    {
        return new CharacterSprites
        {
            Body = body.PickSprite(), BodyColor = body.PickColor(),
            Arm = arm.PickSprite(), ArmColor = arm.PickColor(),
            Clothes = clothes.PickSprite(), ClothesColor = clothes.PickColor(),
            ArmCloth = armCloth.PickSprite(), ArmClothColor = armCloth.PickColor(),
            Accessory = accessory.PickSprite(), AccessoryColor = accessory.PickColor(),
            Legs = legs.PickSprite(), LegsColor = legs.PickColor(),
            Eyes = eyes.PickSprite(), EyesColor = eyes.PickColor(),
            PupilsLeft = pupilsLeft.PickSprite(), PupilsLeftColor = pupilsLeft.PickColor(),
            PupilsRight = pupilsRight.PickSprite(), PupilsRightColor = pupilsRight.PickColor()
        };
    }

    /// <summary>
    /// The sprites and tints one layer may take.
    /// </summary>
    [Serializable]
    public class LayerPool
    {
        public List<Sprite> Sprites = new();

        public List<Color> Colors = new();

        public Sprite PickSprite()
        {
            if (Sprites == null || Sprites.Count == 0)
                return null;

            return Sprites[UnityEngine.Random.Range(0, Sprites.Count)];
        }

        public Color PickColor()
        {
            if (Colors == null || Colors.Count == 0)
                return Color.white;

            return Colors[UnityEngine.Random.Range(0, Colors.Count)];
        }
    }
}

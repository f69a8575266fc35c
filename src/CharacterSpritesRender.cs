/*
 * Holds the scene SpriteRenderers that draw a layered character, one serialized slot for each of
 * the nine layers of CharacterSprites, and exposes each slot through a read-only property. It only
 * stores references: nothing here assigns sprites or colours.
 */
using System;
using UnityEngine;

/// <summary>
/// The scene renderers of a layered character, one per layer of <see cref="CharacterSprites"/>.
/// </summary>
[Serializable]
public class CharacterSpritesRender
{
    /// <summary>
    /// Any of these may be left unassigned, and the matching property then returns null.
    /// </summary>
    [SerializeField] private SpriteRenderer body;
    [SerializeField] private SpriteRenderer arm;
    [SerializeField] private SpriteRenderer clothes;
    [SerializeField] private SpriteRenderer armCloth;
    [SerializeField] private SpriteRenderer accessory;
    [SerializeField] private SpriteRenderer legs;
    [SerializeField] private SpriteRenderer eyes;
    [SerializeField] private SpriteRenderer pupilsLeft;
    [SerializeField] private SpriteRenderer pupilsRight;

    public SpriteRenderer Body => body;
    public SpriteRenderer Arm => arm;
    public SpriteRenderer Clothes => clothes;
    public SpriteRenderer ArmCloth => armCloth;
    public SpriteRenderer Accessory => accessory;
    public SpriteRenderer Legs => legs;
    public SpriteRenderer Eyes => eyes;
    public SpriteRenderer PupilsLeft => pupilsLeft;
    public SpriteRenderer PupilsRight => pupilsRight;
}

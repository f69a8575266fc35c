/*
 * Asset describing how an event character looks, in one of two modes: layered Character sprites,
 * or a single Special image. In Character mode the layers are either fixed or generated from a
 * random template on each resolve call. The resolve methods return null when asked for the mode
 * that is not selected. EnumeratePreviewSprites lists the non-null sprites that make up a preview.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "EventSpriteSet", menuName = "Events/Event Sprite Set")]
public class EventSpriteSet : ScriptableObject
{
    [SerializeField]
    private EventAppearanceMode mode = EventAppearanceMode.Character;

    [Header("Character (много слоёв)")]
    [Tooltip("Фиксированная внешность, как у Story Customer.")]
    [SerializeField]
    private CharacterSprites fixedCharacter;
    [Tooltip("Если задан — каждый показ собирает новую внешность, как Random Customer.")]
    [SerializeField]
    private RandomCustomer randomTemplate;

    [Header("Single Image")]
    [FormerlySerializedAs("specialAppearance")]
    [SerializeField]
    private SpecialCharacterSprites singleSpriteAppearance;

    public EventAppearanceMode Mode => mode;

    public bool UsesLayeredCharacter => mode == EventAppearanceMode.Character;

    public CharacterSprites FixedCharacter => fixedCharacter;

    public RandomCustomer RandomTemplate => randomTemplate;

    /// <summary>
    /// Returns the single-image sprites whatever the mode, unlike ResolveSpecialAppearance, which
    /// returns null outside Special mode.
    /// </summary>
    public SpecialCharacterSprites SpecialAppearance => singleSpriteAppearance;

    public bool UsesRandomCharacter => mode == EventAppearanceMode.Character && randomTemplate != null;

    public CharacterSprites ResolveCharacterAppearance()
    {
        if (mode != EventAppearanceMode.Character)
        {
            return null;
        }

        // The random template wins over fixedCharacter when both are set, so every call can return
        // a different appearance.
        if (randomTemplate != null)
        {
            return randomTemplate.GenerateRandomAppearance();
        }

        return fixedCharacter;
    }

    public SpecialCharacterSprites ResolveSpecialAppearance()
    {
        if (mode != EventAppearanceMode.Special)
        {
            return null;
        }

        return singleSpriteAppearance;
    }

    /// <summary>
    /// In Special mode, yields only the body sprite. In any other mode, yields fixedCharacter's
    /// layers in a fixed order, body first and right pupils last, skipping null layers. The random
    /// template is never consulted here, so a random-only setup yields no preview sprites.
    /// </summary>
    public IEnumerable<Sprite> EnumeratePreviewSprites()
    {
        if (mode == EventAppearanceMode.Special)
        {
            if (singleSpriteAppearance == null)
            {
                yield break;
            }

            if (singleSpriteAppearance.Body != null)
            {
                yield return singleSpriteAppearance.Body;
            }

            yield break;
        }

        // Any mode other than Special reaches this point.
        CharacterSprites previewSource = fixedCharacter;
        if (previewSource == null)
        {
            yield break;
        }

        if (previewSource.Body != null)
        {
            yield return previewSource.Body;
        }

        if (previewSource.Arm != null)
        {
            yield return previewSource.Arm;
        }

        if (previewSource.Clothes != null)
        {
            yield return previewSource.Clothes;
        }

        if (previewSource.ArmCloth != null)
        {
            yield return previewSource.ArmCloth;
        }

        if (previewSource.Accessory != null)
        {
            yield return previewSource.Accessory;
        }

        if (previewSource.Legs != null)
        {
            yield return previewSource.Legs;
        }

        if (previewSource.Eyes != null)
        {
            yield return previewSource.Eyes;
        }

        if (previewSource.PupilsLeft != null)
        {
            yield return previewSource.PupilsLeft;
        }

        if (previewSource.PupilsRight != null)
        {
            yield return previewSource.PupilsRight;
        }
    }
}

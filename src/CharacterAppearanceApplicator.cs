/*
 * Copies the sprites and tints of a nine-layer character onto matching SpriteRenderers, or resets
 * all nine layers to no sprite with a white tint. Apply and Clear both send every layer through
 * one shared setter, so they always touch the same set of renderers.
 */
using UnityEngine;

/// <summary>Назначает спрайты многослойного персонажа на SpriteRenderer.</summary>
public static class CharacterAppearanceApplicator
{
    public static void Apply(CharacterSpritesRender render, CharacterSprites sprites)
    {
        // A null render or sprite set leaves every renderer as it was rather than clearing it;
        // callers that want an empty character must call Clear.
        if (render == null || sprites == null)
        {
            return;
        }

        SetRenderer(render.Body, sprites.Body, sprites.BodyColor);
        SetRenderer(render.Arm, sprites.Arm, sprites.ArmColor);
        SetRenderer(render.Clothes, sprites.Clothes, sprites.ClothesColor);
        SetRenderer(render.ArmCloth, sprites.ArmCloth, sprites.ArmClothColor);
        SetRenderer(render.Accessory, sprites.Accessory, sprites.AccessoryColor);
        SetRenderer(render.Legs, sprites.Legs, sprites.LegsColor);
        SetRenderer(render.Eyes, sprites.Eyes, sprites.EyesColor);
        SetRenderer(render.PupilsLeft, sprites.PupilsLeft, sprites.PupilsLeftColor);
        SetRenderer(render.PupilsRight, sprites.PupilsRight, sprites.PupilsRightColor);
    }

    public static void Clear(CharacterSpritesRender render)
    {
        if (render == null)
        {
            return;
        }

        // Resetting the tint to white as well as removing the sprite keeps a previous character's
        // colour from carrying over to the next sprite assigned.
        SetRenderer(render.Body, null, Color.white);
        SetRenderer(render.Arm, null, Color.white);
        SetRenderer(render.Clothes, null, Color.white);
        SetRenderer(render.ArmCloth, null, Color.white);
        SetRenderer(render.Accessory, null, Color.white);
        SetRenderer(render.Legs, null, Color.white);
        SetRenderer(render.Eyes, null, Color.white);
        SetRenderer(render.PupilsLeft, null, Color.white);
        SetRenderer(render.PupilsRight, null, Color.white);
    }

    private static void SetRenderer(SpriteRenderer renderer, Sprite sprite, Color color)
    {
        // Unassigned layer slots are skipped silently, so one missing renderer never stops the
        // remaining layers from updating.
        if (renderer == null)
        {
            return;
        }

        renderer.sprite = sprite;
        renderer.color = color;
    }
}

/*
 * Displays how an exploration event or encounter looks, either as one UI Image or as a layered
 * character built from several SpriteRenderers. The view holds two independent slots, so an event
 * and an encounter can be shown at the same time and cleared separately. Within a slot only one
 * mode is visible at a time. Showing the single image deactivates and empties the layered root,
 * and showing the layered character blanks the single image.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Показывает внешний вид события или encounter в мире приключения.</summary>
public class ExplorationAppearanceView : MonoBehaviour
{
    [SerializeField]
    private ExplorationAppearanceSlot eventSlot = new ExplorationAppearanceSlot();

    [SerializeField]
    private ExplorationAppearanceSlot encounterSlot = new ExplorationAppearanceSlot();

    /// <summary>
    /// A resolved character passed in here takes priority over the one the sprite set would resolve
    /// itself; passing null lets the set decide.
    /// </summary>
    public void ApplyEvent(EventSpriteSet spriteSet, CharacterSprites resolvedCharacter = null)
    {
        eventSlot.Apply(spriteSet, resolvedCharacter);
    }

    public void ApplyEncounter(AdventureEncounter encounter, CharacterSprites resolvedCharacter = null)
    {
        encounterSlot.Apply(encounter, resolvedCharacter);
    }

    public void ClearEvent()
    {
        eventSlot.Clear();
    }

    public void ClearEncounter()
    {
        encounterSlot.Clear();
    }
}

/// <summary>Один тип внешнего вида (одиночный спрайт или многослойный герой).</summary>
[System.Serializable]
public class ExplorationAppearanceSlot
{
    [Tooltip("Один спрайт (режим Special в Event Sprite Set или Encounter Sprite).")]
    [SerializeField]
    private Image singleImage;

    [Tooltip("Многослойный персонаж (режим Character в Event Sprite Set).")]
    [SerializeField]
    private GameObject layeredVisualRoot;

    [SerializeField]
    private CharacterSpritesRender layeredRender = new CharacterSpritesRender();

    public void Apply(EventSpriteSet spriteSet, CharacterSprites resolvedCharacter = null)
    {
        if (spriteSet == null)
        {
            Clear();
            return;
        }

        if (spriteSet.UsesLayeredCharacter)
        {
            // If both the caller's character and the set's own resolution are null, ShowLayered
            // still switches to layered mode but leaves every layer empty.
            ShowLayered(resolvedCharacter ?? spriteSet.ResolveCharacterAppearance());
            return;
        }

        SpecialCharacterSprites appearance = spriteSet.ResolveSpecialAppearance();
        // A special appearance contributes only its Body sprite; a missing appearance hides the
        // image instead.
        ShowSingle(appearance != null ? appearance.Body : null);
    }

    public void Apply(AdventureEncounter encounter, CharacterSprites resolvedCharacter = null)
    {
        if (encounter == null)
        {
            Clear();
            return;
        }

        // An encounter with its own sprite set follows the event path, so its EncounterSprite is
        // ignored whenever Appearance is assigned.
        if (encounter.Appearance != null)
        {
            Apply(encounter.Appearance, resolvedCharacter);
            return;
        }

        ShowSingle(encounter.EncounterSprite);
    }

    public void Clear()
    {
        // Showing a null single sprite also hides and empties the layered root, which leaves both
        // modes blank.
        ShowSingle(null);
    }

    private void ShowLayered(CharacterSprites sprites)
    {
        // The root is activated even when sprites is null, so layered mode stays selected with all
        // layers cleared.
        HideSingle();

        if (layeredVisualRoot != null)
        {
            layeredVisualRoot.SetActive(true);
        }

        if (sprites == null)
        {
            CharacterAppearanceApplicator.Clear(layeredRender);
            return;
        }

        CharacterAppearanceApplicator.Apply(layeredRender, sprites);
    }

    private void ShowSingle(Sprite sprite)
    {
        HideLayered();
        SetSingleImage(singleImage, sprite);
    }

    private void HideSingle()
    {
        SetSingleImage(singleImage, null);
    }

    private void HideLayered()
    {
        if (layeredVisualRoot != null)
        {
            layeredVisualRoot.SetActive(false);
        }

        CharacterAppearanceApplicator.Clear(layeredRender);
    }

    private static void SetSingleImage(Image image, Sprite sprite)
    {
        if (image == null)
        {
            return;
        }

        image.sprite = sprite;
        // Resetting the colour to white and enabling the Image only for a real sprite stops an
        // empty Image from drawing as a solid rectangle.
        image.color = Color.white;
        image.enabled = sprite != null;

        if (sprite != null)
        {
            // SetNativeSize resizes the RectTransform to the sprite's pixel size, so any size set
            // in the editor is overwritten each time a sprite is shown.
            image.SetNativeSize();
        }
    }
}

using UnityEngine;

/// <summary>
/// Shows a special visitor's single image in the shop, in place of the layered character.
/// </summary>
public class SpecialCharacterDisplay : MonoBehaviour
{
    [SerializeField] private SpriteRenderer bodyRenderer;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Clear()
    {
        if (bodyRenderer != null)
            bodyRenderer.sprite = null;
    }

    /// <summary>
    /// A null look blanks the image.
    /// </summary>
    public void Apply(SpecialCharacterSprites sprites)
    {
        if (bodyRenderer != null)
            bodyRenderer.sprite = sprites != null ? sprites.Body : null;
    }
}

/*
 * Makes a 2D sprite object hoverable and clickable. Each frame, every instance checks whether it
 * is the topmost Clickable2D under the mouse; if so, it tints its sprite and calls its
 * IInteractable on a left click. The topmost object is found by raycasting at the mouse's world
 * point and comparing sorting layer first, then order in layer. A static reference keeps track of
 * the one highlighted instance, so hovering a new object un-tints the previous one. Input is
 * ignored while the level controller forbids interaction or the UI blocks world input, and static
 * helpers give other code the same top-object test.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class Clickable2D : MonoBehaviour
{
    /// <summary>
    /// When false, SetHighlight and RemoveHighlight return at once, so this object's sprite colour
    /// is never changed.
    /// </summary>
    [SerializeField]
    private bool highlight = true;      // поставьте галочку в инспекторе, если нужно подсветить
    [SerializeField]
    private Color highlightColor;


    private LevelController levelController;
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private IInteractable interactable;

    /// <summary>
    /// Shared by all instances: the single Clickable2D whose sprite currently shows highlightColor,
    /// or null.
    /// </summary>
    private static Clickable2D currentHighlighted;

    private bool CanInteract => levelController != null && levelController.CanInteract;

    private void Start()
    {
        levelController = LevelController.Instance;
        spriteRenderer = GetComponent<SpriteRenderer>();
        // RemoveHighlight restores the colour cached here.
        originalColor = spriteRenderer.color;
        interactable = GetComponent<IInteractable>();
        // Seeded with the current state so the first Update compares against a real value.
        previousCanInteract = CanInteract;
    }

    private bool previousCanInteract;


    private void Update()
    {
        // Clears the tint on the frame interaction becomes disabled; otherwise a hovered object
        // would stay highlighted.
        if (previousCanInteract && !CanInteract)
            RemoveHighlight();

        previousCanInteract = CanInteract;

        // While interaction is off, the tint is only cleared here when UI blocks input; the drop
        // in CanInteract is handled above.
        if (!CanInteract || UiPointerUtility.BlocksWorldInput())
        {
            if (UiPointerUtility.BlocksWorldInput())
                RemoveHighlight();
            return;
        }

        if (IsTopObjectUnderMouse())
        {
            SetHighlight();

            if (Input.GetMouseButtonDown(0) && !WorldScrollPointerUtility.IsScrollUnderPointer())
            {
                interactable?.Interact();
            }
        }
        else
        {
            RemoveHighlight();
        }
    }

    /// <summary>Есть ли под курсором объект Clickable2D со спрайтом (как IsTopObjectUnderMouse).</summary>
    public static bool HasInteractableUnderPointer()
    {
        if (LevelController.Instance == null || !LevelController.Instance.CanInteract)
            return false;
        if (UiPointerUtility.BlocksWorldInput())
            return false;
        return TryGetTopInteractableUnderPointer(out _, false);
    }

    /// <summary>
    /// Вызвать <see cref="IInteractable.Interact"/> у того же «верхнего» 2D-объекта под курсором, что в <see cref="IsTopObjectUnderMouse"/>.
    /// </summary>
    public static bool TryInteractTopUnderPointer() => TryInteractTopUnderPointer(false);

    /// <summary>
    /// Returns true only when a top object is found and it has an IInteractable.
    /// LevelController.CanInteract is not checked on this path.
    /// </summary>
    public static bool TryInteractTopUnderPointer(bool ignoreUiBlock)
    {
        if (!TryGetTopInteractableUnderPointer(out var topObject, ignoreUiBlock) || topObject == null)
            return false;
        var interactable = topObject.GetComponent<IInteractable>();
        interactable?.Interact();
        return interactable != null;
    }

    /// <summary>
    /// Проверяет, является ли этот объект самым верхним под курсором (по порядку отрисовки).
    /// </summary>
    private bool IsTopObjectUnderMouse()
    {
        if (UiPointerUtility.BlocksWorldInput() || WorldScrollPointerUtility.IsScrollUnderPointer())
            return false;

        if (!TryGetTopInteractableUnderPointer(out var topObject, false))
            return false;

        return topObject == this;
    }

    /// <summary>
    /// <paramref name="ignoreUiBlock"/> — не проверять <see cref="UiPointerUtility.BlocksWorldInput"/> (например, при открытом гайдбуке по ПКМ).
    /// </summary>
    private static bool TryGetTopInteractableUnderPointer(out Clickable2D topObject, bool ignoreUiBlock)
    {
        topObject = null;
        if (!ignoreUiBlock && UiPointerUtility.BlocksWorldInput())
            return false;

        if (Camera.main == null)
            return false;

        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // A raycast with a zero direction returns every 2D collider that overlaps the point.
        RaycastHit2D[] hits = Physics2D.RaycastAll(mousePos, Vector2.zero);

        if (hits.Length == 0)
            return false;

        // Starting at int.MinValue lets the first valid hit always win.
        int topSortingLayer = int.MinValue;
        int topOrderInLayer = int.MinValue;

        for (int i = 0; i < hits.Length; i++)
        {
            // Hits with no Clickable2D, or with no cached SpriteRenderer (for example, before that
            // object's Start has run), are skipped.
            var clickable = hits[i].collider.GetComponent<Clickable2D>();
            if (clickable == null || clickable.spriteRenderer == null)
                continue;

            var r = clickable.spriteRenderer;
            // The layer value ranks sorting layers by draw order, and sortingOrder breaks ties
            // within a layer. Example: layer 1 with order 0 beats layer 0 with order 10. On an
            // exact tie, the earlier hit is kept.
            int sortingLayer = SortingLayer.GetLayerValueFromID(r.sortingLayerID);
            int orderInLayer = r.sortingOrder;

            if (sortingLayer > topSortingLayer ||
                (sortingLayer == topSortingLayer && orderInLayer > topOrderInLayer))
            {
                topSortingLayer = sortingLayer;
                topOrderInLayer = orderInLayer;
                topObject = clickable;
            }
        }

        return topObject != null;
    }


    private void SetHighlight()
    {
        if (!highlight) return;

        // Снимаем подсветку с предыдущего объекта
        if (currentHighlighted != null && currentHighlighted != this)
        {
            currentHighlighted.RemoveHighlight();
        }

        spriteRenderer.color = highlightColor;
        currentHighlighted = this;
    }

    private void RemoveHighlight()
    {
        if (!highlight)
            return;

        // Если это текущий подсвеченный, очищаем ссылку; иначе подсветки нет и цвет не трогаем
        if (currentHighlighted != this)
        {
            return;
        }

        currentHighlighted = null;

        spriteRenderer.color = originalColor;
    }
}

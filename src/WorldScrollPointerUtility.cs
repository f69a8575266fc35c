using UnityEngine;

/// <summary>
/// Поиск верхнего мирового предмета под курсором (2D), с учётом UI и блокировки удержания.
/// </summary>
public static class WorldScrollPointerUtility
{
    public static bool IsScrollUnderPointer()
    {
        return TryGetTopScrollUnderPointer(out _);
    }

    public static bool TryGetTopScrollUnderPointer(out Component topScroll)
    {
        topScroll = null;
        if (Camera.main == null)
            return false;
        // Clicks over UI never pick up world items.
        if (UiPointerUtility.BlocksWorldInput())
            return false;

        Vector2 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Collider2D[] hits = Physics2D.OverlapPointAll(mouseWorld);

        // A lower z is nearer the 2D camera and wins, and on equal z the later hit wins, because
        // only a strictly higher z is skipped.
        float closestZ = float.MaxValue;

        foreach (Collider2D col in hits)
        {
            if (col == null)
                continue;

            float z = col.transform.position.z;
            // Colliders of other objects still go through this test but do not change closestZ.
            if (z > closestZ)
                continue;

            var scroll = col.GetComponent<WorldScroll2D>();
            if (scroll != null)
            {
                closestZ = z;
                topScroll = scroll;
                continue;
            }

            var ingredient = col.GetComponent<WorldResource2D>();
            if (ingredient != null)
            {
                closestZ = z;
                topScroll = ingredient;
            }
        }

        return topScroll != null;
    }

    /// <summary>
    /// Как клик по мировому объекту: верхний скролл/ресурс под курсором начинает перетаскивание.
    /// </summary>
    public static bool TryPickTopScrollUnderPointer()
    {
        if (!TryGetTopScrollUnderPointer(out var hitTop))
            return false;

        switch (hitTop)
        {
            case WorldScroll2D worldScroll:
                worldScroll.StartDragging();
                return true;
            case WorldResource2D worldResource:
                worldResource.StartDragging();
                return true;
        }

        return false;
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Проверка курсора над UI-объектами (EventSystem + Canvas).</summary>
public static class UiPointerUtility
{
    /// <summary>
    /// A shared buffer reused on every call to avoid allocations; this is not safe for reentrant
    /// use.
    /// </summary>
    private static readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();

    /// <summary>
    /// Курсор над объектом с <see cref="EventSystem.IsPointerOverGameObject()"/>, либо по лучу рейкастов элемента Canvas с «кликабельным» графом (пустой Panel мусорки тоже считается целью).
    /// </summary>
    public static bool BlocksWorldInput()
    {
        // With no EventSystem, the UI never blocks world input.
        var es = EventSystem.current;
        if (es == null)
            return false;

        if (es.IsPointerOverGameObject())
            return true;

        // pointerId -1 is the left mouse button in the EventSystem.
        var ped = new PointerEventData(es) { position = Input.mousePosition, pointerId = -1 };
        RaycastResults.Clear();
        es.RaycastAll(ped, RaycastResults);
        for (int i = 0; i < RaycastResults.Count; i++)
        {
            var go = RaycastResults[i].gameObject;
            // Any hit under a Canvas counts, even a graphic that IsPointerOverGameObject ignored.
            if (go != null && go.GetComponentInParent<Canvas>() != null)
                return true;
        }

        return false;
    }
}

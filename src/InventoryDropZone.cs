using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Проверка: курсор над любым UI-элементом, который отсекает луч (строим луч вручную,
/// фильтруем только по Canvas — не по layer/RaycastTarget «кнопки», иначе пустой поиск).
/// Работает оверлеем и в 3D-пространстве; в пустом слоте сам Panel тоже попадает в список.
/// </summary>
public class InventoryDropZone : MonoBehaviour
{
    /// <summary>
    /// Thin wrapper kept for drop code; the whole check lives in UiPointerUtility.BlocksWorldInput.
    /// </summary>
    public static bool IsPointerOverUI()
    {
        return UiPointerUtility.BlocksWorldInput();
    }
}

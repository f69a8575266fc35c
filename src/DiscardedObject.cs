using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Sits on an inventory slot or a craft picker button. While the pointer is over the slot it shows
/// the bound "Panel" with the item's title and description and, when enabled, tints the slot. With
/// drag enabled, pressing the slot takes the item out of the inventory as a world object that
/// follows the pointer; WorldScroll2D / WorldResource2D handle the release.
/// </summary>
public class DiscardedObject : MonoBehaviour
{
    [Header("Мир")]
    [Tooltip("Префаб свитка в мире (WorldScroll2D), появляется при нажатии на слот свитка.")]
    [SerializeField] private GameObject worldScrollPrefab;
    [Tooltip("Общий префаб ресурса в мире, если у ресурса нет своего.")]
    [SerializeField] private GameObject worldResourcePrefab;
    [SerializeField] private bool dragScrollToWorldOnClick = true;

    [Header("Подсказка")]
    [SerializeField] private GameObject tooltipPanel;
    [SerializeField] private bool highlightEnabled;
    [SerializeField] private Color highlightColor = new Color(1f, 0.9f, 0.6f, 1f);

    private Resource resource;
    private Scroll scroll;
    private string title;
    private string description;
    private bool hovered;
    private Graphic highlightTarget;
    private Color normalColor;
    private bool tinted;
    private static readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();

    /// <summary>
    /// A slot prefab without an assigned panel uses its own child named Panel.
    /// </summary>
    private void Awake()
    {
        if (tooltipPanel == null)
        {
            Transform panel = transform.Find("Panel");
            if (panel != null)
                tooltipPanel = panel.gameObject;
        }
    }

    public void SetResource(Resource value)
    {
        resource = value;
    }

    /// <summary>
    /// A scroll slot gets no text from its callers, so the tooltip takes the scroll's own title and
    /// description.
    /// </summary>
    public void SetScroll(Scroll value)
    {
        scroll = value;
        if (scroll != null)
            SetDescription(scroll.GetDisplayTitle(), scroll.GetDisplayDescription());
    }

    public void SetWorldResourcePrefab(GameObject prefab)
    {
        worldResourcePrefab = prefab;
    }

    public void SetDragScrollToWorldOnClick(bool value)
    {
        dragScrollToWorldOnClick = value;
    }

    public void SetHighlightEnabled(bool value)
    {
        highlightEnabled = value;
        RefreshHighlight();
    }

    public void SetDescription(string newTitle, string newDescription)
    {
        title = newTitle;
        description = newDescription;
        RefreshTooltip();
    }

    /// <summary>
    /// The previous panel is hidden so only the bound one can show.
    /// </summary>
    public void BindTooltipPanel(GameObject panel)
    {
        if (tooltipPanel != null && tooltipPanel != panel)
            tooltipPanel.SetActive(false);

        tooltipPanel = panel;
        RefreshTooltip();
    }

    /// <summary>
    /// The pointer is polled every frame. A press starts a drag only while no item is held, so one
    /// press never takes out two items.
    /// </summary>
    private void Update()
    {
        bool over = IsPointerOver();
        if (over != hovered)
        {
            hovered = over;
            RefreshTooltip();
            RefreshHighlight();
        }

        if (hovered && dragScrollToWorldOnClick && Input.GetMouseButtonDown(0) && !PlayerHeldItemTracker.IsHoldingItem)
            TakeOutToWorld();
    }

    /// <summary>
    /// A slot turned off (tab switch, rebuild) drops its hover, so no tooltip or tint stays behind.
    /// </summary>
    private void OnDisable()
    {
        hovered = false;
        RefreshTooltip();
        RefreshHighlight();
    }

    private bool IsPointerOver()
    {
        RectTransform rect = transform as RectTransform;
        if (rect == null)
            return false;

        // Overlay canvases map screen to UI with no camera.
        Canvas canvas = GetComponentInParent<Canvas>();
        Camera eventCamera = null;
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            eventCamera = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;

        if (!RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, eventCamera))
            return false;

        // A slot covered by other UI does not react: the topmost UI hit must be inside this slot.
        EventSystem es = EventSystem.current;
        if (es == null)
            return true;
        es.RaycastAll(new PointerEventData(es) { position = Input.mousePosition }, RaycastResults);
        return RaycastResults.Count > 0 && RaycastResults[0].gameObject.transform.IsChildOf(transform);
    }

    /// <summary>
    /// With one label the title and description share it; with more, the first two take them.
    /// </summary>
    private void RefreshTooltip()
    {
        if (tooltipPanel == null)
            return;

        tooltipPanel.SetActive(hovered);
        if (!hovered)
            return;

        string titleText = title ?? string.Empty;
        string descriptionText = description ?? string.Empty;
        TMP_Text[] labels = tooltipPanel.GetComponentsInChildren<TMP_Text>(true);
        if (labels.Length == 1)
        {
            labels[0].text = descriptionText.Length == 0 ? titleText : titleText + "\n" + descriptionText;
        }
        else if (labels.Length > 1)
        {
            labels[0].text = titleText;
            labels[1].text = descriptionText;
        }
    }

    /// <summary>
    /// The slot's first image outside the tooltip panel is tinted, and its own colour is restored
    /// when the hover ends or highlighting is turned off.
    /// </summary>
    private void RefreshHighlight()
    {
        bool tint = highlightEnabled && hovered;
        if (tint == tinted)
            return;

        if (highlightTarget == null)
        {
            foreach (Image image in GetComponentsInChildren<Image>(true))
            {
                if (tooltipPanel == null || !image.transform.IsChildOf(tooltipPanel.transform))
                {
                    highlightTarget = image;
                    break;
                }
            }
        }

        if (highlightTarget == null)
            return;

        if (tint)
        {
            normalColor = highlightTarget.color;
            highlightTarget.color = normalColor * highlightColor;
        }
        else
        {
            highlightTarget.color = normalColor;
        }

        tinted = tint;
    }

    /// <summary>
    /// The item is removed before its world object appears, since every way back (release over UI,
    /// the counter, the encounter zone) adds it to the inventory again. The inventory rebuild that
    /// follows replaces this slot.
    /// </summary>
    private void TakeOutToWorld()
    {
        Inventory inventory = Inventory.Instance;
        if (inventory == null)
            return;

        if (resource != null)
        {
            GameObject prefab = resource.WorldPickupPrefab != null ? resource.WorldPickupPrefab : worldResourcePrefab;
            if (prefab == null || !inventory.RemoveResource(resource, 1))
                return;

            GameObject instance = SpawnAtPointer(prefab);
            WorldResource2D worldResource = instance.GetComponent<WorldResource2D>();
            if (worldResource == null)
                worldResource = instance.AddComponent<WorldResource2D>();
            worldResource.Init(resource, startDragging: true);
        }
        else if (scroll != null && worldScrollPrefab != null)
        {
            inventory.RemoveScroll(scroll);

            GameObject instance = SpawnAtPointer(worldScrollPrefab);
            WorldScroll2D worldScroll = instance.GetComponent<WorldScroll2D>();
            if (worldScroll == null)
                worldScroll = instance.AddComponent<WorldScroll2D>();
            worldScroll.Init(scroll, startDragging: true);
        }
    }

    /// <summary>
    /// Placed where the world item will follow the pointer, 10 units in front of the camera.
    /// </summary>
    private static GameObject SpawnAtPointer(GameObject prefab)
    {
        GameObject instance = Instantiate(prefab);
        if (Camera.main != null)
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10f;
            instance.transform.position = Camera.main.ScreenToWorldPoint(mousePos);
        }

        return instance;
    }
}

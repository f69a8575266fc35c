/*
 * Hit-tests releases against an encounter UI rect and provides helpers that other code uses to map
 * the pointer and the rect into world space. AcceptsDrop first checks that the zone is active,
 * then tests the mouse position and then the item's projected screen position. Each test counts
 * the point as inside if it falls within the exact rect or within the rect's padded screen-space
 * bounding box. Awake finds the manager, first among the parents and then through the singleton,
 * and stops the zone's own Image from taking pointer raycasts. The gizmo methods only draw in the
 * editor and have no effect on hit-testing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI hit area for dropping inventory items during an encounter (including shelf UI).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class AdventureEncounterDropZone : MonoBehaviour
{
    /// <summary>
    /// When no manager is found, IsActiveForDrops ignores encounter state and depends only on the
    /// zone being active.
    /// </summary>
    [SerializeField] private AdventureManager adventureManager;
    [SerializeField] private RectTransform dropRect;
    /// <summary>
    /// Added in screen pixels around the projected corners during hit-tests, but in rect-local
    /// units when the gizmo is drawn.
    /// </summary>
    [SerializeField] private float screenPadding = 0f;

    [Header("Gizmos")]
    [SerializeField] private bool drawGizmos = true;
    /// <summary>
    /// When false, the outline is drawn only while the object is selected.
    /// </summary>
    [SerializeField] private bool alwaysShowGizmo = true;
    [SerializeField] private Color gizmoFillColor = new Color(0.15f, 0.95f, 0.35f, 0.22f);
    [SerializeField] private Color gizmoOutlineColor = new Color(0.10f, 1f, 0.40f, 0.95f);
    [SerializeField] private Color gizmoPaddingColor = new Color(1f, 0.85f, 0.10f, 0.35f);

    [Header("Debug")]
    [SerializeField] private bool logDropTests;

    public RectTransform DropRect =>
        dropRect != null ? dropRect : transform as RectTransform;

    public Canvas ParentCanvas =>
        DropRect != null ? DropRect.GetComponentInParent<Canvas>() : null;

    /// <summary>
    /// With a manager present, at least one of the three encounter states must also hold.
    /// </summary>
    public bool IsActiveForDrops =>
        isActiveAndEnabled &&
        DropRect != null &&
        DropRect.gameObject.activeInHierarchy &&
        (adventureManager == null ||
         adventureManager.IsEncounterPanelOpen ||
         adventureManager.IsEncounterInventoryActive() ||
         adventureManager.IsEventDialogueActive);

    private void Awake()
    {
        if (adventureManager == null)
            adventureManager = GetComponentInParent<AdventureManager>();
        if (adventureManager == null)
            adventureManager = AdventureManager.Instance;

        if (dropRect == null)
            dropRect = transform as RectTransform;

        // The Image stays visible, but it no longer catches pointer events meant for UI underneath
        // it.
        DisableBlockingRaycast();
    }

    private void OnValidate()
    {
        if (dropRect == null)
            dropRect = transform as RectTransform;

        // Repeated in OnValidate so the same setup shows up in the editor without entering play
        // mode.
        DisableBlockingRaycast();
    }

    private void OnEnable()
    {
        BringToFront();
    }

    public void RefreshForEncounter()
    {
        BringToFront();
    }

    public void BringToFront()
    {
        // Being last among its siblings makes the rect render after them, on top.
        if (DropRect != null)
            DropRect.SetAsLastSibling();
    }

    private void DisableBlockingRaycast()
    {
        if (TryGetComponent(out Image image))
            image.raycastTarget = false;
    }

    /// <summary>
    /// True when the mouse cursor or the released item is over the encounter drop area.
    /// </summary>
    public bool AcceptsDrop(Vector3 worldItemPosition, bool hasItemPosition)
    {
        if (!IsActiveForDrops)
        {
            LogDrop("inactive");
            return false;
        }

        RectTransform rt = DropRect;
        Canvas canvas = rt.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            LogDrop("no canvas");
            return false;
        }

        // Returns null for overlay canvases, which is the camera Unity's screen-space utilities
        // expect in that mode.
        Camera eventCamera = ResolveEventCamera(canvas);

        // The mouse is tested first, so the item's position only matters when the cursor is
        // outside the area.
        if (IsScreenPointInsideDropArea(rt, Input.mousePosition, eventCamera))
        {
            LogDrop("hit (mouse)");
            return true;
        }

        // WorldPositionToScreenPoint always returns true, so this branch depends only on
        // hasItemPosition and the containment test.
        if (hasItemPosition && WorldPositionToScreenPoint(worldItemPosition, eventCamera, out Vector2 itemScreen) &&
            IsScreenPointInsideDropArea(rt, itemScreen, eventCamera))
        {
            LogDrop("hit (item)");
            return true;
        }

        LogDrop("miss");
        return false;
    }

    /// <summary>
    /// Mouse position on the encounter canvas plane (for heavy release maths).
    /// </summary>
    public static bool TryGetPointerOnCanvasPlane(out Vector3 worldPosition)
    {
        worldPosition = default;

        AdventureManager manager = AdventureManager.Instance;
        AdventureEncounterDropZone zone = manager != null ? manager.EncounterDropZone : null;
        Canvas canvas = zone != null ? zone.ParentCanvas : null;
        if (canvas == null || canvas.renderMode != RenderMode.WorldSpace)
            return false;

        Camera cam = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        if (cam == null)
            return false;

        // This plane passes through the canvas origin and faces along the canvas's forward axis.
        Plane plane = new Plane(canvas.transform.forward, canvas.transform.position);
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        // Raycast fails when the ray is parallel to the plane or the plane lies behind the camera.
        if (!plane.Raycast(ray, out float enter))
            return false;

        worldPosition = ray.GetPoint(enter);
        return true;
    }

    private bool IsScreenPointInsideDropArea(RectTransform rt, Vector2 screenPoint, Camera eventCamera)
    {
        if (RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, eventCamera))
            return true;

        // This fallback also accepts points inside the screen bounding box of a rotated rect. For
        // example, with padding 10 and corners projecting to x 100..300 and y 50..150, any point
        // with x in 90..310 and y in 40..160 passes.
        return ScreenBoundsContains(screenPoint, eventCamera, screenPadding);
    }

    private static bool WorldPositionToScreenPoint(Vector3 worldPosition, Camera eventCamera, out Vector2 screenPoint)
    {
        Vector3 sp = eventCamera != null
            ? eventCamera.WorldToScreenPoint(worldPosition)
            : RectTransformUtility.WorldToScreenPoint(null, worldPosition);
        screenPoint = new Vector2(sp.x, sp.y);
        return true;
    }

    /// <summary>
    /// World-space AABB of the drop rect (for release-wave scan filtering).
    /// </summary>
    public bool TryGetWorldBounds(out Bounds bounds)
    {
        bounds = default;
        RectTransform rt = DropRect;
        if (rt == null)
            return false;

        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        // The bounds start as a zero-size box at the first corner so that Encapsulate grows them
        // to cover all four corners.
        bounds = new Bounds(corners[0], Vector3.zero);
        for (int i = 1; i < corners.Length; i++)
            bounds.Encapsulate(corners[i]);

        // This returns false only when every extent is almost zero. For example, a size of (0.005,
        // 0.005, 0) gives 0.00005.
        return bounds.size.sqrMagnitude > 0.0001f;
    }

    private bool ScreenBoundsContains(Vector2 screenPoint, Camera eventCamera, float padding)
    {
        RectTransform rt = DropRect;
        if (rt == null)
            return false;

        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        float minX = float.PositiveInfinity;
        float minY = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        float maxY = float.NegativeInfinity;

        // Each corner is projected separately, so perspective and rotation are reflected in the
        // min/max box.
        for (int i = 0; i < corners.Length; i++)
        {
            Vector3 sp = eventCamera != null
                ? eventCamera.WorldToScreenPoint(corners[i])
                : RectTransformUtility.WorldToScreenPoint(null, corners[i]);
            minX = Mathf.Min(minX, sp.x);
            minY = Mathf.Min(minY, sp.y);
            maxX = Mathf.Max(maxX, sp.x);
            maxY = Mathf.Max(maxY, sp.y);
        }

        if (padding > 0f)
        {
            minX -= padding;
            minY -= padding;
            maxX += padding;
            maxY += padding;
        }

        return screenPoint.x >= minX && screenPoint.x <= maxX &&
               screenPoint.y >= minY && screenPoint.y <= maxY;
    }

    private static Camera ResolveEventCamera(Canvas canvas)
    {
        // Overlay canvases have no camera of their own.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            return null;

        return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
    }

    private void LogDrop(string message)
    {
        if (!logDropTests)
            return;

        Debug.Log($"[AdventureEncounterDropZone] {name}: {message}", this);
    }

    private void OnDrawGizmos()
    {
        // Drawing on every scene repaint needs both flags to be set.
        if (!drawGizmos || !alwaysShowGizmo)
            return;

        DrawGizmos(selected: false);
    }

    private void OnDrawGizmosSelected()
    {
        if (!drawGizmos)
            return;

        DrawGizmos(selected: true);
    }

    private void DrawGizmos(bool selected)
    {
        // Padded corners are fetched first but are drawn only when padding is positive.
        if (!TryGetCornerWorldPositions(includePadding: true, out Vector3[] paddedCorners))
            return;

        if (screenPadding > 0f)
            DrawRectOutline(paddedCorners, gizmoPaddingColor, selected);

        if (!TryGetCornerWorldPositions(includePadding: false, out Vector3[] corners))
            return;

        DrawRectOutline(corners, gizmoOutlineColor, selected);
    }

    private bool TryGetCornerWorldPositions(bool includePadding, out Vector3[] corners)
    {
        corners = null;
        RectTransform rt = DropRect;
        if (rt == null)
            return false;

        // rt.rect is in local units, so the padding here is scaled by the rect's transform rather
        // than measured in pixels.
        Rect r = rt.rect;
        if (includePadding && screenPadding > 0f)
        {
            r.xMin -= screenPadding;
            r.yMin -= screenPadding;
            r.xMax += screenPadding;
            r.yMax += screenPadding;
        }

        corners = new Vector3[4];
        // Corners run from bottom-left, clockwise, in the same order as GetWorldCorners.
        corners[0] = rt.TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
        corners[1] = rt.TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
        corners[2] = rt.TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
        corners[3] = rt.TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        return true;
    }

    private static void DrawRectOutline(Vector3[] corners, Color color, bool thick)
    {
        if (corners == null || corners.Length < 4)
            return;

        Gizmos.color = color;
        for (int i = 0; i < 4; i++)
            Gizmos.DrawLine(corners[i], corners[(i + 1) % 4]);

        if (!thick)
            return;

        // A second outline, offset very slightly along z, makes the selected outline look thicker.
        Vector3 push = Vector3.forward * 0.001f;
        for (int i = 0; i < 4; i++)
            Gizmos.DrawLine(corners[i] + push, corners[(i + 1) % 4] + push);
    }
}

/*
 * Physical resource pickup that takes its sprite, scale and collider shape from its Resource and
 * can be dragged with the mouse. Init applies the visuals, either starts a drag or hands the body
 * to physics, and adds the object to LevelController's PhysicalObjects; OnDestroy removes it.
 * While dragging, the body is kinematic and follows the pointer, snapping to the adventure canvas
 * plane when missed drops should return to the inventory. On mouse-up the drop goes to
 * AdventureDropCoordinator. Every drag registers with PlayerHeldItemTracker.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldResource2D : MonoBehaviour
{
    private Resource resourceData;
    private Rigidbody2D rb;

    private bool dragging;

    [Header("Rotation Settings")]
    [SerializeField] private float maxInitialTorque = 50f;
    public Resource ResourceData => resourceData;

    public void Init(Resource resource, bool startDragging = false)
    {
        resourceData = resource;
        rb = GetComponent<Rigidbody2D>();
        ApplyResourceVisuals(resource);

        if (startDragging)
        {
            StartDragging();
        }
        else
        {
            dragging = false;
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.freezeRotation = false;
            }
        }

        LevelController.Instance.PhysicalObjects.Add(gameObject);
    }

    /// <summary>Иконка из <see cref="Resource"/> и радиус коллайдера (шаблон без трима; пикап — только по спрайту).</summary>
    private void ApplyResourceVisuals(Resource resource)
    {
        if (resource == null)
            return;

        var sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            if (resource.Icon != null)
                sr.sprite = resource.Icon;

            // На вариантах + prefab-override у дочернего SpriteRenderer часто остаётся alpha=0 → «пустое место с тенью».
            sr.color = Color.white;
        }

        // Scale is uniform, for example WorldPickupScale 0.5 gives (0.5, 0.5, 0.5), and the
        // collider built from the sprite scales with it.
        transform.localScale = Vector3.one * resource.WorldPickupScale;

        if (resource.Icon != null)
            ApplyColliderFromSprite(resource.Icon);
    }

    private void ApplyColliderFromSprite(Sprite sprite)
    {
        // All existing 2D colliders are replaced. Destroy takes effect at the end of the frame, so
        // old and new colliders coexist until then.
        foreach (var c in GetComponents<Collider2D>())
        {
            if (c != null)
                Destroy(c);
        }

        int shapeCount = sprite.GetPhysicsShapeCount();
        if (shapeCount > 0)
        {
            var poly = gameObject.AddComponent<PolygonCollider2D>();
            var pathBuffer = new List<Vector2>();
            poly.pathCount = shapeCount;
            for (int p = 0; p < shapeCount; p++)
            {
                pathBuffer.Clear();
                sprite.GetPhysicsShape(p, pathBuffer);
                poly.SetPath(p, pathBuffer);
            }
        }
        else
        {
            var circle = gameObject.AddComponent<CircleCollider2D>();
            Vector2 e = sprite.bounds.extents;
            // A sprite without a physics shape gets a circle that encloses its larger half-extent;
            // for example, extents (0.5, 0.3) give radius 0.5.
            circle.radius = Mathf.Max(e.x, e.y);
        }
    }

    private void Update()
    {
        // Every instance runs this check, but the first one to pick an item registers a hold.
        // Later instances in the same frame then see IsHoldingItem, so one click starts one drag.
        if (Input.GetMouseButtonDown(0) && !PlayerHeldItemTracker.IsHoldingItem)
        {
            WorldScrollPointerUtility.TryPickTopScrollUnderPointer();
        }

        if (!dragging) return;

        FollowPointer();

        if (Input.GetMouseButtonUp(0))
            Release();
    }

    public void StartDragging()
    {
        if (dragging)
            return;

        dragging = true;
        PlayerHeldItemTracker.RegisterHold();

        if (rb != null)
        {
            rb.isKinematic = true;
            rb.freezeRotation = true;
            rb.linearVelocity = Vector2.zero;
        }
    }

    private void FollowPointer()
    {
        if (TryGetAdventureCanvasPlanePosition(out var planeWorld))
        {
            transform.position = planeWorld;
            return;
        }

        Vector3 mousePos = Input.mousePosition;
        // ScreenToWorldPoint needs a distance from the camera, and 10 units is used. Without a
        // main camera the object stays where it is.
        mousePos.z = 10f;
        transform.position = Camera.main != null
            ? Camera.main.ScreenToWorldPoint(mousePos)
            : transform.position;
    }

    private static bool TryGetAdventureCanvasPlanePosition(out Vector3 worldPosition)
    {
        var adventure = AdventureManager.Instance;
        if (adventure == null || !adventure.ShouldReturnItemToInventoryOnMissedDrop())
        {
            worldPosition = default;
            return false;
        }

        return AdventureEncounterDropZone.TryGetPointerOnCanvasPlane(out worldPosition);
    }

    private void Release()
    {
        if (!dragging)
            return;

        dragging = false;
        PlayerHeldItemTracker.UnregisterHold();

        // Resources always pass their drop to AdventureDropCoordinator, whether or not an
        // adventure is active.
        AdventureDropCoordinator.ReleaseResource(this, transform.position);
    }

    private void OnDestroy()
    {
        // A drag ended by destruction still unregisters; otherwise the held count would stay above
        // zero and block picking.
        if (dragging)
            PlayerHeldItemTracker.UnregisterHold();

        LevelController.Instance.PhysicalObjects.Remove(gameObject);
    }
}

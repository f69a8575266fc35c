/*
 * Draggable scroll object carrying its Scroll data. Init either starts a drag or hands the body to
 * physics, and adds the object to LevelController's PhysicalObjects. While dragging, the body is
 * kinematic and follows the pointer, on the encounter canvas plane when the encounter panel is
 * open. On mouse-up the drop goes to AdventureDropCoordinator during adventure drop handling.
 * Otherwise physics resumes with a random spin, and if the pointer is over UI the scroll is added
 * to the inventory and the object destroyed.
 */
using UnityEngine;

public class WorldScroll2D : MonoBehaviour
{
    private Scroll scrollData;
    private Rigidbody2D rb;

    private bool dragging;

    [Header("Rotation Settings")]
    [SerializeField] private float maxInitialTorque = 50f;
    public Scroll ScrollData => scrollData;

    public void Init(Scroll scroll, bool startDragging = false)
    {
        scrollData = scroll;
        rb = GetComponent<Rigidbody2D>();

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

    private void Update()
    {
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
        mousePos.z = 10f;
        transform.position = Camera.main != null
            ? Camera.main.ScreenToWorldPoint(mousePos)
            : transform.position;
    }

    private void Release()
    {
        if (!dragging)
            return;

        dragging = false;
        PlayerHeldItemTracker.UnregisterHold();

        if (UsesAdventureDropFlow())
        {
            AdventureDropCoordinator.ReleaseScroll(this, transform.position);
            return;
        }

        if (rb != null)
        {
            rb.isKinematic = false;
            rb.freezeRotation = false;
            // With the default maxInitialTorque of 50, the spin is a random torque between -50 and
            // 50.
            rb.AddTorque(Random.Range(-maxInitialTorque, maxInitialTorque));
        }

        // Physics is restored before this check, so a scroll dropped outside UI falls normally;
        // over UI it is stored and destroyed instead.
        if (InventoryDropZone.IsPointerOverUI())
        {
            Inventory.Instance.AddScroll(scrollData);
            Destroy(gameObject);
        }
    }

    private static bool UsesAdventureDropFlow()
    {
        AdventureManager adventure = AdventureManager.Instance;
        // Either condition sends the release to the adventure flow, while the drag itself follows
        // the canvas plane only when the encounter panel is open.
        return adventure != null && (adventure.ShouldReturnItemToInventoryOnMissedDrop() || adventure.IsEncounterPanelOpen);
    }

    private static bool TryGetAdventureCanvasPlanePosition(out Vector3 worldPosition)
    {
        worldPosition = default;

        var adventure = AdventureManager.Instance;
        if (adventure == null || !adventure.IsEncounterPanelOpen)
            return false;

        return AdventureEncounterDropZone.TryGetPointerOnCanvasPlane(out worldPosition);
    }

    private void OnDestroy()
    {
        if (dragging)
            PlayerHeldItemTracker.UnregisterHold();

        LevelController.Instance.PhysicalObjects.Remove(gameObject);
    }
}

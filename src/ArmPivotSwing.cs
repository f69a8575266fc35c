/*
 * Swings this object around the pivot's world position on the Z axis, moving an angle back and
 * forth between the two bounds at a fixed speed. Initialize records the pose at angle zero by
 * rotating the current offset and rotation back by the kept angle. Update advances the angle,
 * stops it at a bound and reverses direction there. ApplyTransform then rebuilds position and
 * rotation from the recorded pose. Without a pivot, initialized stays false and Update does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// Swings a transform around a fixed world pivot.
/// Keeps the sprite's initial world offset from the pivot while rotating.
/// </summary>
public class ArmPivotSwing : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform pivot;

    [Header("Angles")]
    [SerializeField] private float fromAngle = -8f;
    [SerializeField] private float toAngle = 8f;

    [Header("Motion")]
    [SerializeField, Min(0f)] private float speedDegreesPerSecond = 30f;
    [SerializeField] private SwingDirection startDirection = SwingDirection.Clockwise;
    [SerializeField] private bool useUnscaledTime;

    /// <summary>
    /// Offset from the pivot and the rotation at swing angle zero; ApplyTransform rotates both by
    /// currentAngle.
    /// </summary>
    private Vector3 startOffset;
    private Quaternion startRotation;
    /// <summary>
    /// Kept across disable and enable, so re-enabling resumes from the same angle instead of
    /// restarting at zero.
    /// </summary>
    private float currentAngle;
    private float directionSign;
    private bool initialized;

    public enum SwingDirection
    {
        Clockwise,
        CounterClockwise
    }

    /// <summary>
    /// Awake and OnEnable both re-capture the offset and rotation from the current pose, less the
    /// kept angle.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    private void OnEnable()
    {
        Initialize();
    }

    private void Update()
    {
        if (!initialized || speedDegreesPerSecond <= 0f)
        {
            return;
        }

        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        float minAngle = Mathf.Min(fromAngle, toAngle);
        float maxAngle = Mathf.Max(fromAngle, toAngle);

        // With a speed of 30 and dt of 0.1, the angle moves 3 degrees in the current direction.
        currentAngle += directionSign * speedDegreesPerSecond * dt;

        // Overshoot is clamped, not reflected: at 7 with a step of 3 the angle becomes 10, is set
        // to 8, and the direction turns negative.
        if (currentAngle > maxAngle)
        {
            currentAngle = maxAngle;
            directionSign = -1f;
        }
        else if (currentAngle < minAngle)
        {
            currentAngle = minAngle;
            directionSign = 1f;
        }

        ApplyTransform();
    }

    private void Initialize()
    {
        if (pivot == null)
        {
            initialized = false;
            return;
        }

        // On the first Awake currentAngle is 0, so this is the identity. On a later OnEnable it
        // removes the angle already applied, so the recorded zero pose does not take on the old
        // swing.
        Quaternion unswing = Quaternion.Euler(0f, 0f, -currentAngle);
        startOffset = unswing * (transform.position - pivot.position);
        startRotation = unswing * transform.rotation;
        float minAngle = Mathf.Min(fromAngle, toAngle);
        float maxAngle = Mathf.Max(fromAngle, toAngle);
        currentAngle = Mathf.Clamp(currentAngle, minAngle, maxAngle);
        // Positive Z rotation turns counter-clockwise, so Clockwise maps to a negative step. Each
        // enable resets the direction this way.
        directionSign = startDirection == SwingDirection.Clockwise ? -1f : 1f;
        ApplyTransform();
        initialized = true;
    }

    private void ApplyTransform()
    {
        Quaternion swingRotation = Quaternion.Euler(0f, 0f, currentAngle);
        // Needs a non-null pivot; Update only reaches this after Initialize found one.
        transform.position = pivot.position + (swingRotation * startOffset);
        transform.rotation = swingRotation * startRotation;
    }
}

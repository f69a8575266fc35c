/*
 * Moves the camera smoothly between points along a curve, taking time in proportion to distance,
 * or jumps it instantly, and keeps the camera's own Z depth fixed. MoveTo arms the move, Update
 * advances it each frame and raises OnMoveComplete on arrival. Teleport cancels any move in flight
 * without raising that event.
 */
using UnityEngine;
using System;

public class CameraMover : MonoBehaviour
{
    [Tooltip("Время в секундах на перемещение расстояния в 1 единицу")]
    [SerializeField] private float secondsPerUnit = 0.05f;
    [Tooltip("Кривая, определяющая характер движения (ось X — прогресс 0..1, ось Y — интерполяция 0..1)")]
    [SerializeField] private AnimationCurve moveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    private Vector3 _startPosition;
    private Vector3 _targetPosition;
    private float _totalDuration;
    private float _elapsed;
    private float targetZ;

    public bool IsMoving { get; private set; }

    public event Action OnMoveComplete;

    private void Awake()
    {
        // Depth is captured once here, and every destination is flattened to it.
        targetZ = transform.position.z;
    }

    public void MoveTo(Vector3 destination)
    {
        // A request made during a move is dropped, not queued.
        if (IsMoving)
            return;

        _startPosition = transform.position; 
        _targetPosition = destination;
        _targetPosition.z = targetZ;

        float distance = Vector3.Distance(_startPosition, _targetPosition);
        // Example: 10 units at 0.05 s per unit gives 0.5 s.
        _totalDuration = distance * secondsPerUnit;

        // With zero distance or a zero rate no move starts, and OnMoveComplete is not raised.
        if (_totalDuration <= 0f)
            return;

        _elapsed = 0f;
        IsMoving = true;
    }

    public void MoveToClosest(GameObject destination)
    {
        if (destination == null || IsMoving)
            return;

        MoveTo(destination.transform.position);
    }

    void Update()
    {
        if (!IsMoving)
            return;

        _elapsed += Time.deltaTime;
        float normalizedTime = Mathf.Clamp01(_elapsed / _totalDuration);

        float t = moveCurve.Evaluate(normalizedTime);

        // LerpUnclamped lets curve values outside 0..1 overshoot the endpoints.
        transform.position = Vector3.LerpUnclamped(_startPosition, _targetPosition, t);

        if (normalizedTime >= 1f)
        {
            transform.position = _targetPosition;
            IsMoving = false;
            OnMoveComplete?.Invoke();
        }
    }

    public void Teleport(GameObject destination)
    {
        if (destination == null)
            return;

        Vector3 newPos = destination.transform.position;
        newPos.z = targetZ;
        transform.position = newPos;
        IsMoving = false;
    }
}

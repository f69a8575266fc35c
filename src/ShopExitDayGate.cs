/*
 * Enables the door's Clickable2D and Collider2D only once CustomerManager.DisplayDay reaches
 * minDisplayDay. The check runs again on enable, in Start and on every OnDayChanged event. Outside
 * play mode the door is left enabled.
 */
using UnityEngine;

/// <summary>
/// Выход из лавки (дверь): пока не наступил 3-й день (<see cref="CustomerManager.DisplayDay"/> ≥ 3), кликабл выключен —
/// из магазина в лес до этого выйти нельзя (ранний геймплей).
/// </summary>
[DisallowMultipleComponent]
public class ShopExitDayGate : MonoBehaviour
{
    [SerializeField]
    [Min(1)]
    [Tooltip("Минимальный день в UI (3 = третий день).")]
    private int minDisplayDay = 3;

    [SerializeField] private Clickable2D clickable;
    [SerializeField] private Collider2D doorCollider;

    /// <summary>
    /// False while no CustomerManager exists; with minDisplayDay 3, day 2 keeps the door locked and
    /// day 3 unlocks it.
    /// </summary>
    public bool IsUnlocked => CustomerManager.Instance != null && CustomerManager.Instance.DisplayDay >= minDisplayDay;

    private void Awake()
    {
        if (clickable == null)
            clickable = GetComponent<Clickable2D>();
        if (doorCollider == null)
            doorCollider = GetComponent<Collider2D>();
    }

    private void OnEnable()
    {
        if (Application.isPlaying)
            CustomerManager.OnDayChanged += HandleDayChanged;

        Refresh();
    }

    private void Start()
    {
        // Repeated in Start, which runs after the scene's Awake and OnEnable calls, so the state
        // is recomputed once other objects have initialised.
        Refresh();
    }

    private void OnDisable()
    {
        if (Application.isPlaying)
            CustomerManager.OnDayChanged -= HandleDayChanged;
    }

    private void HandleDayChanged(int _)
    {
        Refresh();
    }

    /// <summary>Обновить кликабл в зависимости от дня.</summary>
    public void Refresh()
    {
        if (!Application.isPlaying)
        {
            SetDoorInteractionEnabled(true);
            return;
        }

        SetDoorInteractionEnabled(IsUnlocked);
    }

    private void SetDoorInteractionEnabled(bool enabled)
    {
        if (clickable != null)
            clickable.enabled = enabled;

        if (doorCollider != null)
            doorCollider.enabled = enabled;
    }
}

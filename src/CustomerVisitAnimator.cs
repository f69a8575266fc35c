/*
 * Plays a customer's arrive or depart clip on one of two Animators and lets a calling coroutine
 * wait until the clip ends. SetUseSpecialAnimator picks the active Animator. PlayArrive and
 * PlayDepart fire the trigger, then poll the Animator state each frame until the named state
 * finishes, is left, or the fallback time runs out.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Анимация прихода и ухода посетителя (два аниматора — обычный и особый).
/// </summary>
public class CustomerVisitAnimator : MonoBehaviour
{
    [Header("Триггеры")]
    [SerializeField] private string arriveTrigger = "Arrive";
    [SerializeField] private string departTrigger = "Depart";

    [Header("Состояния (для ожидания конца клипа)")]
    [SerializeField] private string arriveStateName = "Arrive";
    [SerializeField] private string departStateName = "Depart";
    [Tooltip("Если состояние не найдено — ждать столько секунд после триггера.")]
    [SerializeField] private float arriveFallbackSeconds = 1f;
    [SerializeField] private float departFallbackSeconds = 0.8f;

    [SerializeField] private Animator standardAnimator;
    [SerializeField] private Animator specialAnimator;
    /// <summary>
    /// Animator layer whose current state is polled.
    /// </summary>
    [SerializeField] private int layerIndex;

    /// <summary>
    /// Null until SetUseSpecialAnimator is called; GetActiveAnimator falls back while it is null.
    /// </summary>
    private Animator activeAnimator;

    public bool HasActiveAnimator => GetActiveAnimator() != null;

    public void SetUseSpecialAnimator(bool useSpecial)
    {
        activeAnimator = useSpecial ? specialAnimator : standardAnimator;
    }

    public IEnumerator PlayArrive()
    {
        yield return PlayVisitAnimation(arriveTrigger, arriveStateName, arriveFallbackSeconds);
    }

    public IEnumerator PlayDepart()
    {
        yield return PlayVisitAnimation(departTrigger, departStateName, departFallbackSeconds);
    }

    private IEnumerator PlayVisitAnimation(string trigger, string stateName, float fallbackSeconds)
    {
        Animator animator = GetActiveAnimator();
        if (animator == null)
            yield break;

        if (!string.IsNullOrEmpty(trigger))
        {
            // Both triggers are reset so one left over from an interrupted visit does not fire
            // right after the new one.
            animator.ResetTrigger(arriveTrigger);
            animator.ResetTrigger(departTrigger);
            animator.SetTrigger(trigger);
        }

        if (string.IsNullOrEmpty(stateName) || fallbackSeconds <= 0f)
            yield break;

        // Waits one frame so the transition started by the trigger can begin.
        yield return null;

        float elapsed = 0f;
        bool stateEntered = false;
        // fallbackSeconds caps the wait: with 0.8 the loop ends after roughly 0.8 seconds of
        // frames even if the state is never entered.
        while (elapsed < fallbackSeconds)
        {
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layerIndex);
            // A state still in a transition or not yet at normalizedTime 1 is treated as still
            // playing; once entered and then left by an exit transition, it has finished.
            if (!animator.IsInTransition(layerIndex) && state.IsName(stateName) && state.normalizedTime >= 1f)
                yield break;
            // Entering the state and then leaving it without reaching normalizedTime 1 also counts
            // as finished.
            if (state.IsName(stateName))
                stateEntered = true;
            else if (stateEntered)
                yield break;

            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    private Animator GetActiveAnimator()
    {
        if (activeAnimator != null)
            return activeAnimator;

        // The standard Animator is preferred when none has been chosen.
        return standardAnimator != null ? standardAnimator : specialAnimator;
    }
}

/*
 * On a click the component first advances the tutorial to its configured step, then replays the
 * same click on the UI and the world beneath it. UI forwarding raycasts through EventSystem and
 * skips this object and its children, so the click is not handled here twice. World forwarding
 * goes through Clickable2D.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Guarantees gameplay clicks inside the tutorial hole even when UI backdrops block raycasts.
/// Also forwards input back to Unity's EventSystem so UI buttons under the hole still work.
/// </summary>
[RequireComponent(typeof(Graphic))]
public class TutorialPassthroughClick : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TutorialController controller;
    [SerializeField] private int stepIndex;
    [SerializeField] private bool useTryShowStep = true;

    [Header("Проброс клика")]
    [SerializeField] private bool forwardUiClick = true;
    [SerializeField] private bool forwardWorldClick = true;

    /// <summary>
    /// One static list is shared by all instances and cleared before each raycast, so no list is
    /// allocated per click.
    /// </summary>
    private static readonly List<RaycastResult> RaycastResults = new List<RaycastResult>();

    public void OnPointerClick(PointerEventData eventData)
    {
        TriggerTutorialStep();
        ForwardClick(eventData);
    }

    private void TriggerTutorialStep()
    {
        if (controller == null)
            controller = Object.FindFirstObjectByType<TutorialController>();

        if (controller == null)
            return;

        // Like Next, moving a playing tutorial on past its current step saves that step as done.
        bool moves = !useTryShowStep || !controller.IsStepCompleted(stepIndex);
        // Completion is saved only when the target step lies ahead of the current one, so clicking
        // a step at or behind it does not mark anything done.
        if (moves && controller.IsPlaying && stepIndex > controller.CurrentStepIndex)
            controller.MarkStepCompleted(controller.CurrentStepIndex);

        if (useTryShowStep)
            controller.TryShowStep(stepIndex);
        else
            controller.StartTutorial(stepIndex);
    }

    private void ForwardClick(PointerEventData eventData)
    {
        if (forwardUiClick)
            ForwardUiClick(eventData);

        if (forwardWorldClick)
            ForwardWorldClick();
    }

    private void ForwardUiClick(PointerEventData eventData)
    {
        EventSystem es = EventSystem.current;
        if (es == null)
            return;

        RaycastResults.Clear();
        // Results come back sorted front to back, so the topmost graphics are tried first.
        es.RaycastAll(eventData, RaycastResults);

        for (int i = 0; i < RaycastResults.Count; i++)
        {
            GameObject go = RaycastResults[i].gameObject;
            if (go == null || IsUnderPassthrough(go.transform))
                continue;

            // Forwarding stops at the first object that has a click handler, so only one UI
            // element receives the click.
            if (ExecuteEvents.Execute(go, eventData, ExecuteEvents.pointerClickHandler))
                return;
        }
    }

    private void ForwardWorldClick()
    {
        Clickable2D.TryInteractTopUnderPointer(true);
    }

    private bool IsUnderPassthrough(Transform target)
    {
        return target == transform || target.IsChildOf(transform);
    }
}

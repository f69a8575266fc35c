/*
 * Links a step-based tutorial to the crafting drawing mode. When the tutorial shows its drawing
 * step, the bridge puts the craft system into tutorial mode, gives it tutorial ink and locks its
 * UI. Update then watches live accuracy and, at the threshold, allows finishing and jumps to the
 * press-finish hint. When the craft completion starts, the step visuals are hidden and a coroutine
 * waits out the completion glow before showing the success or failure step. The draw-completed
 * event then sends the tutorial back to drawing or past the after-draw steps. Update and the event
 * handlers share the finishUnlocked and suppressTutorialDuringCraftResult flags.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CraftDrawingTutorialBridge : MonoBehaviour
{
    [SerializeField] private TutorialController tutorial;
    [SerializeField] private CraftSystemV2 craft;
    [SerializeField] private int tutorialInkCount = 100;
    [SerializeField] private Ink tutorialInk;

    /// <summary>
    /// Each index is a position in the TutorialController's steps array.
    /// </summary>
    [Header("Индексы шагов TutorialController")]
    [SerializeField] private int drawOnlyStepIndex = 3;
    [Tooltip("Подсказка «нажми Завершить» — показывается, когда точность достигнута.")]
    [SerializeField] private int pressFinishStepIndex = 4;
    [FormerlySerializedAs("afterDrawStepIndex")]
    [SerializeField] private int afterDrawSuccessStepIndex = 5;
    [SerializeField, Tooltip("Шаг после неудачного рисования. -1 — не показывать.")]
    private int afterDrawFailureStepIndex = 6;

    [Header("Когда показать «Завершить»")]
    [SerializeField, Range(0f, 100f),
     Tooltip("Минимальная точность (%), чтобы появилась кнопка. Совпадает с порогом успеха крафта (обычно 70).")]
    private int minAccuracyPercentToAllowFinish = 70;
    [SerializeField] private bool showFinishHintStepWhenReady = true;

    [Header("Рестарт рисования")]
    [SerializeField] private Button restartDrawingButton;
    [SerializeField] private bool showRestartOnDrawSteps = true;

    [Header("Затемнение")]
    [SerializeField] private bool hideDimOnDrawStep = true;
    [SerializeField] private bool hideDimWhileDrawing = true;

    /// <summary>
    /// Set once accuracy reaches the threshold during a drawing. Every drawing start, restart,
    /// step-3 entry and completion clears it, so each attempt unlocks at most once.
    /// </summary>
    private bool finishUnlocked;
    /// <summary>
    /// The after-draw step shown by the coroutine, kept so the draw-completed handler can mark it
    /// done; -1 when there is none.
    /// </summary>
    private int pendingAfterDrawStepIndex = -1;
    /// <summary>
    /// True from craft completion until the after-draw step appears, so Update leaves the dim and
    /// the unlock alone while the reward plays.
    /// </summary>
    private bool suppressTutorialDuringCraftResult;
    /// <summary>
    /// Held so a new completion, a restart or disabling can cancel the pending after-draw step.
    /// </summary>
    private Coroutine afterDrawStepCoroutine;

    private void Awake()
    {
        // Falls back to a scene search; the craft search also finds inactive objects.
        if (tutorial == null)
            tutorial = FindFirstObjectByType<TutorialController>();
        if (craft == null)
            craft = FindFirstObjectByType<CraftSystemV2>(FindObjectsInactive.Include);
        if (restartDrawingButton != null)
        {
            restartDrawingButton.onClick.AddListener(OnRestartDrawingClicked);
            // The button stays hidden until OnTutorialStepShown reaches a step that allows a
            // restart.
            restartDrawingButton.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (tutorial != null)
            tutorial.StepShown += OnTutorialStepShown;

        if (craft != null)
        {
            craft.OnDrawingStarted += OnCraftDrawingStarted;
            craft.TutorialDrawCompleted += OnTutorialDrawCompleted;
            craft.OnTutorialCraftCompletionStarted += OnTutorialCraftCompletionStarted;
        }

        // The controller may already have shown its step on its own enable, before this
        // subscription.
        if (tutorial != null && tutorial.IsPlaying)
            OnTutorialStepShown(tutorial.CurrentStepIndex);
    }

    /// <summary>
    /// Returns the craft system to normal, unlocked mode and clears all state, so a disabled bridge
    /// leaves no lock, allowed finish or pending step behind.
    /// </summary>
    private void OnDisable()
    {
        if (tutorial != null)
            tutorial.StepShown -= OnTutorialStepShown;

        if (craft != null)
        {
            craft.OnDrawingStarted -= OnCraftDrawingStarted;
            craft.TutorialDrawCompleted -= OnTutorialDrawCompleted;
            craft.OnTutorialCraftCompletionStarted -= OnTutorialCraftCompletionStarted;
            craft.SetTutorialCraftMode(false);
            craft.SetTutorialUiLock(false);
            craft.SetTutorialAllowFinish(false);
        }

        finishUnlocked = false;
        suppressTutorialDuringCraftResult = false;
        pendingAfterDrawStepIndex = -1;
        SetRestartVisible(false);
        StopAfterDrawCoroutine();
    }

    private void Update()
    {
        if (craft == null || tutorial == null || !tutorial.IsPlaying)
            return;

        if (suppressTutorialDuringCraftResult)
            return;

        int step = tutorial.CurrentStepIndex;

        // Hides the dim only while a stroke is in progress on the draw-only step, and forces it
        // back on for the press-finish step.
        if (hideDimWhileDrawing && craft.IsDrawing && step == drawOnlyStepIndex)
            tutorial.SetDimVisible(false);
        else if (step == pressFinishStepIndex)
            tutorial.SetDimVisible(true);

        if (finishUnlocked || !craft.IsDrawing)
            return;

        if (step != drawOnlyStepIndex && step != pressFinishStepIndex)
            return;

        // With the default threshold of 70, an accuracy of 69 keeps waiting and 70 unlocks.
        if (craft.GetLiveDrawingAccuracyPercent() < minAccuracyPercentToAllowFinish)
            return;

        UnlockFinish();
    }

    private void UnlockFinish()
    {
        // Must be set before ShowStep below, because the StepShown handler for the press-finish
        // step passes finishUnlocked to SetTutorialAllowFinish and would otherwise turn finishing
        // off again.
        finishUnlocked = true;
        craft.SetTutorialAllowFinish(true);

        if (showFinishHintStepWhenReady && pressFinishStepIndex >= 0)
        {
            tutorial.SetDimVisible(true);
            tutorial.ShowStep(pressFinishStepIndex);
        }
    }

    /// <summary>
    /// Runs for every step the controller shows, and from OnEnable for a step already on screen; it
    /// sets the craft lock, finish permission and dim for that kind of step.
    /// </summary>
    private void OnTutorialStepShown(int stepIndex)
    {
        bool drawingStep = stepIndex == drawOnlyStepIndex || stepIndex == pressFinishStepIndex;
        bool afterDrawStep = IsAfterDrawStep(stepIndex);

        if (stepIndex == drawOnlyStepIndex)
        {
            finishUnlocked = false;
            craft?.SetTutorialCraftMode(true);
            craft?.EnsureTutorialInk(tutorialInk, tutorialInkCount);
            craft?.SetTutorialUiLock(true);
            craft?.SetTutorialAllowFinish(false);
            if (hideDimOnDrawStep)
                tutorial?.SetDimVisible(false);
        }
        else if (stepIndex == pressFinishStepIndex)
        {
            tutorial?.SetDimVisible(true);
            craft?.SetTutorialUiLock(true);
            craft?.SetTutorialAllowFinish(finishUnlocked);
        }
        else if (afterDrawStep)
        {
            tutorial?.SetDimVisible(true);
            craft?.SetTutorialUiLock(false);
            craft?.SetTutorialAllowFinish(false);
        }
        else
        {
            // Any step outside drawing and after-draw turns tutorial craft mode off and drops the
            // unlock.
            craft?.SetTutorialUiLock(false);
            craft?.SetTutorialAllowFinish(false);
            if (!afterDrawStep)
            {
                craft?.SetTutorialCraftMode(false);
                finishUnlocked = false;
            }
        }

        // With the default indices the restart button shows on steps 3, 4 and 6 but not on 5.
        SetRestartVisible(showRestartOnDrawSteps && (drawingStep || (afterDrawStep && stepIndex == afterDrawFailureStepIndex)));
    }

    private void OnCraftDrawingStarted()
    {
        if (tutorial == null || !tutorial.IsPlaying)
            return;

        int step = tutorial.CurrentStepIndex;
        // A new drawing started from the failure step counts as a retry and gets the same reset as
        // one started from a drawing step.
        if (step != drawOnlyStepIndex && step != pressFinishStepIndex && step != afterDrawFailureStepIndex)
            return;

        finishUnlocked = false;
        suppressTutorialDuringCraftResult = false;
        craft?.SetTutorialCraftMode(true);
        craft?.SetTutorialUiLock(true);
        craft?.SetTutorialAllowFinish(false);

        if (hideDimWhileDrawing && step == drawOnlyStepIndex)
            tutorial?.SetDimVisible(false);
    }

    private void OnTutorialCraftCompletionStarted()
    {
        // With both after-draw steps set to -1, nothing is hidden and the tutorial stays on screen
        // through the result.
        if (tutorial == null || !tutorial.IsPlaying || !HasAnyAfterDrawStep())
            return;

        suppressTutorialDuringCraftResult = true;
        tutorial.HideActiveStepVisuals();
        StopAfterDrawCoroutine();
        afterDrawStepCoroutine = StartCoroutine(ShowAfterDrawStepAfterRewardDelay());
    }

    private IEnumerator ShowAfterDrawStepAfterRewardDelay()
    {
        // Falls back to 3 seconds when there is no craft system.
        float delay = craft != null ? craft.CompletionGlowDuration : 3f;
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        if (tutorial == null || !tutorial.IsPlaying)
        {
            afterDrawStepCoroutine = null;
            yield break;
        }

        int nextStep = ResolveAfterDrawStepIndex();
        pendingAfterDrawStepIndex = nextStep;
        // If the pass result resolves to a disabled success step (-1), suppression stays on until
        // a draw completion or a restart clears it.
        if (nextStep < 0)
        {
            afterDrawStepCoroutine = null;
            yield break;
        }

        suppressTutorialDuringCraftResult = false;
        tutorial.SetDimVisible(false);
        tutorial.ShowStep(nextStep);
        afterDrawStepCoroutine = null;
    }

    /// <summary>
    /// A pass gives the success step; a failure gives the failure step, or the success step when
    /// the failure step is disabled.
    /// </summary>
    private int ResolveAfterDrawStepIndex()
    {
        if (craft != null && craft.LastTutorialCraftPassed)
            return afterDrawSuccessStepIndex;

        if (afterDrawFailureStepIndex < 0)
            return afterDrawSuccessStepIndex;

        return afterDrawFailureStepIndex;
    }

    private bool HasAnyAfterDrawStep()
    {
        return afterDrawSuccessStepIndex >= 0 || afterDrawFailureStepIndex >= 0;
    }

    private bool IsAfterDrawStep(int stepIndex)
    {
        return stepIndex == afterDrawSuccessStepIndex || stepIndex == afterDrawFailureStepIndex;
    }

    /// <summary>
    /// Defaults traced: a pass marks 6, 4 and 3 done and shows Max(5, 6) + 1 = 7; a failure shows
    /// step 3 again. MarkStepCompleted ignores -1, so a disabled failure step is simply skipped.
    /// </summary>
    private void OnTutorialDrawCompleted(float accuracy, bool passed)
    {
        if (tutorial == null)
            return;

        suppressTutorialDuringCraftResult = false;
        StopAfterDrawCoroutine();
        finishUnlocked = false;
        craft?.SetTutorialUiLock(false);
        craft?.SetTutorialAllowFinish(false);
        craft?.SetTutorialCraftMode(false);
        SetRestartVisible(false);

        // Marks the after-draw step done only if it is still on screen, so the step shown below
        // does not skip marking a different step.
        if (pendingAfterDrawStepIndex >= 0 && tutorial.CurrentStepIndex == pendingAfterDrawStepIndex)
            tutorial.MarkStepCompleted(pendingAfterDrawStepIndex);

        pendingAfterDrawStepIndex = -1;
        if (!tutorial.IsPlaying)
            return;

        // Next() from the success step would show the failure step after it: a pass goes on past
        // both after-draw steps (the unshown failure step counts as done), while a failure that has
        // its own step goes back to the drawing step to try again.
        bool retry = !passed && afterDrawFailureStepIndex >= 0;
        if (!retry)
        {
            // The drawing steps are left by a jump, never by Next, so they are marked done only
            // once the scroll is claimed; until then a later auto start resumes at them.
            tutorial.MarkStepCompleted(afterDrawFailureStepIndex);
            if (pressFinishStepIndex >= 0)
                tutorial.MarkStepCompleted(pressFinishStepIndex);
            tutorial.MarkStepCompleted(drawOnlyStepIndex);
        }
        // If the step after the after-draw steps is past the end of the array, ShowStep ends the
        // tutorial without marking every step done.
        tutorial.ShowStep(retry ? drawOnlyStepIndex : Mathf.Max(afterDrawSuccessStepIndex, afterDrawFailureStepIndex) + 1);
    }

    private void StopAfterDrawCoroutine()
    {
        if (afterDrawStepCoroutine == null)
            return;

        StopCoroutine(afterDrawStepCoroutine);
        afterDrawStepCoroutine = null;
    }

    /// <summary>
    /// Also works with no tutorial playing: the drawing is restarted and ink requested even without
    /// the step jump.
    /// </summary>
    private void OnRestartDrawingClicked()
    {
        if (craft == null)
            return;

        finishUnlocked = false;
        suppressTutorialDuringCraftResult = false;
        StopAfterDrawCoroutine();

        if (tutorial != null && tutorial.IsPlaying && drawOnlyStepIndex >= 0)
        {
            craft.SetTutorialCraftMode(true);
            craft.SetTutorialUiLock(true);
            craft.SetTutorialAllowFinish(false);
            if (hideDimOnDrawStep)
                tutorial.SetDimVisible(false);
            // Showing the drawing step runs OnTutorialStepShown, which repeats the mode, ink and
            // lock setup for that step.
            tutorial.ShowStep(drawOnlyStepIndex);
        }

        if (tutorialInk != null)
            craft.EnsureTutorialInk(tutorialInk, tutorialInkCount);

        craft.RestartTutorialDrawing();
    }

    private void SetRestartVisible(bool visible)
    {
        if (restartDrawingButton != null)
            restartDrawingButton.gameObject.SetActive(visible);
    }
}

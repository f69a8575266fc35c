/*
 * Shows a sequence of tutorial steps one at a time, with an optional dim overlay that has a hole
 * over a target. currentIndex is the active step, or -1 when not playing. ShowStep activates only
 * that step, records it as started, applies its dim and raises StepShown, while Next marks the
 * current step completed before showing the following one. Completed steps are saved to
 * PlayerPrefs as a bitmask and loaded in Awake, before OnEnable can auto-start at the first
 * incomplete step. The controller also decides whether the craft-area scenes can be entered on one
 * configured day before a configured step has started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TutorialController : MonoBehaviour
{
    [SerializeField] private GameObject dimRoot;
    [SerializeField] private TutorialDimBlocker dimBlocker;
    [SerializeField] private TutorialStep[] steps;

    [Header("Запуск")]
    [SerializeField] private bool playOnEnable;
    [SerializeField] private int startStepIndex;
    [SerializeField] private bool skipCompletedStepsOnAutoStart = true;

    [Header("Прогресс")]
    [SerializeField] private string progressSaveKey = "TutorialProgress";
    [SerializeField] private bool persistProgress = true;

    [Header("Перемещение по сценам")]
    [SerializeField, Tooltip("На restrictDay до начала unlock-шага блокируются только CraftRoom, Craft и Guidebook.")]
    [FormerlySerializedAs("restrictSceneTravelUntilStepCompleted")]
    private bool restrictSceneTravelUntilStepStarted = true;
    [SerializeField]
    private CameraSceneId allowedSceneBeforeUnlock = CameraSceneId.SaleRoom;
    [SerializeField, Min(0)]
    private int sceneTravelUnlockStepIndex;
    [SerializeField, Min(0), Tooltip("Ограничение только в этот день (0 = первый игровой день).")]
    private int sceneTravelRestrictDayIndex;

    /// <summary>
    /// A completed step is always also recorded as started, since MarkStepCompleted and
    /// LoadProgress add to both sets.
    /// </summary>
    private readonly HashSet<int> completedSteps = new HashSet<int>();
    private readonly HashSet<int> startedSteps = new HashSet<int>();

    private Coroutine dimHoleCoroutine;
    private int currentIndex = -1;

    public bool IsPlaying => currentIndex >= 0;
    public int CurrentStepIndex => currentIndex;

    public event System.Action<int> StepShown;
    public event System.Action<int> StepCompleted;

    private void Awake()
    {
        LoadProgress();
    }

    private void OnEnable()
    {
        if (!playOnEnable)
            return;

        // Example: with steps 0 to 3 done and start step 0, the tutorial resumes at 4; with every
        // step done it stays stopped.
        if (skipCompletedStepsOnAutoStart && IsStepCompleted(startStepIndex))
        {
            int next = GetFirstIncompleteStepIndex();
            if (next < 0)
                return;

            StartTutorial(next);
            return;
        }

        StartTutorial(startStepIndex);
    }

    public bool IsStepCompleted(int stepIndex) => completedSteps.Contains(stepIndex);

    /// <summary>
    /// Example: restrict day 0 and unlock step 2 block Craft on day 0 until step 2 has started;
    /// other scenes and other days are never blocked.
    /// </summary>
    public bool CanTravelToScene(CameraSceneId target)
    {
        if (!restrictSceneTravelUntilStepStarted)
            return true;

        if (!IsSceneTravelRestrictedToday())
            return true;

        if (!IsCraftAreaScene(target))
            return true;

        return HasStepStarted(sceneTravelUnlockStepIndex);
    }

    private static bool IsCraftAreaScene(CameraSceneId target)
    {
        return target == CameraSceneId.CraftRoom
               || target == CameraSceneId.Craft
               || target == CameraSceneId.Guidebook;
    }

    private bool IsSceneTravelRestrictedToday()
    {
        // Without a CustomerManager, no day counts as restricted.
        if (CustomerManager.Instance == null)
            return false;

        return CustomerManager.Instance.CurrentDay == sceneTravelRestrictDayIndex;
    }

    /// <summary>
    /// A step counts as started when the index is negative, the step is completed or was shown, or
    /// a later step is on screen now.
    /// </summary>
    public bool HasStepStarted(int stepIndex)
    {
        if (stepIndex < 0)
            return true;

        if (IsStepCompleted(stepIndex))
            return true;

        if (startedSteps.Contains(stepIndex))
            return true;

        if (IsPlaying && CurrentStepIndex >= stepIndex)
            return true;

        return false;
    }

    /// <summary>
    /// Returns -1 when every step is completed or there are no steps; OnEnable then starts nothing.
    /// </summary>
    public int GetFirstIncompleteStepIndex()
    {
        if (steps == null)
            return -1;

        for (int i = 0; i < steps.Length; i++)
        {
            if (!IsStepCompleted(i))
                return i;
        }

        return -1;
    }

    /// <summary>Показывает шаг только если он ещё не выполнен.</summary>
    public bool TryShowStep(int stepIndex)
    {
        if (IsStepCompleted(stepIndex))
            return false;

        ShowStep(stepIndex);
        return true;
    }

    /// <summary>Начать с указанного шага (при повторной игре первый шаг часто уже пройден).</summary>
    public void StartTutorial(int fromStep = 0)
    {
        ShowStep(fromStep);
    }

    public void ShowStep(int index)
    {
        // With no steps at all, the tutorial ends and counts as fully done.
        if (steps == null || steps.Length == 0)
        {
            EndTutorial(markAllStepsComplete: true);
            return;
        }

        if (index < 0 || index >= steps.Length)
        {
            // An index past the end ends the tutorial without marking the rest done, so Next from
            // the last step finishes it.
            EndTutorial(markAllStepsComplete: false);
            return;
        }

        currentIndex = index;
        startedSteps.Add(index);

        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i] != null)
                steps[i].gameObject.SetActive(i == index);
        }

        TutorialStep active = steps[index];
        if (active != null)
            active.RefreshHole();
        ApplyDimForStep(active);
        StepShown?.Invoke(index);
    }

    private void ApplyDimForStep(TutorialStep active)
    {
        bool showDim = active != null && active.ShowDimOverlay;
        SetDimVisible(showDim);

        if (!showDim)
        {
            if (dimBlocker != null)
                dimBlocker.ClearHole();
            return;
        }

        ApplyDimHole(active);
    }

    /// <summary>
    /// The running hole coroutine is replaced so a step swapped out quickly cannot set its hole
    /// after the newer one.
    /// </summary>
    private void ApplyDimHole(TutorialStep active)
    {
        if (dimBlocker == null || active == null)
            return;

        if (active.Hole == null)
        {
            dimBlocker.ClearHole();
            return;
        }

        if (dimHoleCoroutine != null)
            StopCoroutine(dimHoleCoroutine);

        dimHoleCoroutine = StartCoroutine(ApplyDimHoleAfterLayout(active));
    }

    private IEnumerator ApplyDimHoleAfterLayout(TutorialStep active)
    {
        // Waits one frame and forces a canvas rebuild so the target's layout position is current;
        // a step deactivated meanwhile sets no hole.
        yield return null;
        Canvas.ForceUpdateCanvases();

        if (active == null || !active.gameObject.activeInHierarchy || active.Hole == null)
            yield break;

        dimBlocker.SetHole(active.Hole, active.GetHoleRadiusPixels());
    }

    public void Next()
    {
        if (!IsPlaying)
            return;

        // Marking first saves progress even when the following index ends the tutorial.
        MarkStepCompleted(currentIndex);
        ShowStep(currentIndex + 1);
    }

    public void SetDimVisible(bool visible)
    {
        if (dimRoot != null)
            dimRoot.SetActive(visible);
    }

    /// <summary>Скрыть окно и dim только на время показа награды; tutorial не завершается.</summary>
    public void HideActiveStepVisuals()
    {
        // currentIndex is kept, so IsPlaying stays true and ShowStep can bring a step back.
        SetDimVisible(false);

        if (steps == null)
            return;

        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i] != null)
                steps[i].gameObject.SetActive(false);
        }
    }

    public void CloseTutorial()
    {
        EndTutorial(markAllStepsComplete: false);
    }

    public void SkipTutorial()
    {
        EndTutorial(markAllStepsComplete: true);
    }

    public void EndTutorial(bool markAllStepsComplete)
    {
        if (markAllStepsComplete && steps != null)
        {
            for (int i = 0; i < steps.Length; i++)
                MarkStepCompleted(i);
        }

        currentIndex = -1;

        if (steps != null)
        {
            for (int i = 0; i < steps.Length; i++)
            {
                if (steps[i] != null)
                    steps[i].gameObject.SetActive(false);
            }
        }

        if (dimRoot != null)
            dimRoot.SetActive(false);
    }

    public void MarkStepCompleted(int stepIndex)
    {
        if (stepIndex < 0)
            return;

        // A step already completed returns here, with no save and no event.
        if (!completedSteps.Add(stepIndex))
            return;

        startedSteps.Add(stepIndex);
        SaveProgress();
        StepCompleted?.Invoke(stepIndex);
    }

    public void ResetProgress()
    {
        completedSteps.Clear();
        startedSteps.Clear();

        // The saved key is deleted even when persistProgress is off.
        if (!string.IsNullOrEmpty(progressSaveKey))
        {
            PlayerPrefs.DeleteKey(progressSaveKey);
            PlayerPrefs.Save();
        }
    }

    private void LoadProgress()
    {
        completedSteps.Clear();
        startedSteps.Clear();

        if (!persistProgress || string.IsNullOrEmpty(progressSaveKey))
            return;

        int mask = PlayerPrefs.GetInt(progressSaveKey, 0);
        // Bit i set means step i is completed, and only bits 0 to 30 are read; a mask of 5 (binary
        // 101) restores steps 0 and 2.
        for (int i = 0; i < 31; i++)
        {
            if ((mask & (1 << i)) == 0)
                continue;

            completedSteps.Add(i);
            startedSteps.Add(i);
        }
    }

    private void SaveProgress()
    {
        if (!persistProgress || string.IsNullOrEmpty(progressSaveKey))
            return;

        int mask = 0;
        foreach (int step in completedSteps)
        {
            // Uses the same layout, so steps 31 and above are never saved.
            if (step >= 0 && step < 31)
                mask |= 1 << step;
        }

        PlayerPrefs.SetInt(progressSaveKey, mask);
        PlayerPrefs.Save();
    }
}

/*
 * Runs the shop's day cycle and the queue of customers who visit during each day. On start, on a
 * debug jump and on sleep, RebuildTodaysQueue fills todaysQueue from the generation config:
 * scheduled story customers come before and after a run of generated random visitors.
 * PrepareCustomerAtIndex then sets CurrentCustomer and its visuals, and a coroutine plays arrive
 * and depart animations through CustomerVisitAnimator before the customer is handed to
 * CustomerDialogueManager. Every path shares the currentCustomer index, the single
 * visitTransitionCoroutine and the pendingDialogueForCurrentCustomer flag. A dialogue starts only
 * while the sale room is viewed; otherwise it stays pending until HandleViewChanged sees the
 * player return.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CustomerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken instance; other components reach the manager through
    /// it.
    /// </summary>
    public static CustomerManager Instance;

    public Customer CurrentCustomer { get; private set; }

    [Header("Генерация посетителей")]
    [SerializeField] private ShopVisitorGenerationConfig visitorGeneration;
    [Tooltip("-1 — без ограничения по дням.")]
    [SerializeField] private int maxExclusiveDayIndex = -1;
    /// <summary>
    /// Index into todaysQueue of the customer being served; reset to 0 whenever the queue is
    /// rebuilt for a new day.
    /// </summary>
    [SerializeField] private int currentCustomer;

    /// <summary>
    /// Внутренний индекс дня лавки с нуля (0 — первый торговый день).
    /// </summary>
    public int CurrentDay
    {
        get
        {
            // currentDay stays -1 until Start sets it to 0, so reads made before Start report day
            // 0.
            if (currentDay >= 0)
                return currentDay;
            return 0;
        }
    }

    /// <summary>
    /// День для отображения в интерфейсе — с единицы (1 — первый день торговли).
    /// </summary>
    public int DisplayDay => CurrentDay + 1;

    /// <summary>
    /// Internal zero-based day index; -1 means Start has not run yet.
    /// </summary>
    [SerializeField] private int currentDay = -1;
    private readonly List<Customer> todaysQueue = new();
    /// <summary>
    /// Dialogue frames given to random visitors today, in pick order; PickRandomDialogueFrame reads
    /// its tail to avoid repeats, and it is cleared on every day change.
    /// </summary>
    private readonly List<DialogueFrame> recentRandomDialoguePicks = new();

    /// <summary>
    /// Raised with the internal zero-based day index, not DisplayDay.
    /// </summary>
    public static event System.Action<int> OnDayChanged;
    public static event System.Action OnCustomerChanged;

    public bool HasReachedDisplayDay(int displayDay)
    {
        // displayDay is one-based: on the first day DisplayDay is 1, so HasReachedDisplayDay(1) is
        // true and HasReachedDisplayDay(2) is false.
        return DisplayDay >= displayDay;
    }

    [Header("Отображение")]
    [SerializeField] private CharacterSpritesRender spritesRender;
    [SerializeField] private GameObject standardCustomerVisualRoot;
    [SerializeField] private SpecialCharacterDisplay specialCharacterDisplay;
    [SerializeField] private CustomerVisitAnimator visitAnimator;
    [SerializeField] private TMP_Text timeText;
    [SerializeField] private CustomerDialogueManager customerDialogueManager;

    private SpecialStoryCustomer activeSpecialCustomer;
    private bool pendingDialogueForCurrentCustomer;
    private bool isVisitTransitionRunning;
    private Coroutine visitTransitionCoroutine;

    public bool IsVisitTransitionRunning => isVisitTransitionRunning;

    /// <summary>
    /// Есть ли ещё клиенты сегодня (текущий, в очереди или идёт анимация визита).
    /// </summary>
    public bool HasRemainingVisitorsToday()
    {
        // A running arrive or depart animation counts as a visitor still present, even when it is
        // the final dismissal.
        if (isVisitTransitionRunning)
            return true;

        if (todaysQueue.Count == 0)
            return false;

        // CurrentCustomer becomes null only after DismissCustomerRoutine finishes, so a last
        // customer who is still in the shop keeps this true.
        if (CurrentCustomer != null)
            return true;

        // Reached when nobody is shown; with 3 queued and currentCustomer at 2 after the
        // dismissal, this returns false.
        return currentCustomer < todaysQueue.Count - 1;
    }

    public bool CanSleepToday => !HasRemainingVisitorsToday();

    /// <summary>
    /// Вызывается после финала игры — убирает из очереди оставшихся клиентов, которых после финала пропускаем.
    /// </summary>
    public void OnEndOfGameReached()
    {
        // Only customers after the current one are removed; the customer being served stays.
        RemoveUpcomingBlockedStoryCustomers();
    }

    private void Awake()
    {
        Instance = this;

        // Falls back to a scene search when no animator is assigned in the inspector; the field
        // can still end up null, and each use checks for that.
        if (visitAnimator == null)
            visitAnimator = FindFirstObjectByType<CustomerVisitAnimator>();
    }

    private void OnEnable()
    {
        // The camera controller's Instance may not exist yet when this runs; the subscription is
        // then skipped, and Start tries again.
        SubscribeToCameraEvents();
    }

    private void OnDisable()
    {
        UnsubscribeFromCameraEvents();
    }

    private void Start()
    {
        // Repeats the OnEnable subscription in case the camera controller was not available then;
        // SubscribeToCameraEvents removes the handler before adding it, so it is attached at most
        // once.
        SubscribeToCameraEvents();

        currentDay = 0;
        currentCustomer = 0;
        recentRandomDialoguePicks.Clear();
        RebuildTodaysQueue();

        if (todaysQueue.Count > 0)
        {
            PrepareCustomerAtIndex(currentCustomer);
            // false: there is no previous customer to play a departure for before the first
            // arrival.
            TryPresentCurrentCustomer(false);
        }
        else
        {
            // An empty queue leaves nobody to present, so the view is cleared and any dialogue is
            // ended.
            CurrentCustomer = null;
            ClearCharacterView();
            EndActiveDialogue();
        }

        UpdateDayUiText();
        // Fired after the queue is built, so listeners already see the new day's customers.
        OnDayChanged?.Invoke(CurrentDay);
    }

    private void SubscribeToCameraEvents()
    {
        if (CameraSceneController.Instance == null)
            return;

        // Removing first keeps the handler attached once, even though both OnEnable and Start call
        // this.
        CameraSceneController.Instance.OnViewChanged -= HandleViewChanged;
        CameraSceneController.Instance.OnViewChanged += HandleViewChanged;
    }

    private void UnsubscribeFromCameraEvents()
    {
        if (CameraSceneController.Instance == null)
            return;

        CameraSceneController.Instance.OnViewChanged -= HandleViewChanged;
    }

    public void TrySleep()
    {
        if (HasRemainingVisitorsToday())
        {
            // Sleep is refused while anyone remains (see HasRemainingVisitorsToday), and the
            // player is told why.
            LevelController.Instance?.ShowSleepBlockedMessage();
            return;
        }

        // This can still do nothing when the config is missing or the day limit is reached.
        AdvanceToNextShopDay();
    }

    /// <summary>
    /// Отладка: перейти к внутреннему индексу дня лавки (0 — первый торговый день на сцене).
    /// Очередь клиентов пересобирается так же, как при смене дня через сон.
    /// </summary>
    /// <param name="targetDayIndex">Индекс дня, совпадает с внутренним <see cref="CurrentDay"/>, не с номером дня на сцене.</param>
    public void DebugJumpToDay(int targetDayIndex)
    {
        if (targetDayIndex < 0)
            return;

        if (maxExclusiveDayIndex >= 0 && targetDayIndex >= maxExclusiveDayIndex)
        {
            Debug.LogWarning(
                $"CustomerManager: DebugJumpToDay({targetDayIndex}) — день за пределами maxExclusiveDayIndex ({maxExclusiveDayIndex}).",
                this);
            return;
        }

        // Jumping to the current day is ignored, so the queue is not regenerated.
        if (CurrentDay == targetDayIndex)
            return;

        // The running animation coroutine is stopped before any state changes, so it cannot resume
        // later and overwrite currentCustomer or CurrentCustomer for the new day.
        StopVisitTransition();
        EndActiveDialogue();

        currentDay = targetDayIndex;
        currentCustomer = 0;
        recentRandomDialoguePicks.Clear();
        // RebuildTodaysQueue reads CurrentDay, so currentDay must be set first.
        RebuildTodaysQueue();

        if (todaysQueue.Count > 0)
        {
            PrepareCustomerAtIndex(currentCustomer);
            TryPresentCurrentCustomer(false);
        }
        else
        {
            CurrentCustomer = null;
            ClearCharacterView();
            EndActiveDialogue();
            NotifyCustomerChanged();
        }

        UpdateDayUiText();
        OnDayChanged?.Invoke(CurrentDay);

        // Other systems learn of the jump only after the manager's own state and OnDayChanged have
        // been updated.
        AdventureManager.Instance?.PrepareEventsForDebugDayJump(targetDayIndex);
    }

    private void AdvanceToNextShopDay()
    {
        // The day stays unchanged when the config is missing or the next index would reach
        // maxExclusiveDayIndex.
        if (!CanAdvanceToNextShopDay())
            return;

        StopVisitTransition();
        EndActiveDialogue();

        currentDay++;
        currentCustomer = 0;
        recentRandomDialoguePicks.Clear();
        RebuildTodaysQueue();

        if (todaysQueue.Count > 0)
        {
            PrepareCustomerAtIndex(currentCustomer);
            TryPresentCurrentCustomer(false);
        }
        else
        {
            CurrentCustomer = null;
            ClearCharacterView();
            EndActiveDialogue();
            NotifyCustomerChanged();
        }

        // Called once the new queue is ready, before the day text and OnDayChanged are updated.
        LevelController.Instance.NextDay();
        UpdateDayUiText();
        OnDayChanged?.Invoke(CurrentDay);
    }
    
    private void NotifyCustomerChanged()
    {
        OnCustomerChanged?.Invoke();
    }

    private void UpdateDayUiText()
    {
        if (timeText != null)
            timeText.text = DisplayDay.ToString();
    }

    public void NextCustomer()
    {
        // Ignored while an arrive or depart animation runs, so repeated calls cannot skip
        // customers.
        if (isVisitTransitionRunning)
            return;

        EndActiveDialogue();

        // With 3 queued: at index 0 or 1 the next customer is brought in; at index 2 the last
        // customer is dismissed and the index stays at 2.
        if (currentCustomer < todaysQueue.Count - 1)
        {
            StopVisitTransition();
            // The coroutine first lets the current customer depart, then moves the index and
            // brings in the next one.
            visitTransitionCoroutine = StartCoroutine(AdvanceToCustomerRoutine(currentCustomer + 1));
        }
        else
        {
            TryDismissCurrentCustomer();
        }
    }

    /// <summary>
    /// Когда игрок переходит в торговый зал, показываем текущего клиента,
    /// если его диалог ещё ожидает запуска и другой диалог не идёт.
    /// </summary>
    private void HandleViewChanged(CameraSceneId view)
    {
        if (view != CameraSceneId.SaleRoom)
            return;

        if (isVisitTransitionRunning)
            return;

        if (customerDialogueManager != null && customerDialogueManager.HasDialogueInProgress)
            return;

        // Only a customer whose dialogue was deferred is presented again; false means no departure
        // animation plays first.
        if (CurrentCustomer != null && pendingDialogueForCurrentCustomer)
            TryPresentCurrentCustomer(false);
    }

    private bool IsViewingSaleRoom()
    {
        return CameraSceneController.Instance != null
            && CameraSceneController.Instance.IsViewingSaleRoom;
    }

    private bool ShouldPlayVisitAnimations()
    {
        // Animations play only while the player sees the sale room; otherwise transitions happen
        // without waiting.
        return IsViewingSaleRoom()
            && visitAnimator != null
            && visitAnimator.HasActiveAnimator;
    }

    private void TryPresentCurrentCustomer(bool playDeparture)
    {
        if (CurrentCustomer == null)
            return;

        // Only one transition coroutine runs at a time; starting a new one cancels the previous
        // one.
        StopVisitTransition();
        visitTransitionCoroutine = StartCoroutine(PresentCustomerRoutine(playDeparture));
    }

    private void TryDismissCurrentCustomer()
    {
        if (CurrentCustomer == null)
        {
            // With nobody to dismiss, the view is still reset.
            ClearCharacterView();
            return;
        }

        StopVisitTransition();
        visitTransitionCoroutine = StartCoroutine(DismissCustomerRoutine());
    }

    private IEnumerator PresentCustomerRoutine(bool playDeparture)
    {
        isVisitTransitionRunning = true;
        // Cleared here and set again on each early exit, so a deferred presentation leaves the
        // flag true for HandleViewChanged.
        pendingDialogueForCurrentCustomer = false;

        // While the player is not in the sale room, the animations are skipped and the
        // presentation waits for HandleViewChanged.
        if (!IsViewingSaleRoom())
        {
            pendingDialogueForCurrentCustomer = true;
            isVisitTransitionRunning = false;
            visitTransitionCoroutine = null;
            yield break;
        }

        if (playDeparture && ShouldPlayVisitAnimations())
            yield return visitAnimator.PlayDepart();

        if (ShouldPlayVisitAnimations())
            yield return visitAnimator.PlayArrive();

        // Checked again because the view can change while the arrive animation plays.
        if (!IsViewingSaleRoom())
        {
            pendingDialogueForCurrentCustomer = true;
            isVisitTransitionRunning = false;
            visitTransitionCoroutine = null;
            yield break;
        }

        StartDialogueForCurrentCustomer();
        isVisitTransitionRunning = false;
        visitTransitionCoroutine = null;
    }

    private IEnumerator AdvanceToCustomerRoutine(int nextIndex)
    {
        isVisitTransitionRunning = true;
        pendingDialogueForCurrentCustomer = false;

        // IsViewingSaleRoom is also part of ShouldPlayVisitAnimations; a null CurrentCustomer
        // means there is nobody to walk out.
        if (IsViewingSaleRoom() && ShouldPlayVisitAnimations() && CurrentCustomer != null)
            yield return visitAnimator.PlayDepart();

        // The index moves only after the departure, so stopping the coroutine mid-departure leaves
        // the previous customer current.
        currentCustomer = nextIndex;
        // Visuals are swapped and OnCustomerChanged is raised before the arrive animation starts.
        PrepareCustomerAtIndex(currentCustomer);

        if (ShouldPlayVisitAnimations())
            yield return visitAnimator.PlayArrive();

        // Checked after the arrival, since the player may have left the room during it.
        if (!IsViewingSaleRoom())
        {
            pendingDialogueForCurrentCustomer = true;
            isVisitTransitionRunning = false;
            visitTransitionCoroutine = null;
            yield break;
        }

        StartDialogueForCurrentCustomer();
        isVisitTransitionRunning = false;
        visitTransitionCoroutine = null;
    }

    private IEnumerator DismissCustomerRoutine()
    {
        isVisitTransitionRunning = true;
        pendingDialogueForCurrentCustomer = false;

        if (ShouldPlayVisitAnimations())
            yield return visitAnimator.PlayDepart();

        // The index stays on the last customer; HasRemainingVisitorsToday then returns false
        // because currentCustomer equals Count - 1.
        CurrentCustomer = null;
        ClearCharacterView();
        NotifyCustomerChanged();
        isVisitTransitionRunning = false;
        visitTransitionCoroutine = null;
    }

    private void StopVisitTransition()
    {
        if (visitTransitionCoroutine != null)
        {
            StopCoroutine(visitTransitionCoroutine);
            visitTransitionCoroutine = null;
        }

        // Reset even when no coroutine is stored, since a stopped coroutine can no longer clear
        // the flag itself.
        isVisitTransitionRunning = false;
    }

    private void EndActiveDialogue()
    {
        if (customerDialogueManager != null)
            customerDialogueManager.EndDialogue();
    }

    private void StartDialogueForCurrentCustomer()
    {
        // Cleared first so HandleViewChanged does not start the same dialogue again.
        pendingDialogueForCurrentCustomer = false;

        if (CurrentCustomer == null || customerDialogueManager == null)
            return;

        // Cases are tested top to bottom and the first matching type wins; a customer of any other
        // type gets no dialogue.
        switch (CurrentCustomer)
        {
            case SpecialStoryCustomer specialStoryCustomer:
                customerDialogueManager.StartDialog(specialStoryCustomer.StartDialogueFrame, specialStoryCustomer);
                break;
            case StoryCustomer storyCustomer:
                customerDialogueManager.StartDialog(storyCustomer.DialogueFrame, storyCustomer);
                break;
            case RuntimeRandomCustomer runtimeRandomCustomer:
                customerDialogueManager.StartDialog(runtimeRandomCustomer.DialogueFrame, runtimeRandomCustomer);
                break;
        }
    }

    private void PrepareCustomerAtIndex(int index)
    {
        // An out-of-range index leaves CurrentCustomer and the visuals unchanged.
        if (index < 0 || index >= todaysQueue.Count)
        {
            Debug.LogWarning($"CustomerManager: индекс клиента вне очереди: {index}", this);
            return;
        }

        CurrentCustomer = todaysQueue[index];
        // Stays pending until a dialogue actually starts.
        pendingDialogueForCurrentCustomer = true;
        NotifyCustomerChanged();

        switch (CurrentCustomer)
        {
            case SpecialStoryCustomer specialStoryCustomer:
                PrepareSpecialStoryCustomer(specialStoryCustomer);
                break;
            case StoryCustomer storyCustomer:
                PrepareStoryCustomer(storyCustomer);
                break;
            case RuntimeRandomCustomer runtimeRandomCustomer:
                PrepareRuntimeRandomCustomer(runtimeRandomCustomer);
                break;
            default:
                Debug.LogWarning(
                    $"CustomerManager: неподдерживаемый клиент «{CurrentCustomer?.name ?? "null"}».",
                    this);
                break;
        }
    }

    private bool CanAdvanceToNextShopDay()
    {
        if (visitorGeneration == null)
            return false;

        if (maxExclusiveDayIndex >= 0 && currentDay + 1 >= maxExclusiveDayIndex)
            return false;

        return true;
    }

    private void RebuildTodaysQueue()
    {
        // Random visitors are objects created for the day and are destroyed before the list is
        // cleared; other customers are only removed from the list.
        DisposeRuntimeInstances(todaysQueue);
        todaysQueue.Clear();

        if (visitorGeneration == null)
        {
            Debug.LogWarning("CustomerManager: не задан Shop Visitor Generation.", this);
            return;
        }

        int day = CurrentDay;
        // Today's entries that have a customer set; the null-conditional leaves scheduled null
        // when the config has no list.
        var scheduled = visitorGeneration.ScheduledStoryCustomers
            ?.Where(s => s.Customer != null && s.DayIndex == day)
            .ToList();

        if (scheduled is { Count: > 0 })
        {
            // Queue order: scheduled customers without VisitAfterRandomVisitors, sorted by
            // QueuePriority and then by name; then the random visitors; then the remaining
            // scheduled ones, sorted the same way. For example, priorities 2 and 1 arrive as 1
            // then 2.
            foreach (ScheduledStoryCustomerEntry e in scheduled
                         .Where(s => !s.VisitAfterRandomVisitors)
                         .OrderBy(s => s.QueuePriority)
                         .ThenBy(s => s.Customer.name))
            {
                // After the game's end, scheduled customers flagged SkipAfterEndOfGame are left
                // out.
                if (!ShouldSkipScheduledCustomer(e.Customer))
                    todaysQueue.Add(e.Customer);
            }
        }

        int randomCount = ComputeRandomVisitorCount();
        // Fewer than randomCount visitors can be added, because AppendOneRandomCustomer adds
        // nothing when the template or a dialogue frame is missing.
        for (int i = 0; i < randomCount; i++)
            AppendOneRandomCustomer();

        if (scheduled is { Count: > 0 })
        {
            foreach (ScheduledStoryCustomerEntry e in scheduled
                         .Where(s => s.VisitAfterRandomVisitors)
                         .OrderBy(s => s.QueuePriority)
                         .ThenBy(s => s.Customer.name))
            {
                if (!ShouldSkipScheduledCustomer(e.Customer))
                    todaysQueue.Add(e.Customer);
            }
        }
    }

    private int ComputeRandomVisitorCount()
    {
        // Quest-only days get no random visitors.
        if (visitorGeneration.IsQuestOnlyDay(CurrentDay))
            return 0;

        int globalReputation = CurrencyManager.Instance != null
            ? CurrencyManager.Instance.GlobalReputation
            : 0;
        int bracket = visitorGeneration.ReputationBracketSize;
        // Integer division: with a bracket of 10 and 2 extra visitors per bracket, reputation 25
        // gives 2 * 2 = 4; negative reputation is clamped to 0.
        int reputationBonus = Mathf.Max(0, globalReputation / bracket)
                              * visitorGeneration.ExtraVisitorsPerReputationBracket;

        // Доп. посетители по номеру внутреннего дня.
        int dayStepBonus = 0;
        int everyN = visitorGeneration.ExtraVisitorsEveryNDays;
        if (everyN > 0)
            dayStepBonus = (CurrentDay / everyN) * visitorGeneration.BonusVisitorsPerInterval;

        // The parts are summed and then clamped at 0, so a negative base cannot yield a negative
        // count.
        return Mathf.Max(0, visitorGeneration.BaseRandomVisitors + reputationBonus + dayStepBonus);
    }

    private void AppendOneRandomCustomer()
    {
        RandomCustomer template = visitorGeneration.RandomVisitorTemplate;
        if (template == null)
        {
            Debug.LogWarning("CustomerManager: не задан Random Visitor Template.", this);
            return;
        }

        RuntimeRandomCustomer instance = InstantiateRandomVisitor(template);
        if (instance != null)
            todaysQueue.Add(instance);
    }

    private RuntimeRandomCustomer InstantiateRandomVisitor(RandomCustomer template)
    {
        DialogueFrameSet templateFrames = template.DialogueFrameSet;
        // A configured phase that covers the day overrides the template's own frame set.
        DialogueFrameSet setForDay = ResolveDialogueFrameSetForDay(CurrentDay, templateFrames);
        DialogueFrame frame = PickRandomDialogueFrame(setForDay);
        if (frame == null)
            return null;

        // Appearance is rolled for each visitor; the frame is chosen first, so no appearance is
        // generated when no frame is found.
        CharacterSprites sprites = template.GenerateRandomAppearance();
        return RuntimeRandomCustomer.Create(template.Name, sprites, frame);
    }

    private DialogueFrameSet ResolveDialogueFrameSetForDay(int day, DialogueFrameSet templateFallback)
    {
        IReadOnlyList<DialogueFrameSetPhase> phases = visitorGeneration.DialogueFrameSetPhases;
        if (phases == null)
            return templateFallback;

        // Phases are checked in list order, and the first whose inclusive range holds the day
        // wins: with phases 0–4 and 3–9, day 3 uses the first.
        foreach (DialogueFrameSetPhase phase in phases)
        {
            if (phase == null || phase.FrameSet == null)
                continue;

            if (day >= phase.MinDayInclusive && day <= phase.MaxDayInclusive)
                return phase.FrameSet;
        }

        return templateFallback;
    }

    private DialogueFrame PickRandomDialogueFrame(DialogueFrameSet set)
    {
        if (set == null || set.DialogueFrames == null || set.DialogueFrames.Count == 0)
        {
            Debug.LogWarning("CustomerManager: пустой DialogueFrameSet для рандомного клиента.", this);
            return null;
        }

        IReadOnlyList<DialogueFrame> frames = set.DialogueFrames;
        // How many of the latest picks are excluded; a negative config value counts as 0.
        int cooldown = Mathf.Max(0, visitorGeneration.RandomDialogRecentCooldown);

        if (cooldown == 0)
        {
            // With no cooldown, the pick is uniform over all frames, and it is still recorded in
            // the history.
            DialogueFrame direct = frames[Random.Range(0, frames.Count)];
            recentRandomDialoguePicks.Add(direct);
            return direct;
        }

        // With cooldown 2 and picks A, B, C, the window holds B and C, so only other frames are
        // candidates.
        int windowStart = Mathf.Max(0, recentRandomDialoguePicks.Count - cooldown);
        HashSet<DialogueFrame> recentSet = new HashSet<DialogueFrame>();
        for (int i = windowStart; i < recentRandomDialoguePicks.Count; i++)
        {
            DialogueFrame p = recentRandomDialoguePicks[i];
            if (p != null)
                recentSet.Add(p);
        }

        var candidates = new List<DialogueFrame>();
        foreach (DialogueFrame fr in frames)
        {
            if (fr != null && !recentSet.Contains(fr))
                candidates.Add(fr);
        }

        // If every frame is recent, for example a set of two frames with cooldown 3, repeats are
        // allowed and all non-null frames become candidates again.
        if (candidates.Count == 0)
        {
            candidates.AddRange(frames.Where(x => x != null));
            // A set holding only nulls yields no frame, so the random visitor is not added.
            if (candidates.Count == 0)
                return null;
        }

        DialogueFrame picked = candidates[Random.Range(0, candidates.Count)];
        recentRandomDialoguePicks.Add(picked);
        return picked;
    }

    private static void DisposeRuntimeInstances(List<Customer> list)
    {
        if (list == null)
            return;

        foreach (Customer c in list)
        {
            // Only random visitors created at runtime are destroyed.
            if (c != null && c is RuntimeRandomCustomer runtime)
                Object.Destroy(runtime);
        }
    }

    public void NotifyDialogueFrameChanged(DialogueFrame frame)
    {
        // Only special story customers change appearance per frame; for other customers
        // activeSpecialCustomer is null and this returns.
        if (activeSpecialCustomer == null || frame == null || specialCharacterDisplay == null)
            return;

        specialCharacterDisplay.Apply(activeSpecialCustomer.ResolveAppearance(frame));
    }

    private void PrepareSpecialStoryCustomer(SpecialStoryCustomer specialCustomer)
    {
        // Set before ShowSpecialCharacterVisual, which leaves it untouched, so
        // NotifyDialogueFrameChanged can use it for the start frame.
        activeSpecialCustomer = specialCustomer;
        ShowSpecialCharacterVisual();

        // Without a start frame, ResolveAppearance is given null.
        DialogueFrame startFrame = specialCustomer.StartDialogueFrame;
        if (startFrame != null)
            NotifyDialogueFrameChanged(startFrame);
        else
            specialCharacterDisplay.Apply(specialCustomer.ResolveAppearance(null));
    }

    private void PrepareStoryCustomer(StoryCustomer storyCustomer)
    {
        ShowStandardCharacterVisual();
        ApplyCharacterSprites(storyCustomer.CharacterSprites);
    }

    private void PrepareRuntimeRandomCustomer(RuntimeRandomCustomer runtimeRandomCustomer)
    {
        ShowStandardCharacterVisual();
        ApplyCharacterSprites(runtimeRandomCustomer.CharacterSprites);
    }

    private void ShowSpecialCharacterVisual()
    {
        if (visitAnimator != null)
            visitAnimator.SetUseSpecialAnimator(true);

        if (standardCustomerVisualRoot != null)
            standardCustomerVisualRoot.SetActive(false);

        if (specialCharacterDisplay != null)
            specialCharacterDisplay.Show();
    }

    private void ShowStandardCharacterVisual()
    {
        // Switching to the standard view stops the frame-driven appearance changes of a special
        // customer.
        activeSpecialCustomer = null;

        if (visitAnimator != null)
            visitAnimator.SetUseSpecialAnimator(false);

        if (specialCharacterDisplay != null)
        {
            specialCharacterDisplay.Hide();
            specialCharacterDisplay.Clear();
        }

        if (standardCustomerVisualRoot != null)
            standardCustomerVisualRoot.SetActive(true);
    }

    private void ApplyCharacterSprites(CharacterSprites sprites)
    {
        // A story or random customer with no sprites is shown as an empty standard view.
        if (sprites == null)
        {
            ClearCharacterView();
            return;
        }

        SetRenderer(spritesRender.Body, sprites.Body, sprites.BodyColor);
        SetRenderer(spritesRender.Arm, sprites.Arm, sprites.ArmColor);
        SetRenderer(spritesRender.Clothes, sprites.Clothes, sprites.ClothesColor);
        SetRenderer(spritesRender.ArmCloth, sprites.ArmCloth, sprites.ArmClothColor);
        SetRenderer(spritesRender.Accessory, sprites.Accessory, sprites.AccessoryColor);
        SetRenderer(spritesRender.Legs, sprites.Legs, sprites.LegsColor);
        SetRenderer(spritesRender.Eyes, sprites.Eyes, sprites.EyesColor);
        SetRenderer(spritesRender.PupilsLeft, sprites.PupilsLeft, sprites.PupilsLeftColor);
        SetRenderer(spritesRender.PupilsRight, sprites.PupilsRight, sprites.PupilsRightColor);
    }

    private void ClearCharacterView()
    {
        // Also switches to the standard view and clears activeSpecialCustomer, then blanks every
        // renderer with a white tint.
        ShowStandardCharacterVisual();
        SetRenderer(spritesRender.Body, null, Color.white);
        SetRenderer(spritesRender.Arm, null, Color.white);
        SetRenderer(spritesRender.Clothes, null, Color.white);
        SetRenderer(spritesRender.ArmCloth, null, Color.white);
        SetRenderer(spritesRender.Accessory, null, Color.white);
        SetRenderer(spritesRender.Legs, null, Color.white);
        SetRenderer(spritesRender.Eyes, null, Color.white);
        SetRenderer(spritesRender.PupilsLeft, null, Color.white);
        SetRenderer(spritesRender.PupilsRight, null, Color.white);
    }

    private static void SetRenderer(SpriteRenderer renderer, Sprite sprite, Color color)
    {
        // Renderers left unassigned in the CharacterSpritesRender are skipped.
        if (renderer == null)
            return;

        renderer.sprite = sprite;
        renderer.color = color;
    }

    private static bool ShouldSkipScheduledCustomer(Customer customer)
    {
        // Applies only after the game's end; customers without SkipAfterEndOfGame are kept.
        return EndOfGameState.IsReached
               && customer != null
               && customer.SkipAfterEndOfGame;
    }

    private void RemoveUpcomingBlockedStoryCustomers()
    {
        // Nothing follows the current customer: with 3 queued and index 2, there is no work.
        if (todaysQueue.Count <= currentCustomer + 1)
            return;

        // Walks backwards so RemoveAt does not shift indices still to be checked, and stops above
        // currentCustomer so that index still points at the same customer.
        for (int i = todaysQueue.Count - 1; i > currentCustomer; i--)
        {
            if (!ShouldSkipScheduledCustomer(todaysQueue[i]))
                continue;

            // Removed random visitors are destroyed, as in DisposeRuntimeInstances.
            if (todaysQueue[i] is RuntimeRandomCustomer runtime)
                Object.Destroy(runtime);

            todaysQueue.RemoveAt(i);
        }
    }
}

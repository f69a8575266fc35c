/*
 * Runs the daily exploration flow: EventManager generates a queue of GameEvents for each shop day,
 * and they play one at a time through DialogueWindowRuntime. A hub dialogue runs between events, a
 * day-exhausted dialogue runs once the queue is empty, and a repeat-entry dialogue runs if the
 * player comes back the same day after leaving. As the IDialogueFlow for these dialogues,
 * NextFrame handles special frame types (encounter triggers, jumps, continue, exits, rewards) and
 * passes all other frames back to the runtime. OnDialogueFinished moves to the next step according
 * to dialogueMode. Encounters replace the event panel with an encounter panel, judge dropped
 * scrolls or resources against requirements, and hand off to success or failure events.
 * ExitExploration resets this state, marks the day closed and moves the camera.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventureManager : MonoBehaviour, IDialogueFlow
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance and cleared in OnDestroy only if it
    /// still points to this one.
    /// </summary>
    public static AdventureManager Instance { get; private set; }

    [Header("Event System")]
    [SerializeField] private EventManager eventManager;
    /// <summary>
    /// Shop day for which currentEvents was last generated. It starts at -1 so the first
    /// preparation always generates.
    /// </summary>
    [SerializeField] private int preparedDay = -1;

    [Header("Dialogue")]
    [SerializeField] private DialogueWindowRuntime dialogueRuntime;
    [Tooltip("Hub GameEvent between main events: uses its DialogueFrame and Event Sprite Set (optional). Not passed to CompleteEvent.")]
    [SerializeField] private GameEvent betweenEventsEvent;
    [Tooltip("Shown when the day's event queue is empty (after the last main event, or after hub Continue with nothing left). Not passed to CompleteEvent.")]
    [SerializeField] private GameEvent dayExhaustedEvent;
    [Tooltip("Shown when entering exploration again the same day after already leaving once. Not passed to CompleteEvent.")]
    [SerializeField] private GameEvent repeatEntrySameDayEvent;

    [Header("Exploration Panels")]
    [SerializeField] private GameObject eventPanelRoot;
    [SerializeField] private GameObject encounterPanelRoot;
    [SerializeField] private ExplorationAppearanceView explorationAppearance;
    [SerializeField] private GameObject encounterInventoryRoot;
    [SerializeField] private Button escapeButton;

    [Header("Encounter Inventory")]
    [SerializeField] private GameObject adventureInventoryWindowPrefab;
    [SerializeField] private AdventureEncounterInventoryUI encounterInventoryUi;
    [SerializeField] private Collider2D encounterScrollDragClampBounds;
    [SerializeField] private AdventureEncounterDropZone encounterDropZone;

    [Header("Exit")]
    [SerializeField] private CameraSceneId exitScene;
    [SerializeField] private CameraSceneId defeatScene;

    [Header("UI")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text reputationText;
    [SerializeField] private TMP_Text dayText;
    /// <summary>
    /// Each format is passed to string.Format with the value as {0}. A format without {0} shows no
    /// number, and unbalanced braces throw FormatException.
    /// </summary>
    [SerializeField] private string moneyTextFormat = "Деньги: {0}";
    [SerializeField] private string reputationTextFormat = "Репутация: {0}";
    [SerializeField] private string dayTextFormat = "День: {0}";

    /// <summary>
    /// Today's remaining main events in play order. ShowNextMainEvent dequeues from it,
    /// RemoveQueuedEvent drops jump targets from it, and ExitExploration empties it.
    /// </summary>
    private readonly Queue<GameEvent> currentEvents = new Queue<GameEvent>();
    /// <summary>
    /// Caches the character resolved for each sprite set during a chain session, so a
    /// random-character set keeps the same look across a chain's events. It is cleared when a
    /// session begins or ends.
    /// </summary>
    private readonly Dictionary<EventSpriteSet, CharacterSprites> chainAppearanceBySpriteSet = new Dictionary<EventSpriteSet, CharacterSprites>();
    /// <summary>
    /// True only when the main event that opened the current session belongs to a chain, as
    /// reported by EventManager.TryGetChainForEvent.
    /// </summary>
    private bool chainAppearanceActive;
    /// <summary>
    /// Last sprite set applied to the event view. RefreshActiveEventAppearance re-applies it after
    /// an encounter closes.
    /// </summary>
    private EventSpriteSet activeEventSpriteSet;
    /// <summary>
    /// Set only by StartEventDialogue. It is passed to EventManager.CompleteEvent only while
    /// dialogueMode is Event, and then cleared.
    /// </summary>
    private GameEvent activeEvent;
    private AdventureEncounter activeEncounter;
    private ExplorationDialogueMode dialogueMode;
    /// <summary>
    /// Raised by SubscribeToDialogue and cleared by UnsubscribeFromDialogue. OnDialogueFinished
    /// ignores any notification that arrives while it is false.
    /// </summary>
    private bool awaitingDialogueFinished;
    private bool explorationActive;
    /// <summary>
    /// Set by ExitExploration and cleared only by PrepareEventsForNewDay. While it is set,
    /// StartExploration plays the repeat-entry dialogue or refuses to start.
    /// </summary>
    private bool explorationClosedForCurrentDay;
    /// <summary>
    /// Set to true whenever a scroll or resource is registered for the event dialogue. No code here
    /// resets it to false.
    /// </summary>
    public bool CanSell { get; set; }

    /// <summary>
    /// True only for a main or handoff event dialogue with no encounter open. Hub, day-exhausted
    /// and repeat-entry dialogues do not count, so the TryRegister methods reject drops during
    /// them.
    /// </summary>
    public bool IsEventDialogueActive =>
        explorationActive &&
        dialogueMode == ExplorationDialogueMode.Event &&
        activeEncounter == null;

    /// <summary>
    /// Null when no dialogue runtime is assigned.
    /// </summary>
    public WorldScroll2D CurrentSellScroll =>
        dialogueRuntime != null ? dialogueRuntime.CurrentSellScroll : null;

    /// <summary>Clamp for encounter forest-panel scroll reset on disable.</summary>
    public Collider2D EncounterScrollDragClampBounds => encounterScrollDragClampBounds;

    /// <summary>
    /// Drop zone for pointer-up hit checks. Resolved from the encounter panel in Awake if not assigned in the Inspector.
    /// </summary>
    public AdventureEncounterDropZone EncounterDropZone => encounterDropZone;

    /// <summary>
    /// activeInHierarchy also requires every parent to be active, not just the root itself.
    /// </summary>
    public bool IsEncounterInventoryActive()
    {
        return activeEncounter != null && encounterInventoryRoot != null && encounterInventoryRoot.activeInHierarchy;
    }

    public bool IsEncounterPanelOpen => encounterPanelRoot != null && encounterPanelRoot.activeInHierarchy;

    /// <summary>
    /// True while the player may drag a scroll from storage onto exploration UI (event dialogue or forest encounter panel).
    /// </summary>
    public bool ShouldReturnItemToInventoryOnMissedDrop() =>
        IsEncounterInventoryActive() || IsEventDialogueActive;

    public bool IsExplorationActive => explorationActive;

    public AdventureEncounter ActiveEncounter => activeEncounter;

    /// <summary>
    /// True when the requirement array has at least one non-null entry. For example, {null, r}
    /// gives true, while a null encounter, a null array or an all-null array gives false.
    /// </summary>
    public static bool HasResourceSuccessRequirements(AdventureEncounter encounter)
    {
        if (encounter?.ResourceSuccessRequirements == null) return false;
        foreach (ResourceRequirement requirement in encounter.ResourceSuccessRequirements)
        {
            if (requirement != null) return true;
        }

        return false;
    }

    /// <summary>
    /// Removing the listener before adding it keeps at most one runtime registration of this
    /// handler. ShowEventPanel runs last so the scene starts with the event panel visible and both
    /// encounter roots hidden.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (escapeButton != null)
        {
            escapeButton.onClick.RemoveListener(OnEscapePressed);
            escapeButton.onClick.AddListener(OnEscapePressed);
        }

        EnsureEncounterInventoryUi();
        ResolveEncounterDropZone();

        ShowEventPanel();
    }

    /// <summary>
    /// GetComponentInChildren with true also searches inactive children. This matters because
    /// ShowEventPanel keeps the encounter panel hidden outside encounters.
    /// </summary>
    private void ResolveEncounterDropZone()
    {
        if (encounterDropZone != null)
        {
            return;
        }

        if (encounterPanelRoot != null)
        {
            encounterDropZone = encounterPanelRoot.GetComponentInChildren<AdventureEncounterDropZone>(true);
        }
    }

    /// <summary>Handles a scroll or resource dropped onto the adventure zone.</summary>
    public bool TryHandleDropOnZone(Scroll scrollData, Resource resourceData, GameObject itemObject)
    {
        if (itemObject == null) return false;

        if (activeEncounter != null && IsEncounterPanelOpen)
        {
            if (scrollData != null)
            {
                HandleEncounterScrollDrop(scrollData, itemObject);
                return true;
            }

            if (resourceData != null)
            {
                HandleEncounterResourceDrop(resourceData, itemObject);
                return true;
            }

            return false;
        }

        if (scrollData != null && TryRegisterEventDialogueScroll(scrollData, itemObject)) return true;
        if (resourceData != null && TryRegisterEventDialogueResource(resourceData, itemObject)) return true;

        return false;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Paired with OnDisable. If CurrencyManager has no instance at this moment, money and
    /// reputation changes are not received until the next enable. Because OnDisable also drops the
    /// dialogue subscription, a dialogue that finishes while this is disabled does not advance the
    /// flow.
    /// </summary>
    private void OnEnable()
    {
        SubscribeCurrencyEvents();
        CustomerManager.OnDayChanged += OnShopDayChanged;
        RefreshDisplay();
        SetDay();
    }

    private void OnDisable()
    {
        UnsubscribeCurrencyEvents();
        CustomerManager.OnDayChanged -= OnShopDayChanged;
        UnsubscribeFromDialogue();
    }

    /// <summary>
    /// The day argument is discarded; SetDay reads DisplayDay from CustomerManager itself.
    /// </summary>
    private void OnShopDayChanged(int _) => SetDay();

    /// <summary>
    /// Skips regeneration only when this day is already prepared and events remain. If the same
    /// day's queue is empty, for example after ExitExploration cleared it, this call generates
    /// again and clears the closed flag.
    /// </summary>
    public void PrepareEventsForNewDay()
    {
        if (eventManager == null)
        {
            Debug.LogWarning("AdventureManager: assign EventManager.", this);
            return;
        }

        if (CustomerManager.Instance == null)
        {
            Debug.LogWarning("AdventureManager: CustomerManager.Instance is missing.", this);
            return;
        }

        int currentDay = CustomerManager.Instance.CurrentDay;
        if (preparedDay == currentDay && currentEvents.Count > 0)
        {
            return;
        }

        // All session state is reset before generating, so an encounter, dialogue subscription or
        // chain cache from the previous day cannot carry into the new queue.
        explorationClosedForCurrentDay = false;
        explorationActive = false;
        activeEvent = null;
        activeEncounter = null;
        EndChainAppearanceSession();
        dialogueMode = ExplorationDialogueMode.None;
        UnsubscribeFromDialogue();

        currentEvents.Clear();
        // Null events from the generator are dropped and the order of the rest is kept.
        foreach (GameEvent gameEvent in eventManager.GenerateEventsForToday())
        {
            if (gameEvent != null)
            {
                currentEvents.Enqueue(gameEvent);
            }
        }

        preparedDay = currentDay;
        SetDay();
    }

    /// <summary>
    /// Re-rolls today's main events when debugging jumps to a shop day index (needed for pools like year-replayable events).
    /// </summary>
    public void PrepareEventsForDebugDayJump(int shopDayIndex)
    {
        preparedDay = -1;
        PrepareEventsForNewDay();
    }

    /// <summary>
    /// Returns true when a dialogue was started. It returns false when no runtime is assigned, when
    /// the day is closed and no repeat-entry dialogue is set, or when there are no events to play.
    /// </summary>
    public bool StartExploration()
    {
        if (dialogueRuntime == null)
        {
            Debug.LogWarning("AdventureManager: assign DialogueWindowRuntime.", this);
            return false;
        }

        // Generate lazily when the day changed since the last preparation, before the closed flag
        // is read, so a flag left from an earlier day is reset. This is skipped if CustomerManager
        // is absent.
        if (CustomerManager.Instance != null && preparedDay != CustomerManager.Instance.CurrentDay)
        {
            PrepareEventsForNewDay();
        }

        // Once exploration has been left this day, only the repeat-entry dialogue can run, and its
        // end leads straight back out through ExitExploration.
        if (explorationClosedForCurrentDay)
        {
            if (repeatEntrySameDayEvent != null && repeatEntrySameDayEvent.DialogueFrame != null)
            {
                explorationActive = true;
                ShowEventPanel();
                StartRepeatEntryDialogue();
                return true;
            }

            Debug.LogWarning("AdventureManager: exploration already ended for this day; assign Repeat Entry Same Day Event for re-entry.", this);
            return false;
        }

        // Reached when the day is open but the generator produced no usable events. Nothing is
        // shown and the flags are left as they are.
        if (currentEvents.Count == 0)
        {
            Debug.Log("AdventureManager: no prepared exploration events.", this);
            return false;
        }

        explorationActive = true;
        ShowEventPanel();
        ShowNextMainEvent();
        return true;
    }

    /// <summary>
    /// Same as <see cref="StartExploration"/>, without the result.
    /// </summary>
    public void OpenDialogue()
    {
        StartExploration();
    }

    /// <summary>
    /// The checks run in this order. In RepeatEntry mode any continue exits. With an empty queue,
    /// DayExhausted mode exits rather than replaying the exhausted dialogue; any other mode starts
    /// that dialogue, or exits if it is not configured.
    /// </summary>
    private void ShowNextMainEvent()
    {
        if (dialogueMode == ExplorationDialogueMode.RepeatEntry)
        {
            ExitExploration(false);
            return;
        }

        if (currentEvents.Count == 0)
        {
            if (dialogueMode == ExplorationDialogueMode.DayExhausted)
            {
                ExitExploration(false);
                return;
            }

            StartDayExhaustedOrExit();
            return;
        }

        // The event is dequeued before it starts so it cannot be picked again. Passing true starts
        // a fresh chain appearance session for it.
        GameEvent gameEvent = currentEvents.Dequeue();
        StartEventDialogue(gameEvent, true);
    }

    /// <summary>
    /// An event without a DialogueFrame falls back to the hub dialogue. Handoff callers pass
    /// fromMainQueue as false, which keeps the current chain session and its cached characters so
    /// they stay the same across the jump.
    /// </summary>
    private void StartEventDialogue(GameEvent gameEvent, bool fromMainQueue = false)
    {
        if (gameEvent == null || gameEvent.DialogueFrame == null)
        {
            ShowBetweenEventsDialogue();
            return;
        }

        if (fromMainQueue)
        {
            BeginChainAppearanceSessionForMainEvent(gameEvent);
        }

        activeEvent = gameEvent;
        dialogueMode = ExplorationDialogueMode.Event;
        SetEventAppearance(gameEvent.EventSpriteSet);
        SubscribeToDialogue();
        DialogueStartOptions options = DialogueStartOptions.Named(
            string.Empty);
        options.DialogueFlow = this;
        dialogueRuntime.StartDialog(gameEvent.DialogueFrame, options);
        RefreshActiveEventAppearance();
    }

    /// <summary>
    /// The current event is completed first so it is reported before its successor starts. A null
    /// target or a target without a frame leads to the hub. When removeTargetIfQueued is set, every
    /// queued copy of the target is removed so it will not play again as a main event.
    /// </summary>
    private void StartHandoffEventDialogue(GameEvent next, bool removeTargetIfQueued)
    {
        CompleteActiveEventIfAny();

        if (next == null || next.DialogueFrame == null)
        {
            ShowBetweenEventsDialogue();
            return;
        }

        if (removeTargetIfQueued)
        {
            RemoveQueuedEvent(next);
        }

        StartEventDialogue(next);
    }

    /// <summary>
    /// In modes other than Event the reference is only cleared and EventManager is not told.
    /// </summary>
    private void CompleteActiveEventIfAny()
    {
        if (activeEvent == null) return;

        if (eventManager != null && dialogueMode == ExplorationDialogueMode.Event)
        {
            eventManager.CompleteEvent(activeEvent);
        }

        activeEvent = null;
    }

    /// <summary>
    /// Drains the queue into a list and re-enqueues everything except the target, keeping order and
    /// comparing by reference. For example, [A, B, A, C] with target A becomes [B, C].
    /// </summary>
    private void RemoveQueuedEvent(GameEvent target)
    {
        if (target == null || currentEvents.Count == 0) return;

        var rebuilt = new List<GameEvent>();
        while (currentEvents.Count > 0)
        {
            rebuilt.Add(currentEvents.Dequeue());
        }

        foreach (var queued in rebuilt)
        {
            if (queued != target)
            {
                currentEvents.Enqueue(queued);
            }
        }
    }

    /// <summary>
    /// Does nothing after exploration has ended. The hub ends the chain session, so the next main
    /// event resolves characters fresh. Without a configured hub it goes straight to the next main
    /// event. activeEvent is not cleared here, so callers complete it first.
    /// </summary>
    private void ShowBetweenEventsDialogue()
    {
        if (!explorationActive) return;

        EndChainAppearanceSession();
        ShowEventPanel();

        if (betweenEventsEvent == null || betweenEventsEvent.DialogueFrame == null)
        {
            ShowNextMainEvent();
            return;
        }

        dialogueMode = ExplorationDialogueMode.BetweenEvents;
        SetEventAppearance(betweenEventsEvent.EventSpriteSet);
        SubscribeToDialogue();
        DialogueStartOptions options = DialogueStartOptions.Named(
            string.Empty);
        options.DialogueFlow = this;
        dialogueRuntime.StartDialog(betweenEventsEvent.DialogueFrame, options);
    }

    private void StartDayExhaustedOrExit()
    {
        if (dayExhaustedEvent != null && dayExhaustedEvent.DialogueFrame != null)
        {
            StartDayExhaustedDialogue();
            return;
        }

        ExitExploration(false);
    }

    /// <summary>
    /// Like the hub, this is ignored after exploration ends. It clears activeEvent so that
    /// finishing this dialogue never reports a completion.
    /// </summary>
    private void StartDayExhaustedDialogue()
    {
        if (!explorationActive) return;

        if (dayExhaustedEvent == null || dayExhaustedEvent.DialogueFrame == null)
        {
            ExitExploration(false);
            return;
        }

        EndChainAppearanceSession();
        ShowEventPanel();
        dialogueMode = ExplorationDialogueMode.DayExhausted;
        activeEvent = null;
        SetEventAppearance(dayExhaustedEvent.EventSpriteSet);
        SubscribeToDialogue();
        DialogueStartOptions options = DialogueStartOptions.Named(
            string.Empty);
        options.DialogueFlow = this;
        dialogueRuntime.StartDialog(dayExhaustedEvent.DialogueFrame, options);
    }

    /// <summary>
    /// Does not check explorationActive or show the event panel; StartExploration does both before
    /// calling it.
    /// </summary>
    private void StartRepeatEntryDialogue()
    {
        if (repeatEntrySameDayEvent == null || repeatEntrySameDayEvent.DialogueFrame == null)
        {
            ExitExploration(false);
            return;
        }

        EndChainAppearanceSession();
        dialogueMode = ExplorationDialogueMode.RepeatEntry;
        activeEvent = null;
        SetEventAppearance(repeatEntrySameDayEvent.EventSpriteSet);
        SubscribeToDialogue();
        DialogueStartOptions options = DialogueStartOptions.Named(
            string.Empty);
        options.DialogueFlow = this;
        dialogueRuntime.StartDialog(repeatEntrySameDayEvent.DialogueFrame, options);
    }

    /// <summary>
    /// Unsubscribing first keeps the handler attached at most once while dialogues follow one
    /// another.
    /// </summary>
    private void SubscribeToDialogue()
    {
        UnsubscribeFromDialogue();
        dialogueRuntime.OnDialogueFinished += OnDialogueFinished;
        awaitingDialogueFinished = true;
    }

    private void UnsubscribeFromDialogue()
    {
        if (dialogueRuntime != null)
        {
            dialogueRuntime.OnDialogueFinished -= OnDialogueFinished;
        }

        awaitingDialogueFinished = false;
    }

    /// <summary>
    /// Unsubscribes before branching, because each branch may start a new dialogue that subscribes
    /// again. An Event dialogue completes its event, then opens the hub, or opens the day-exhausted
    /// dialogue when the queue is empty. Mode None, or Event with no active event, does nothing.
    /// </summary>
    private void OnDialogueFinished()
    {
        if (!awaitingDialogueFinished) return;

        UnsubscribeFromDialogue();

        if (dialogueMode == ExplorationDialogueMode.RepeatEntry)
        {
            ExitExploration(false);
            return;
        }

        if (dialogueMode == ExplorationDialogueMode.DayExhausted)
        {
            ExitExploration(false);
            return;
        }

        if (dialogueMode == ExplorationDialogueMode.Event && activeEvent != null)
        {
            eventManager.CompleteEvent(activeEvent);
            activeEvent = null;

            if (currentEvents.Count == 0)
            {
                StartDayExhaustedOrExit();
            }
            else
            {
                ShowBetweenEventsDialogue();
            }
            return;
        }

        if (dialogueMode == ExplorationDialogueMode.BetweenEvents)
        {
            ShowNextMainEvent();
        }
    }

    /// <summary>
    /// Entry point for dialogue buttons and frame advances. Button requirements are enforced first.
    /// Frames are then matched by type in order, and any frame that matches none of them goes back
    /// to the runtime unchanged.
    /// </summary>
    public void NextFrame(Frame frame, DialogueButton button = null)
    {
        // Requirements are checked before anything is consumed. Consuming destroys the counter
        // item and clears its registration.
        // Currency is only checked here, not deducted.
        if (button != null && button.RequiresCurrency && !CanFulfillButtonCurrencyRequirement(button))
        {
            return;
        }

        if (button != null && button.RequiresCounterResource && !CanFulfillButtonResourceRequirement(button))
        {
            return;
        }

        // The scroll is consumed only after the currency and resource checks above have passed, so
        // a button that fails them does not destroy the counter item.
        if (button != null && button.RequiresCounterScroll)
        {
            if (!CanFulfillButtonScrollRequirement(button) || !TryConsumeCounterScroll(button))
            {
                return;
            }
        }

        if (button != null && button.RequiresCounterResource)
        {
            if (!CanFulfillButtonResourceRequirement(button) || !TryConsumeCounterResource(button))
            {
                return;
            }
        }

        // Opening an encounter hides the dialogue instead of advancing it; the encounter's outcome
        // later decides which dialogue follows.
        if (frame is AdventureEncounterTriggerFrame encounterFrame)
        {
            OpenEncounterPanel(encounterFrame.Encounter);
            return;
        }

        if (frame is AdventureJumpToEventFrame jumpFrame)
        {
            StartHandoffEventDialogue(jumpFrame.TargetEvent, jumpFrame.RemoveTargetIfQueued);
            return;
        }

        // Completes the current event before pulling the next one, so the hub is skipped and the
        // queue moves on directly.
        if (frame is AdventureContinueExplorationFrame)
        {
            CompleteActiveEventIfAny();
            ShowNextMainEvent();
            return;
        }

        if (frame is AdventureExitExplorationFrame)
        {
            ExitExploration(false);
            return;
        }

        if (frame is AdventureLeaveForestFrame leaveFrame)
        {
            ExitExploration(leaveFrame.TargetScene);
            return;
        }

        if (frame is AdventureDefeatFrame)
        {
            ExitExploration(true);
            return;
        }

        // The reward, tutorial and activation frames each apply their effect and then send their
        // follow-up frame back through this method, so that frame may itself be an exit, jump or
        // encounter.
        if (frame is RewardFrame rewardFrame)
        {
            RewardFrameApplier.Apply(rewardFrame);
            NextFrame(rewardFrame.NextFrameAfterReward, button);
            return;
        }

        if (frame is TutorialFrame tutorialFrame)
        {
            TutorialFrameRunner.Apply(tutorialFrame);
            NextFrame(tutorialFrame.NextFrameAfterTutorial, button);
            return;
        }

        if (frame is ActivateLevelObjectFrame activateFrame)
        {
            ActivateLevelObjectFrameApplier.Apply(activateFrame);
            NextFrame(activateFrame.NextFrameAfterActivation, button);
            return;
        }

        dialogueRuntime.NextFrame(frame, button);
    }

    /// <summary>
    /// These three wrappers pass this manager as the flow to the shared DialogueFlowExtensions
    /// checks.
    /// </summary>
    private bool CanFulfillButtonScrollRequirement(DialogueButton button)
    {
        return DialogueFlowExtensions.CanFulfillButtonScrollRequirement(this, button);
    }

    private bool CanFulfillButtonResourceRequirement(DialogueButton button)
    {
        return DialogueFlowExtensions.CanFulfillButtonResourceRequirement(this, button);
    }

    private bool CanFulfillButtonCurrencyRequirement(DialogueButton button)
    {
        return DialogueFlowExtensions.CanFulfillButtonCurrencyRequirement(this, button);
    }

    /// <summary>
    /// Returns true when the button needs no scroll. Otherwise the scroll registered at the counter
    /// must match one of the button's requirements. Its GameObject is then destroyed, which Unity
    /// carries out at the end of the frame, and the registration is cleared at once.
    /// </summary>
    private bool TryConsumeCounterScroll(DialogueButton button)
    {
        if (button == null || !button.RequiresCounterScroll)
        {
            return true;
        }

        WorldScroll2D scroll = CurrentSellScroll;
        if (scroll == null || !button.TryGetMatchingRequirement(scroll.ScrollData, out _))
        {
            return false;
        }

        Destroy(scroll.gameObject);
        RegisterSellScroll(null);
        return true;
    }

    /// <summary>
    /// Mirrors TryConsumeCounterScroll for the resource registered at the counter.
    /// </summary>
    private bool TryConsumeCounterResource(DialogueButton button)
    {
        if (button == null || !button.RequiresCounterResource)
        {
            return true;
        }

        WorldResource2D resource = CurrentSellResource;
        if (resource == null || !button.TryGetMatchingRequirement(resource.ResourceData, out _))
        {
            return false;
        }

        Destroy(resource.gameObject);
        RegisterSellResource(null);
        return true;
    }

    /// <summary>
    /// The registration is held by the runtime; without a runtime this does nothing.
    /// </summary>
    public void RegisterSellScroll(WorldScroll2D scroll)
    {
        dialogueRuntime?.RegisterSellScroll(scroll);
    }

    public void RefreshOptionButtons()
    {
        dialogueRuntime?.RefreshOptionButtons();
    }

    public WorldResource2D CurrentSellResource =>
        dialogueRuntime != null ? dialogueRuntime.CurrentSellResource : null;

    public void RegisterSellResource(WorldResource2D resource)
    {
        dialogueRuntime?.RegisterSellResource(resource);
    }

    /// <summary>
    /// False whenever the runtime has no current DialogueFrame; otherwise the frame decides.
    /// </summary>
    public bool CanAcceptScroll(Scroll scroll)
    {
        return TryGetCurrentDialogueFrame(out var frame) && frame.CanAcceptScroll(scroll);
    }

    public bool CanAcceptResource(Resource resource)
    {
        return TryGetCurrentDialogueFrame(out var frame) && frame.CanAcceptResource(resource);
    }

    /// <summary>
    /// frame is set to null on the false path, so callers never read a leftover value.
    /// </summary>
    public bool TryGetCurrentDialogueFrame(out DialogueFrame frame)
    {
        if (dialogueRuntime != null && dialogueRuntime.TryGetCurrentDialogueFrame(out frame))
        {
            return true;
        }

        frame = null;
        return false;
    }

    /// <summary>
    /// A null encounter advances the runtime with a null frame instead of opening a panel. The
    /// dialogue is hidden with its state kept, both encounter roots are shown, and the inventory
    /// views are refreshed while active. The encounter's appearance goes through ResolveAppearance,
    /// so a chain's cached character is reused.
    /// </summary>
    private void OpenEncounterPanel(AdventureEncounter encounter)
    {
        if (encounter == null)
        {
            dialogueRuntime.NextFrame(null);
            return;
        }

        activeEncounter = encounter;
        dialogueRuntime.HidePreserveState();

        if (encounterPanelRoot != null)
        {
            encounterPanelRoot.SetActive(true);
        }

        if (encounterInventoryRoot != null)
        {
            encounterInventoryRoot.SetActive(true);
        }

        encounterInventoryUi?.RefreshInventoryView();
        Inventory.Instance?.UpdateScrollsUI();
        Inventory.Instance?.UpdateResourcesUI();

        if (eventPanelRoot != null)
        {
            eventPanelRoot.SetActive(false);
        }

        explorationAppearance?.ApplyEncounter(encounter, ResolveAppearance(encounter.Appearance));
        encounterDropZone?.RefreshForEncounter();
    }

    /// <summary>
    /// activeEncounter is cleared first, which lets IsEventDialogueActive become true again. The
    /// last event sprite set is then re-applied on the restored event panel.
    /// </summary>
    private void CloseEncounterPanel()
    {
        activeEncounter = null;
        explorationAppearance?.ClearEncounter();
        ShowEventPanel();
        RefreshActiveEventAppearance();
    }

    /// <summary>
    /// Shows the event panel and hides both encounter roots; every path that leaves an encounter or
    /// exploration goes through here.
    /// </summary>
    private void ShowEventPanel()
    {
        if (eventPanelRoot != null)
        {
            eventPanelRoot.SetActive(true);
        }

        if (encounterPanelRoot != null)
        {
            encounterPanelRoot.SetActive(false);
        }

        if (encounterInventoryRoot != null)
        {
            encounterInventoryRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Looks up the inventory UI on the root, or adds it when missing. The root is deactivated
    /// before AddComponent, so Unity holds back the new component's Awake until the root is
    /// activated again, which lets Configure run first.
    /// </summary>
    private void EnsureEncounterInventoryUi()
    {
        if (encounterInventoryRoot == null) return;

        if (encounterInventoryUi == null)
        {
            encounterInventoryUi = encounterInventoryRoot.GetComponent<AdventureEncounterInventoryUI>();
        }

        if (encounterInventoryUi == null)
        {
            encounterInventoryRoot.SetActive(false);
            encounterInventoryUi = encounterInventoryRoot.AddComponent<AdventureEncounterInventoryUI>();
        }

        if (adventureInventoryWindowPrefab != null)
        {
            encounterInventoryUi.Configure(adventureInventoryWindowPrefab);
        }
    }

    /// <summary>
    /// The cache is cleared for every main event, so a new chain never reuses characters from the
    /// previous one.
    /// </summary>
    private void BeginChainAppearanceSessionForMainEvent(GameEvent gameEvent)
    {
        chainAppearanceActive =
            eventManager != null &&
            eventManager.TryGetChainForEvent(gameEvent, out _);
        chainAppearanceBySpriteSet.Clear();
    }

    private void EndChainAppearanceSession()
    {
        chainAppearanceActive = false;
        chainAppearanceBySpriteSet.Clear();
        activeEventSpriteSet = null;
    }

    /// <summary>
    /// Outside a chain session, or for sets that do not use a random character, the set resolves
    /// its appearance on every call. Inside a session a random set is resolved once and cached. For
    /// example, if chain event A shows set S as character X, a handoff event B using S shows X
    /// again, and after the hub S may resolve to someone else.
    /// </summary>
    private CharacterSprites ResolveAppearance(EventSpriteSet spriteSet)
    {
        if (spriteSet == null)
        {
            return null;
        }

        if (!chainAppearanceActive || !spriteSet.UsesRandomCharacter)
        {
            return spriteSet.ResolveCharacterAppearance();
        }

        if (!chainAppearanceBySpriteSet.TryGetValue(spriteSet, out CharacterSprites appearance))
        {
            appearance = spriteSet.ResolveCharacterAppearance();
            chainAppearanceBySpriteSet[spriteSet] = appearance;
        }

        return appearance;
    }

    private void SetEventAppearance(EventSpriteSet spriteSet)
    {
        activeEventSpriteSet = spriteSet;
        if (spriteSet == null)
        {
            explorationAppearance?.ClearEvent();
            return;
        }

        explorationAppearance?.ApplyEvent(spriteSet, ResolveAppearance(spriteSet));
    }

    /// <summary>
    /// Does nothing when no sprite set is active, so the view keeps whatever it last showed.
    /// </summary>
    private void RefreshActiveEventAppearance()
    {
        if (activeEventSpriteSet != null)
        {
            SetEventAppearance(activeEventSpriteSet);
        }
    }

    /// <summary>
    /// OnEscapeEvent is read before CloseEncounterPanel because closing clears activeEncounter.
    /// Without a goodbye event the current event is completed and the hub opens.
    /// </summary>
    private void OnEscapePressed()
    {
        if (activeEncounter == null) return;

        GameEvent goodbyeEvent = activeEncounter.OnEscapeEvent;
        CloseEncounterPanel();

        if (goodbyeEvent != null)
        {
            StartHandoffEventDialogue(goodbyeEvent, true);
            return;
        }

        CompleteActiveEventIfAny();
        ShowBetweenEventsDialogue();
    }

    /// <summary>
    /// If the dropped object has no WorldScroll2D, one is added and initialized without dragging.
    /// The resource variant below instead refuses an object without a WorldResource2D.
    /// </summary>
    public bool TryRegisterEventDialogueScroll(Scroll scrollData, GameObject scrollObject)
    {
        if (!IsEventDialogueActive || scrollData == null || scrollObject == null) return false;
        if (!CanAcceptScroll(scrollData)) return false;

        var scroll = scrollObject.GetComponent<WorldScroll2D>();
        if (scroll == null)
        {
            scroll = scrollObject.AddComponent<WorldScroll2D>();
            scroll.Init(scrollData, startDragging: false);
        }

        CanSell = true;
        RegisterSellScroll(scroll);
        RefreshOptionButtons();
        return true;
    }

    public bool TryRegisterEventDialogueResource(Resource resourceData, GameObject resourceObject)
    {
        if (!IsEventDialogueActive || resourceData == null || resourceObject == null) return false;
        if (!CanAcceptResource(resourceData)) return false;

        var worldResource = resourceObject.GetComponent<WorldResource2D>();
        if (worldResource == null) return false;

        CanSell = true;
        RegisterSellResource(worldResource);
        RefreshOptionButtons();
        return true;
    }

    /// <summary>
    /// activeEncounter is copied to a local because CloseEncounterPanel clears it. The dragged
    /// object is always destroyed; when the encounter does not consume attempts, the scroll data is
    /// first given back to the inventory. Outcomes are checked in order: success event, failure
    /// event, defeat exit on failure, and otherwise completion plus the hub, which also covers a
    /// success with no success event.
    /// </summary>
    public bool HandleEncounterScrollDrop(Scroll scrollData, GameObject scrollObject)
    {
        if (activeEncounter == null || scrollData == null || scrollObject == null)
        {
            return false;
        }

        AdventureEncounter encounter = activeEncounter;
        bool success = IsEncounterScrollSuccess(encounter, scrollData);
        if (!success)
        {
            Debug.LogWarning($"Adventure: scroll '{scrollData.GetDisplayTitle()}' does not match encounter requirements on '{encounter.name}'.", encounter);
        }

        if (encounter.ConsumeScrollOnAttempt)
        {
            Destroy(scrollObject);
        }
        else
        {
            Inventory.Instance.AddScroll(scrollData);
            Destroy(scrollObject);
        }

        CloseEncounterPanel();

        if (success && encounter.OnSuccessEvent != null)
        {
            StartHandoffEventDialogue(encounter.OnSuccessEvent, true);
            return true;
        }

        if (!success && encounter.OnFailureEvent != null)
        {
            StartHandoffEventDialogue(encounter.OnFailureEvent, true);
            return true;
        }

        if (!success && encounter.EndAdventureOnFailure)
        {
            CompleteActiveEventIfAny();
            ExitExploration(true);
            return true;
        }

        CompleteActiveEventIfAny();
        ShowBetweenEventsDialogue();
        return true;
    }

    /// <summary>
    /// A null or empty requirement array accepts any scroll; otherwise one satisfied non-null
    /// requirement is enough. An array holding only nulls accepts nothing.
    /// </summary>
    private static bool IsEncounterScrollSuccess(AdventureEncounter encounter, Scroll scroll)
    {
        ScrollRequirement[] requirements = encounter.SuccessRequirements;
        if (requirements == null || requirements.Length == 0)
        {
            return true;
        }

        foreach (ScrollRequirement requirement in requirements)
        {
            if (requirement != null && requirement.IsSatisfiedBy(scroll))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike scrolls, an encounter with no non-null resource requirement rejects every resource.
    /// For example, a null array gives true for scrolls but false here.
    /// </summary>
    private static bool IsEncounterResourceSuccess(AdventureEncounter encounter, Resource resource)
    {
        ResourceRequirement[] requirements = encounter.ResourceSuccessRequirements;
        if (!HasResourceSuccessRequirements(encounter))
        {
            return false;
        }

        foreach (ResourceRequirement requirement in requirements)
        {
            if (requirement != null && requirement.IsSatisfiedBy(resource))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Follows the same outcome order as HandleEncounterScrollDrop. The encounter's
    /// ConsumeScrollOnAttempt flag also decides whether a dropped resource is kept or given back.
    /// </summary>
    public bool HandleEncounterResourceDrop(Resource resourceData, GameObject resourceObject)
    {
        if (activeEncounter == null || resourceData == null || resourceObject == null)
        {
            return false;
        }

        AdventureEncounter encounter = activeEncounter;
        bool success = IsEncounterResourceSuccess(encounter, resourceData);
        if (!success)
        {
            Debug.LogWarning($"Adventure: resource '{resourceData.name}' does not match encounter requirements on '{encounter.name}'.", encounter);
        }

        if (encounter.ConsumeScrollOnAttempt)
        {
            Destroy(resourceObject);
        }
        else
        {
            Inventory.Instance.AddResource(resourceData);
            Destroy(resourceObject);
        }

        CloseEncounterPanel();

        if (success && encounter.OnSuccessEvent != null)
        {
            StartHandoffEventDialogue(encounter.OnSuccessEvent, true);
            return true;
        }

        if (!success && encounter.OnFailureEvent != null)
        {
            StartHandoffEventDialogue(encounter.OnFailureEvent, true);
            return true;
        }

        if (!success && encounter.EndAdventureOnFailure)
        {
            CompleteActiveEventIfAny();
            ExitExploration(true);
            return true;
        }

        CompleteActiveEventIfAny();
        ShowBetweenEventsDialogue();
        return true;
    }

    /// <summary>
    /// A defeat goes to defeatScene and any other exit goes to exitScene.
    /// </summary>
    private void ExitExploration(bool wasDefeated)
    {
        ExitExploration(wasDefeated ? defeatScene : exitScene);
    }

    /// <summary>
    /// The event is completed before dialogueMode is reset to None, because completion is reported
    /// only in Event mode. The rest of today's queue is discarded and the day is marked closed, so
    /// re-entry only reaches the repeat-entry dialogue.
    /// </summary>
    private void ExitExploration(CameraSceneId targetScene)
    {
        CompleteActiveEventIfAny();
        explorationActive = false;
        explorationClosedForCurrentDay = true;
        currentEvents.Clear();
        activeEvent = null;
        activeEncounter = null;
        EndChainAppearanceSession();
        dialogueMode = ExplorationDialogueMode.None;
        UnsubscribeFromDialogue();
        ShowEventPanel();

        if (dialogueRuntime != null)
        {
            dialogueRuntime.EndDialogue();
        }

        if (CameraSceneController.Instance != null)
        {
            CameraSceneController.Instance.TeleportCameraToScene(targetScene);
        }
    }

    private void SubscribeCurrencyEvents()
    {
        if (CurrencyManager.Instance == null) return;
        CurrencyManager.Instance.OnMoneyChanged += ApplyMoneyText;
        CurrencyManager.Instance.OnReputationChanged += ApplyReputationText;
    }

    private void UnsubscribeCurrencyEvents()
    {
        if (CurrencyManager.Instance == null) return;
        CurrencyManager.Instance.OnMoneyChanged -= ApplyMoneyText;
        CurrencyManager.Instance.OnReputationChanged -= ApplyReputationText;
    }

    /// <summary>
    /// Pulls the current values directly, because the subscribed events report only later changes.
    /// </summary>
    public void RefreshDisplay()
    {
        if (CurrencyManager.Instance == null) return;
        ApplyMoneyText(CurrencyManager.Instance.Money);
        ApplyReputationText(CurrencyManager.Instance.GlobalReputation);
    }

    private void ApplyMoneyText(int value)
    {
        if (moneyText != null) moneyText.text = string.Format(moneyTextFormat, value);
    }

    private void ApplyReputationText(int value)
    {
        if (reputationText != null) reputationText.text = string.Format(reputationTextFormat, value);
    }

    /// <summary>
    /// Shows DisplayDay, while event preparation is keyed on CurrentDay.
    /// </summary>
    public void SetDay()
    {
        if (dayText != null && CustomerManager.Instance != null)
            dayText.text = string.Format(dayTextFormat, CustomerManager.Instance.DisplayDay);
    }

    /// <summary>
    /// Event covers main and handoff event dialogues, BetweenEvents the hub, DayExhausted the
    /// empty-queue dialogue, and RepeatEntry the same-day re-entry dialogue. None means no
    /// exploration dialogue is running.
    /// </summary>
    private enum ExplorationDialogueMode
    {
        None,
        Event,
        BetweenEvents,
        DayExhausted,
        RepeatEntry
    }
}

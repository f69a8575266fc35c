/*
 * Runs a sigil-crafting workbench. The player picks a sigil symbol and an ink from the inventory,
 * traces the symbol in a drawing session, and on finishing receives either a scored scroll or a
 * burned one. A private draw phase (None, ReadyToDraw, Drawing) and the isCompletingCraft flag
 * decide which panels, which craft-button role and whether the exit are available; SetDrawPhase
 * and the Apply*Lock methods push that state out to the UI. Update polls every frame: it keeps
 * drawing input alive, charges ink by stroke distance or painting time, latches the ink choice
 * after the first stroke in sequential mode, and refreshes the button. Finishing runs a coroutine
 * that evaluates the drawing, plays a glow and shows a reward overlay; the overlay's dismiss
 * callback adds the scroll to the inventory and clears the selection. Tutorial setters and events
 * let an outside driver lock parts of the UI, allow finishing and receive the result.
 */
using System.Linq;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
public class CraftSystemV2 : MonoBehaviour, ICraftWorkbench
{
    /// <summary>
    /// Supplies the sigil symbols, ink entries and ink counts, and receives consumed ink and
    /// rewarded scrolls. Its OnInkCountsChanged event is subscribed only while this component is
    /// enabled.
    /// </summary>
    [SerializeField] private Inventory inventory;
    [SerializeField] private GameObject craftWindow;
    /// <summary>
    /// One button serves as both "draw" and "finish". Awake caches its Button and its first
    /// TMP_Text, inactive children included, and RefreshCraftButtonState switches the label and
    /// visibility.
    /// </summary>
    [SerializeField] private GameObject craftButtonRoot;
    /// <summary>
    /// When left empty, EnsureExitCraftButton fills this with the first Button named ExitButton
    /// under craftWindow.
    /// </summary>
    [SerializeField]
    [Tooltip("Кнопка выхода со стола. Если пусто — ищется ExitButton под craftWindow.")]
    private Button exitCraftButton;

    /// <summary>
    /// Passed to the drawing session on every EnsureDrawingSession call, not only once.
    /// </summary>
    [Min(1)]
    [SerializeField]
    [Tooltip("Толщина линии при рисовании знака (в пикселях текстуры).")]
    private int drawingBrushRadius = 8;

    [Header("Sigil symbol")]
    [SerializeField] private Button mainShapeButton;
    [SerializeField] private Image mainShapeImage;
    /// <summary>
    /// When null, GetDrawingAreaAnchor falls back to the main shape button's RectTransform.
    /// </summary>
    [SerializeField]
    [Tooltip("Опционально: свой RectTransform области рисования (должен лежать на кнопке свитка).")]
    private RectTransform drawingAreaAnchor;
    [SerializeField] private GameObject mainSymbolPanel;


    [Header("Ink (стихия)")]
    [SerializeField] private GameObject colorPanel;
    [SerializeField] private GameObject colorButtonPrefab;
    [SerializeField] private Image inkSwitchButtonImage;
    [SerializeField] private TMP_Text selectedInkCountText;
    [Header("UI")]
    [SerializeField] private GameObject panelButtonPrefab;
    /// <summary>
    /// baseColor and baseSprite restore the main shape image when the selection resets. baseSprite
    /// is also the fallback icon for both crafted and burned scrolls.
    /// </summary>
    [SerializeField] private Color baseColor;
    [SerializeField] private Sprite baseSprite;
    [SerializeField] private TMP_Text resultText;


    /// <summary>
    /// Hidden when the window opens. EnsureScrollRewardPanel also searches it and its children for
    /// a CraftScrollRewardPanel.
    /// </summary>
    [SerializeField] private GameObject resultPanel;
    [Header("Sigil drawing")]
    [SerializeField] private SigilDrawingSession drawingSession;
    [SerializeField] private Sprite burnedScrollIcon;
    [Header("Звёзды за точность")]
    [SerializeField] private SigilStarRatingTable starRating = new SigilStarRatingTable();
    [Header("Результат крафта")]
    [SerializeField]
    [Tooltip("Ваша панель с CraftScrollRewardPanel. Можно повесить на resultPanel и настроить дочерние Icon/Title/Description/ClaimButton.")]
    private CraftScrollRewardPanel scrollRewardPanel;
    [SerializeField] private GuidebookCraftUnlockConfig guidebookCraftUnlock;

    [Header("Последовательный крафт")]
    [SerializeField]
    [Tooltip("Сначала знак, потом чернила; после выбора чернил сразу рисование. До первого штриха чернила можно сменить.")]
    private bool sequentialCraftMode;
    /// <summary>
    /// True from the start of the completion coroutine until the reward is claimed or the sequence
    /// is cancelled. While the overlay is open the workbench cannot be left.
    /// </summary>
    public bool BlocksWorkbenchExit => isCompletingCraft;
    [Header("Расход чернил")]
    [SerializeField]
    private bool consumeInkWhileDrawing;
    [Min(0.01f)]
    [SerializeField]
    [Tooltip("Дистанция: пикселей штриха на 1 чернило. Время: секунд рисования на 1 чернило.")]
    private float inkUnitsPerConsume = 80f;
    /// <summary>
    /// DrawTimeWhilePainting counts seconds spent painting. Any other value counts painted distance
    /// from the session.
    /// </summary>
    [SerializeField] private SigilInkConsumeMetric inkConsumeMetric;
    [Min(0.5f)]
    [SerializeField]
    [Tooltip("Длительность анимации свечения после «Завершить».")]
    private float completionGlowDuration = 3f;
    [Header("Подсказки (как у свитков в инвентаре)")]
    [SerializeField]
    [Tooltip("Префаб свитка из инвентаря. С него клонируется дочерний Panel на кнопки, если Panel не настроен на префабе кнопки. Тексты — в Ink / на DiscardedObject.")]
    private GameObject hoverDescriptionPanelTemplate;
    [SerializeField]
    private bool createRewardPanelIfMissing = true;

    [Header("Кнопка «Завершить»")]
    [SerializeField]
    [Range(0f, 100f)]
    [Tooltip("Минимальное покрытие контура (%), чтобы показать «Завершить» в обычном крафте. В обучении — по точности через CraftDrawingTutorialBridge.")]
    private int minCompletionPercentToShowFinish = 30;

    [Header("Заказ покупателя")]
    [SerializeField]
    [Tooltip("Кнопка в меню крафта — открыть/закрыть панель с текстом покупателя.")]
    private Button customerRequestButton;
    [SerializeField]
    [Tooltip("Ваша панель с CraftCustomerRequestPanel.")]
    private CraftCustomerRequestPanel customerRequestPanel;

    /// <summary>
    /// The current selections. currentSigilSymbol is cleared after each claim, and currentInk is
    /// cleared then too in sequential mode.
    /// </summary>
    private SigilSymbol currentSigilSymbol;
    private Ink currentInk;

    private Button craftButton;
    private TMP_Text craftButtonLabel;

    /// <summary>
    /// None means no drawing is pending. ReadyToDraw means a symbol is chosen in non-sequential
    /// mode but no stocked ink is selected yet, so drawing waits for Craft. Drawing means the
    /// canvas is live.
    /// </summary>
    private enum SigilDrawPhase
    {
        None,
        ReadyToDraw,
        Drawing
    }

    private SigilDrawPhase drawPhase = SigilDrawPhase.None;
    /// <summary>
    /// Carries leftover stroke distance or time between frames, so partial units are not lost. It
    /// is reset whenever drawing starts or stops for lack of ink.
    /// </summary>
    private float inkConsumeAccumulator;
    private bool isCompletingCraft;
    /// <summary>
    /// Set during evaluation only when the craft passes. It is held until OnClaimCraftReward and
    /// discarded by CancelCompleteCraftSequence.
    /// </summary>
    private Scroll pendingRewardScroll;
    private Coroutine completeCraftCoroutine;
    private bool tutorialCraftMode;
    /// <summary>
    /// While set, the customer request, exit, ink panel, symbol panel and guidebook view switch are
    /// blocked during drawing, and the finish button follows tutorialAllowFinish only.
    /// </summary>
    private bool tutorialUiLock;
    private bool tutorialAllowFinish;
    /// <summary>
    /// Stored at evaluation and reported later through TutorialDrawCompleted, after the overlay is
    /// dismissed.
    /// </summary>
    private float lastCraftAccuracy;
    private bool lastCraftPassed;
    /// <summary>
    /// One-way latch for sequential mode: once set, the ink can no longer be swapped for this
    /// drawing. It is cleared on restart, claim, cancel or clearing the selection.
    /// </summary>
    private bool inkLockedAfterFirstStroke;
    /// <summary>
    /// Set when ink runs out mid-drawing. It stops EnsureDrawingInputActive from reopening input
    /// and switches the finish rule to "anything painted".
    /// </summary>
    private bool drawingStoppedOutOfInk;

    public bool IsDrawing => drawPhase == SigilDrawPhase.Drawing;
    public bool SequentialCraftMode => sequentialCraftMode;
    public bool IsTutorialCraftMode => tutorialCraftMode;
    /// <summary>
    /// Guidebook view switching is blocked only while drawing under the tutorial lock.
    /// </summary>
    public bool BlocksGuidebookViewSwitch => tutorialUiLock && IsDrawing;

    /// <summary>
    /// The default 8-pixel minimum is also the threshold used by the sequential ink lock and by the
    /// out-of-ink finish rule. Returns false when no session exists.
    /// </summary>
    public bool HasPaintedOnCanvas(float minDistancePixels = 8f)
    {
        return drawingSession != null && drawingSession.HasPaintedContent(minDistancePixels);
    }

    /// <summary>Текущая точность штриха 0…100 (обновляется при рисовании).</summary>
    public float GetLiveDrawingAccuracyPercent()
    {
        if (drawingSession == null)
        {
            return 0f;
        }

        // Example: LastAccuracy 0.734 gives 73.4, and an out-of-range 1.2 is clamped to 100.
        return Mathf.Clamp(drawingSession.LastAccuracy, 0f, 1f) * 100f;
    }

    /// <summary>Покрытие контура 0…100 (обновляется при рисовании).</summary>
    public float GetLiveDrawingCompletionPercent()
    {
        if (drawingSession == null)
        {
            return 0f;
        }

        return Mathf.Clamp(drawingSession.LastCompletion, 0f, 1f) * 100f;
    }
    public bool TutorialAllowsFinish => tutorialAllowFinish;
    public bool LastTutorialCraftPassed => lastCraftPassed;
    public float CompletionGlowDuration => completionGlowDuration;

    /// <summary>
    /// OnDrawingStarted fires from StartDrawing and RestartTutorialDrawing, not from ResumeDrawing.
    /// The two tutorial events fire only when tutorialCraftMode is set.
    /// </summary>
    public event System.Action OnDrawingStarted;
    public event System.Action<float, bool> TutorialDrawCompleted;
    public event System.Action OnTutorialCraftCompletionStarted;

    /// <summary>
    /// The window starts hidden. The session is created and sized here so it exists before the
    /// first OpenCraftWindow.
    /// </summary>
    private void Awake()
    {
        if (craftWindow != null)
        {
            craftWindow.SetActive(false);
        }

        if (craftButtonRoot != null)
        {
            craftButton = craftButtonRoot.GetComponent<Button>();
            craftButtonLabel = craftButtonRoot.GetComponentInChildren<TMP_Text>(true);
        }

        EnsureDrawingSession();
        DisableMainShapeTooltip();
        EnsureExitCraftButton();
        WireCustomerRequestButton();
    }

    private void WireCustomerRequestButton()
    {
        if (customerRequestButton == null)
        {
            return;
        }

        // Removing before adding keeps exactly one listener if this is ever called again on the
        // same button.
        customerRequestButton.onClick.RemoveListener(ToggleCustomerRequestPanel);
        customerRequestButton.onClick.AddListener(ToggleCustomerRequestPanel);
    }

    /// <summary>
    /// Strips hover components and the child named Panel from the main shape button so no tooltip
    /// covers the drawing area. It runs in Awake and again on each open; the null checks make
    /// repeat calls harmless.
    /// </summary>
    private void DisableMainShapeTooltip()
    {
        if (mainShapeButton == null)
        {
            return;
        }

        HoverDescriptionObject hoverDescriptionObject = mainShapeButton.GetComponent<HoverDescriptionObject>();
        if (hoverDescriptionObject != null)
        {
            Destroy(hoverDescriptionObject);
        }

        HoverDescriptionTrigger hoverDescriptionTrigger = mainShapeButton.GetComponent<HoverDescriptionTrigger>();
        if (hoverDescriptionTrigger != null)
        {
            Destroy(hoverDescriptionTrigger);
        }

        Transform descriptionPanel = mainShapeButton.transform.Find("Panel");
        if (descriptionPanel != null)
        {
            Destroy(descriptionPanel.gameObject);
        }
    }

    /// <summary>
    /// Uses the assigned session, else one on this GameObject, else adds a new one. The session is
    /// built only when an anchor exists. Brush radius and star table are re-applied on every call.
    /// </summary>
    private void EnsureDrawingSession()
    {
        if (drawingSession == null)
        {
            drawingSession = GetComponent<SigilDrawingSession>();
        }

        if (drawingSession == null)
        {
            drawingSession = gameObject.AddComponent<SigilDrawingSession>();
        }

        RectTransform anchor = GetDrawingAreaAnchor();
        if (anchor != null)
        {
            drawingSession.EnsureBuilt(anchor);
        }

        drawingSession.SetBrushRadius(drawingBrushRadius);
        drawingSession.SetStarRating(starRating);
    }
    private void OnEnable()
    {
        if (inventory != null)
        {
            inventory.OnInkCountsChanged += OnInkCountsChangedHandler;
        }
    }

    private void OnDisable()
    {
        if (inventory != null)
        {
            inventory.OnInkCountsChanged -= OnInkCountsChangedHandler;
        }
    }

    /// <summary>
    /// Color buttons show per-ink counts, so they are rebuilt only while the ink panel is visible;
    /// otherwise they are rebuilt the next time it opens.
    /// </summary>
    private void OnInkCountsChangedHandler()
    {
        RefreshSelectedInkCountDisplay();

        if (colorPanel != null && colorPanel.activeSelf)
        {
            GenerateColorButtons();
        }
    }
    /// <summary>
    /// Resets the workbench to a fresh state. The phase is set to None first;
    /// CancelCompleteCraftSequence then drops any unclaimed reward and ends the session; finally
    /// the selections, panels and button are rebuilt.
    /// </summary>
    public void OpenCraftWindow()
    {
        if (craftWindow != null)
        {
            craftWindow.SetActive(true);
        }

        EnsureDrawingSession();
        DisableMainShapeTooltip();

        SetDrawPhase(SigilDrawPhase.None);

        if (craftButtonRoot != null)
        {
            craftButtonRoot.SetActive(false);
        }

        if (resultPanel != null)
        {
            resultPanel.SetActive(false);
        }

        // A scroll that was evaluated but not yet claimed is dropped here, along with its overlay.
        CancelCompleteCraftSequence();
        currentSigilSymbol = null;
        inkConsumeAccumulator = 0f;
        inkLockedAfterFirstStroke = false;
        drawingStoppedOutOfInk = false;
        // Sequential mode makes the player pick a symbol before any ink. Otherwise the first ink
        // with stock is preselected.
        if (sequentialCraftMode)
        {
            currentInk = null;
        }
        else
        {
            SelectDefaultInk();
        }

        ResetMainShapeVisual();

        drawingSession?.Hide();
        HideSelectionPanels();

        GenerateSigilPanelButtons();
        RefreshSelectedInkCountDisplay();
        RefreshInkSwitchButtonColor();

        RefreshCraftButtonState();
        customerRequestPanel?.Hide();
    }

    public void ToggleCustomerRequestPanel()
    {
        // Mirrors ApplyTutorialUiLock, which also disables the button itself, so the panel stays
        // shut during tutorial drawing.
        if (tutorialUiLock && IsDrawing)
        {
            return;
        }

        customerRequestPanel?.Toggle();
    }

    /// <summary>
    /// Only stores the flag. It changes completion events and suppresses the out-of-ink overlay.
    /// </summary>
    public void SetTutorialCraftMode(bool enabled)
    {
        tutorialCraftMode = enabled;
    }

    public void SetTutorialUiLock(bool enabled)
    {
        tutorialUiLock = enabled;
        ApplyTutorialUiLock();
        RefreshCraftButtonState();
    }

    public void SetTutorialAllowFinish(bool allow)
    {
        tutorialAllowFinish = allow;
        RefreshCraftButtonState();
    }

    /// <summary>
    /// Overwrites the stored count, with negatives becoming 0, then selects the ink. Because SetInk
    /// ignores inks with zero stock, a count of 0 leaves the current ink unchanged.
    /// </summary>
    public void EnsureTutorialInk(Ink ink, int count)
    {
        if (ink == null || inventory == null)
        {
            return;
        }

        inventory.SetInkCount(ink, Mathf.Max(0, count));
        SetInk(ink);
    }

    /// <summary>
    /// Needs a symbol and an ink already chosen. It refills the selected ink to 100 and starts a
    /// new drawing directly, bypassing StartDrawing's stock check. CancelCompleteCraftSequence ends
    /// the old session before Prepare and BeginDrawing start the new one.
    /// </summary>
    public void RestartTutorialDrawing()
    {
        if (currentInk == null || inventory == null || currentSigilSymbol == null)
        {
            return;
        }

        inventory.SetInkCount(currentInk, 100);
        inkConsumeAccumulator = 0f;
        inkLockedAfterFirstStroke = false;
        drawingStoppedOutOfInk = false;
        HideResultOverlay();
        CancelCompleteCraftSequence();
        EnsureDrawingSession();
        Color brushColor = currentInk.Color;
        drawingSession.Prepare(currentSigilSymbol, brushColor);
        SetMainShapePreviewVisible(false);
        drawingSession.BeginDrawing();
        SetDrawPhase(SigilDrawPhase.Drawing);
        OnDrawingStarted?.Invoke();
        RefreshSelectedInkCountDisplay();
        RefreshCraftButtonState();
    }

    /// <summary>
    /// Hides the UI without clearing currentSigilSymbol or currentInk. Any unclaimed reward is
    /// still discarded through CancelCompleteCraftSequence.
    /// </summary>
    public void HideCraftWindowUI()
    {
        if (craftWindow != null)
        {
            craftWindow.SetActive(false);
        }

        if (craftButtonRoot != null)
        {
            craftButtonRoot.SetActive(false);
        }

        if (resultPanel != null)
        {
            resultPanel.SetActive(false);
        }

        CancelCompleteCraftSequence();

        if (mainSymbolPanel != null)
        {
            mainSymbolPanel.SetActive(false);
        }

        if (colorPanel != null)
        {
            colorPanel.SetActive(false);
        }

        drawingSession?.Hide();
        ResetMainShapeVisual();
        SetDrawPhase(SigilDrawPhase.None);
        customerRequestPanel?.Hide();
    }

    /// <summary>
    /// Refused while a completion is running or awaiting claim. Otherwise leaving is handed to
    /// LevelController.
    /// </summary>
    public void CloseCraftWindow()
    {
        if (IsCraftExitBlocked)
        {
            return;
        }

        LevelController.Instance.TryLeaveWorkbench();
    }

    public void OpenMainPanel()
    {
        // The symbol panel stays closed while drawing or completing, and also while drawing under
        // the tutorial lock.
        if (IsSymbolSelectionLocked || (tutorialUiLock && IsDrawing))
        {
            return;
        }

        HideSelectionPanels();

        if (mainSymbolPanel != null)
        {
            mainSymbolPanel.SetActive(true);
        }
    }

    public void OpenColorPanel()
    {
        if (!CanSelectInk || (tutorialUiLock && IsDrawing))
        {
            return;
        }

        HideSelectionPanels();

        if (colorPanel != null)
        {
            colorPanel.SetActive(true);
        }

        // Buttons are rebuilt on each open so their counts match the inventory.
        GenerateColorButtons();
        RefreshSelectedInkCountDisplay();
    }

    /// <summary>
    /// One entry point with three roles. From ReadyToDraw it starts drawing. With frozen input and
    /// ink back in stock it resumes. Otherwise, while drawing, it finishes. Example: phase Drawing,
    /// input frozen, ink count 0, consumeInkWhileDrawing true → the resume branch is skipped and
    /// the finish sequence starts with what is painted.
    /// </summary>
    public void Craft()
    {
        if (currentSigilSymbol == null || currentInk == null)
        {
            return;
        }

        if (drawPhase == SigilDrawPhase.ReadyToDraw)
        {
            StartDrawing();
            return;
        }

        // Drawing phase with frozen session input resumes once there is ink again; with the stock
        // empty (ink ran out) the button finishes with what is painted.
        if (ShouldResumeDrawing() && inventory.GetInkCount(currentInk) > 0)
        {
            ResumeDrawing();
            return;
        }

        if (drawPhase != SigilDrawPhase.Drawing || isCompletingCraft)
        {
            return;
        }

        // Without per-stroke consumption the craft costs one ink, charged up front. If that charge
        // fails, nothing happens and drawing continues.
        if (!consumeInkWhileDrawing && !inventory.TryConsumeInk(currentInk, 1))
        {
            return;
        }

        // Stops any earlier sequence handle so only one completion coroutine can run.
        if (completeCraftCoroutine != null)
        {
            StopCoroutine(completeCraftCoroutine);
        }

        completeCraftCoroutine = StartCoroutine(CompleteCraftSequence());
    }

    /// <summary>
    /// True when the phase is Drawing and no completion is running, but the session's input has
    /// been frozen, as after running out of ink.
    /// </summary>
    private bool ShouldResumeDrawing()
    {
        return drawPhase == SigilDrawPhase.Drawing
               && !isCompletingCraft
               && drawingSession != null
               && !drawingSession.IsDrawingActive;
    }

    private void ResumeDrawing()
    {
        if (!ShouldResumeDrawing())
        {
            return;
        }

        // Clearing the out-of-ink flag lets EnsureDrawingInputActive keep input on again, and
        // switches the finish rule back to the completion threshold.
        drawingStoppedOutOfInk = false;
        SetMainShapePreviewVisible(false);
        drawingSession.ResumeDrawingInput();
        RefreshCraftButtonState();
    }

    /// <summary>
    /// With per-stroke consumption at least one ink must be in stock. Otherwise stock is checked
    /// only at finish. Prepare must run before BeginDrawing, and the static preview is hidden so
    /// only the canvas shows.
    /// </summary>
    private void StartDrawing()
    {
        if (currentSigilSymbol == null || currentInk == null)
        {
            return;
        }

        if (consumeInkWhileDrawing && inventory.GetInkCount(currentInk) <= 0)
        {
            return;
        }

        EnsureDrawingSession();
        if (drawingSession == null)
        {
            return;
        }

        HideSelectionPanels();

        inkConsumeAccumulator = 0f;
        inkLockedAfterFirstStroke = false;
        drawingStoppedOutOfInk = false;
        Color brushColor = currentInk.Color;
        drawingSession.Prepare(currentSigilSymbol, brushColor);
        SetMainShapePreviewVisible(false);
        drawingSession.BeginDrawing();
        SetDrawPhase(SigilDrawPhase.Drawing);
        OnDrawingStarted?.Invoke();
    }

    /// <summary>
    /// Called after a symbol or ink is chosen. With a symbol and stocked ink, drawing starts at
    /// once. With an ink that is out of stock, the session is prepared and the phase waits: None in
    /// sequential mode, ReadyToDraw otherwise. Example: non-sequential mode, selected ink at 0 →
    /// ReadyToDraw. When the count later rises, the draw button appears and Craft starts drawing.
    /// </summary>
    private void TryStartDrawingWhenReady()
    {
        if (currentSigilSymbol == null)
        {
            return;
        }

        if (currentInk == null || inventory.GetInkCount(currentInk) <= 0)
        {
            if (currentInk != null)
            {
                PrepareDrawingForSymbol();
            }

            SetDrawPhase(sequentialCraftMode ? SigilDrawPhase.None : SigilDrawPhase.ReadyToDraw);
            return;
        }

        StartDrawing();
    }
    private bool IsSymbolSelectionLocked => drawPhase == SigilDrawPhase.Drawing || isCompletingCraft;

    /// <summary>
    /// Ink can change unless a completion is running, sequential mode still lacks a symbol, or
    /// drawing is underway. During drawing the only exception is sequential mode before the first
    /// stroke. Example: sequential, drawing, nothing painted → true; non-sequential while drawing →
    /// false.
    /// </summary>
    private bool CanSelectInk =>
        !isCompletingCraft
        && (!sequentialCraftMode || currentSigilSymbol != null)
        && (!IsDrawing || (sequentialCraftMode && !inkLockedAfterFirstStroke && !HasPaintedOnCanvas()));

    private bool IsCraftExitBlocked => BlocksWorkbenchExit;

    /// <summary>
    /// Closes panels that are already open when they become locked, and toggles the ink switch
    /// Button found above its image. It then applies the exit and tutorial locks.
    /// </summary>
    private void ApplySelectionPanelsLock()
    {
        if (IsSymbolSelectionLocked && mainSymbolPanel != null)
        {
            mainSymbolPanel.SetActive(false);
        }

        if (!CanSelectInk && colorPanel != null)
        {
            colorPanel.SetActive(false);
        }

        if (inkSwitchButtonImage != null)
        {
            Button inkButton = inkSwitchButtonImage.GetComponentInParent<Button>();
            if (inkButton != null)
            {
                inkButton.interactable = CanSelectInk;
            }
        }

        ApplyWorkbenchExitLock();
        ApplyTutorialUiLock();
    }

    /// <summary>
    /// Without the tutorial lock only the customer request button is restored; exit interactability
    /// is left to ApplyWorkbenchExitLock. With the lock, drawing disables both buttons, and camera
    /// travel buttons are refreshed so they can follow the same state.
    /// </summary>
    private void ApplyTutorialUiLock()
    {
        if (!tutorialUiLock)
        {
            if (customerRequestButton != null)
            {
                customerRequestButton.interactable = true;
            }
            return;
        }

        bool drawingActive = drawPhase == SigilDrawPhase.Drawing;
        if (customerRequestButton != null)
        {
            customerRequestButton.interactable = !drawingActive;
        }

        if (exitCraftButton != null)
        {
            exitCraftButton.interactable = !drawingActive && !IsCraftExitBlocked;
        }

        CameraSceneController.Instance?.RefreshTravelButtons();
    }

    /// <summary>
    /// The search includes inactive children. The first button named ExitButton wins.
    /// </summary>
    private void EnsureExitCraftButton()
    {
        if (exitCraftButton != null)
        {
            return;
        }

        if (craftWindow == null)
        {
            return;
        }

        Button[] buttons = craftWindow.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].gameObject.name == "ExitButton")
            {
                exitCraftButton = buttons[i];
                break;
            }
        }
    }

    /// <summary>
    /// Keeps the exit button and the guidebook's leave option in step with BlocksWorkbenchExit. The
    /// exit button is looked up again each time in case it was unassigned.
    /// </summary>
    private void ApplyWorkbenchExitLock()
    {
        EnsureExitCraftButton();
        if (exitCraftButton != null)
        {
            exitCraftButton.interactable = !IsCraftExitBlocked;
        }

        if (Guidebook.Instance != null)
        {
            Guidebook.Instance.SetLeaveWorkbenchEnabled(!IsCraftExitBlocked);
        }
    }

    /// <summary>
    /// Hiding only disables the image. Showing restores the current symbol's sprite in white; with
    /// no symbol, whatever sprite was last set remains.
    /// </summary>
    private void SetMainShapePreviewVisible(bool visible)
    {
        if (mainShapeImage == null)
        {
            return;
        }

        if (!visible)
        {
            mainShapeImage.enabled = false;
            return;
        }

        mainShapeImage.enabled = true;
        if (currentSigilSymbol != null)
        {
            mainShapeImage.sprite = currentSigilSymbol.Sprite;
            mainShapeImage.color = Color.white;
        }
    }
    /// <summary>
    /// Order matters. Input is resumed before ink is charged; the charge may then freeze input
    /// again; the sequential lock reads this frame's painting; and the button state reflects
    /// everything last.
    /// </summary>
    private void Update()
    {
        EnsureDrawingInputActive();
        UpdateInkConsumptionWhileDrawing();
        UpdateSequentialInkLock();
        RefreshCraftButtonState();
    }

    /// <summary>
    /// Reopens session input that has gone inactive during drawing. It skips this during completion
    /// and after an out-of-ink stop, so it does not undo the freeze, and with per-stroke
    /// consumption it requires stock.
    /// </summary>
    private void EnsureDrawingInputActive()
    {
        if (drawPhase != SigilDrawPhase.Drawing || isCompletingCraft || drawingStoppedOutOfInk)
        {
            return;
        }

        if (drawingSession == null || drawingSession.IsDrawingActive)
        {
            return;
        }

        if (currentSigilSymbol == null || currentInk == null)
        {
            return;
        }

        if (consumeInkWhileDrawing && inventory.GetInkCount(currentInk) <= 0)
        {
            return;
        }

        SetMainShapePreviewVisible(false);
        drawingSession.ResumeDrawingInput();
    }

    /// <summary>
    /// Latches once the canvas holds at least 8 pixels of paint. ApplySelectionPanelsLock then
    /// closes the ink panel and disables the ink switch.
    /// </summary>
    private void UpdateSequentialInkLock()
    {
        if (!sequentialCraftMode || drawPhase != SigilDrawPhase.Drawing || inkLockedAfterFirstStroke)
        {
            return;
        }

        if (!HasPaintedOnCanvas())
        {
            return;
        }

        inkLockedAfterFirstStroke = true;
        ApplySelectionPanelsLock();
    }

    /// <summary>
    /// Converts drawing progress into whole ink units. Example with a threshold of 80: accumulator
    /// 30 plus a 150-pixel delta gives 180, which deducts 2 ink and leaves 20. If a deduction
    /// fails, drawing stops and the remainder is dropped.
    /// </summary>
    private void UpdateInkConsumptionWhileDrawing()
    {
        if (isCompletingCraft
            || !consumeInkWhileDrawing
            || drawPhase != SigilDrawPhase.Drawing
            || currentInk == null
            || inventory == null
            || drawingSession == null)
        {
            return;
        }

        // The time metric adds frame time only while the session reports active painting, so idle
        // time on the canvas costs nothing.
        float progress = inkConsumeMetric == SigilInkConsumeMetric.DrawTimeWhilePainting
            ? (drawingSession.IsPainting ? Time.deltaTime : 0f)
            : drawingSession.PullPaintedDistanceDelta();

        if (progress <= 0f)
        {
            return;
        }

        inkConsumeAccumulator += progress;
        // The lower bound keeps a zero threshold from making the loop below endless; the Min
        // attribute only limits the inspector.
        float unitThreshold = Mathf.Max(0.01f, inkUnitsPerConsume);

        while (inkConsumeAccumulator >= unitThreshold)
        {
            inkConsumeAccumulator -= unitThreshold;
            if (!inventory.TryConsumeInk(currentInk, 1))
            {
                StopDrawingOutOfInk();
                return;
            }

            RefreshSelectedInkCountDisplay();
        }
    }

    /// <summary>
    /// Freezes input but keeps the phase at Drawing, so Craft can still finish with what is painted
    /// or resume after ink is restocked. Tutorial mode skips the overlay.
    /// </summary>
    private void StopDrawingOutOfInk()
    {
        if (isCompletingCraft)
        {
            CancelCompleteCraftSequence();
        }

        inkConsumeAccumulator = 0f;
        drawingSession?.FreezeDrawingInput();
        drawingStoppedOutOfInk = true;
        RefreshSelectedInkCountDisplay();
        ApplyTutorialUiLock();
        ApplySelectionPanelsLock();
        RefreshCraftButtonState();

        if (tutorialCraftMode)
        {
            return;
        }

        // The dismiss callback only hides the overlay and re-applies locks. It does not end the
        // drawing.
        ShowResultOverlay(
            null,
            "Чернила закончились",
            "Рисование остановлено. Можно нажать «Завершить» или выбрать другие чернила.",
            OnDismissInkOutOverlay,
            Color.white,
            "Понятно");
    }
    /// <summary>
    /// In sequential mode the button appears only as "finish". In other modes it also appears as
    /// "draw" in ReadyToDraw with stock. Example: non-sequential, drawing, 25% complete against a
    /// 30% threshold → hidden.
    /// </summary>
    private void RefreshCraftButtonState()
    {
        bool hasSigil = currentSigilSymbol != null;
        bool hasInk = currentInk != null;
        bool canDrawWithInk = hasSigil && hasInk && inventory.GetInkCount(currentInk) > 0;

        bool drawing = drawPhase == SigilDrawPhase.Drawing;
        bool canFinish = drawing && hasSigil && hasInk && CanShowFinishButtonWhileDrawing();

        if (craftButtonRoot != null)
        {
            bool showCraftButton;
            if (sequentialCraftMode)
            {
                showCraftButton = canFinish;
            }
            else
            {
                showCraftButton = drawing
                    ? canFinish
                    : canDrawWithInk && drawPhase == SigilDrawPhase.ReadyToDraw;
            }

            craftButtonRoot.SetActive(showCraftButton);
        }

        if (craftButton != null)
        {
            craftButton.interactable = !isCompletingCraft
                && (drawing ? canFinish : canDrawWithInk);
        }

        // The label is left untouched when neither role applies, so it keeps its last text while
        // hidden.
        if (craftButtonLabel != null && (canDrawWithInk || canFinish))
        {
            craftButtonLabel.text = drawing ? "Завершить" : "Рисовать";
        }
    }

    /// <summary>
    /// The tutorial lock overrides everything. After running out of ink any painted content
    /// suffices. Otherwise completion is compared with the threshold: for example, a LastCompletion
    /// of 0.31 gives 31, which meets 30.
    /// </summary>
    private bool CanShowFinishButtonWhileDrawing()
    {
        if (tutorialUiLock)
        {
            return tutorialAllowFinish;
        }

        if (drawingStoppedOutOfInk)
        {
            return HasPaintedOnCanvas();
        }

        return GetLiveDrawingCompletionPercent() >= minCompletionPercentToShowFinish;
    }

    /// <summary>
    /// The main shape button is disabled while drawing. Locks are re-applied so panels and buttons
    /// match the new phase immediately.
    /// </summary>
    private void SetDrawPhase(SigilDrawPhase phase)
    {
        drawPhase = phase;

        if (mainShapeButton != null)
        {
            mainShapeButton.interactable = phase != SigilDrawPhase.Drawing;
        }

        ApplySelectionPanelsLock();
        ApplyTutorialUiLock();
        RefreshCraftButtonState();
    }

    /// <summary>
    /// Falls back to a black brush when no ink is selected.
    /// </summary>
    private void PrepareDrawingForSymbol()
    {
        EnsureDrawingSession();
        if (drawingSession == null || currentSigilSymbol == null)
        {
            return;
        }

        Color brushColor = currentInk != null ? currentInk.Color : Color.black;
        drawingSession.Prepare(currentSigilSymbol, brushColor);
    }

    /// <summary>
    /// The flag is set first so Update stops charging ink and resuming input, and the exit locks
    /// take effect. Evaluate runs before Passed. Stars are read after the glow. Passing needs both
    /// the accuracy check and ink compatibility. isCompletingCraft stays true after the coroutine
    /// ends, until the reward is claimed or cancelled.
    /// </summary>
    private IEnumerator CompleteCraftSequence()
    {
        isCompletingCraft = true;
        if (tutorialCraftMode)
        {
            OnTutorialCraftCompletionStarted?.Invoke();
        }
        SetCraftButtonInteractable(false);
        ApplySelectionPanelsLock();
        ApplyWorkbenchExitLock();

        EnsureDrawingSession();
        float accuracy = drawingSession != null ? drawingSession.Evaluate() : 0f;
        bool accuracyPassed = drawingSession != null && drawingSession.Passed();
        bool inkCompatible = currentSigilSymbol != null
                             && currentSigilSymbol.IsInkCompatible(currentInk);
        bool passed = accuracyPassed && inkCompatible;
        lastCraftAccuracy = accuracy;
        lastCraftPassed = passed;

        // Input is frozen before the glow plays, so no strokes can change the result that was just
        // evaluated.
        drawingSession?.FreezeDrawingInput();
        Color glowColor = currentInk != null ? currentInk.Color : Color.black;

        if (drawingSession != null)
        {
            yield return drawingSession.PlayCompletionGlow(passed, glowColor, completionGlowDuration);
        }

        pendingRewardScroll = null;

        Sprite icon;
        string title;
        string description;
        Color iconTint;

        if (passed)
        {
            // The scroll is built from the symbol, the ink's element type and the session's star
            // count.
            int stars = drawingSession.GetStars();
            pendingRewardScroll = Scroll.CreateSigil(currentSigilSymbol, currentInk.ElementType, stars);
            icon = GetCraftedScrollIcon();
            title = pendingRewardScroll.GetDisplayTitle();
            string accuracyLabel = SigilDrawingAccuracyEvaluator.FormatPercent(accuracy);
            description = pendingRewardScroll.GetDisplayDescription()
                          + "\nТочность: " + accuracyLabel;
        }
        else
        {
            icon = GetBurnedScrollIcon();
            title = "Сгоревший свиток";
            string accuracyLabel = SigilDrawingAccuracyEvaluator.FormatPercent(accuracy);
            if (!inkCompatible)
            {
                description = "Чернила не подходят для этого заклинания — свиток сгорел.\n"
                              + "Попробуйте другие чернила.";
            }
            else
            {
                // The threshold shown is the table's pass percent, or 70 when no table is
                // assigned.
                int minPercent = starRating != null ? starRating.MinPassPercent : 70;
                description = "Знак не выдержал магию и рассыпался в пепел.\n"
                              + $"Точность: {accuracyLabel} (нужно ≥{minPercent}%)";
            }
        }

        EnsureScrollRewardPanel();
        // With no panel assigned, found or created, the reward is claimed immediately so the flow
        // still completes.
        if (scrollRewardPanel == null)
        {
            OnClaimCraftReward();
            completeCraftCoroutine = null;
            yield break;
        }

        // Burned scrolls get a dull grey tint. Passed scrolls show their icon untinted.
        iconTint = passed ? Color.white : new Color(0.42f, 0.38f, 0.36f);
        ShowResultOverlay(
            icon,
            title,
            description,
            OnClaimCraftReward,
            iconTint,
            "Получить");

        completeCraftCoroutine = null;
    }

    /// <summary>
    /// When no panel is available, the dismiss callback runs at once instead of waiting for a
    /// click.
    /// </summary>
    private void ShowResultOverlay(
        Sprite icon,
        string title,
        string description,
        System.Action onDismiss,
        Color iconTint,
        string dismissButtonLabel)
    {
        EnsureScrollRewardPanel();
        if (scrollRewardPanel == null)
        {
            onDismiss?.Invoke();
            return;
        }

        scrollRewardPanel.Show(icon, title, description, onDismiss, iconTint, dismissButtonLabel);
    }

    private void OnDismissInkOutOverlay()
    {
        HideResultOverlay();
        ApplySelectionPanelsLock();
        ApplyWorkbenchExitLock();
        RefreshCraftButtonState();
    }

    private void HideResultOverlay()
    {
        scrollRewardPanel?.Hide();

        if (resultPanel != null)
        {
            resultPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Rolls back a completion in progress: the coroutine is stopped, the reward dropped, flags
    /// cleared, overlay and glow hidden, the session ended and the button re-enabled. The draw
    /// phase is not changed here; callers set it.
    /// </summary>
    private void CancelCompleteCraftSequence()
    {
        if (completeCraftCoroutine != null)
        {
            StopCoroutine(completeCraftCoroutine);
            completeCraftCoroutine = null;
        }

        pendingRewardScroll = null;
        isCompletingCraft = false;
        inkLockedAfterFirstStroke = false;
        drawingStoppedOutOfInk = false;
        HideResultOverlay();
        drawingSession?.StopGlow();
        drawingSession?.EndDrawing();
        SetCraftButtonInteractable(true);
        ApplySelectionPanelsLock();
        ApplyWorkbenchExitLock();
    }

    /// <summary>
    /// The pending scroll is taken out of the field before use, so a second dismiss cannot add it
    /// twice. The guidebook unlock needs currentSigilSymbol and currentInk, so it runs before
    /// ClearSigilSelection clears them. A failed craft skips straight to teardown; its ink is
    /// already spent.
    /// </summary>
    private void OnClaimCraftReward()
    {
        if (pendingRewardScroll != null)
        {
            Scroll rewardScroll = pendingRewardScroll;
            pendingRewardScroll = null;
            AcquisitionNotificationCanvas.NotifyScroll(rewardScroll);
            inventory.AddScroll(rewardScroll);
            guidebookCraftUnlock?.EvaluateAndUnlock(rewardScroll, currentSigilSymbol, currentInk, Guidebook.Instance);
        }

        HideResultOverlay();

        drawingSession?.StopGlow();
        drawingSession?.EndDrawing();
        isCompletingCraft = false;
        drawingStoppedOutOfInk = false;
        inkLockedAfterFirstStroke = false;
        SetCraftButtonInteractable(true);
        RefreshSelectedInkCountDisplay();
        ApplySelectionPanelsLock();
        ApplyWorkbenchExitLock();
        ClearSigilSelection();

        if (tutorialCraftMode)
        {
            // Reports the values stored at evaluation, after the UI has been reset.
            TutorialDrawCompleted?.Invoke(lastCraftAccuracy, lastCraftPassed);
        }
    }

    /// <summary>
    /// Non-sequential mode keeps the ink for the next symbol. Sequential mode clears it so the next
    /// craft starts from symbol selection again.
    /// </summary>
    private void ClearSigilSelection()
    {
        currentSigilSymbol = null;
        inkLockedAfterFirstStroke = false;
        drawingStoppedOutOfInk = false;
        if (sequentialCraftMode)
        {
            currentInk = null;
            RefreshInkSwitchButtonColor();
        }

        drawingSession?.Hide();
        ResetMainShapeVisual();
        SetDrawPhase(SigilDrawPhase.None);
    }

    private Sprite GetCraftedScrollIcon()
    {
        if (currentSigilSymbol != null && currentSigilSymbol.Sprite != null)
        {
            return currentSigilSymbol.Sprite;
        }

        return baseSprite;
    }

    private Sprite GetBurnedScrollIcon()
    {
        if (burnedScrollIcon != null)
        {
            return burnedScrollIcon;
        }

        return baseSprite;
    }

    private RectTransform GetDrawingAreaAnchor()
    {
        if (drawingAreaAnchor != null)
        {
            return drawingAreaAnchor;
        }

        if (mainShapeButton != null)
        {
            return mainShapeButton.GetComponent<RectTransform>();
        }

        return null;
    }

    /// <summary>
    /// Lookup order: the assigned panel, then one on resultPanel, then one among resultPanel's
    /// children (inactive included), then a new panel. It returns without a panel when creation is
    /// disabled or no RectTransform is found. An existing panel re-binds its children on every
    /// call.
    /// </summary>
    private void EnsureScrollRewardPanel()
    {
        if (scrollRewardPanel != null)
        {
            scrollRewardPanel.TryAutoBindChildren();
            return;
        }

        if (resultPanel != null)
        {
            scrollRewardPanel = resultPanel.GetComponent<CraftScrollRewardPanel>();
            if (scrollRewardPanel == null)
            {
                scrollRewardPanel = resultPanel.GetComponentInChildren<CraftScrollRewardPanel>(true);
            }

            if (scrollRewardPanel != null)
            {
                scrollRewardPanel.TryAutoBindChildren();
                return;
            }
        }

        if (!createRewardPanelIfMissing)
        {
            Debug.LogWarning("[CraftSystemV2] Не назначена панель результата (Scroll Reward Panel).", this);
            return;
        }

        // The new panel goes under craftWindow, or under this object when that is a RectTransform.
        // Its font is taken from resultText, else from the craft button label.
        RectTransform panelRoot = craftWindow != null
            ? craftWindow.GetComponent<RectTransform>()
            : transform as RectTransform;
        if (panelRoot == null)
        {
            return;
        }

        TMP_FontAsset font = resultText != null ? resultText.font : null;
        if (font == null && craftButtonLabel != null)
        {
            font = craftButtonLabel.font;
        }

        scrollRewardPanel = CraftScrollRewardPanel.CreateUnder(panelRoot, font);
    }

    private void SetCraftButtonInteractable(bool interactable)
    {
        if (craftButton != null)
        {
            craftButton.interactable = interactable;
        }
    }
    /// <summary>
    /// The index comes from a symbol button and is read from inventory.SigilSymbols at click time.
    /// When drawing is underway, the session is ended and the preview shown before switching.
    /// </summary>
    void SelectSigilShape(int index)
    {
        if (drawPhase == SigilDrawPhase.Drawing)
        {
            drawingSession?.EndDrawing();
            SetMainShapePreviewVisible(true);
            inkLockedAfterFirstStroke = false;
        }

        currentSigilSymbol = inventory.SigilSymbols[index];

        if (mainShapeImage != null)
        {
            mainShapeImage.sprite = currentSigilSymbol.Sprite;
            mainShapeImage.color = Color.white;
        }

        if (mainSymbolPanel != null)
        {
            mainSymbolPanel.SetActive(false);
        }

        // In sequential mode the phase is reset to None before the start attempt, which then
        // either starts drawing or leaves None waiting for an ink pick.
        if (sequentialCraftMode)
        {
            SetDrawPhase(SigilDrawPhase.None);
            TryStartDrawingWhenReady();
            return;
        }

        TryStartDrawingWhenReady();
    }

    /// <summary>УИ выбора чернил.</summary>
    public void SetInk(Ink ink)
    {
        if (ink == null || inventory == null || inventory.GetInkCount(ink) <= 0)
        {
            return;
        }

        if (drawPhase == SigilDrawPhase.Drawing)
        {
            if (!sequentialCraftMode || inkLockedAfterFirstStroke || HasPaintedOnCanvas())
            {
                return;
            }

            currentInk = ink;
            RefreshSelectedInkCountDisplay();
            RefreshInkSwitchButtonColor();
            if (colorPanel != null)
            {
                colorPanel.SetActive(false);
            }

            drawingSession?.SetBrushColor(ink.Color);
            return;
        }

        currentInk = ink;

        RefreshSelectedInkCountDisplay();
        RefreshInkSwitchButtonColor();

        if (colorPanel != null)
        {
            colorPanel.SetActive(false);
        }

        if (currentSigilSymbol == null)
        {
            return;
        }

        // Stock is already guaranteed by the guard above, so with a symbol chosen this starts
        // drawing.
        TryStartDrawingWhenReady();
    }

    /// <summary>
    /// Picks the first entry with stock. Failing that, it picks the first entry's ink even at zero
    /// count, or null when the list is empty. Example: entries A:0, B:3 → B; entries A:0, B:0 → A.
    /// </summary>
    private void SelectDefaultInk()
    {
        currentInk = null;

        foreach (InkEntry entry in inventory.InkEntries)
        {
            if (entry != null && entry.ink != null && entry.count > 0)
            {
                currentInk = entry.ink;
                return;
            }
        }

        if (inventory.InkEntries.Count > 0)
        {
            InkEntry firstEntry = inventory.InkEntries[0];
            currentInk = firstEntry != null ? firstEntry.ink : null;
        }
    }

    private void RefreshInkSwitchButtonColor()
    {
        if (inkSwitchButtonImage == null)
        {
            return;
        }

        inkSwitchButtonImage.color = currentInk != null ? currentInk.Color : Color.white;
    }

    private void RefreshSelectedInkCountDisplay()
    {
        if (selectedInkCountText == null)
        {
            return;
        }

        selectedInkCountText.text = currentInk == null
            ? "0"
            : inventory.GetInkCount(currentInk).ToString();
    }

    /// <summary>
    /// Rebuilds the panel from scratch with one button per non-null entry, including empty inks,
    /// whose clicks SetInk ignores. Old buttons are destroyed at the end of the frame, so for that
    /// frame old and new buttons coexist.
    /// </summary>
    private void GenerateColorButtons()
    {
        if (colorPanel == null || colorButtonPrefab == null)
        {
            return;
        }

        foreach (Transform childTransform in colorPanel.transform)
        {
            Destroy(childTransform.gameObject);
        }

        foreach (InkEntry entry in inventory.InkEntries)
        {
            if (entry == null || entry.ink == null)
            {
                continue;
            }

            Ink ink = entry.ink;
            GameObject buttonObject = Instantiate(colorButtonPrefab, colorPanel.transform);

            Image colorImage = buttonObject.GetComponent<Image>();
            colorImage.color = ink.Color;

            Button button = buttonObject.GetComponent<Button>();
            // Captures the per-iteration local, so each button selects its own ink.
            button.onClick.AddListener(() => SetInk(ink));

            ConfigureColorButtonHover(buttonObject, ink);

            TMP_Text countLabel = GetInkCountLabel(buttonObject.transform);
            if (countLabel != null)
            {
                countLabel.text = entry.count.ToString();
                countLabel.raycastTarget = false;
            }
        }
    }
    /// <summary>
    /// Restores the placeholder look and re-activates the main shape button's GameObject.
    /// </summary>
    private void ResetMainShapeVisual()
    {
        if (mainShapeImage == null)
        {
            return;
        }

        mainShapeImage.enabled = true;
        mainShapeImage.color = baseColor;
        mainShapeImage.sprite = baseSprite;

        if (mainShapeButton != null)
        {
            mainShapeButton.gameObject.SetActive(true);
        }
    }

    private void HideSelectionPanels()
    {
        if (mainSymbolPanel != null)
        {
            mainSymbolPanel.SetActive(false);
        }

        if (colorPanel != null)
        {
            colorPanel.SetActive(false);
        }
    }

    /// <summary>
    /// With no symbols it logs a warning and leaves existing buttons untouched. Otherwise buttons
    /// are rebuilt in inventory order.
    /// </summary>
    private void GenerateSigilPanelButtons()
    {
        if (mainSymbolPanel == null || panelButtonPrefab == null || inventory == null)
        {
            return;
        }

        if (inventory.SigilSymbols == null || inventory.SigilSymbols.Count == 0)
        {
            Debug.LogWarning("[CraftSystemV2] В инвентаре нет Sigil Symbol.", this);
            return;
        }

        foreach (Transform childTransform in mainSymbolPanel.transform)
        {
            Destroy(childTransform.gameObject);
        }

        List<SigilSymbol> symbols = inventory.SigilSymbols.ToList();

        for (int index = 0; index < symbols.Count; index++)
        {
            // Copies the loop index so each listener keeps its own value rather than the loop
            // variable's final one.
            int closureIndex = index;
            SigilSymbol symbol = symbols[closureIndex];
            GameObject buttonObject = Instantiate(panelButtonPrefab, mainSymbolPanel.transform);

            // Symbol buttons show no count, so an InkCount child is removed if the prefab has one.
            DestroyInkCountLabelIfAny(buttonObject.transform);

            Image buttonImage = buttonObject.GetComponent<Image>();
            buttonImage.sprite = symbol.Sprite;
            buttonImage.color = Color.white;

            Button realButton = buttonObject.GetComponent<Button>();
            realButton.onClick.AddListener(() => SelectSigilShape(closureIndex));

            ConfigureSigilButtonHover(buttonObject, symbol);
        }
    }
    /// <summary>
    /// Ink buttons show both a hover title and a description. Label raycasts are turned off first.
    /// </summary>
    private void ConfigureColorButtonHover(GameObject buttonRoot, Ink ink)
    {
        if (buttonRoot == null || ink == null)
        {
            return;
        }

        HoverTooltipSetup.DisableLabelRaycasts(buttonRoot);
        HoverTooltipSetup.TryApply(
            buttonRoot,
            ink.GetHoverTitle(),
            ink.GetHoverDescription(),
            hoverDescriptionPanelTemplate,
            dragScrollToWorldOnClick: false);
    }

    /// <summary>
    /// Symbol buttons show only a title, with an empty description.
    /// </summary>
    private void ConfigureSigilButtonHover(GameObject buttonRoot, SigilSymbol symbol)
    {
        if (buttonRoot == null || symbol == null)
        {
            return;
        }

        HoverTooltipSetup.DisableLabelRaycasts(buttonRoot);
        HoverTooltipSetup.TryApply(
            buttonRoot,
            symbol.GetCraftTooltipTitle(),
            string.Empty,
            hoverDescriptionPanelTemplate,
            dragScrollToWorldOnClick: false);
    }

    /// <summary>
    /// Looks for a direct child named InkCount. Returns null when that child or its TMP_Text is
    /// absent.
    /// </summary>
    private static TMP_Text GetInkCountLabel(Transform buttonRoot)
    {
        if (buttonRoot == null)
        {
            return null;
        }

        Transform labelTransform = buttonRoot.Find("InkCount");
        return labelTransform != null ? labelTransform.GetComponent<TMP_Text>() : null;
    }

    private static void DestroyInkCountLabelIfAny(Transform buttonRoot)
    {
        Transform labelTransform = buttonRoot.Find("InkCount");
        if (labelTransform != null)
        {
            Destroy(labelTransform.gameObject);
        }
    }
}

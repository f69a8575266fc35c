/*
 * Runs a dialogue by walking a chain of Frame assets. SetFrame dispatches on the frame's type. A
 * DialogueFrame shows its text on the current panel host and spawns one option button per
 * DialogueButton. Camera, tutorial and level-object frames apply their effect and move on at once
 * through NextFrame, while any other frame type, or a null next frame, ends the dialogue and
 * raises OnDialogueFinished. The current frame, host, spawned buttons and registered sell item are
 * kept between calls, so the panel can be hidden and resumed. Money or reputation changes re-check
 * which buttons are interactable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Запускает диалог: панели задаёт <see cref="DialogueStartOptions.PanelHost"/>.
/// </summary>
public class DialogueWindowRuntime : MonoBehaviour, IDialogueFlow
{
    [Tooltip("Панель, контейнер кнопок и префаб опции. Обязательно, если в DialogueStartOptions не задаёте PanelHost.")]
    [SerializeField]
    private DialoguePanelHost defaultHost;

    /// <summary>
    /// Spawned option objects for the DialogueFrame on screen; RefreshOptionButtons and
    /// UpdateSellButtonTexts walk this list.
    /// </summary>
    private readonly List<GameObject> activeButtons = new();
    private string speakerName = string.Empty;
    private DialoguePanelHost currentHost;
    private Frame currentFrame;
    private DialogueButton currentDialogueButton;
    /// <summary>
    /// When set, option buttons report to this flow instead of to this runtime.
    /// </summary>
    private IDialogueFlow dialogueFlow;
    public Action OnDialogueFinished;

    // Свойства для управления из других систем
    private bool canSell = false;
    public bool CanSell
    {
        get => canSell;
        set
        {
            canSell = value;
            UpdateSellButtons();
        }
    }
    private WorldScroll2D currentSellScroll;
    private WorldResource2D currentSellResource;
    public WorldScroll2D CurrentSellScroll => currentSellScroll;
    public WorldResource2D CurrentSellResource => currentSellResource;

    /// <summary>
    /// Stays true while a DialogueFrame is shown or hidden by HidePreserveState; EndDialogue clears
    /// it.
    /// </summary>
    public bool HasDialogueInProgress => currentFrame != null;

    public bool TryGetCurrentDialogueText(out string text)
    {
        if (TryGetCurrentDialogueFrame(out DialogueFrame frame))
        {
            text = frame.Text ?? string.Empty;
            return true;
        }

        text = string.Empty;
        return false;
    }

    public bool TryGetCurrentDialogueFrame(out DialogueFrame frame)
    {
        if (currentFrame is DialogueFrame dialogueFrame)
        {
            frame = dialogueFrame;
            return true;
        }

        frame = null;
        return false;
    }

    private void Awake()
    {
        InitialHide();
    }

    /// <summary>
    /// Subscribes only if CurrencyManager exists when the component is enabled. OnDisable removes
    /// the same handlers, so repeated enable cycles add no duplicate subscriptions.
    /// </summary>
    private void OnEnable()
    {
        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.OnMoneyChanged += HandleCurrencyChanged;
            CurrencyManager.Instance.OnReputationChanged += HandleCurrencyChanged;
        }
    }

    private void OnDisable()
    {
        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.OnMoneyChanged -= HandleCurrencyChanged;
            CurrencyManager.Instance.OnReputationChanged -= HandleCurrencyChanged;
        }
    }

    private void HandleCurrencyChanged(int unused)
    {
        RefreshOptionButtons();
    }

    private void InitialHide()
    {
        if (defaultHost != null)
        {
            defaultHost.Hide();
        }

        CloseDialoguePanels();
    }

    /// <summary>Показать первую форму диалога.</summary>
    public void StartDialog(Frame frame, DialogueStartOptions options)
    {
        // The panel of any previous host is hidden before currentHost is replaced; otherwise it
        // would stay visible.
        CloseDialoguePanels();

        speakerName = options.SpeakerName ?? string.Empty;
        dialogueFlow = options.DialogueFlow;
        // The Unity != operator treats a destroyed host as missing, so the default host is used in
        // that case too.
        currentHost = options.PanelHost != null ? options.PanelHost : defaultHost;
        SetFrame(frame);
    }

    public void StartDialog(Frame frame, string speakerDisplayName)
    {
        StartDialog(frame, DialogueStartOptions.Named(speakerDisplayName));
    }

    /// <summary>Скрыть диалог без сброса состояния (для продажи).</summary>
    public void HidePreserveState()
    {
        // The layout's Clear destroys the buttons. currentFrame, the speaker and the sell
        // registrations are kept, so ShowResume can rebuild the same frame.
        activeButtons.Clear();
        if (currentHost != null)
        {
            currentHost.GetOptionsLayout()?.Clear();
            currentHost.Hide();
        }
    }

    public void ShowResume()
    {
        if (currentFrame == null)
        {
            return;
        }

        // A DialogueFrame is redrawn directly; any other frame type goes back through SetFrame and
        // applies its effect again.
        if (currentFrame is DialogueFrame dialogueFrame)
        {
            SetDialogFrame(dialogueFrame);
        }
        else
        {
            SetFrame(currentFrame);
        }
    }

    /// <summary>Завершить диалог на текущей форме.</summary>
    public void EndDialogue()
    {
        // State is cleared before OnDialogueFinished fires, so handlers see HasDialogueInProgress
        // as false and can start a new dialogue without it being wiped afterwards.
        currentFrame = null;
        speakerName = string.Empty;
        currentDialogueButton = null;
        dialogueFlow = null;
        CloseDialoguePanels();
        currentHost = null;
        OnDialogueFinished?.Invoke();
    }

    public void NextFrame(Frame frame, DialogueButton button = null)
    {
        // The clicked button is recorded even when frame is null, but EndDialogue then clears it.
        currentDialogueButton = button;
        if (frame != null)
        {
            SetFrame(frame);
        }
        else
        {
            EndDialogue();
        }
    }

    private void SetFrame(Frame frame)
    {
        currentFrame = frame;

        // Case order matters for subclasses: RejectFrame derives from DialogueFrame and takes the
        // first branch. SellFrame and any other unmatched type fall to default and end the
        // dialogue.
        switch (currentFrame)
        {
            case DialogueFrame dialogueFrame:
                SetDialogFrame(dialogueFrame);
                break;
            case CameraMoveFrame cameraMoveFrame:
                SetCameraMoveFrame(cameraMoveFrame);
                break;
            case TutorialFrame tutorialFrame:
                SetTutorialFrame(tutorialFrame);
                break;
            case ActivateLevelObjectFrame activateLevelObjectFrame:
                SetActivateLevelObjectFrame(activateLevelObjectFrame);
                break;
            default:
                NextFrame(null);
                break;
        }
    }

    private void SetCameraMoveFrame(CameraMoveFrame frame)
    {
        if (CameraSceneController.Instance != null)
        {
            if (frame.UseTeleport)
            {
                CameraSceneController.Instance.TeleportCameraToScene(frame.TargetScene);
            }
            else
            {
                CameraSceneController.Instance.MoveCameraToScene(frame.TargetScene);
            }
        }
        else
        {
            Debug.LogWarning(
                "CameraSceneController.Instance не найден — перемещение камеры пропущено.",
                this);
        }

        // CameraMoveFrame has no follow-up frame, so the dialogue always ends after the move or
        // the warning.
        NextFrame(null);
    }

    private void SetTutorialFrame(TutorialFrame frame)
    {
        TutorialFrameRunner.Apply(frame);
        // Non-dialogue frames continue synchronously; a chain of them recurses through SetFrame
        // until it reaches a DialogueFrame or a null next frame.
        NextFrame(frame.NextFrameAfterTutorial);
    }

    private void SetActivateLevelObjectFrame(ActivateLevelObjectFrame frame)
    {
        ActivateLevelObjectFrameApplier.Apply(frame);
        NextFrame(frame.NextFrameAfterActivation);
    }

    private void SetDialogFrame(DialogueFrame frame)
    {
        CloseDialoguePanels();

        // A host that was never set, or was cleared by EndDialogue, falls back to the default host
        // here.
        if (currentHost == null)
        {
            currentHost = defaultHost;
        }

        if (currentHost == null
            || currentHost.OptionButtonPrefab == null
            || currentHost.OptionsContainer == null)
        {
            Debug.LogError(
                "DialogueWindowRuntime: назначьте Default Host (DialoguePanelHost с панелью, контейнером и префабом кнопки) "
                + "или передайте PanelHost в DialogueStartOptions.",
                this);
            return;
        }

        currentHost.Show(frame.Text, speakerName);

        // Destroy old buttons
        foreach (GameObject button in activeButtons)
        {
            if (button != null)
            {
                Destroy(button);
            }
        }

        activeButtons.Clear();

        DialogueOptionsLayout optionsLayout = currentHost.GetOptionsLayout();
        if (optionsLayout == null)
        {
            Debug.LogError("DialogueWindowRuntime: на контейнере кнопок не удалось создать DialogueOptionsLayout.", this);
            return;
        }

        // Clear also removes children that activeButtons does not track. BeginLayout must come
        // before AddButton so the prefab size is cached.
        optionsLayout.Clear();
        optionsLayout.BeginLayout(currentHost.OptionButtonPrefab);

        int totalButtons = frame.DialogueButtons.Count;
        int spawnIndex = 0;

        foreach (DialogueButton dialogueButton in frame.DialogueButtons)
        {
            // spawnIndex and totalButtons drive the grid placement; with 3 buttons, indices 0 and
            // 1 share the first row and index 2 is centred below them.
            GameObject button = optionsLayout.AddButton(
                currentHost.OptionButtonPrefab,
                spawnIndex,
                totalButtons);
            spawnIndex++;
            button.GetComponent<DialogueOptionButton>()
                .Setup(dialogueButton, dialogueFlow ?? this);
            activeButtons.Add(button);
        }

        // Runs UpdateInteractable on every new button once all of them are spawned.
        RefreshOptionButtons();
    }

    private void CloseDialoguePanels()
    {
        if (currentHost != null)
        {
            currentHost.Hide();
        }
    }

    public void RefreshOptionButtons()
    {
        foreach (GameObject button in activeButtons)
        {
            button.GetComponent<DialogueOptionButton>()?.UpdateInteractable();
        }
    }

    private void UpdateSellButtons()
    {
        // Вместо активации/деактивации спец-кнопок мы просто обновляем интерактивность основных кнопок
        RefreshOptionButtons();
    }

    public void RegisterSellScroll(WorldScroll2D scroll)
    {
        // Scroll and resource registrations are exclusive: a non-null scroll clears the resource,
        // but null clears only the scroll. Example: with resource R registered,
        // RegisterSellScroll(null) leaves R in place, while RegisterSellScroll(S) leaves S and no
        // resource.
        if (scroll != null)
        {
            currentSellResource = null;
        }

        currentSellScroll = scroll;
        // Обновляем текст кнопки при регистрации (сопоставление — в DialogueOptionButton)
        UpdateSellButtonTexts();
    }

    public void RegisterSellResource(WorldResource2D resource)
    {
        if (resource != null)
        {
            currentSellScroll = null;
        }

        currentSellResource = resource;
        // Обновляем текст кнопки при регистрации (сопоставление — в DialogueOptionButton)
        UpdateSellButtonTexts();
    }

    private void UpdateSellButtonTexts()
    {
        foreach (GameObject button in activeButtons)
        {
            button.GetComponent<DialogueOptionButton>()?.UpdateButtonText();
        }
    }
}

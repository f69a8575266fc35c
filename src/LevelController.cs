/*
 * Switches the game world between its normal interactive state and workbench or sleep states, and
 * shows timed sleep panels. Entering the workbench hides the main location and physics objects,
 * turns off interaction, opens the craft and guidebook windows and teleports the camera. Leaving
 * reverses this through EnsureLeftWorkbenchMode, which CameraSceneController also calls when it
 * commits a non-workbench view. NextDay runs a coroutine that hides the world for three seconds
 * behind the sleep panel and then prepares the adventure events for the new day.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Set unconditionally in Awake, so the most recently awakened controller is the one other code
    /// reaches.
    /// </summary>
    public static LevelController Instance;

    [SerializeField] GameObject mainLocation;

    [Header("Сон")]
    [SerializeField] GameObject sleepPanel;
    [SerializeField] GameObject sleepBlockedPanel;
    [SerializeField] TMP_Text sleepBlockedMessageText;
    [SerializeField] AdventureManager adventureManager;
    [SerializeField] string sleepBlockedMessage = "Сначала нужно дождаться, пока все посетители уйдут.";
    [SerializeField, Min(0.1f)] float sleepBlockedMessageDuration = 3f;

    Coroutine nextDayCoroutine;
    Coroutine sleepBlockedMessageCoroutine;

    [Header("Activate Level Object Frame")]
    [SerializeField] GameObject activatableObject;

    private bool canInteract = true;

    /// <summary>
    /// Interaction also stops while the player holds an item, whatever canInteract says.
    /// </summary>
    public bool CanInteract => canInteract && !PlayerHeldItemTracker.IsHoldingItem;

    public List<GameObject> PhysicalObjects;

    /// <summary>
    /// Returns false only when no object is assigned; the end-of-game state is marked only when
    /// activating.
    /// </summary>
    public bool SetEndOfGamePanelActive(bool active)
    {
        if (activatableObject == null)
        {
            Debug.LogWarning("LevelController: не назначен GameObject для Activate Level Object Frame.");
            return false;
        }

        activatableObject.SetActive(active);
        if (active)
        {
            EndOfGameState.MarkReached();
        }

        return true;
    }

    private void Awake()
    {
        Instance = this;
        // sleepPanel has no null check and must be assigned.
        sleepPanel.SetActive(false);
        if (sleepBlockedPanel != null)
        {
            sleepBlockedPanel.SetActive(false);
        }
    }

    private void Start()
    {
        if (adventureManager != null)
        {
            // Prepares events for the first day; NextDayRoutine prepares them for later days.
            adventureManager.PrepareEventsForNewDay();
        }
    }

    public void StartCraft()
    {
        EnterWorkbenchMode(CameraSceneId.Craft);
    }

    public void StartGuidebook()
    {
        EnterWorkbenchMode(CameraSceneId.Guidebook);
    }

    public bool CanLeaveWorkbench()
    {
        // With no workbench host present, leaving is always allowed.
        return CraftWorkbenchHost.Instance == null
            || !CraftWorkbenchHost.Instance.IsWorkbenchExitBlocked;
    }

    /// <summary>Уходит из мастерской в Craft room, если выход не заблокирован.</summary>
    public bool TryLeaveWorkbench()
    {
        if (!CanLeaveWorkbench())
        {
            return false;
        }

        EndCraftMode();
        return true;
    }

    /// <summary>Гарантирует выход из мастерской и скрытие её UI при обходе кнопок камеры.</summary>
    public void EnsureLeftWorkbenchMode()
    {
        // EndCraftMode calls this and then teleports to CraftRoom, whose commit calls it again
        // through CameraSceneController.
        if (CraftWorkbenchHost.Active != null)
        {
            CraftWorkbenchHost.Active.HideCraftWindowUI();
        }

        if (Guidebook.Instance != null)
        {
            Guidebook.Instance.HideGuidebookWindowUI();
        }

        SetWorldActive(true);
    }

    public void EndCraftMode()
    {
        EnsureLeftWorkbenchMode();

        if (CameraSceneController.Instance != null)
        {
            CameraSceneController.Instance.TeleportCameraToScene(CameraSceneId.CraftRoom);
        }
    }

    void SetPlayerState(bool state)
    {
        canInteract = state;
    }

    void SetWorldActive(bool state)
    {
        SetMainLocation(state);
        SetPlayerState(state);
        SetPhysicalObjects(state);
    }

    void EnterWorkbenchMode(CameraSceneId targetScene)
    {
        // Both singletons are required, and the travel check runs before any world state changes,
        // so a refused trip leaves everything as it was.
        if (CameraSceneController.Instance == null || Guidebook.Instance == null)
        {
            return;
        }

        if (!CameraSceneController.Instance.CanTravelToScene(targetScene))
        {
            return;
        }

        SetWorldActive(false);
        // Both windows open whichever of Craft or Guidebook is the target; only the camera
        // destination differs.
        CraftWorkbenchHost.Active?.OpenCraftWindow();
        Guidebook.Instance.OpenGuidebook();
        CameraSceneController.Instance.TeleportCameraToScene(targetScene);
    }

    /// <summary> Active / не активные physics‑объекты </summary>
    void SetPhysicalObjects(bool state)
    {
        foreach (GameObject physicalObject in PhysicalObjects)
        {
            if (physicalObject != null)
            {
                physicalObject.SetActive(state);
            }
        }
    }

    /// <summary> главная локация </summary>
    void SetMainLocation(bool state)
    {
        if (mainLocation != null)
        {
            mainLocation.SetActive(state);
        }
    }

    public void NextDay()
    {
        // Calling again during the sleep restarts the three-second wait instead of running two
        // routines.
        if (nextDayCoroutine != null)
        {
            StopCoroutine(nextDayCoroutine);
        }
        nextDayCoroutine = StartCoroutine(NextDayRoutine());
    }

    /// <summary>Показывает панель с сообщением о том, что уйти в сон пока нельзя.</summary>
    public void ShowSleepBlockedMessage(string message = null)
    {
        if (sleepBlockedPanel == null)
        {
            return;
        }

        // A new message restarts the display timer instead of stacking panels.
        if (sleepBlockedMessageCoroutine != null)
        {
            StopCoroutine(sleepBlockedMessageCoroutine);
        }

        sleepBlockedMessageCoroutine = StartCoroutine(ShowSleepBlockedMessageRoutine(message));
    }

    IEnumerator ShowSleepBlockedMessageRoutine(string message)
    {
        if (sleepBlockedMessageText != null)
        {
            // Null or blank text falls back to the configured default message.
            sleepBlockedMessageText.text = string.IsNullOrWhiteSpace(message)
                ? sleepBlockedMessage
                : message;
        }

        sleepBlockedPanel.SetActive(true);
        yield return new WaitForSeconds(sleepBlockedMessageDuration);
        sleepBlockedPanel.SetActive(false);
        sleepBlockedMessageCoroutine = null;
    }

    IEnumerator NextDayRoutine()
    {
        sleepPanel.SetActive(true);
        SetWorldActive(false);
        yield return new WaitForSeconds(3f);
        sleepPanel.SetActive(false);
        nextDayCoroutine = null;

        SetWorldActive(true);
        if (adventureManager != null)
        {
            adventureManager.PrepareEventsForNewDay();
        }
    }
}

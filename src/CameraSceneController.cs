/*
 * Tracks which camera viewpoint is active and moves the camera between named viewpoints, gating
 * each trip by workbench locks and tutorial rules. Viewpoints come from CameraSceneSpot components
 * and go into a dictionary keyed by the enum name. A smooth move stores its target in pendingScene
 * and commits it only when CameraMover reports arrival, while a teleport commits at once.
 * Committing updates ActiveScene, raises OnViewChanged and refreshes every registered button's
 * interactable state, which is also refreshed on tutorial steps and day changes. A single instance
 * is kept through the static Instance field.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CameraSceneController : MonoBehaviour
{
    [Header("Scenes")]
    [Tooltip("Опционально: все CameraSceneSpot под этим объектом добавятся автоматически.")]
    [SerializeField] private Transform scenesRoot;
    [Tooltip("Перетащите сюда компоненты CameraSceneSpot — по одному объекту на строку.")]
    [SerializeField] private List<CameraSceneSpot> spots;
    /// <summary>
    /// Keys are CameraSceneId names, so only keys that parse back to the enum can be travelled to.
    /// </summary>
    Dictionary<string, Scene> sceneDictionary;

    [Header("Camera")]
    [SerializeField] CameraMover cameraScript;
    [Tooltip("Камера телепортируется сюда при старте сцены.")]
    [SerializeField] CameraSceneId initialScene = CameraSceneId.SaleRoom;

    [Header("Туториал")]
    [SerializeField] TutorialController tutorialController;


    public static CameraSceneController Instance;

    public event Action<CameraSceneId> OnViewChanged;

    public IReadOnlyDictionary<string, Scene> SceneDictionary
    {
        get
        {
            // The dictionary is rebuilt on access when missing or empty, so it can be read before
            // Awake.
            if (sceneDictionary == null || sceneDictionary.Count == 0)
            {
                InitializeSceneDictionary();
            }
            return sceneDictionary;
        }
    }
    public CameraSceneId? ActiveScene { get; private set; }
    public bool IsViewingSaleRoom => ActiveScene == CameraSceneId.SaleRoom;

    /// <summary>
    /// Holds the target of a smooth move in flight; HandleCameraMoveComplete commits it and any
    /// teleport clears it.
    /// </summary>
    private CameraSceneId? pendingScene;
    /// <summary>
    /// Only buttons whose target parses to a CameraSceneId are kept here for interactable
    /// refreshes.
    /// </summary>
    private readonly List<(Button button, CameraSceneId target)> sceneChangeButtons = new();

    void Awake()
    {
        // A second controller destroys its whole GameObject, leaving the first as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        InitializeSceneDictionary();

        if (cameraScript != null)
        {
            cameraScript.OnMoveComplete += HandleCameraMoveComplete;
        }

        // ActiveScene is still null here, so this first placement skips the tutorial and guidebook
        // gates, though not the workbench lock check.
        TeleportCameraToScene(initialScene);
    }

    private void Start()
    {
        // A controller found by search is cached in tutorialController, so OnDestroy unsubscribes
        // from the same object.
        var tutorial = ResolveTutorialController();
        if (tutorial != null)
        {
            tutorial.StepShown += HandleTutorialStepShown;
            tutorial.StepCompleted += HandleTutorialStepCompleted;
        }

        CustomerManager.OnDayChanged += HandleShopDayChanged;
    }

    private void OnDestroy()
    {
        if (cameraScript != null)
        {
            cameraScript.OnMoveComplete -= HandleCameraMoveComplete;
        }

        if (tutorialController != null)
        {
            tutorialController.StepShown -= HandleTutorialStepShown;
            tutorialController.StepCompleted -= HandleTutorialStepCompleted;
        }

        CustomerManager.OnDayChanged -= HandleShopDayChanged;
    }

    private void HandleShopDayChanged(int dayIndex)
    {
        RefreshAllSceneButtonInteractables();
    }

    private void HandleTutorialStepShown(int stepIndex)
    {
        RefreshAllSceneButtonInteractables();
    }

    private void HandleTutorialStepCompleted(int stepIndex)
    {
        RefreshAllSceneButtonInteractables();
    }

    /// <summary>
    /// Checks run in order: workbench lock, enum name, travel rules, mover busy; only then is the
    /// target remembered and the move started.
    /// </summary>
    public void MoveCameraToScene(Scene scene)
    {
        if (IsWorkbenchViewSwitchBlocked(scene))
        {
            return;
        }

        CameraSceneId? sceneId = ResolveSceneId(scene.Name);
        if (!sceneId.HasValue || !IsSceneTravelAllowed(sceneId.Value))
        {
            return;
        }

        // Smooth moves commit the scene only when the mover reports completion. The mover ignores a
        // request while it is already moving, so the pending id of that earlier move is kept.
        if (cameraScript.IsMoving)
        {
            return;
        }

        // Set before the move starts so the completion handler has a target to commit.
        pendingScene = sceneId.Value;
        cameraScript.MoveToClosest(scene.EntryPoint);
    }

    public void MoveCameraToScene(CameraSceneId id)
    {
        Scene scene = GetSceneByName(id);
        if (scene == null) return;
        MoveCameraToScene(scene);
    }

    public Scene GetSceneByName(string name)
    {
        // Reads the field directly, so it relies on Awake having built the dictionary.
        if (sceneDictionary.TryGetValue(name, out Scene foundScene))
        {
            return foundScene;
        }
        Debug.LogError("No scene under given name: " + name);
        return null;
    }

    public Scene GetSceneByName(CameraSceneId id)
    {
        return GetSceneByName(id.ToSceneKey());
    }

    /// <summary>
    /// Each call adds another click listener and list entry, so registering the same button twice
    /// makes it fire twice. The click checks the travel rules again because they can change between
    /// refreshes.
    /// </summary>
    public bool RegisterButton(Button button, string target)
    {
        Scene scene = GetSceneByName(target);
        if (scene == null) return false;

        CameraSceneId? sceneId = ResolveSceneId(target);

        button.onClick.AddListener(() =>
        {
            if (sceneId.HasValue && !IsSceneTravelAllowed(sceneId.Value))
            {
                return;
            }

            MoveCameraToScene(scene);
        });

        if (sceneId.HasValue)
        {
            sceneChangeButtons.Add((button, sceneId.Value));
            RefreshSceneButtonInteractable(button, sceneId.Value);
        }

        return true;
    }

    public bool RegisterButton(Button button, CameraSceneId target)
    {
        return RegisterButton(button, target.ToSceneKey());
    }

    void InitializeSceneDictionary()
    {
        // Spots under scenesRoot are added before the explicit list, and TryAdd keeps the first
        // entry, so a root child wins a name clash.
        sceneDictionary = new Dictionary<string, Scene>();

        if (scenesRoot != null)
        {
            // The true argument includes inactive children.
            foreach (CameraSceneSpot spot in scenesRoot.GetComponentsInChildren<CameraSceneSpot>(true))
            {
                TryAddSpot(spot);
            }
        }

        if (spots != null)
        {
            foreach (CameraSceneSpot spot in spots)
            {
                if (spot != null)
                {
                    TryAddSpot(spot);
                }
            }
        }
    }

    void TryAddSpot(CameraSceneSpot spot)
    {
        Scene sceneDto = spot.ToSceneDto();
        if (string.IsNullOrEmpty(sceneDto.Name))
        {
            Debug.LogWarning($"CameraSceneSpot on '{spot.name}' has no scene id.", spot);
            return;
        }

        if (!sceneDictionary.TryAdd(sceneDto.Name, sceneDto))
        {
            Debug.LogWarning($"Duplicate scene name detected: {sceneDto.Name}. Skipping.");
        }
    }

    public void TeleportCameraToScene(Scene scene)
    {
        if (IsWorkbenchViewSwitchBlocked(scene))
        {
            return;
        }

        CameraSceneId? sceneId = ResolveSceneId(scene.Name);
        if (!sceneId.HasValue) return;

        // Only the very first placement, while no scene is active, skips the travel rules.
        bool allowInitialPlacement = ActiveScene == null;
        if (!IsSceneTravelAllowed(sceneId.Value, allowInitialPlacement))
        {
            return;
        }

        cameraScript.Teleport(scene.EntryPoint);
        // Teleport stops the mover without a completion event, so a pending smooth target is
        // discarded here.
        pendingScene = null;
        CommitScene(sceneId.Value);
    }

    public void TeleportCameraToScene(CameraSceneId id)
    {
        Scene scene = GetSceneByName(id);
        if (scene == null) return;

        TeleportCameraToScene(scene);
    }

    private static bool IsWorkbenchViewSwitchBlocked(Scene scene)
    {
        // Blocks only requests whose target is Craft or Guidebook, and only while the workbench
        // host exists and reports its exit blocked.
        if (scene == null || CraftWorkbenchHost.Instance == null
            || !CraftWorkbenchHost.Instance.IsWorkbenchExitBlocked)
        {
            return false;
        }

        string craftKey = CameraSceneId.Craft.ToSceneKey();
        string guidebookKey = CameraSceneId.Guidebook.ToSceneKey();
        return scene.Name == craftKey || scene.Name == guidebookKey;
    }

    public void TeleportCameraToSceneByName(string sceneName)
    {
        Scene scene = GetSceneByName(sceneName);
        if (scene == null) return;

        TeleportCameraToScene(scene);
    }

    public void TeleportCameraToSceneByName(CameraSceneId id)
    {
        TeleportCameraToScene(id);
    }

    public bool CanTravelToScene(CameraSceneId target)
    {
        return IsSceneTravelAllowed(target);
    }

    void HandleCameraMoveComplete()
    {
        // A completion with no pending target, such as one from a direct CameraMover call, changes
        // nothing.
        if (!pendingScene.HasValue)
        {
            return;
        }

        CommitScene(pendingScene.Value);
        pendingScene = null;
    }

    void CommitScene(CameraSceneId scene)
    {
        // Committing the scene that is already active raises no event and skips the refresh.
        if (ActiveScene == scene)
        {
            return;
        }

        // Any scene other than Craft or Guidebook forces the workbench UI closed and the world
        // active before listeners hear of the change.
        if (scene != CameraSceneId.Craft && scene != CameraSceneId.Guidebook)
        {
            LevelController.Instance?.EnsureLeftWorkbenchMode();
        }

        ActiveScene = scene;
        OnViewChanged?.Invoke(scene);
        RefreshAllSceneButtonInteractables();
    }

    private static CameraSceneId? ResolveSceneId(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return null;
        }

        // Enum.TryParse is case-sensitive here and also accepts numeric text.
        if (Enum.TryParse(sceneName, out CameraSceneId id))
        {
            return id;
        }

        return null;
    }

    private TutorialController ResolveTutorialController()
    {
        if (tutorialController != null)
        {
            return tutorialController;
        }

        tutorialController = FindFirstObjectByType<TutorialController>();
        return tutorialController;
    }

    /// <summary>
    /// Rules apply in order: initial placement allows everything; a guidebook lock denies
    /// Guidebook; Craft↔Guidebook switches and moves from Craft or Guidebook to CraftRoom are
    /// allowed whatever the tutorial says; with no tutorial everything else is allowed, otherwise
    /// the tutorial decides. Example: active Craft, target Guidebook, no lock gives true without
    /// asking the tutorial.
    /// </summary>
    private bool IsSceneTravelAllowed(CameraSceneId target, bool allowInitialPlacement = false)
    {
        if (allowInitialPlacement)
        {
            return true;
        }

        if (target == CameraSceneId.Guidebook && IsGuidebookViewSwitchBlocked())
        {
            return false;
        }

        if (IsWorkbenchViewSwitch(target))
        {
            return true;
        }

        if (IsLeavingWorkbenchToCraftRoom(target))
        {
            return true;
        }

        TutorialController tutorial = ResolveTutorialController();
        if (tutorial == null)
        {
            return true;
        }

        return tutorial.CanTravelToScene(target);
    }

    /// <summary>Переключения Craft ↔ Guidebook не считаются выходом из мастерской.</summary>
    private bool IsWorkbenchViewSwitch(CameraSceneId target)
    {
        // With no active scene there is no switch to recognise.
        if (!ActiveScene.HasValue)
        {
            return false;
        }

        bool fromWorkbench = ActiveScene == CameraSceneId.Craft
            || ActiveScene == CameraSceneId.Guidebook;
        bool toWorkbench = target == CameraSceneId.Craft
            || target == CameraSceneId.Guidebook;
        return fromWorkbench && toWorkbench;
    }

    private bool IsLeavingWorkbenchToCraftRoom(CameraSceneId target)
    {
        if (target != CameraSceneId.CraftRoom || !ActiveScene.HasValue)
        {
            return false;
        }

        return ActiveScene == CameraSceneId.Craft || ActiveScene == CameraSceneId.Guidebook;
    }

    private static bool IsGuidebookViewSwitchBlocked()
    {
        return CraftWorkbenchHost.Instance != null
               && CraftWorkbenchHost.Instance.BlocksGuidebookViewSwitch;
    }

    public void RefreshTravelButtons()
    {
        RefreshAllSceneButtonInteractables();
    }

    private static void RefreshSceneButtonInteractable(Button button, CameraSceneId target)
    {
        if (button == null || Instance == null)
        {
            return;
        }

        // A button is disabled exactly when IsSceneTravelAllowed denies its target under the
        // current active scene and tutorial state.
        button.interactable = Instance.IsSceneTravelAllowed(target);
    }

    private void RefreshAllSceneButtonInteractables()
    {
        for (int i = 0; i < sceneChangeButtons.Count; i++)
        {
            (Button button, CameraSceneId target) = sceneChangeButtons[i];
            RefreshSceneButtonInteractable(button, target);
        }
    }
}

/// <summary>
/// Plain pair of a name and an entry point; CameraSceneSpot builds a new one on each ToSceneDto
/// call.
/// </summary>
[Serializable]
public class Scene
{
    public string Name;
    public GameObject EntryPoint;
}

public static class CameraSceneIdExtensions
{
    public static string ToSceneKey(this CameraSceneId id)
    {
        // Имена сцен в проекте совпадают с членами enum
        return id.ToString();
    }
}

/// <summary>
/// Компонент на пустом объекте: выбирает сцену и назначает точку входа камеры.
/// </summary>
public class CameraSceneSpot : MonoBehaviour
{
    [SerializeField] private CameraSceneId sceneId;
    [SerializeField] private GameObject entryPoint;

    public CameraSceneId SceneId => sceneId;
    public string SceneName => sceneId.ToSceneKey();
    public GameObject EntryPoint => entryPoint;

    /// <summary>
    /// Builds a new Scene on each call, so the dictionary keeps the values read at initialisation.
    /// </summary>
    internal Scene ToSceneDto() => new Scene
    {
        Name = sceneId.ToSceneKey(),
        EntryPoint = entryPoint
    };
}

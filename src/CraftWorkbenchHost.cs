/*
 * Gives the scene one entry point to the craft module. Awake registers this host and looks up a
 * CraftSystemV2, and the UI calls are forwarded to that module. Most calls do nothing when no
 * module was found. The execution order of -100 runs Awake before default-order scripts, so
 * Instance is already set when they first use it.
 */
using UnityEngine;

/// <summary>
/// Единый вход в мастерскую. Скрипты и кнопки UI должны обращаться только сюда,
/// без классов конкретной версии (V1/V2).
/// </summary>
[DefaultExecutionOrder(-100)]
public class CraftWorkbenchHost : MonoBehaviour
{
    public static CraftWorkbenchHost Instance { get; private set; }

    /// <summary>
    /// Null when there is no host or no module was resolved, so callers must check it.
    /// </summary>
    public static ICraftWorkbench Active =>
        Instance != null ? Instance.craftModule : null;

    [SerializeField] private CraftSystemV2 craftModule;

    public CraftSystemV2 CraftModule => craftModule;
        
    public bool IsWorkbenchExitBlocked =>
        craftModule != null && craftModule.BlocksWorkbenchExit;

    public bool BlocksGuidebookViewSwitch =>
        craftModule != null && craftModule.BlocksGuidebookViewSwitch;

    private void Awake()
    {
        // The last host to wake overwrites any earlier one.
        Instance = this;
        ResolveCraftModule();
    }

    private void OnDestroy()
    {
        // Clears Instance only while it still points here, so a newer host stays registered.
        if (Instance == this)
            Instance = null;
    }

    private void ResolveCraftModule()
    {
        if (craftModule == null)
            craftModule = GetComponent<CraftSystemV2>();

        // The module is taken from the inspector field first, then from this object, then from a
        // scene-wide search that also covers inactive objects.
        if (craftModule == null)
            craftModule = Object.FindFirstObjectByType<CraftSystemV2>(FindObjectsInactive.Include);

        if (craftModule == null)
            Debug.LogError("[CraftWorkbenchHost] CraftSystemV2 не найден. Добавьте компонент на SceneManager или назначьте в инспекторе.", this);
    }

    public void OpenMainPanel()
    {
        craftModule?.OpenMainPanel();
    }

    public void OpenColorPanel()
    {
        craftModule?.OpenColorPanel();
    }

    public void Craft()
    {
        craftModule?.Craft();
    }

    public void ToggleCustomerRequestPanel()
    {
        craftModule?.ToggleCustomerRequestPanel();
    }

    public void CloseCraftWindow()
    {
        if (craftModule != null)
            craftModule.CloseCraftWindow();
        else
            LevelController.Instance?.TryLeaveWorkbench();
    }
}

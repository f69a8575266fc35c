/*
 * Bundles one dialogue panel: its root object, the container for option buttons and the button
 * prefab. Show and Hide toggle the root. GetOptionsLayout returns the container's layout component
 * and adds one on first use.
 */
using UnityEngine;

/// <summary>
/// Панель диалога: корень, контейнер кнопок и префаб кнопки. Несколько хостов — несколько наборов панелей.
/// Добавьте на корневой объект этого хоста.
/// </summary>
public class DialoguePanelHost : MonoBehaviour
{
    [SerializeField]
    private GameObject panelRoot;

    [SerializeField]
    private Transform optionsContainer;

    [SerializeField]
    private GameObject optionButtonPrefab;

    public Transform OptionsContainer => optionsContainer;

    public GameObject OptionButtonPrefab => optionButtonPrefab;

    public DialogueOptionsLayout GetOptionsLayout()
    {
        if (optionsContainer == null)
        {
            return null;
        }

        DialogueOptionsLayout layout = optionsContainer.GetComponent<DialogueOptionsLayout>();
        if (layout == null)
        {
            layout = optionsContainer.gameObject.AddComponent<DialogueOptionsLayout>();
        }

        return layout;
    }

    public void Show(string text, string speakerName)
    {
        if (panelRoot == null)
        {
            return;
        }

        // The root is activated before Setup, so the text is written to a live panel; without a
        // DialoguePanelUI on the root, only the visibility changes.
        panelRoot.SetActive(true);
        DialoguePanelUI ui = panelRoot.GetComponent<DialoguePanelUI>();
        if (ui != null)
        {
            ui.Setup(text, speakerName);
        }
    }

    public void Hide()
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }
    }
}

using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene-building shared by the tests.</summary>
static class SceneKit
{
    /// <summary>A UI object under the parent (parented first, so a prefab's children stay in the prefab).</summary>
    public static RectTransform Ui(string name, Transform parent, Vector2 position, Vector2 size, params Type[] components)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        foreach (Type type in components)
            rect.gameObject.AddComponent(type);
        return rect;
    }

    /// <summary>
    /// A dialogue window under the canvas: the panel with its line, name and options, the host with
    /// the option-button prefab, and the runtime that shows frames on it.
    /// </summary>
    public static DialogueWindowRuntime DialogueWindow(Transform canvas, out GameObject panel, out TMP_Text line, out RectTransform options)
    {
        panel = Ui("DialoguePanel", canvas, new Vector2(0f, -200f), new Vector2(1200f, 600f), typeof(Image), typeof(DialoguePanelUI)).gameObject;
        line = Ui("Line", panel.transform, new Vector2(0f, 200f), new Vector2(1000f, 100f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        panel.GetComponent<DialoguePanelUI>().SetField("text", line)
            .SetField("nameText", Ui("Name", panel.transform, new Vector2(0f, 270f), new Vector2(400f, 40f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        options = Ui("Options", panel.transform, Vector2.zero, new Vector2(1000f, 300f));
        GameObject prefab = EngineHost.NewPrefab("Option", typeof(RectTransform), typeof(Image), typeof(Button), typeof(DialogueOptionButton));
        ((RectTransform)prefab.transform).sizeDelta = new Vector2(400f, 80f);
        TMP_Text label = Ui("Label", prefab.transform, Vector2.zero, new Vector2(400f, 80f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        label.raycastTarget = false;
        prefab.GetComponent<DialogueOptionButton>().SetField("icon", prefab.GetComponent<Image>())
            .SetField("text", label).SetField("button", prefab.GetComponent<Button>());
        var host = new GameObject("Host").AddComponent<DialoguePanelHost>().SetField("panelRoot", panel)
            .SetField("optionsContainer", options).SetField("optionButtonPrefab", prefab);
        return new GameObject("Dialogue").AddComponent<DialogueWindowRuntime>().SetField("defaultHost", host);
    }
}

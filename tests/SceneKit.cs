using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene-building shared by the tests.</summary>
static class SceneKit
{
    public static T Asset<T>(string name) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    public static DialogueButton Option(string text, Frame next = null) =>
        Asset<DialogueButton>(text).SetField("text", text).SetField("nextFrame", next);

    public static DialogueFrame Line(string text, params DialogueButton[] options) =>
        Asset<DialogueFrame>(text).SetField("text", text).SetField("dialogueButtons", new List<DialogueButton>(options));

    public static Sprite NewSprite() =>
        Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 100f);

    /// <summary>A 256 px sprite holding a black ring from radius <paramref name="hole"/> to 102 px on a clear
    /// ground (the default ring is 12 px wide around radius 96; a hole below 0 gives a solid disc).</summary>
    public static Sprite RingSprite(float hole = 90f)
    {
        var texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 256; x++)
            {
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(128f, 128f));
                texture.SetPixel(x, y, d >= hole && d <= 102f ? Color.black : new Color(0f, 0f, 0f, 0f));
            }
        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>The screen point at the centre of a UI object's rectangle.</summary>
    public static Vector2 Center(Component ui)
    {
        var corners = new Vector3[4];
        ((RectTransform)ui.transform).GetWorldCorners(corners);
        return (corners[0] + corners[2]) * 0.5f;
    }

    /// <summary>Stretches the rectangle over its whole parent.</summary>
    public static RectTransform Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }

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
    /// The main camera with its mover, and the scene controller with a spot per scene id given,
    /// each spot its own entry point, spacing world units apart along x; the first is initial.
    /// </summary>
    public static CameraSceneController Rooms(float spacing, params CameraSceneId[] scenes)
    {
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraMover));
        var spots = new List<CameraSceneSpot>();
        for (int i = 0; i < scenes.Length; i++)
        {
            var entry = new GameObject(scenes[i] + "Entry");
            entry.transform.position = new Vector3(spacing * i, 0f, 0f);
            spots.Add(entry.AddComponent<CameraSceneSpot>().SetField("sceneId", scenes[i]).SetField("entryPoint", entry));
        }

        return new GameObject("Scenes").AddComponent<CameraSceneController>().SetField("spots", spots)
            .SetField("cameraScript", camera.GetComponent<CameraMover>()).SetField("initialScene", scenes[0]);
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

using System;
using UnityEngine;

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
}

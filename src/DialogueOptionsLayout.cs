/*
 * Places option buttons by hand in a two-column grid hanging from the container's top edge, and
 * centres the last button when the count is odd. BeginLayout must run before a batch of AddButton
 * calls. It caches the button size from the prefab and turns off layout components that would
 * otherwise move the children.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Раскладка кнопок. При нечётном количестве последняя — по центру.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DialogueOptionsLayout : MonoBehaviour
{
    [SerializeField] private float horizontalGap = 0.2f;
    [SerializeField] private float verticalGap = 0.15f;

    private RectTransform containerRect;
    private Vector2 buttonSize;
    private bool layoutGroupsDisabled;

    public void Clear()
    {
        // Destroy takes effect at the end of the frame in Unity, so the old children still exist
        // while new buttons are added during the same frame.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Подготовка до спавна. Вызывать с тем же layout, что и <see cref="AddButton"/>.
    /// </summary>
    public void BeginLayout(GameObject buttonPrefab)
    {
        containerRect = (RectTransform)transform;
        RectTransform prefabRect = buttonPrefab.GetComponent<RectTransform>();
        // A missing RectTransform, or a width or height that is not positive, falls back to 10 or
        // 1 on that axis, so spacing never collapses to zero.
        buttonSize = prefabRect != null ? prefabRect.sizeDelta : new Vector2(10f, 1f);
        if (buttonSize.x <= 0f)
        {
            buttonSize.x = 10f;
        }

        if (buttonSize.y <= 0f)
        {
            buttonSize.y = 1f;
        }

        DisableAutoLayoutGroups();
    }

    /// <summary>
    /// Создать и позиционировать одну кнопку без ForceRebuild всего родителя.
    /// </summary>
    public GameObject AddButton(GameObject prefab, int index, int totalCount)
    {
        if (prefab == null || totalCount <= 0)
        {
            return null;
        }

        // Example with a cached size of 10 by 1 and the default gaps: index 3 of 5 gives row 1,
        // column 1, y = -(1 * 1.15) - 0.5 = -1.65 and x = 5 + 0.1 = 5.1. Index 4 of 5 is the odd
        // last button, so x = 0 and y = -2.8.
        int row = index / 2;
        int column = index % 2;
        bool isLastCentered = totalCount % 2 == 1 && index == totalCount - 1;
        bool isSingleCentered = totalCount == 1;

        GameObject spawned = Instantiate(prefab, transform);
        RectTransform buttonRect = spawned.GetComponent<RectTransform>();
        PrepareButtonRect(buttonRect);

        float x;
        // The half-height term is needed because the pivot is the button's centre while the anchor
        // is the container's top edge, so row 0 sits flush under that edge.
        float y = -(row * (buttonSize.y + verticalGap)) - buttonSize.y * 0.5f;

        if (isLastCentered || isSingleCentered)
        {
            x = 0f;
        }
        else
        {
            float columnOffset = buttonSize.x * 0.5f + horizontalGap * 0.5f;
            x = column == 0 ? -columnOffset : columnOffset;
        }

        buttonRect.sizeDelta = buttonSize;
        buttonRect.anchoredPosition = new Vector2(x, y);
        LayoutRebuilder.ForceRebuildLayoutImmediate(buttonRect);

        return spawned;
    }

    private void DisableAutoLayoutGroups()
    {
        // The flag makes this run only once per component, so a group that is switched back on
        // later is not switched off again.
        if (layoutGroupsDisabled)
        {
            return;
        }

        VerticalLayoutGroup verticalGroup = GetComponent<VerticalLayoutGroup>();
        if (verticalGroup != null)
        {
            verticalGroup.enabled = false;
        }

        HorizontalLayoutGroup horizontalGroup = GetComponent<HorizontalLayoutGroup>();
        if (horizontalGroup != null)
        {
            horizontalGroup.enabled = false;
        }

        ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
        if (fitter != null)
        {
            fitter.enabled = false;
        }

        layoutGroupsDisabled = true;
    }

    private static void PrepareButtonRect(RectTransform buttonRect)
    {
        buttonRect.localScale = Vector3.one;
        buttonRect.localRotation = Quaternion.identity;
        buttonRect.anchorMin = new Vector2(0.5f, 1f);
        buttonRect.anchorMax = new Vector2(0.5f, 1f);
        buttonRect.pivot = new Vector2(0.5f, 0.5f);
    }
}

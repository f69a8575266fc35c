/*
 * Shows a stack of short on-screen notices for gains of money, reputation, resources, inks, sigil
 * symbols, scrolls and guidebook entries. The static Notify methods drop invalid input and find
 * the scene's instance. They turn each gain into an icon, a tint, a title and an amount label, and
 * put that on a queue. One queue coroutine, guarded by the processing flag, spawns one panel per
 * frame and keeps running until every shown panel has finished. Each panel fades in, holds and
 * fades out on unscaled time, then is removed and destroyed, and the layout is rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AcquisitionNotificationCanvas : MonoBehaviour
{
    [Header("Префаб")]
    [SerializeField] private AcquisitionNotificationPanel panelPrefab;
    [SerializeField] private RectTransform panelContainer;

    [Header("Иконки по умолчанию")]
    [SerializeField] private AcquisitionNotificationIcons icons;

    [Header("Расположение")]
    [SerializeField] private AcquisitionNotificationStackEdge stackEdge = AcquisitionNotificationStackEdge.Bottom;
    [Range(0f, 1f)]
    [Tooltip("Горизонтальный якорь панели в контейнере (0 — слева, 0.5 — центр, 1 — справа).")]
    [SerializeField] private float horizontalAnchor = 0.5f;
    [Tooltip("Выставить якорь/пивот Panel Container так, чтобы стек рос вверх от нижнего края экрана.")]
    [SerializeField] private bool configureContainerAnchors = true;
    [Tooltip("Не трогать RectTransform префаба (только если корень — фиксированный размер и якорь снизу/сверху).")]
    [SerializeField] private bool respectPrefabLayout;

    [Header("Анимация")]
    [SerializeField] private float panelSpacing = 10f;
    /// <summary>
    /// Seconds of real time that a panel stays fully opaque between its fade-in and its fade-out.
    /// </summary>
    [SerializeField] private float displayDuration = 3.2f;
    [SerializeField] private float fadeInDuration = 0.22f;
    [SerializeField] private float fadeOutDuration = 0.35f;
    [SerializeField] private float slideDistance = 48f;
    [Tooltip("При Stack Edge = Top: сдвиг по X при появлении.")]
    [SerializeField] private bool slideFromRight = true;

    [Header("Подписи")]
    [SerializeField] private string moneyTitle = "Монеты";
    [SerializeField] private string reputationTitle = "Репутация";
    [SerializeField] private string guidebookTitle = "Справочник";
    [SerializeField] private string guidebookAmountLabel = "Новая запись";
    [SerializeField] private string symbolAmountLabel = "Новый знак";

    /// <summary>
    /// Holds everything a panel needs. Titles and labels are built as strings at enqueue time, so a
    /// queued notice keeps the text it had when it was queued.
    /// </summary>
    private struct PendingNotification
    {
        public Sprite Icon;
        public Color IconTint;
        public string Title;
        public string AmountLabel;
    }

    /// <summary>
    /// A reference type, so each AnimatePanel coroutine can remove exactly its own entry from the
    /// active list by identity.
    /// </summary>
    private sealed class ActiveNotification
    {
        public AcquisitionNotificationPanel Panel;
    }

    private readonly Queue<PendingNotification> queue = new Queue<PendingNotification>();
    private readonly List<ActiveNotification> active = new List<ActiveNotification>();

    /// <summary>
    /// True while a ProcessQueue coroutine runs; Enqueue and AnimatePanel check it so that only one
    /// such coroutine is started at a time.
    /// </summary>
    private bool processing;
    private VerticalLayoutGroup layoutGroup;
    private ContentSizeFitter containerSizeFitter;

    public static AcquisitionNotificationCanvas Instance { get; private set; }

    private void Awake()
    {
        // A duplicate returns here without taking Instance and without setting up its container;
        // it stays in the scene but receives no static notifications.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("В сцене несколько AcquisitionNotificationCanvas — оставлен первый.");
            return;
        }

        Instance = this;

        if (panelContainer == null)
        {
            // Falls back to this object's own RectTransform, which is null unless the object is a
            // UI element; EnsureLayoutGroup then does nothing.
            panelContainer = transform as RectTransform;
        }

        EnsureLayoutGroup();
    }

    private void OnEnable()
    {
        // Notices queued while this object was inactive could not start the queue; they are shown
        // now.
        if (!processing && queue.Count > 0)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static void NotifyMoney(int amount)
    {
        // Only positive amounts are shown.
        if (amount <= 0 || !TryGetInstance(out var canvas))
        {
            return;
        }

        Sprite icon = canvas.icons != null ? canvas.icons.MoneyIcon : null;
        canvas.Enqueue(icon, Color.white, canvas.moneyTitle, FormatSigned(amount));
    }

    public static void NotifyReputation(int delta)
    {
        // Negative deltas are accepted here: 5 is shown as "+5" and -3 as "-3".
        if (delta == 0 || !TryGetInstance(out var canvas))
        {
            return;
        }

        Sprite icon = canvas.icons != null ? canvas.icons.ReputationIcon : null;
        canvas.Enqueue(icon, Color.white, canvas.reputationTitle, FormatSigned(delta));
    }

    public static void NotifyResource(Resource resource, int count)
    {
        if (resource == null || count <= 0 || !TryGetInstance(out var canvas))
        {
            return;
        }

        canvas.Enqueue(resource.Icon, Color.white, resource.GetHoverTitle(), FormatMultiply(count));
    }

    public static void NotifyInk(Ink ink, int count)
    {
        if (ink == null || count <= 0 || !TryGetInstance(out var canvas))
        {
            return;
        }

        // Every ink uses the same default ink icon, tinted with the ink's own color to tell the
        // inks apart.
        Sprite icon = canvas.icons != null ? canvas.icons.InkIcon : null;
        canvas.Enqueue(icon, ink.Color, ink.GetHoverTitle(), FormatMultiply(count));
    }

    public static void NotifySigilSymbol(SigilSymbol symbol)
    {
        if (symbol == null || !TryGetInstance(out var canvas))
        {
            return;
        }

        Sprite icon = symbol.Sprite;
        if (icon == null && canvas.icons != null)
        {
            icon = canvas.icons.SymbolFallbackIcon;
        }

        canvas.Enqueue(icon, Color.white, symbol.GetCraftTooltipTitle(), canvas.symbolAmountLabel);
    }

    public static void NotifyScroll(Scroll scroll)
    {
        if (scroll == null || !TryGetInstance(out var canvas))
        {
            return;
        }

        // The icon comes from the first inventory symbol that matches the scroll; if none matches,
        // the default scroll icon is used.
        SigilSymbol symbol = ResolveSymbol(scroll);
        Sprite icon = symbol != null ? symbol.Sprite : null;
        if (icon == null && canvas.icons != null)
        {
            icon = canvas.icons.ScrollIcon;
        }

        // For example, a scroll with 3 stars is shown as "×1 · 3★" and one with 0 stars as "×1".
        string amount = scroll.Stars > 0 ? $"×1 · {scroll.Stars}★" : "×1";
        canvas.Enqueue(icon, Color.white, scroll.GetDisplayTitle(), amount);
    }

    public static void NotifyGuidebookEntry(Entry entry)
    {
        if (entry == null || !TryGetInstance(out var canvas))
        {
            return;
        }

        Sprite icon = entry.Image;
        if (icon == null && canvas.icons != null)
        {
            icon = canvas.icons.GuidebookIcon;
        }

        string header = !string.IsNullOrWhiteSpace(entry.Header)
            ? canvas.guidebookTitle + ": " + entry.Header
            : canvas.guidebookTitle;
        // A nearly transparent entry color would hide the icon, so any alpha of 0.01 or below
        // falls back to white.
        Color tint = entry.Color.a > 0.01f ? entry.Color : Color.white;
        canvas.Enqueue(icon, tint, header, canvas.guidebookAmountLabel);
    }

    /// <summary>
    /// Queues the notices in a fixed order: money, reputation, resources, inks, symbols, then
    /// scrolls. Reputation is passed on only when it is positive, so a reward frame never shows a
    /// loss.
    /// </summary>
    public static void NotifyRewardFrame(RewardFrame reward)
    {
        if (reward == null)
        {
            return;
        }

        if (reward.Money > 0)
        {
            NotifyMoney(reward.Money);
        }

        if (reward.Reputation > 0)
        {
            NotifyReputation(reward.Reputation);
        }

        foreach (ResourceRewardEntry resourceEntry in reward.Resources)
        {
            if (resourceEntry?.resource == null || resourceEntry.count <= 0)
            {
                continue;
            }

            NotifyResource(resourceEntry.resource, resourceEntry.count);
        }

        foreach (InkRewardEntry inkEntry in reward.Inks)
        {
            if (inkEntry?.ink == null || inkEntry.count <= 0)
            {
                continue;
            }

            NotifyInk(inkEntry.ink, inkEntry.count);
        }

        foreach (SigilSymbol symbol in reward.SigilSymbols)
        {
            if (symbol == null)
            {
                continue;
            }

            NotifySigilSymbol(symbol);
        }

        foreach (ScrollRewardEntry scrollEntry in reward.Scrolls)
        {
            if (scrollEntry?.sigilSymbol == null || scrollEntry.count <= 0)
            {
                continue;
            }

            // Each scroll in the count becomes its own sigil scroll and its own panel, so an entry
            // with count 3 shows three panels.
            for (int i = 0; i < scrollEntry.count; i++)
            {
                Scroll scroll = Scroll.CreateSigil(scrollEntry.sigilSymbol, scrollEntry.elementType, scrollEntry.stars);
                NotifyScroll(scroll);
            }
        }
    }

    /// <summary>
    /// Repeats the container setup from Awake. TryGetInstance calls it on every notification, so
    /// layout settings changed in the inspector are applied again.
    /// </summary>
    public void EnsureInitialized()
    {
        if (panelContainer == null)
        {
            panelContainer = transform as RectTransform;
        }

        EnsureLayoutGroup();
    }

    private void EnsureContainerAnchors()
    {
        if (!configureContainerAnchors || panelContainer == null)
        {
            return;
        }

        float anchorX = panelContainer.anchorMin.x;
        // A container already anchored to a single X point keeps that X. A container stretched
        // horizontally is collapsed to horizontalAnchor instead.
        if (Mathf.Approximately(panelContainer.anchorMin.x, panelContainer.anchorMax.x))
        {
            anchorX = panelContainer.anchorMin.x;
        }
        else
        {
            anchorX = horizontalAnchor;
        }

        // Anchors and pivot are pinned at Y 0 or Y 1, so when the size fitter changes the height,
        // the container grows away from that edge.
        if (stackEdge == AcquisitionNotificationStackEdge.Bottom)
        {
            panelContainer.anchorMin = new Vector2(anchorX, 0f);
            panelContainer.anchorMax = new Vector2(anchorX, 0f);
            panelContainer.pivot = new Vector2(anchorX, 0f);
            return;
        }

        panelContainer.anchorMin = new Vector2(anchorX, 1f);
        panelContainer.anchorMax = new Vector2(anchorX, 1f);
        panelContainer.pivot = new Vector2(anchorX, 1f);
    }

    private void EnsureLayoutGroup()
    {
        if (panelContainer == null)
        {
            return;
        }

        EnsureContainerAnchors();

        // The group and the fitter are fetched or added, and their settings are written again on
        // every rebuild.
        layoutGroup = panelContainer.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup == null)
        {
            layoutGroup = panelContainer.gameObject.AddComponent<VerticalLayoutGroup>();
        }

        layoutGroup.spacing = panelSpacing;
        layoutGroup.padding = new RectOffset(0, 0, 0, 0);
        layoutGroup.childAlignment = stackEdge == AcquisitionNotificationStackEdge.Bottom
            ? TextAnchor.LowerCenter
            : TextAnchor.UpperCenter;
        // With size control off, the group reads each panel's own rect size, so the sizeDelta set
        // in PreparePanelForStack decides each panel's slot.
        layoutGroup.childControlWidth = false;
        layoutGroup.childControlHeight = false;
        layoutGroup.childForceExpandWidth = false;
        layoutGroup.childForceExpandHeight = false;
        layoutGroup.reverseArrangement = false;

        containerSizeFitter = panelContainer.GetComponent<ContentSizeFitter>();
        if (containerSizeFitter == null)
        {
            containerSizeFitter = panelContainer.gameObject.AddComponent<ContentSizeFitter>();
        }

        containerSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        // The container height follows the stack: three panels 80 high with spacing 10 give 3×80 +
        // 2×10 = 260.
        containerSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    private static bool TryGetInstance(out AcquisitionNotificationCanvas canvas)
    {
        if (Instance != null)
        {
            canvas = Instance;
            canvas.EnsureInitialized();
            return true;
        }

        // Also finds inactive objects. Instance is not set here, only in Awake, so until the found
        // object wakes, each notification repeats this search.
        canvas = FindFirstObjectByType<AcquisitionNotificationCanvas>(FindObjectsInactive.Include);
        if (canvas == null)
        {
            Debug.LogWarning("AcquisitionNotificationCanvas не найден в сцене — уведомление пропущено.");
            return false;
        }

        canvas.EnsureInitialized();
        return true;
    }

    private static SigilSymbol ResolveSymbol(Scroll scroll)
    {
        if (scroll == null || Inventory.Instance == null)
        {
            return null;
        }

        // Returns the first matching inventory symbol, or null when there is no inventory or no
        // match.
        foreach (SigilSymbol symbol in Inventory.Instance.SigilSymbols)
        {
            if (symbol != null && scroll.MatchesSigilSymbol(symbol))
            {
                return symbol;
            }
        }

        return null;
    }

    private static string FormatSigned(int value)
    {
        if (value > 0)
        {
            return $"+{value}";
        }

        return value.ToString();
    }

    private static string FormatMultiply(int count)
    {
        // Callers already drop counts of zero or less, so in practice this branch handles only a
        // count of 1.
        if (count <= 1)
        {
            return "×1";
        }

        return $"×{count}";
    }

    private void Enqueue(Sprite icon, Color iconTint, string title, string amountLabel)
    {
        // Without a prefab or a container the notice is dropped with a warning, and nothing is
        // queued.
        if (panelPrefab == null || panelContainer == null)
        {
            Debug.LogWarning("AcquisitionNotificationCanvas: назначьте panelPrefab и panelContainer.");
            return;
        }

        queue.Enqueue(new PendingNotification
        {
            Icon = icon,
            IconTint = iconTint,
            Title = title,
            AmountLabel = amountLabel
        });

        if (!processing)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    private IEnumerator ProcessQueue()
    {
        processing = true;

        // The loop runs while anything is queued or still on screen. It ends only when both are
        // empty, and only then does processing go back to false.
        while (queue.Count > 0 || active.Count > 0)
        {
            while (queue.Count > 0)
            {
                PendingNotification data = queue.Dequeue();
                SpawnPanel(data);
                // One panel is spawned per frame, so a burst of notices appears in quick
                // succession, not all at once.
                yield return null;
            }

            // Keeps the coroutine alive while panels animate. New Enqueue calls during this time
            // only add to the queue, and the inner loop picks them up on its next pass.
            if (active.Count > 0)
            {
                yield return null;
                continue;
            }
        }

        processing = false;
    }

    private void SpawnPanel(PendingNotification data)
    {
        AcquisitionNotificationPanel panel = Instantiate(panelPrefab, panelContainer);
        // Activates the panel in case the prefab is saved inactive.
        panel.gameObject.SetActive(true);
        panel.SetContent(data.Icon, data.IconTint, data.Title, data.AmountLabel);
        if (!respectPrefabLayout)
        {
            PreparePanelForStack(panel);
        }
        // Alpha is set to 0 before the first render so the panel does not flash before its
        // fade-in.
        panel.SetAlpha(0f);
        PlacePanelInStack(panel.RectTransform);

        var entry = new ActiveNotification { Panel = panel };
        active.Add(entry);
        // Rebuilds the layout at once so the new panel has its place in the stack on the frame it
        // appears.
        RebuildStackLayout();

        StartCoroutine(AnimatePanel(entry));
    }

    private void PreparePanelForStack(AcquisitionNotificationPanel panel)
    {
        RectTransform rect = panel.RectTransform;
        if (rect == null)
        {
            return;
        }

        // With stretch anchors, sizeDelta is measured relative to the parent, so the panel's stack
        // size is forced in below.
        if (panel.UsesStretchAnchors)
        {
            Debug.LogWarning(
                "Префаб уведомления растянут на весь родитель — при спавне подставляется Stack Size с панели. " +
                "Лучше задать корню фиксированный размер (не stretch).",
                panelPrefab);
        }

        rect.localScale = Vector3.one;
        rect.localRotation = Quaternion.identity;

        Vector2 stackSize = panel.ResolveStackSize();
        // Point anchors on X at horizontalAnchor make sizeDelta an absolute size, which the layout
        // group then reads as the slot size.
        rect.anchorMin = new Vector2(horizontalAnchor, 0.5f);
        rect.anchorMax = new Vector2(horizontalAnchor, 0.5f);
        rect.pivot = new Vector2(horizontalAnchor, 0.5f);
        rect.sizeDelta = stackSize;

        LayoutElement layoutElement = panel.GetComponent<LayoutElement>();
        if (layoutElement == null)
        {
            layoutElement = panel.gameObject.AddComponent<LayoutElement>();
        }

        // Min and preferred sizes are set to the same value so layout queries report a fixed size
        // for the panel.
        layoutElement.preferredWidth = stackSize.x;
        layoutElement.preferredHeight = stackSize.y;
        layoutElement.minWidth = stackSize.x;
        layoutElement.minHeight = stackSize.y;
    }

    private void PlacePanelInStack(RectTransform rect)
    {
        if (rect == null)
        {
            return;
        }

        // The layout lists children from top to bottom. Placing the new panel first (Bottom) or
        // last (Top) puts it on the side away from the pinned edge, so older panels keep their
        // places.
        if (stackEdge == AcquisitionNotificationStackEdge.Bottom)
        {
            rect.SetAsFirstSibling();
            return;
        }

        rect.SetAsLastSibling();
    }

    private void RebuildStackLayout()
    {
        if (panelContainer == null)
        {
            return;
        }

        EnsureLayoutGroup();
        LayoutRebuilder.ForceRebuildLayoutImmediate(panelContainer);
        // Forces canvases to update after the immediate layout rebuild.
        Canvas.ForceUpdateCanvases();
    }

    private IEnumerator AnimatePanel(ActiveNotification entry)
    {
        AcquisitionNotificationPanel panel = entry.Panel;
        if (panel == null)
        {
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            // Unscaled time keeps the animation running when Time.timeScale is 0, for example
            // during a pause.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / fadeInDuration);
            // Quadratic ease-out: at t = 0.5 the alpha is 1 - 0.5 × 0.5 = 0.75, so the panel
            // appears quickly and then settles.
            float ease = 1f - (1f - t) * (1f - t);
            panel.SetAlpha(ease);
            yield return null;
        }

        // Sets the alpha to exactly 1, because the last step of the loop can stop just short of
        // it.
        panel.SetAlpha(1f);
        yield return new WaitForSecondsRealtime(displayDuration);

        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / fadeOutDuration);
            // The fade-out is linear: alpha goes straight from 1 to 0 over fadeOutDuration.
            panel.SetAlpha(1f - t);
            yield return null;
        }

        // Removes this panel from the active list so that ProcessQueue can end once nothing is
        // left; then the remaining panels close the gap.
        active.Remove(entry);
        if (panel != null)
        {
            Destroy(panel.gameObject);
        }

        RebuildStackLayout();

        // Starts the queue again if notices are waiting but no queue coroutine is running, for
        // example notices queued while the object was inactive.
        if (queue.Count > 0 && !processing)
        {
            StartCoroutine(ProcessQueue());
        }
    }
}

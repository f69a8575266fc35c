using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Joins the mouse canvas and the accuracy evaluator over the workbench's drawing area: the
/// symbol's outline under the strokes, live accuracy while drawing, and the grade by the star table.
/// </summary>
public class SigilDrawingSession : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Сторона текстуры рисования (в пикселях).")]
    private int textureSize = 512;

    [SerializeField, Min(0f)]
    [Tooltip("Как часто (сек) пересчитывать точность во время рисования.")]
    private float liveEvaluationInterval = 0.25f;

    private UIDrawingCanvas canvas;
    private SigilDrawingAccuracyEvaluator evaluator;
    private RawImage drawingImage;
    private RawImage outlineImage;
    private SigilStarRatingTable starRating = new SigilStarRatingTable();
    private float pulledDistance;
    private int evaluatedRevision = -1;
    private float nextEvaluationTime;

    /// <summary>Input is taken while the canvas component is enabled.</summary>
    public bool IsDrawingActive => canvas != null && canvas.enabled;
    public bool IsPainting => IsDrawingActive && canvas.IsPaintingStroke;
    public float LastAccuracy => evaluator != null ? evaluator.LastAccuracy : 0f;
    public float LastCompletion => evaluator != null ? evaluator.LastCompletion : 0f;

    /// <summary>
    /// Builds the outline and drawing layers over the anchor once; later calls reuse them.
    /// </summary>
    public void EnsureBuilt(RectTransform anchor)
    {
        if (canvas != null)
        {
            return;
        }

        outlineImage = CreateLayer("SigilOutline", anchor);
        drawingImage = CreateLayer("SigilDrawing", anchor);
        canvas = drawingImage.gameObject.AddComponent<UIDrawingCanvas>();
        canvas.Configure(drawingImage.rectTransform, drawingImage, textureSize, textureSize);
        canvas.enabled = false;
        evaluator = drawingImage.gameObject.AddComponent<SigilDrawingAccuracyEvaluator>();
        evaluator.Configure(canvas, outlineImage);
    }

    public void SetBrushRadius(int radius)
    {
        if (canvas != null)
        {
            canvas.BrushRadius = radius;
        }
    }

    public void SetBrushColor(Color color) => canvas.BrushColor = color;

    public void SetStarRating(SigilStarRatingTable table) => starRating = table;

    /// <summary>
    /// Clears the strokes and shows the symbol's outline with input still off, so live values
    /// start again from zero.
    /// </summary>
    public void Prepare(SigilSymbol symbol, Color brushColor)
    {
        SetInput(false);
        StopGlow();
        SetLayersVisible(true);
        canvas.ClearDrawing();
        canvas.BrushColor = brushColor;
        pulledDistance = 0f;
        evaluator.SetReferenceSprite(symbol.Sprite);
        evaluator.EvaluateNow();
    }

    public void BeginDrawing() => SetInput(true);

    /// <summary>Stops input but keeps the strokes, which can still be graded or resumed.</summary>
    public void FreezeDrawingInput() => SetInput(false);

    public void ResumeDrawingInput() => SetInput(true);

    public void EndDrawing() => SetInput(false);

    public void Hide()
    {
        if (canvas == null)
        {
            return;
        }

        SetInput(false);
        StopGlow();
        SetLayersVisible(false);
    }

    /// <summary>
    /// Stroke length in texture pixels; a single tap adds half the brush radius.
    /// </summary>
    public bool HasPaintedContent(float minDistancePx) => canvas.TotalPaintedDistancePixels >= minDistancePx;

    /// <summary>
    /// Stroke length painted since the last pull, so each pixel of stroke is spent only once.
    /// </summary>
    public float PullPaintedDistanceDelta()
    {
        float delta = canvas.TotalPaintedDistancePixels - pulledDistance;
        pulledDistance = canvas.TotalPaintedDistancePixels;
        return delta;
    }

    public float Evaluate() => evaluator.EvaluateNow();

    /// <summary>
    /// Reads the last evaluated accuracy, so Evaluate is called first for a final grade.
    /// </summary>
    public bool Passed() => LastAccuracy * 100f >= starRating.MinPassPercent;

    public int GetStars() => starRating.GetStars(LastAccuracy);

    /// <summary>
    /// Passed strokes pulse toward the colour and back; failed ones darken and fade like ash.
    /// Yields frame by frame for the whole duration.
    /// </summary>
    public IEnumerator PlayCompletionGlow(bool passed, Color color, float duration)
    {
        Color target = passed ? color : Color.black;
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            float k = elapsed / duration;
            float weight = passed ? 1f - Mathf.Abs(1f - 2f * k) : k;
            drawingImage.color = new Color(
                Mathf.Lerp(1f, target.r, weight),
                Mathf.Lerp(1f, target.g, weight),
                Mathf.Lerp(1f, target.b, weight),
                passed ? 1f : 1f - weight);
            yield return null;
        }
    }

    public void StopGlow()
    {
        if (drawingImage != null)
        {
            drawingImage.color = Color.white;
        }
    }

    /// <summary>
    /// Re-grades new strokes at most once per interval, since each grade scans every pixel; the
    /// last strokes are graded once the interval has passed.
    /// </summary>
    private void Update()
    {
        if (canvas == null || canvas.AppliedRevision == evaluatedRevision || Time.unscaledTime < nextEvaluationTime)
        {
            return;
        }

        evaluatedRevision = canvas.AppliedRevision;
        nextEvaluationTime = Time.unscaledTime + liveEvaluationInterval;
        evaluator.EvaluateNow();
    }

    private void SetInput(bool accepted)
    {
        if (canvas != null)
        {
            canvas.enabled = accepted;
        }
    }

    private void SetLayersVisible(bool visible)
    {
        outlineImage.gameObject.SetActive(visible);
        drawingImage.gameObject.SetActive(visible);
    }

    /// <summary>
    /// A layer stretched over the anchor; it takes no raycasts, since the canvas reads the mouse
    /// itself and clicks stay with the button under it.
    /// </summary>
    private static RawImage CreateLayer(string layerName, RectTransform anchor)
    {
        RawImage image = new GameObject(layerName, typeof(RectTransform)).AddComponent<RawImage>();
        RectTransform rect = image.rectTransform;
        rect.SetParent(anchor, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        image.raycastTarget = false;
        return image;
    }
}

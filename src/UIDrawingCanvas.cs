/*
 * Lets the player paint with the left mouse button onto a UI texture. Each frame, the pointer is
 * mapped to a texture pixel, and filled discs are stamped into a CPU-side Color32 buffer, along a
 * line between samples, while a dirty rectangle grows. That rectangle is copied to the Texture2D
 * and applied at most once per applyInterval, or immediately when a stroke ends or FlushNow runs.
 * Each apply increments AppliedRevision.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public class UIDrawingCanvas : MonoBehaviour
{
    [Header("Canvas")]
    [SerializeField] private RectTransform drawingArea;
    [SerializeField] private RawImage drawingImage;
    [SerializeField] private int textureWidth = 512;
    [SerializeField] private int textureHeight = 512;

    [Header("Brush")]
    [SerializeField] private Color brushColor = Color.red;
    [SerializeField, Min(1)] private int brushRadius = 8;
    [SerializeField] private bool drawSmoothLine = true;
    /// <summary>
    /// Samples closer than this to the last painted pixel are skipped; 0 paints every sample.
    /// </summary>
    [SerializeField, Min(0f)] private float minPaintDistancePixels = 1f;
    /// <summary>
    /// Gap between disc stamps along a line; DrawLine never lets it drop below 0.5.
    /// </summary>
    [SerializeField, Min(0.5f)] private float lineStampSpacingPixels = 2.5f;
    [SerializeField, Min(0f)] private float applyInterval = 0.016f;

    private Texture2D drawingTexture;
    private Color32[] clearPixels;
    /// <summary>
    /// Row-major pixels at index y × width + x, with row 0 at the bottom. The brush writes only
    /// here, and the texture catches up on upload.
    /// </summary>
    private Color32[] pixelBuffer;
    private Color32[] uploadRegionBuffer;
    /// <summary>
    /// Last painted pixel of the current stroke; null makes the next sample stamp a single disc
    /// instead of a line.
    /// </summary>
    private Vector2Int? lastPixelPos;
    private Canvas parentCanvas;
    private bool textureDirty;
    private float nextApplyTime;

    private Vector2Int[] cachedBrushOffsets;
    private int cachedBrushRadius = -1;
    /// <summary>
    /// Inverted sentinels: a min above its max means nothing has been painted since the last
    /// upload.
    /// </summary>
    private int dirtyMinX = int.MaxValue;
    private int dirtyMaxX = int.MinValue;
    private int dirtyMinY = int.MaxValue;
    private int dirtyMaxY = int.MinValue;
    /// <summary>
    /// Increases on every Apply, so readers can tell that a new image has been pushed.
    /// </summary>
    private int appliedRevision;
    private float totalPaintedDistancePixels;
    private bool isPaintingStroke;

    public Texture2D DrawingTexture => drawingTexture;
    public float TotalPaintedDistancePixels => totalPaintedDistancePixels;
    public bool IsPaintingStroke => isPaintingStroke;
    /// <summary>
    /// The live buffer the brush writes to; it can be ahead of the texture until the next upload.
    /// </summary>
    public Color32[] PixelBuffer => pixelBuffer;
    public int AppliedRevision => appliedRevision;
    public Color BrushColor { get => brushColor; set => brushColor = value; }
    public int BrushRadius { get => brushRadius; set => brushRadius = Mathf.Max(1, value); }

    /// <summary>
    /// Swaps in new UI targets and a new size, then rebuilds the texture and buffers, discarding
    /// anything drawn.
    /// </summary>
    public void Configure(RectTransform area, RawImage image, int width, int height)
    {
        drawingArea = area;
        drawingImage = image;
        textureWidth = width;
        textureHeight = height;
        InitializeTexture();
    }

    private void Awake()
    {
        TryAutoAssignReferences();
        if (drawingTexture == null)
            InitializeTexture();
    }

    private void Update()
    {
        if (drawingTexture == null || drawingArea == null)
            return;

        // Painting runs before the flush, so this frame's stamps can reach the texture in the same
        // frame.
        HandlePointerStroke();
        FlushTextureIfDirty();
    }

    /// <summary>
    /// A canvas turned off mid-stroke never sees the release, so the stroke ends here.
    /// </summary>
    private void OnDisable()
    {
        ResetStrokeState();
    }

    public void ClearDrawing()
    {
        if (drawingTexture == null)
            return;

        // Clearing bypasses the dirty rectangle: the whole buffer is reset and uploaded at once,
        // along with the stroke and the painted distance.
        System.Array.Copy(clearPixels, pixelBuffer, clearPixels.Length);
        drawingTexture.SetPixels32(pixelBuffer);
        drawingTexture.Apply(false);
        appliedRevision++;
        ResetStrokeState();
        textureDirty = false;
        ResetDirtyBounds();
        totalPaintedDistancePixels = 0f;
    }

    public void ResetPaintDistance()
    {
        totalPaintedDistancePixels = 0f;
    }

    /// <summary>
    /// Uploads pending changes immediately regardless of applyInterval, without pushing back the
    /// next throttled upload.
    /// </summary>
    public void FlushNow()
    {
        if (drawingTexture == null)
            return;

        if (textureDirty)
        {
            UploadDirtyRegion();
            drawingTexture.Apply(false);
            appliedRevision++;
            textureDirty = false;
            ResetDirtyBounds();
        }
    }

    /// <summary>
    /// Scans pixels for nonzero alpha and stops at the first one found; a 512 × 512 canvas means up
    /// to 262,144 checks.
    /// </summary>
    public bool HasInk()
    {
        if (pixelBuffer == null)
            return false;
        for (int i = 0; i < pixelBuffer.Length; i++)
        {
            if (pixelBuffer[i].a > 0)
                return true;
        }
        return false;
    }

    private void HandlePointerStroke()
    {
        // A new press always starts a fresh stroke, so no line joins it to the previous stroke's
        // last point.
        if (IsPointerPressedDown())
        {
            ResetStrokeState();
            isPaintingStroke = true;
        }

        // Press and hold are both true on the first frame, so painting starts on the press frame.
        // A held pointer outside the area paints nothing but keeps lastPixelPos, so re-entering
        // the area draws a line from the last painted pixel.
        if (IsPointerHeld() && TryGetPixelFromMouse(out Vector2Int currentPixel))
        {
            isPaintingStroke = true;
            PaintAt(currentPixel);
        }

        if (IsPointerReleased())
        {
            ResetStrokeState();
            isPaintingStroke = false;
        }
    }

    private void PaintAt(Vector2Int currentPixel)
    {
        if (lastPixelPos.HasValue)
        {
            // Skips samples closer than the minimum distance; lastPixelPos stays at the last
            // painted pixel, so slow moves add up until they reach it.
            if ((currentPixel - lastPixelPos.Value).sqrMagnitude < minPaintDistancePixels * minPaintDistancePixels)
                return;
        }

        // Smoothing fills the gap between fast samples with a stamped line; the first sample of a
        // stroke, or any sample with smoothing off, gets a single disc.
        if (drawSmoothLine && lastPixelPos.HasValue)
            DrawLine(lastPixelPos.Value, currentPixel, brushRadius, brushColor);
        else
            DrawCircle(currentPixel.x, currentPixel.y, brushRadius, brushColor, true);
        lastPixelPos = currentPixel;
    }

    /// <summary>
    /// Uploads pending pixels unless the throttle window is still open; with 0.016 s, a frame 0.01
    /// s after the last upload waits for a later frame.
    /// </summary>
    private void FlushTextureIfDirty()
    {
        if (!textureDirty)
            return;
        if (applyInterval > 0f && Time.unscaledTime < nextApplyTime)
            return;

        UploadDirtyRegion();
        drawingTexture.Apply(false);
        appliedRevision++;
        textureDirty = false;
        ResetDirtyBounds();
        nextApplyTime = Time.unscaledTime + applyInterval;
    }

    /// <summary>
    /// Flushes pending pixels at once, ignoring the throttle, so the end of a stroke shows
    /// immediately; then it forgets the last pixel.
    /// </summary>
    private void ResetStrokeState()
    {
        if (textureDirty)
        {
            UploadDirtyRegion();
            drawingTexture.Apply(false);
            appliedRevision++;
            textureDirty = false;
            ResetDirtyBounds();
            nextApplyTime = Time.unscaledTime + applyInterval;
        }
        lastPixelPos = null;
        isPaintingStroke = false;
    }

    private void InitializeTexture()
    {
        if (drawingTexture != null)
        {
            Destroy(drawingTexture);
            drawingTexture = null;
        }

        drawingTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        // Point filtering keeps each texel sharp when stretched, and clamping keeps edge pixels
        // from wrapping to the far side.
        drawingTexture.filterMode = FilterMode.Point;
        drawingTexture.wrapMode = TextureWrapMode.Clamp;

        clearPixels = new Color32[textureWidth * textureHeight];
        for (int i = 0; i < clearPixels.Length; i++)
            clearPixels[i] = new Color32(0, 0, 0, 0);

        pixelBuffer = new Color32[clearPixels.Length];
        System.Array.Copy(clearPixels, pixelBuffer, clearPixels.Length);
        // Sized to the whole texture, so any dirty rectangle fits without the array growing.
        uploadRegionBuffer = new Color32[clearPixels.Length];
        ResetDirtyBounds();

        drawingTexture.SetPixels32(pixelBuffer);
        drawingTexture.Apply(false);

        if (drawingImage != null)
            drawingImage.texture = drawingTexture;
    }

    private void OnDestroy()
    {
        // The texture is detached only if the image still shows this canvas's texture.
        if (drawingImage != null && drawingImage.texture == drawingTexture)
            drawingImage.texture = null;

        if (drawingTexture != null)
        {
            Destroy(drawingTexture);
            drawingTexture = null;
        }

        clearPixels = null;
        pixelBuffer = null;
        uploadRegionBuffer = null;
        cachedBrushOffsets = null;
    }

    private bool TryGetPixelFromMouse(out Vector2Int pixel)
    {
        pixel = default;

        Camera camera = GetCanvasEventCamera();
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(drawingArea, GetPointerScreenPosition(), camera, out Vector2 localPoint))
            return false;

        Rect rect = drawingArea.rect;
        if (!rect.Contains(localPoint))
            return false;

        float normalizedX = Mathf.InverseLerp(rect.xMin, rect.xMax, localPoint.x);
        float normalizedY = Mathf.InverseLerp(rect.yMin, rect.yMax, localPoint.y);

        // The normalized position is scaled by size − 1 and rounded: on a 512-wide texture, the
        // area's centre gives 0.5 × 511 = 255.5, which rounds to 256.
        int texX = Mathf.Clamp(Mathf.RoundToInt(normalizedX * (textureWidth - 1)), 0, textureWidth - 1);
        int texY = Mathf.Clamp(Mathf.RoundToInt(normalizedY * (textureHeight - 1)), 0, textureHeight - 1);
        pixel = new Vector2Int(texX, texY);
        return true;
    }

    private void TryAutoAssignReferences()
    {
        if (drawingImage == null)
            drawingImage = GetComponent<RawImage>();
        if (drawingArea == null && drawingImage != null)
            drawingArea = drawingImage.rectTransform;
        parentCanvas = drawingArea != null ? drawingArea.GetComponentInParent<Canvas>() : GetComponentInParent<Canvas>();
    }

    private Camera GetCanvasEventCamera()
    {
        // Screen Space Overlay canvases need a null camera for the screen-to-local conversion;
        // other modes use the canvas's world camera.
        if (parentCanvas == null || parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            return null;
        return parentCanvas.worldCamera;
    }

    private static bool IsPointerPressedDown()
    {
        return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
    }

    private static bool IsPointerHeld()
    {
        return Mouse.current != null && Mouse.current.leftButton.isPressed;
    }

    private static bool IsPointerReleased()
    {
        return Mouse.current != null && Mouse.current.leftButton.wasReleasedThisFrame;
    }

    private static Vector2 GetPointerScreenPosition()
    {
        return Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero;
    }

    private void DrawLine(Vector2Int start, Vector2Int end, int radius, Color color)
    {
        float lineLength = Vector2.Distance(start, end);
        if (lineLength <= 0.001f)
        {
            DrawCircle(start.x, start.y, radius, color, false);
            return;
        }

        // The full segment length counts toward painted distance, once per line.
        AddPaintDistance(lineLength);

        float spacing = Mathf.Max(0.5f, lineStampSpacingPixels);
        // Stamps sit at most spacing apart: length 10 with spacing 2.5 gives 4 steps and 5 discs,
        // at t = 0, 0.25, 0.5, 0.75 and 1.
        int steps = Mathf.Max(1, Mathf.CeilToInt(lineLength / spacing));

        for (int i = 0; i <= steps; i++)
        {
            float t = steps == 0 ? 0f : i / (float)steps;
            int x = Mathf.RoundToInt(Mathf.Lerp(start.x, end.x, t));
            int y = Mathf.RoundToInt(Mathf.Lerp(start.y, end.y, t));
            DrawCircle(x, y, radius, color, false);
        }
    }

    private void AddPaintDistance(float distance)
    {
        if (distance <= 0f)
            return;

        totalPaintedDistancePixels += distance;
    }

    private void DrawCircle(int centerX, int centerY, int radius, Color color, bool countAsPaintDistance)
    {
        // A lone disc counts half its radius, at least 1: radius 8 adds 4.
        if (countAsPaintDistance)
            AddPaintDistance(Mathf.Max(1f, radius * 0.5f));

        Vector2Int[] offsets = GetBrushOffsets(radius);
        for (int i = 0; i < offsets.Length; i++)
        {
            int x = centerX + offsets[i].x;
            int y = centerY + offsets[i].y;
            if (x < 0 || y < 0 || x >= textureWidth || y >= textureHeight)
                continue;

            pixelBuffer[y * textureWidth + x] = color;
            textureDirty = true;
            MarkDirtyPixel(x, y);
        }
    }

    /// <summary>
    /// Returns filled-disc offsets, cached until a different radius is requested; radius 1 gives 5
    /// offsets, the centre and its four neighbours.
    /// </summary>
    private Vector2Int[] GetBrushOffsets(int radius)
    {
        if (radius == cachedBrushRadius && cachedBrushOffsets != null)
            return cachedBrushOffsets;

        int safeRadius = Mathf.Max(1, radius);
        int radiusSquared = safeRadius * safeRadius;
        List<Vector2Int> offsets = new List<Vector2Int>((safeRadius * 2 + 1) * (safeRadius * 2 + 1));

        for (int y = -safeRadius; y <= safeRadius; y++)
        {
            for (int x = -safeRadius; x <= safeRadius; x++)
            {
                if (x * x + y * y <= radiusSquared)
                    offsets.Add(new Vector2Int(x, y));
            }
        }

        cachedBrushOffsets = offsets.ToArray();
        cachedBrushRadius = safeRadius;
        return cachedBrushOffsets;
    }

    private void MarkDirtyPixel(int x, int y)
    {
        if (x < dirtyMinX) dirtyMinX = x;
        if (x > dirtyMaxX) dirtyMaxX = x;
        if (y < dirtyMinY) dirtyMinY = y;
        if (y > dirtyMaxY) dirtyMaxY = y;
    }

    private void UploadDirtyRegion()
    {
        // With no marked pixels, the whole buffer is uploaded.
        if (dirtyMinX > dirtyMaxX || dirtyMinY > dirtyMaxY)
        {
            drawingTexture.SetPixels32(pixelBuffer);
            return;
        }

        int width = dirtyMaxX - dirtyMinX + 1;
        int height = dirtyMaxY - dirtyMinY + 1;
        int requiredLength = width * height;

        if (uploadRegionBuffer == null || uploadRegionBuffer.Length < requiredLength)
            uploadRegionBuffer = new Color32[requiredLength];

        int targetIndex = 0;
        // Packs the rectangle row by row: x 10..19 and y 5..7 gives 3 rows of 10, and on a
        // 512-wide texture row 5 starts at source index 5 × 512 + 10 = 2570.
        for (int y = dirtyMinY; y <= dirtyMaxY; y++)
        {
            int sourceIndex = y * textureWidth + dirtyMinX;
            System.Array.Copy(pixelBuffer, sourceIndex, uploadRegionBuffer, targetIndex, width);
            targetIndex += width;
        }

        drawingTexture.SetPixels32(dirtyMinX, dirtyMinY, width, height, uploadRegionBuffer, 0);
    }

    private void ResetDirtyBounds()
    {
        // Inverted bounds let the first marked pixel set both min and max.
        dirtyMinX = int.MaxValue;
        dirtyMaxX = int.MinValue;
        dirtyMinY = int.MaxValue;
        dirtyMaxY = int.MinValue;
    }
}

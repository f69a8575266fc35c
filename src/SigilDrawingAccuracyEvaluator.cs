/*
 * Scores how closely a freehand drawing on a UI canvas matches a reference sprite, as a 0–1
 * accuracy plus precision and completion parts. SetReferenceSprite copies the sprite's pixels,
 * resizes them to the canvas's drawing texture and thresholds alpha into a filled template mask.
 * From that mask it derives an outline mask, used for completion and for the preview overlay, and
 * a grown accepted-area mask, used for precision. EvaluateNow walks the canvas pixels once against
 * those masks and combines the counts into the score. The masks are tied to the canvas size at
 * build time, so Configure must run before SetReferenceSprite, and the reference must be set again
 * after the canvas is resized or the contour tolerance or stretch setting changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SigilDrawingAccuracyEvaluator : MonoBehaviour
{
    [Header("Dependencies")] [SerializeField]
    private UIDrawingCanvas drawingCanvas;

    [SerializeField] private RawImage referencePreviewImage;

    /// <summary>
    /// Compared against alpha in the 0–1 range; with the default 0.1, a byte alpha of 26 (0.102)
    /// counts as filled and 25 (0.098) does not.
    /// </summary>
    [Header("Reference")] [SerializeField] [Min(0.0f)]
    private float alphaThreshold = 0.1f;

    [SerializeField] private Color contourPreviewColor = new(0.0f, 0.0f, 0.0f, 0.35f);

    [SerializeField]
    [Tooltip(
        "Эталон растягивается на весь холст (больше зона рисования). Выключите — вписывание с полями.")]
    private bool stretchReferenceToDrawArea = true;

    /// <summary>
    /// Radius of the disc by which the template is grown into the accepted-draw mask; it is read
    /// only when the reference is built, so a later change takes effect on the next
    /// SetReferenceSprite.
    /// </summary>
    [Header("Scoring")] [SerializeField] [Min(0.0f)]
    private int contourTolerancePixels = 10;

    /// <summary>
    /// Radius of the disc searched around each contour pixel for ink; unlike the contour tolerance
    /// it is read on every evaluation.
    /// </summary>
    [SerializeField] [Min(0.0f)] private int contourCoverageTolerancePixels = 10;
    /// <summary>
    /// Only the ratio of the two weights matters, because EvaluateNow divides by their sum.
    /// </summary>
    [SerializeField] [Min(0.0f)] private float precisionWeight = 0.55f;
    [SerializeField] [Min(0.0f)] private float contourCoverageWeight = 0.45f;
    /// <summary>
    /// At 0 coverage has no part in the completion factor; at 1 the score is multiplied by coverage
    /// directly.
    /// </summary>
    [SerializeField] [Range(0.0f, 1.0f)] private float completionInfluence = 0.65f;

    /// <summary>
    /// The final score is raised to this power, so values above 1 lower every score below 1, e.g.
    /// 0.8^1.05 ≈ 0.79.
    /// </summary>
    [SerializeField]
    [Min(1.0f)]
    private float accuracyStrictnessExponent = 1.05f;

    /// <summary>
    /// Scales how much the share of ink outside the accepted area cuts the score.
    /// </summary>
    [SerializeField] [Range(0.0f, 1.0f)] private float outsideStrokePenalty = 0.35f;

    /// <summary>
    /// Results of the last EvaluateNow, serialized so they show in the inspector; reset to 0 when
    /// evaluation cannot run.
    /// </summary>
    [Header("Runtime")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float lastAccuracy = 0.0f;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float lastPrecision = 0.0f;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float lastCompletion = 0.0f;

    /// <summary>
    /// Row-major masks of targetWidth × targetHeight entries, indexed y*width+x in the same order
    /// as the canvas pixel buffer; contourMask can be the same array as templateMask.
    /// </summary>
    private bool[] templateMask;
    private bool[] contourMask;
    private bool[] acceptedDrawMask;
    private int targetWidth;
    private int targetHeight;
    /// <summary>
    /// Disc offsets cached for cachedCoverageRadius; -1 means none have been built yet.
    /// </summary>
    private Vector2Int[] coverageOffsets;
    private int cachedCoverageRadius = -1;
    /// <summary>
    /// Preview texture created and owned by this component; destroyed when replaced, when the
    /// reference is cleared and on destroy.
    /// </summary>
    private Texture2D runtimePreviewTexture;

    public float LastAccuracy => lastAccuracy;
    public float LastPrecision => lastPrecision;
    public float LastCompletion => lastCompletion;

    public void Configure(UIDrawingCanvas canvas, RawImage previewImage)
    {
        drawingCanvas = canvas;
        referencePreviewImage = previewImage;
    }

    /// <summary>
    /// Clamps inputs to the same ranges the inspector attributes allow; the contour tolerance only
    /// affects the accepted mask once the reference is rebuilt.
    /// </summary>
    public void ApplyScoringSettings(
        int contourTolerance,
        int coverageTolerance,
        float strictnessExponent,
        float outsidePenalty)
    {
        contourTolerancePixels = Mathf.Max(0, contourTolerance);
        contourCoverageTolerancePixels = Mathf.Max(0, coverageTolerance);
        accuracyStrictnessExponent = Mathf.Max(1f, strictnessExponent);
        outsideStrokePenalty = Mathf.Clamp01(outsidePenalty);
    }

    /// <summary>
    /// A null sprite drops all masks and the preview, so EvaluateNow returns 0 until a new sprite
    /// is set.
    /// </summary>
    public void SetReferenceSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            templateMask = null;
            contourMask = null;
            acceptedDrawMask = null;
            ClearPreviewTexture();
            return;
        }

        Texture2D sourceTexture = ExtractSpriteTexture(sprite);
        BuildTargetFromReference(sourceTexture);

        // The extracted copy is only needed while the masks are built; the sprite's own texture is
        // excluded from destruction.
        if (sourceTexture != null && sourceTexture != sprite.texture)
        {
            Destroy(sourceTexture);
        }
    }

    /// <summary>
    /// Worked example with the default weights: precision 0.8, coverage 0.5 and 20% of ink outside
    /// give a base of (0.8·0.55 + 0.5·0.45)/1.0 = 0.665, a completion factor lerp(1, 0.5, 0.65) =
    /// 0.675, an outside factor 1 − 0.2·0.35 = 0.93, a product ≈ 0.417, and 0.417^1.05 ≈ 0.40.
    /// </summary>
    public float EvaluateNow()
    {
        if (!CanEvaluate())
        {
            lastAccuracy = 0.0f;
            lastPrecision = 0.0f;
            lastCompletion = 0.0f;
            return 0.0f;
        }

        // Prefers the canvas's CPU-side buffer and only reads the texture back when that buffer is
        // null or empty.
        Color32[] drawnPixels = drawingCanvas.PixelBuffer;
        if (drawnPixels == null || drawnPixels.Length == 0)
        {
            drawnPixels = drawingCanvas.DrawingTexture.GetPixels32();
        }

        EvaluatePixelStatistics(
            drawnPixels,
            out int contourPixelCount,
            out int contourCoveredCount,
            out int drawnCount,
            out int outsideDrawnCount);

        // Precision is the share of inked pixels that lie inside the accepted area; no ink gives 0
        // instead of a division by zero.
        float precision = drawnCount <= 0
            ? 0.0f
            : (float)(drawnCount - outsideDrawnCount) / drawnCount;

        float coverage = contourPixelCount <= 0
            ? 0.0f
            : (float)contourCoveredCount / contourPixelCount;

        lastPrecision = precision;
        lastCompletion = coverage;

        // The floor keeps the division defined when both weights are set to 0.
        float normalizedWeightSum = Mathf.Max(precisionWeight + contourCoverageWeight, 0.0001f);
        float baseAccuracy = ((precision * precisionWeight) +
                              (coverage * contourCoverageWeight)) / normalizedWeightSum;
        // Coverage is applied again here as a multiplier, so a precise but partial trace still
        // scores low: coverage 0 at the default influence leaves at most 0.35 of the base.
        float shapeCompletionBlend = Mathf.Lerp(1.0f, coverage, completionInfluence);

        float outsideRatio = drawnCount <= 0
            ? 0.0f
            : (float)outsideDrawnCount / drawnCount;
        // Outside ink lowers the score twice, once through precision in the base and once through
        // this multiplier.
        float outsidePenaltyMultiplier = Mathf.Clamp01(1f - (outsideRatio * outsideStrokePenalty));

        float blendedAccuracy = baseAccuracy * shapeCompletionBlend * outsidePenaltyMultiplier;
        lastAccuracy = Mathf.Pow(Mathf.Clamp01(blendedAccuracy), accuracyStrictnessExponent);
        return lastAccuracy;
    }

    /// <summary>
    /// Clamps first and rounds to a whole percent, e.g. 0.416 becomes "42%".
    /// </summary>
    public static string FormatPercent(float accuracy01)
    {
        return (Mathf.Clamp01(accuracy01) * 100f).ToString("F0") + "%";
    }

    /// <summary>
    /// The masks are indexed by pixel position, so evaluation is refused when the canvas texture no
    /// longer has the size the masks were built for.
    /// </summary>
    private bool CanEvaluate()
    {
        if (drawingCanvas == null || drawingCanvas.DrawingTexture == null)
        {
            return false;
        }

        if (templateMask == null || contourMask == null || acceptedDrawMask == null ||
            templateMask.Length == 0)
        {
            return false;
        }

        Texture2D drawingTexture = drawingCanvas.DrawingTexture;
        return drawingTexture.width == targetWidth && drawingTexture.height == targetHeight;
    }

    /// <summary>
    /// The reference is resized to the drawing texture so that each mask entry lines up with one
    /// canvas pixel.
    /// </summary>
    private void BuildTargetFromReference(Texture2D source)
    {
        if (source == null || drawingCanvas == null || drawingCanvas.DrawingTexture == null)
        {
            templateMask = null;
            contourMask = null;
            acceptedDrawMask = null;
            return;
        }

        int drawWidth = drawingCanvas.DrawingTexture.width;
        int drawHeight = drawingCanvas.DrawingTexture.height;

        Texture2D fittedReference = stretchReferenceToDrawArea
            ? ResizeStretchToFill(source, drawWidth, drawHeight)
            : ResizePreserveAspectFit(source, drawWidth, drawHeight);

        targetWidth = fittedReference.width;
        targetHeight = fittedReference.height;

        Color32[] fittedPixels = fittedReference.GetPixels32();
        templateMask = new bool[fittedPixels.Length];

        for (int index = 0; index < fittedPixels.Length; index++)
        {
            float alpha = fittedPixels[index].a / 255f;
            templateMask[index] = alpha >= alphaThreshold;
        }

        // A filled pixel in the highest filled row always has an unfilled or out-of-range
        // neighbour, so the contour is empty only when no pixel passed the threshold; the fallback
        // then reuses the all-false template and coverage stays 0.
        contourMask = BuildContourMask(templateMask, targetWidth, targetHeight);
        if (CountMaskPixels(contourMask) == 0)
        {
            contourMask = templateMask;
        }

        // Ink within contourTolerancePixels of the filled shape still counts as inside for
        // precision.
        acceptedDrawMask = ExpandMask(templateMask, targetWidth, targetHeight, contourTolerancePixels);
        BuildPreviewTexture(contourMask, targetWidth, targetHeight);

        if (fittedReference != source)
        {
            Destroy(fittedReference);
        }
    }

    /// <summary>
    /// Paints mask pixels in contourPreviewColor and the rest transparent; point filtering shows
    /// each mask pixel as a hard-edged texel.
    /// </summary>
    private void BuildPreviewTexture(bool[] mask, int width, int height)
    {
        if (referencePreviewImage == null || mask == null)
        {
            return;
        }

        Texture2D previewTexture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        Color transparent = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Color[] previewPixels = new Color[mask.Length];
        for (int index = 0; index < mask.Length; index++)
        {
            previewPixels[index] = mask[index] ? contourPreviewColor : transparent;
        }

        previewTexture.SetPixels(previewPixels);
        previewTexture.Apply(updateMipmaps: false);

        // The old texture is destroyed only after the new one is ready, and the image is then
        // pointed at the new one.
        ClearPreviewTexture();
        runtimePreviewTexture = previewTexture;
        referencePreviewImage.texture = previewTexture;
    }

    /// <summary>
    /// The image is cleared only while it still shows this component's texture, so a texture
    /// assigned elsewhere is left in place.
    /// </summary>
    private void ClearPreviewTexture()
    {
        if (runtimePreviewTexture == null)
        {
            return;
        }

        if (referencePreviewImage != null && referencePreviewImage.texture == runtimePreviewTexture)
        {
            referencePreviewImage.texture = null;
        }

        Destroy(runtimePreviewTexture);
        runtimePreviewTexture = null;
    }

    /// <summary>
    /// One pass over all pixels: contour pixels are checked for nearby ink (completion) and inked
    /// pixels are checked against the accepted mask (precision). Any alpha above 0 counts as ink.
    /// Cost grows with contour pixels times disc size; radius 10 gives 317 offsets per contour
    /// pixel.
    /// </summary>
    private void EvaluatePixelStatistics(
        Color32[] drawnPixels,
        out int contourPixelCount,
        out int contourCoveredCount,
        out int drawnCount,
        out int outsideDrawnCount)
    {
        contourPixelCount = 0;
        contourCoveredCount = 0;
        drawnCount = 0;
        outsideDrawnCount = 0;

        for (int index = 0; index < acceptedDrawMask.Length; index++)
        {
            bool isDrawn = drawnPixels[index].a > 0;
            // Completion is measured against the contour shown in the preview, so tracing the
            // outline of a solid shape completes it.
            bool isContour = contourMask[index];
            bool isAccepted = acceptedDrawMask[index];

            if (isContour)
            {
                contourPixelCount++;
                if (HasDrawnPixelNearby(
                        drawnPixels,
                        index,
                        targetWidth,
                        targetHeight,
                        contourCoverageTolerancePixels))
                {
                    contourCoveredCount++;
                }
            }

            if (isDrawn)
            {
                drawnCount++;
                if (!isAccepted)
                {
                    outsideDrawnCount++;
                }
            }
        }
    }

    /// <summary>
    /// Recovers x and y from the flat index, tests the disc offsets around that point while
    /// skipping samples off the canvas, and returns on the first inked pixel found.
    /// </summary>
    private bool HasDrawnPixelNearby(
        Color32[] pixels,
        int centerIndex,
        int width,
        int height,
        int radius)
    {
        int centerX = centerIndex % width;
        int centerY = centerIndex / width;
        Vector2Int[] offsets = GetCoverageOffsets(radius);

        for (int offsetIndex = 0; offsetIndex < offsets.Length; offsetIndex++)
        {
            int sampleX = centerX + offsets[offsetIndex].x;
            int sampleY = centerY + offsets[offsetIndex].y;

            if (sampleX < 0 || sampleY < 0 || sampleX >= width || sampleY >= height)
            {
                continue;
            }

            if (pixels[(sampleY * width) + sampleX].a > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the integer offsets inside a disc of the given radius, centre included: radius 1
    /// gives 5 and radius 2 gives 13. The array is cached and reused while the radius stays the
    /// same.
    /// </summary>
    private Vector2Int[] GetCoverageOffsets(int radius)
    {
        if (radius == cachedCoverageRadius && coverageOffsets != null)
        {
            return coverageOffsets;
        }

        int safeRadius = Mathf.Max(0, radius);
        // Capacity is the full bounding square, an upper bound on the disc's size.
        List<Vector2Int> offsets = new List<Vector2Int>(((safeRadius * 2) + 1) * ((safeRadius * 2) + 1));
        int radiusSquared = safeRadius * safeRadius;

        for (int offsetY = -safeRadius; offsetY <= safeRadius; offsetY++)
        {
            for (int offsetX = -safeRadius; offsetX <= safeRadius; offsetX++)
            {
                if ((offsetX * offsetX) + (offsetY * offsetY) > radiusSquared)
                {
                    continue;
                }

                offsets.Add(new Vector2Int(offsetX, offsetY));
            }
        }

        coverageOffsets = offsets.ToArray();
        cachedCoverageRadius = safeRadius;
        return coverageOffsets;
    }

    /// <summary>
    /// A filled pixel is on the contour when any of its eight neighbours is unfilled or lies off
    /// the image, so shapes touching the edge still get an outline there. A lone filled 3×3 block
    /// yields its 8 border pixels and leaves the centre out.
    /// </summary>
    private static bool[] BuildContourMask(bool[] filledMask, int width, int height)
    {
        bool[] contourMask = new bool[filledMask.Length];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = (y * width) + x;
                if (!filledMask[index])
                {
                    continue;
                }

                bool isContour = false;
                // The outer loop stops once a contour neighbour is found; break only leaves the
                // inner loop.
                for (int ny = y - 1; ny <= y + 1 && !isContour; ny++)
                {
                    for (int nx = x - 1; nx <= x + 1; nx++)
                    {
                        if (nx == x && ny == y)
                        {
                            continue;
                        }

                        if (nx < 0 || ny < 0 || nx >= width || ny >= height)
                        {
                            isContour = true;
                            break;
                        }

                        if (!filledMask[(ny * width) + nx])
                        {
                            isContour = true;
                            break;
                        }
                    }
                }

                contourMask[index] = isContour;
            }
        }

        return contourMask;
    }

    /// <summary>
    /// Dilates the mask by a Euclidean disc, setting every pixel within the radius of a set pixel.
    /// Radius 0 returns a copy, so the caller never gets the source array back.
    /// </summary>
    private static bool[] ExpandMask(bool[] sourceMask, int width, int height, int radius)
    {
        bool[] expandedMask = new bool[sourceMask.Length];
        int safeRadius = Mathf.Max(0, radius);
        if (safeRadius == 0)
        {
            for (int index = 0; index < sourceMask.Length; index++)
            {
                expandedMask[index] = sourceMask[index];
            }

            return expandedMask;
        }

        int radiusSquared = safeRadius * safeRadius;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = (y * width) + x;
                if (!sourceMask[index])
                {
                    continue;
                }

                // The disc's bounding box is clipped to the image so that only valid indices are
                // written.
                int left = Mathf.Max(0, x - safeRadius);
                int right = Mathf.Min(width - 1, x + safeRadius);
                int bottom = Mathf.Max(0, y - safeRadius);
                int top = Mathf.Min(height - 1, y + safeRadius);

                for (int ny = bottom; ny <= top; ny++)
                {
                    int offsetY = ny - y;
                    for (int nx = left; nx <= right; nx++)
                    {
                        int offsetX = nx - x;
                        if ((offsetX * offsetX) + (offsetY * offsetY) > radiusSquared)
                        {
                            continue;
                        }

                        expandedMask[(ny * width) + nx] = true;
                    }
                }
            }
        }

        return expandedMask;
    }

    private static int CountMaskPixels(bool[] mask)
    {
        int count = 0;

        for (int index = 0; index < mask.Length; index++)
        {
            if (mask[index])
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Takes effect on the next SetReferenceSprite; existing masks keep their layout.
    /// </summary>
    public void SetStretchReferenceToDrawArea(bool stretch)
    {
        stretchReferenceToDrawArea = stretch;
    }

    /// <summary>
    /// Scales the whole source to the target size with a GPU blit, distorting it when the aspect
    /// ratios differ, and reads the result back. ReadPixels reads from the active render texture,
    /// so the finally block restores the previous one and releases the temporary even if reading
    /// throws.
    /// </summary>
    private static Texture2D ResizeStretchToFill(Texture2D source, int targetW, int targetH)
    {
        RenderTexture rt = RenderTexture.GetTemporary(targetW, targetH, 0, RenderTextureFormat.ARGB32);
        RenderTexture previous = RenderTexture.active;

        try
        {
            Graphics.Blit(source, rt);
            Texture2D result = new Texture2D(targetW, targetH, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            RenderTexture.active = rt;
            result.ReadPixels(new Rect(0, 0, targetW, targetH), 0, 0);
            result.Apply(updateMipmaps: false);
            return result;
        }
        finally
        {
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
        }
    }

    /// <summary>
    /// Scales the source to the largest size that fits the target at the same aspect ratio and
    /// centres it on a transparent texture of the full target size, so the margins fall outside the
    /// template. For 200×100 into 300×300, aspect 2 &gt; 1 gives a 300×150 fit placed at y offset
    /// 75.
    /// </summary>
    private static Texture2D ResizePreserveAspectFit(Texture2D source, int targetW, int targetH)
    {
        float srcAspect = (float)source.width / source.height;
        float dstAspect = (float)targetW / targetH;

        int fitW;
        int fitH;
        if (srcAspect > dstAspect)
        {
            fitW = targetW;
            fitH = Mathf.Max(1, Mathf.RoundToInt(targetW / srcAspect));
        }
        else
        {
            fitH = targetH;
            fitW = Mathf.Max(1, Mathf.RoundToInt(targetH * srcAspect));
        }

        RenderTexture rt = RenderTexture.GetTemporary(fitW, fitH, 0, RenderTextureFormat.ARGB32);
        RenderTexture previous = RenderTexture.active;

        try
        {
            Graphics.Blit(source, rt);
            Texture2D result = new Texture2D(targetW, targetH, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            // A new Color32 array is all zero, i.e. transparent black, which clears the margins.
            Color32[] transparent = new Color32[targetW * targetH];
            result.SetPixels32(transparent);

            RenderTexture.active = rt;
            int offsetX = (targetW - fitW) / 2;
            int offsetY = (targetH - fitH) / 2;
            result.ReadPixels(new Rect(0, 0, fitW, fitH), offsetX, offsetY);
            result.Apply(updateMipmaps: false);
            return result;
        }
        finally
        {
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
        }
    }

    /// <summary>
    /// Copies only the sprite's rect out of its atlas into a new texture. It reads pixels directly
    /// when the atlas is CPU-readable and otherwise renders the region on the GPU.
    /// </summary>
    private static Texture2D ExtractSpriteTexture(Sprite sprite)
    {
        if (sprite == null || sprite.texture == null)
        {
            return null;
        }

        Rect rect = sprite.textureRect;
        int width = Mathf.Max(1, Mathf.RoundToInt(rect.width));
        int height = Mathf.Max(1, Mathf.RoundToInt(rect.height));
        Texture2D atlas = sprite.texture;

        if (atlas.isReadable)
        {
            int offsetX = Mathf.RoundToInt(rect.x);
            int offsetY = Mathf.RoundToInt(rect.y);
            Color[] pixels = atlas.GetPixels(offsetX, offsetY, width, height);
            Texture2D extracted = new Texture2D(width, height, TextureFormat.RGBA32, false);
            extracted.SetPixels(pixels);
            extracted.Apply(updateMipmaps: false);
            return extracted;
        }

        return BlitSpriteRegion(atlas, rect, width, height);
    }

    /// <summary>
    /// Renders the sprite rect of a non-readable atlas into a temporary render texture and reads it
    /// back. The material's texture scale and offset are the rect's fraction of the atlas, e.g. x
    /// 256 and width 128 in a 1024-wide atlas give offset 0.25 and scale 0.125. When neither shader
    /// is found, the whole atlas is blitted instead of the region.
    /// </summary>
    private static Texture2D BlitSpriteRegion(Texture2D source, Rect spriteRect, int width, int height)
    {
        RenderTexture rt = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
        Shader shader = Shader.Find("Hidden/SigilSpriteRegion");
        if (shader == null)
        {
            shader = Shader.Find("Sprites/Default");
        }

        Material material = shader != null ? new Material(shader) : null;
        if (material != null)
        {
            material.mainTexture = source;
            float scaleX = spriteRect.width / source.width;
            float scaleY = spriteRect.height / source.height;
            float offsetX = spriteRect.x / source.width;
            float offsetY = spriteRect.y / source.height;
            material.mainTextureScale = new Vector2(scaleX, scaleY);
            material.mainTextureOffset = new Vector2(offsetX, offsetY);
            Graphics.Blit(source, rt, material);
            Destroy(material);
        }
        else
        {
            Graphics.Blit(source, rt);
        }

        GL.Flush();

        RenderTexture previous = RenderTexture.active;
        try
        {
            RenderTexture.active = rt;
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            result.Apply(updateMipmaps: false);
            return result;
        }
        finally
        {
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
        }
    }

    /// <summary>
    /// Releases the owned preview texture together with the component.
    /// </summary>
    private void OnDestroy()
    {
        ClearPreviewTexture();
    }
}

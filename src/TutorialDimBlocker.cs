/*
 * Dims the screen with a full-screen Image and cuts a round or square hole around a tracked
 * RectTransform, and as a canvas raycast filter it takes touches outside the hole and lets touches
 * inside it fall through. SetHole and ClearHole store the target and reset the cached UV values,
 * so the next UpdateMaskIfNeeded always recomputes. It turns the hole's screen position and padded
 * radius into canvas-relative UV, skips work when nothing moved, and then either writes properties
 * to a runtime spotlight material or, when no shader is available, redraws a 512x512 alpha texture
 * into a sprite. The texture, sprite and material it creates are destroyed with the component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Full-screen dim blocker with a spotlight hole on the current tutorial step.
/// Touches outside the hole rect are blocked (raycast); inside the hole clicks pass through.
/// </summary>
[RequireComponent(typeof(Image))]
public class TutorialDimBlocker : MonoBehaviour, ICanvasRaycastFilter
{
    /// <summary>
    /// Added to the hole radius both in the raycast test and in the drawn hole, so the clickable
    /// area and the visible area stay the same size.
    /// </summary>
    [SerializeField] private float padding = 12f;
    /// <summary>
    /// Half-width of the fade band in UV height units; the texture path raises it to at least 0.001
    /// so InverseLerp never gets an empty range.
    /// </summary>
    [SerializeField] private float edgeSoftness = 0.03f;
    [SerializeField] private Color dimColor = new Color(0f, 0f, 0f, 0.65f);
    [SerializeField] private bool circularHole = true;
    [Tooltip("Если выключено, дырка обновляется только при SetHole/ClearHole (самый быстрый режим).")]
    [SerializeField] private bool followHoleInLateUpdate;
    [SerializeField] private Shader spotlightShader;

    private Image image;
    private RectTransform dimRect;
    private RectTransform hole;
    /// <summary>
    /// Stored together with hole; IsHoleValid requires the two to match before the hole counts.
    /// </summary>
    private int trackedHoleId;
    private float holeRadiusPixels;
    private Texture2D maskTexture;
    private Sprite maskSprite;
    private Material runtimeMaterial;
    /// <summary>
    /// The -1 sentinels are values TryGetHoleUv does not produce for a valid hole, so the first
    /// comparison after a reset always fails and the visuals are applied.
    /// </summary>
    private Vector2 lastCenterUv = new Vector2(-1f, -1f);
    private float lastRadiusUv = -1f;
    private float lastAspect = -1f;
    /// <summary>
    /// Reused by every TryGetHoleUv call so GetWorldCorners does not allocate an array per frame.
    /// </summary>
    private readonly Vector3[] holeCorners = new Vector3[4];

    private const int TextureSize = 512;
    private static readonly int CenterId = Shader.PropertyToID("_Center");
    private static readonly int RadiusId = Shader.PropertyToID("_Radius");
    private static readonly int SoftnessId = Shader.PropertyToID("_Softness");
    private static readonly int AspectId = Shader.PropertyToID("_Aspect");
    private static Sprite sharedWhiteSprite;

    public void SetHole(RectTransform newHole, float radiusPixels)
    {
        hole = newHole;
        trackedHoleId = hole != null ? hole.GetInstanceID() : 0;
        // Radii below 4 are raised, so SetHole(target, 0) still gives a 4-pixel hole before
        // padding.
        holeRadiusPixels = Mathf.Max(4f, radiusPixels);
        ForceMaskRefresh();
    }

    public void ClearHole()
    {
        hole = null;
        trackedHoleId = 0;
        holeRadiusPixels = 0f;
        ForceMaskRefresh();
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        // Returning true means the blocker takes the hit, so with no valid hole every touch is
        // blocked.
        if (!IsHoleValid())
            return true;

        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(hole, screenPoint, eventCamera, out Vector2 localPoint))
            return true;

        float radius = holeRadiusPixels + padding;
        if (circularHole)
            return localPoint.sqrMagnitude > radius * radius;

        // Square mode uses a box of the same half-size around the pivot; points inside it pass
        // through.
        return !new Rect(-radius, -radius, radius * 2f, radius * 2f).Contains(localPoint);
    }

    private void Awake()
    {
        dimRect = transform as RectTransform;
        image = GetComponent<Image>();
        EnsureImageSetup();
        CleanupLegacyPanels();
    }

    private void OnEnable()
    {
        EnsureImageSetup();
        ForceMaskRefresh();
    }

    private void LateUpdate()
    {
        if (!followHoleInLateUpdate)
            return;

        if (!IsHoleValid())
            return;

        if (hole.GetInstanceID() != trackedHoleId)
            return;

        // Either transform moving counts, because a change of the dim rect can shift the
        // canvas-relative UV even when the hole stays put.
        if (!hole.hasChanged && (dimRect == null || !dimRect.hasChanged))
            return;

        // Flags are cleared here so the next frame reacts only to new movement.
        hole.hasChanged = false;
        if (dimRect != null)
            dimRect.hasChanged = false;

        UpdateMaskIfNeeded();
    }

    private bool IsHoleValid() =>
        hole != null && hole.gameObject.activeInHierarchy && hole.GetInstanceID() == trackedHoleId;

    private void EnsureImageSetup()
    {
        if (image == null)
            return;

        image.raycastTarget = true;
        image.type = Image.Type.Simple;
        image.preserveAspect = false;
        image.color = dimColor;

        // An existing sprite is kept, which also leaves the mask sprite in place on the texture
        // path.
        if (image.sprite == null)
            image.sprite = GetOrCreateWhiteSprite();

        EnsureMaterial();
    }

    private static Sprite GetOrCreateWhiteSprite()
    {
        if (sharedWhiteSprite != null)
            return sharedWhiteSprite;

        Texture2D whiteTexture = Texture2D.whiteTexture;
        sharedWhiteSprite = Sprite.Create(
            whiteTexture,
            new Rect(0f, 0f, whiteTexture.width, whiteTexture.height),
            new Vector2(0.5f, 0.5f),
            100f);
        return sharedWhiteSprite;
    }

    private void EnsureMaterial()
    {
        if (image == null)
            return;

        Shader shader = spotlightShader != null ? spotlightShader : Shader.Find("UI/TutorialSpotlight");
        if (shader != null)
        {
            // The material is reused across calls and rebuilt only when the chosen shader differs.
            if (runtimeMaterial == null || runtimeMaterial.shader != shader)
                runtimeMaterial = new Material(shader);
            image.material = runtimeMaterial;
        }
        else
        {
            // With no shader the image draws with its default material and ApplyVisuals falls back
            // to the generated mask texture.
            image.material = null;
        }
    }

    private void ForceMaskRefresh()
    {
        lastCenterUv = new Vector2(-1f, -1f);
        lastRadiusUv = -1f;
        lastAspect = -1f;
        UpdateMaskIfNeeded();
    }

    private void UpdateMaskIfNeeded()
    {
        if (image == null || dimRect == null || !IsHoleValid())
            return;

        if (!TryGetHoleUv(out Vector2 centerUv, out float radiusUv, out float aspect))
            return;

        // Skips redrawing when center, radius and aspect all match the last applied values, which
        // matters most for the texture path that rewrites every pixel.
        if (Approximately(lastCenterUv, centerUv) &&
            Mathf.Approximately(lastRadiusUv, radiusUv) &&
            Mathf.Approximately(lastAspect, aspect))
            return;

        lastCenterUv = centerUv;
        lastRadiusUv = radiusUv;
        lastAspect = aspect;

        ApplyVisuals(centerUv, radiusUv, aspect);
    }

    private void ApplyVisuals(Vector2 centerUv, float radiusUv, float aspect)
    {
        // The shader path only sets four uniforms, so it returns before the far more costly
        // texture rebuild.
        if (runtimeMaterial != null)
        {
            ApplyShaderProperties(centerUv, radiusUv, aspect);
            return;
        }

        RebuildMaskTexture(centerUv, radiusUv, aspect);
        image.SetAllDirty();
    }

    private void ApplyShaderProperties(Vector2 centerUv, float radiusUv, float aspect)
    {
        runtimeMaterial.SetVector(CenterId, new Vector4(centerUv.x, centerUv.y, 0f, 0f));
        runtimeMaterial.SetFloat(RadiusId, radiusUv);
        runtimeMaterial.SetFloat(SoftnessId, edgeSoftness);
        runtimeMaterial.SetFloat(AspectId, aspect);
        runtimeMaterial.SetColor("_Color", Color.white);
    }

    private void RebuildMaskTexture(Vector2 centerUv, float radiusUv, float aspect)
    {
        if (maskTexture == null)
        {
            maskTexture = new Texture2D(TextureSize, TextureSize, TextureFormat.Alpha8, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
        }

        float soft = Mathf.Max(0.001f, edgeSoftness);
        for (int y = 0; y < TextureSize; y++)
        {
            // Dividing by 511 maps the first and last pixel exactly to UV 0 and 1.
            float v = y / (float)(TextureSize - 1);
            for (int x = 0; x < TextureSize; x++)
            {
                float u = x / (float)(TextureSize - 1);
                float alpha = ComputeMaskAlpha(u, v, centerUv, radiusUv, aspect, soft);
                maskTexture.SetPixel(x, y, new Color(alpha, alpha, alpha, alpha));
            }
        }

        maskTexture.Apply(false, false);

        // The previous sprite is destroyed before a new one is created over the same texture, so
        // rebuilds do not pile up sprites.
        if (maskSprite != null)
            Destroy(maskSprite);

        maskSprite = Sprite.Create(
            maskTexture,
            new Rect(0f, 0f, TextureSize, TextureSize),
            new Vector2(0.5f, 0.5f),
            100f);

        image.sprite = maskSprite;
    }

    private float ComputeMaskAlpha(float u, float v, Vector2 centerUv, float radiusUv, float aspect, float soft)
    {
        if (circularHole)
        {
            Vector2 d = new Vector2(u - centerUv.x, v - centerUv.y);
            // Scaling the horizontal offset by the aspect puts distance in height units: with
            // aspect 1.78, a horizontal UV offset of 0.05 becomes 0.089, and with radius 0.1 and
            // softness 0.03 InverseLerp gives about 0.32, which SmoothStep turns into an alpha of
            // about 0.24.
            d.x *= aspect;
            float distance = d.magnitude;
            return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(radiusUv - soft, radiusUv + soft, distance));
        }

        // radiusUv is in height units; across the width the same pixel half-size is divided by
        // the aspect.
        float halfW = radiusUv / Mathf.Max(aspect, 0.01f);
        float halfH = radiusUv;
        float du = Mathf.Abs(u - centerUv.x);
        float dv = Mathf.Abs(v - centerUv.y);

        float ax = Mathf.InverseLerp(halfW - soft, halfW + soft, du);
        float ay = Mathf.InverseLerp(halfH - soft, halfH + soft, dv);
        // Taking the larger of the two fades makes a pixel dim as soon as it leaves the box on
        // either axis.
        return Mathf.Max(ax, ay);
    }

    private bool TryGetHoleUv(out Vector2 centerUv, out float radiusUv, out float aspect)
    {
        centerUv = default;
        radiusUv = 0f;
        aspect = 1f;

        if (!IsHoleValid())
            return false;

        Canvas canvas = dimRect.GetComponentInParent<Canvas>();
        if (canvas == null)
            return false;

        // Overlay canvases need a null camera for screen conversion; other modes use the canvas
        // camera.
        Camera eventCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        Rect pixelRect = canvas.pixelRect;

        hole.GetWorldCorners(holeCorners);
        // The midpoint of opposite corners gives the hole's visual center regardless of its pivot.
        Vector2 screenCenter = RectTransformUtility.WorldToScreenPoint(eventCamera, (holeCorners[0] + holeCorners[2]) * 0.5f);
        centerUv = new Vector2(
            (screenCenter.x - pixelRect.x) / pixelRect.width,
            (screenCenter.y - pixelRect.y) / pixelRect.height);

        float radiusPixels = holeRadiusPixels + padding;
        // The radius is divided by the height, matching the height units used in ComputeMaskAlpha.
        radiusUv = radiusPixels / pixelRect.height;
        // Example: a 1920x1080 canvas with a hole at its center, a 40-pixel radius and 12 padding
        // gives center (0.5, 0.5), radiusUv 52/1080 ≈ 0.048 and aspect ≈ 1.78.
        aspect = pixelRect.width / Mathf.Max(pixelRect.height, 1f);

        // A radius this small makes the call report failure, so the mask keeps its last state.
        return radiusUv > 0.0001f;
    }

    /// <summary>
    /// Vectors count as equal when they lie within 0.001 UV of each other.
    /// </summary>
    private static bool Approximately(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-6f;

    private void CleanupLegacyPanels()
    {
        // Children are visited from the last index down so that removing one does not shift the
        // indices still to be visited, including in edit mode where DestroyImmediate removes at
        // once.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            string childName = child.name;
            if (childName != "Top" && childName != "Bottom" && childName != "Left" && childName != "Right")
                continue;

            // Destroy is deferred and only allowed in play mode, so DestroyImmediate is used in
            // the editor.
            if (Application.isPlaying)
                Destroy(child.gameObject);
            else
                DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Only the objects this instance created are destroyed; the static white sprite is shared by
    /// all instances and is left alone.
    /// </summary>
    private void OnDestroy()
    {
        if (maskSprite != null)
            Destroy(maskSprite);
        if (maskTexture != null)
            Destroy(maskTexture);
        if (runtimeMaterial != null)
            Destroy(runtimeMaterial);
    }
}

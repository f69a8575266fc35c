using UnityEngine;

/// <summary>
/// Older hover description holder left on some prefabs; HoverTooltipSetup and CraftSystemV2 remove
/// it so that only <see cref="DiscardedObject"/> shows the tooltip.
/// </summary>
public class HoverDescriptionObject : MonoBehaviour
{
}

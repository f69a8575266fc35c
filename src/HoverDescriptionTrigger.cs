using UnityEngine;

/// <summary>
/// Older hover receiver left on some prefabs; HoverTooltipSetup and CraftSystemV2 remove it so that
/// only <see cref="DiscardedObject"/> reacts to the pointer.
/// </summary>
public class HoverDescriptionTrigger : MonoBehaviour
{
}

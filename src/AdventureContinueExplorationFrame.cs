/*
 * Frame subtype that adds no members, so only its type distinguishes it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Continue Exploration Frame", menuName = "Events/Frames/Continue Exploration Frame")]
public class AdventureContinueExplorationFrame : Frame
{
}

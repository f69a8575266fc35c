using UnityEngine;

/// <summary>
/// Marker frame with no data; its frame type alone selects the behavior.
/// </summary>
[CreateAssetMenu(fileName = "Exit Exploration Frame", menuName = "Events/Frames/Exit Exploration Frame")]
public class AdventureExitExplorationFrame : Frame
{
}

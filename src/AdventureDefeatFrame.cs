/*
 * Frame subtype that adds no members, so only its type distinguishes it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Defeat Frame", menuName = "Events/Frames/Defeat Frame")]
public class AdventureDefeatFrame : Frame
{
}

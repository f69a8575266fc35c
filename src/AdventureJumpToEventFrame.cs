/*
 * Frame asset that names a GameEvent to jump to and says whether a copy already queued for today
 * should be dropped; the flag defaults to true.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Jump To Event Frame", menuName = "Events/Frames/Jump To Event Frame")]
public class AdventureJumpToEventFrame : Frame
{
    [SerializeField]
    private GameEvent targetEvent;

    [Tooltip("If the target is already scheduled for today, remove it from the day queue so it is not played twice after this jump.")]
    [SerializeField]
    private bool removeTargetIfQueued = true;

    public GameEvent TargetEvent => targetEvent;

    public bool RemoveTargetIfQueued => removeTargetIfQueued;
}

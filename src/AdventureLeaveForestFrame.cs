/*
 * Frame asset naming the camera scene to switch to, which defaults to ForestStreet1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Leave Forest Frame", menuName = "Events/Frames/Leave Forest Frame")]
public class AdventureLeaveForestFrame : Frame
{
    [SerializeField]
    private CameraSceneId targetScene = CameraSceneId.ForestStreet1;

    public CameraSceneId TargetScene => targetScene;
}

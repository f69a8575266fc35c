/*
 * Frame subtype that points at one AdventureEncounter, exposed read-only through Encounter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Encounter Trigger Frame", menuName = "Events/Frames/Encounter Trigger Frame")]
public class AdventureEncounterTriggerFrame : Frame
{
    [SerializeField]
    private AdventureEncounter encounter;

    public AdventureEncounter Encounter => encounter;
}

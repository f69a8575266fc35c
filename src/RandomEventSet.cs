/*
 * Asset listing the event chains that a day's weighted random picks draw from.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Random Event Set", menuName = "Events/Random Event Set")]
public class RandomEventSet : ScriptableObject
{
    [SerializeField]
    private List<EventChain> chains = new();

    public IReadOnlyList<EventChain> Chains => chains;
}

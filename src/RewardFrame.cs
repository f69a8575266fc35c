/*
 * Frame asset describing one reward: money, reputation, resource and ink amounts, sigil symbols,
 * scrolls, and the frame that follows.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Reward Frame", menuName = "Events/Reward Frame")]
public class RewardFrame : Frame
{
    [Header("Money")]
    [SerializeField]
    private int money;

    [Header("Resources")]
    [SerializeField]
    private List<ResourceRewardEntry> resources = new();

    [Header("Ink")]
    [SerializeField]
    private List<InkRewardEntry> inks = new();

    [Header("Symbols")]
    [SerializeField]
    private List<SigilSymbol> sigilSymbols = new();

    [Header("Scrolls")]
    [SerializeField]
    private List<ScrollRewardEntry> scrolls = new();

    [Header("Reputation")]
    [SerializeField]
    private int reputation;

    [Header("Flow")]
    [SerializeField]
    private Frame nextFrameAfterReward;

    public int Money => money;

    public int Reputation => reputation;

    public IReadOnlyList<ResourceRewardEntry> Resources => resources;

    public IReadOnlyList<InkRewardEntry> Inks => inks;

    public IReadOnlyList<SigilSymbol> SigilSymbols => sigilSymbols;

    public IReadOnlyList<ScrollRewardEntry> Scrolls => scrolls;

    public Frame NextFrameAfterReward => nextFrameAfterReward;
}

/// <summary>
/// Pairs a resource with an amount; count starts at 1 for new entries.
/// </summary>
[System.Serializable]
public class ResourceRewardEntry
{
    public Resource resource;
    public int count = 1;
}

/// <summary>
/// Same shape as ResourceRewardEntry, applied to inks.
/// </summary>
[System.Serializable]
public class InkRewardEntry
{
    public Ink ink;
    public int count = 1;
}

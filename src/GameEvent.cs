/*
 * Asset for one event: its dialogue frame and look, the weight and day window used for random
 * picks, a reputation window, the events that must and must not already be completed, and a repeat
 * delay in days.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameEvent", menuName = "Events/Game Event")]
public class GameEvent : ScriptableObject
{
    [Header("Dialogue")]
    [SerializeField]
    private DialogueFrame dialogueFrame;
    [SerializeField]
    private EventSpriteSet eventSpriteSet;

    [Header("Spawn Settings")]
    [SerializeField]
    private int weight = 1;
    [SerializeField]
    private int minDay;
    /// <summary>
    /// Day and reputation bounds are inclusive, and these wide defaults leave them effectively
    /// open.
    /// </summary>
    [SerializeField]
    private int maxDay = 99999;

    [Header("Reputation")]
    [SerializeField]
    private int minReputation = -99999;
    [SerializeField]
    private int maxReputation = 99999;

    [Header("Dependencies")]
    [SerializeField]
    private List<GameEvent> requiredEvents = new List<GameEvent>();
    [SerializeField]
    private List<GameEvent> blockedEvents = new List<GameEvent>();

    [Header("Repeat")]
    [SerializeField]
    private int repeatDelay;

    public DialogueFrame DialogueFrame => dialogueFrame;

    public EventSpriteSet EventSpriteSet => eventSpriteSet;

    public int Weight => weight;

    public int MinDay => minDay;

    public int MaxDay => maxDay;

    public int MinReputation => minReputation;

    public int MaxReputation => maxReputation;

    public IReadOnlyList<GameEvent> RequiredEvents => requiredEvents;

    public IReadOnlyList<GameEvent> BlockedEvents => blockedEvents;

    public int RepeatDelay => repeatDelay;
}

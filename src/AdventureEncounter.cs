/*
 * Read-only asset describing one encounter: how it looks, which scrolls and resources count as
 * success, whether a scroll is spent per attempt, and which event follows success, failure or
 * escape.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Adventure Encounter", menuName = "Events/Adventure Encounter")]
public class AdventureEncounter : ScriptableObject
{
    [Header("Visual")]
    [SerializeField]
    private EventSpriteSet appearance;
    [SerializeField]
    private Sprite encounterSprite;
    [Header("Match")]
    [SerializeField]
    private ScrollRequirement[] successRequirements;
    [SerializeField]
    private ResourceRequirement[] resourceSuccessRequirements;
    [SerializeField]
    private bool consumeScrollOnAttempt = true;
    [Header("Result Events")]
    [SerializeField]
    private GameEvent onSuccessEvent;
    [SerializeField]
    private GameEvent onFailureEvent;
    [SerializeField]
    private GameEvent onEscapeEvent;
    [Header("Failure Consequence")]
    [SerializeField]
    private bool endAdventureOnFailure;

    public EventSpriteSet Appearance => appearance;

    public Sprite EncounterSprite => encounterSprite;

    public ScrollRequirement[] SuccessRequirements => successRequirements;

    public ResourceRequirement[] ResourceSuccessRequirements => resourceSuccessRequirements;

    public bool ConsumeScrollOnAttempt => consumeScrollOnAttempt;

    public GameEvent OnSuccessEvent => onSuccessEvent;

    public GameEvent OnFailureEvent => onFailureEvent;

    public GameEvent OnEscapeEvent => onEscapeEvent;

    public bool EndAdventureOnFailure => endAdventureOnFailure;
}

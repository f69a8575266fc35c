using UnityEngine;

/// <summary>
/// A story visitor with a fixed layered look, scheduled to a day by ShopVisitorGenerationConfig.
/// </summary>
[CreateAssetMenu(fileName = "New Story Customer", menuName = "Customers/Story Customer")]
public class StoryCustomer : Customer
{
    [Tooltip("Первый кадр диалога посетителя.")]
    [SerializeField]
    private DialogueFrame dialogueFrame;

    [SerializeField]
    private CharacterSprites characterSprites;

    public DialogueFrame DialogueFrame => dialogueFrame;

    public CharacterSprites CharacterSprites => characterSprites;
}

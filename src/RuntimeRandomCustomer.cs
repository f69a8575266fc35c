using UnityEngine;

/// <summary>
/// A random visitor made for one shop day from a RandomCustomer template. CustomerManager destroys
/// it when the day's queue is rebuilt.
/// </summary>
public class RuntimeRandomCustomer : Customer
{
    [SerializeField]
    private DialogueFrame dialogueFrame;

    [SerializeField]
    private CharacterSprites characterSprites;

    public DialogueFrame DialogueFrame => dialogueFrame;

    public CharacterSprites CharacterSprites => characterSprites;

    public static RuntimeRandomCustomer Create(string displayName, CharacterSprites sprites, DialogueFrame frame)
    {
        RuntimeRandomCustomer customer = CreateInstance<RuntimeRandomCustomer>();
        customer.name = displayName;
        customer.customerName = displayName;
        customer.characterSprites = sprites;
        customer.dialogueFrame = frame;
        return customer;
    }
}

/*
 * Holds the sprites for acquisition notifications as an editor-created asset. Each sprite is
 * assigned in the inspector through a private serialized field and read through a matching
 * read-only property, so code can read the icons but not replace them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AcquisitionNotificationIcons", menuName = "UI/Acquisition Notification Icons")]
public class AcquisitionNotificationIcons : ScriptableObject
{
    [SerializeField]
    private Sprite moneyIcon;

    [SerializeField]
    private Sprite reputationIcon;

    [SerializeField]
    private Sprite scrollIcon;

    [SerializeField]
    private Sprite inkIcon;

    [SerializeField]
    private Sprite guidebookIcon;

    [SerializeField]
    private Sprite symbolFallbackIcon;

    public Sprite MoneyIcon => moneyIcon;
    public Sprite ReputationIcon => reputationIcon;
    public Sprite ScrollIcon => scrollIcon;
    public Sprite InkIcon => inkIcon;
    public Sprite GuidebookIcon => guidebookIcon;
    public Sprite SymbolFallbackIcon => symbolFallbackIcon;
}

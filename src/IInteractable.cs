/// <summary>
/// Contract for objects that run their own response when Interact is called.
/// </summary>
public interface IInteractable
{
    void Interact();
}

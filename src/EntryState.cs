using System;

/// <summary>
/// Сохраняемое состояние одного входа: идентификатор и флаг разблокировки.
/// </summary>
[Serializable]
public class EntryState
{
    public int id;
    public bool isUnlocked;

    /// <summary>
    /// A parameterless constructor for serializers.
    /// </summary>
    public EntryState() { }

    public EntryState(int id)
    {
        this.id = id;
        isUnlocked = false;
    }
}

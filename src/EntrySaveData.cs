using System;
using System.Collections.Generic;

/// <summary>
/// Содержимое entries.json: сохраняемые состояния всех входов гайдбука (JsonUtility).
/// </summary>
[Serializable]
public class EntrySaveData
{
    public List<EntryState> entries = new List<EntryState>();
}

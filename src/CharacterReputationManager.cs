/*
 * Keeps an integer reputation per character id, seeded from the inspector list on Awake and
 * reachable through the static Instance. AddReputation and RemoveReputation change one entry and
 * raise OnCharacterReputationChanged with the new total. GetAllReputations returns a fresh
 * snapshot list, and SetAllReputations replaces the whole table without raising the event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterReputationManager : MonoBehaviour
{
    public static CharacterReputationManager Instance;
    
    [SerializeField] private List<CharacterRepData> initialReputations = new List<CharacterRepData>();
    
    private Dictionary<string, int> characterReputations = new Dictionary<string, int>();
    
    public event Action<string, int> OnCharacterReputationChanged;

    private void Awake()
    {
        Instance = this;
        InitializeReputations();
    }

    private void InitializeReputations()
    {
        characterReputations.Clear();
        foreach (var rep in initialReputations)
        {
            // If an id appears twice in the list, the later entry wins.
            characterReputations[rep.characterId] = rep.reputation;
        }
    }

    public void AddReputation(string characterId, int amount)
    {
        // An unknown id starts at 0, so a first add of 5 gives 5.
        if (!characterReputations.ContainsKey(characterId))
        {
            characterReputations[characterId] = 0;
        }
        characterReputations[characterId] += amount;
        OnCharacterReputationChanged?.Invoke(characterId, characterReputations[characterId]);
    }

    public void RemoveReputation(string characterId, int amount)
    {
        // Goes through AddReputation with the amount negated, so there is no lower bound and the
        // same event fires.
        AddReputation(characterId, -amount);
    }

    public int GetReputation(string characterId)
    {
        // An unknown id reads as 0 without being added to the table.
        return characterReputations.TryGetValue(characterId, out int rep) ? rep : 0;
    }

    public List<CharacterRepData> GetAllReputations()
    {
        var list = new List<CharacterRepData>();
        foreach (var kvp in characterReputations)
        {
            list.Add(new CharacterRepData(kvp.Key, kvp.Value));
        }
        return list;
    }

    public void SetAllReputations(List<CharacterRepData> reputations)
    {
        // No change event is raised for a bulk replace.
        characterReputations.Clear();
        foreach (var rep in reputations)
        {
            characterReputations[rep.characterId] = rep.reputation;
        }
    }
}

/// <summary>
/// Serializable so entries can be edited in the inspector list and carried in snapshot lists.
/// </summary>
[Serializable]
public class CharacterRepData
{
    public string characterId;
    public int reputation;

    public CharacterRepData(string id, int rep)
    {
        characterId = id;
        reputation = rep;
    }
}

/*
 * Asset that maps pairs of ink and element to an integer compatibility value. The serialized list
 * is flattened into a dictionary on the first lookup or whenever Init is called, and any pair not
 * listed reads as 0.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Ink Compatibility Config", menuName = "Craft/Ink Compatibility Config")]
public class InkCompatibilityConfig : ScriptableObject
{
    [SerializeField] private List<InkElementCompatibility> inkCompatibilities;

    /// <summary>
    /// Built once; later edits to the list are not seen until Init runs again.
    /// </summary>
    private Dictionary<(Ink, ElementType), int> _lookup;

    public void Init()
    {
        _lookup = new Dictionary<(Ink, ElementType), int>();

        foreach (var inkEntry in inkCompatibilities)
        {
            foreach (var bonus in inkEntry.elementCompatibilityBonus)
            {
                var key = (inkEntry.ink, bonus.elementType);

                // When a pair is listed twice, the first entry wins and later ones are ignored.
                if (!_lookup.ContainsKey(key))
                {
                    _lookup[key] = bonus.compatibility;
                }
            }
        }
    }

    public int GetCompatibility(Ink ink, ElementType element)
    {
        if (_lookup == null)
            Init();

        if (_lookup.TryGetValue((ink, element), out var value))
            return value;

        return 0;
    }
}

[System.Serializable]
public class InkElementCompatibility
{
    public Ink ink;
    public List<ElementCompatibilityBonus> elementCompatibilityBonus;
}

[System.Serializable]
public class ElementCompatibilityBonus
{
    public ElementType elementType;
    public int compatibility;
}

/*
 * Runtime guidebook page. It copies display data and category from an EntryDefinition and holds
 * the changeable unlock flag, which GetState packs into an EntryState for saving.
 */
using UnityEngine;

public class Entry
{
    public int Id { get; protected set; }
    public string Header { get; protected set; }
    public string SubHeader { get; protected set; }
    public Sprite Image { get; protected set; }
    public string Text { get; protected set; }
    public Color Color { get; protected set; }

    /// <summary>
    /// Доступность записи в справочнике.
    /// </summary>
    public bool IsUnlocked { get; set; }

    // Тип страницы: символ, краска или ресурс
    public GuidebookEntryCategory Category { get; protected set; }


    public Entry(EntryDefinition definition, EntryState state)
    {
        Id = definition.Id;
        Header = definition.Header;
        SubHeader = definition.SubHeader;
        Image = definition.Image;
        Text = definition.Text;   // текст тянется из ассета
        Color = definition.Color;
        Category = definition.Category;
        // Only the unlock flag comes from saved state; everything else is read from the asset each
        // time an Entry is built.
        IsUnlocked = state.isUnlocked;
    }

    public EntryState GetState()
    {
        return new EntryState(Id)
        {
            isUnlocked = IsUnlocked,
        };
    }
}

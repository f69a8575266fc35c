/*
 * Editor asset describing one guidebook page: texts, illustration sprite, tint colour, category,
 * starting unlock flag, and the id that links it to saved state and unlock calls. Fields are
 * private and exposed read-only; FormerlySerializedAs keeps values stored under the older
 * capitalised names.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Страница гайдбука.
/// </summary>
[CreateAssetMenu(fileName = "GuidebookEntry", menuName = "Guidebook/Entry Definition")]
public class EntryDefinition : ScriptableObject
{
    [SerializeField, Tooltip("Подпись в проекте (не путать с именем файла ассета)")]
    private string entryName;

    /// <summary>
    /// Matched against EntryState.id on load and against UnlockEntry ids. With duplicates, Find
    /// returns only the first match.
    /// </summary>
    [SerializeField]
    private int id;              // уникальный ID записи

    [SerializeField]
    private string header;

    [SerializeField]
    private string subHeader;

    [SerializeField, FormerlySerializedAs("Image")]
    private Sprite image;

    [SerializeField, FormerlySerializedAs("Text"), TextArea]
    private string text;   // текст редактируется в инспекторе ассета

    /// <summary>
    /// Used by GuidebookPageSlot as the page image's tint.
    /// </summary>
    [SerializeField, FormerlySerializedAs("Color")]
    private Color color = Color.black;



    /// <summary>
    /// Used only when no saved state exists for this id.
    /// </summary>
    [SerializeField]
    private bool startUnlocked;   // если true — запись сразу открыта

    [SerializeField]
    private GuidebookEntryCategory category;   // тип страницы: Символ, Краска или Ресурс


    public string EntryName => entryName;
    public int Id => id;
    public string Header => header;
    public string SubHeader => subHeader;
    public Sprite Image => image;
    public string Text => text;
    public Color Color => color;
    public bool StartUnlocked => startUnlocked;
    public GuidebookEntryCategory Category => category;
}

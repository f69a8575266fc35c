/// <summary>
/// Вкладка справочника, которой принадлежит запись (сверху вниз).
/// </summary>
public enum GuidebookEntryCategory
{
    /// <summary>
    /// Declaration order follows tab order from top to bottom; append new tabs.
    /// </summary>
    Symbols,
    Ink,
    Resources
}

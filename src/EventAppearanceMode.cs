/// <summary>
/// Как появляется событие: через персонажа или как особое событие.
/// </summary>
public enum EventAppearanceMode
{
    /// <summary>
    /// Unity stores enum fields as integers; append new modes, don't reorder.
    /// </summary>
    Character,
    Special
}

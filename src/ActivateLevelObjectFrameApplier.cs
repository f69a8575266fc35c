using UnityEngine;

/// <summary>
/// Applies an <see cref="ActivateLevelObjectFrame"/>: shows or hides the level's end-of-game object.
/// </summary>
public static class ActivateLevelObjectFrameApplier
{
    /// <summary>
    /// Showing the object also marks the end of the game (LevelController.SetEndOfGamePanelActive).
    /// A null frame or a scene without LevelController does nothing.
    /// </summary>
    public static void Apply(ActivateLevelObjectFrame frame)
    {
        if (frame == null)
        {
            return;
        }

        if (LevelController.Instance == null)
        {
            Debug.LogWarning("ActivateLevelObjectFrameApplier: LevelController.Instance не найден.");
            return;
        }

        LevelController.Instance.SetEndOfGamePanelActive(frame.SetActive);
    }
}

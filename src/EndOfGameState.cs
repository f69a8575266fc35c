/*
 * Caches a persisted end-of-game flag. It reads PlayerPrefs lazily on first access and writes the
 * flag once, when the end is first reached.
 */
using UnityEngine;

/// <summary>
/// Флаг достигнутого конца игры, сохраняется в PlayerPrefs.
/// При первом достижении сообщает CustomerManager.
/// </summary>
public static class EndOfGameState
{
    private const string PlayerPrefsKey = "EndOfGameReached";

    private static bool loaded;
    private static bool reached;

    public static bool IsReached
    {
        get
        {
            EnsureLoaded();
            return reached;
        }
    }

    public static void MarkReached()
    {
        EnsureLoaded();
        // A second call returns here, before saving or notifying CustomerManager.
        if (reached)
        {
            return;
        }

        reached = true;
        PlayerPrefs.SetInt(PlayerPrefsKey, 1);
        PlayerPrefs.Save();

        if (CustomerManager.Instance != null)
        {
            CustomerManager.Instance.OnEndOfGameReached();
        }
    }

    public static void ResetForNewGame()
    {
        // Clears only the in-memory cache; the stored key is untouched, so the next read loads it
        // again.
        loaded = false;
        reached = false;
    }

    private static void EnsureLoaded()
    {
        if (loaded)
        {
            return;
        }

        reached = PlayerPrefs.GetInt(PlayerPrefsKey, 0) == 1;
        loaded = true;
    }
}

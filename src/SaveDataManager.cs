using UnityEngine;

/// <summary>
/// The game's save: every value lives in PlayerPrefs and reaches the disk only when SaveNow is
/// called. Nothing is cached here, so a reload always reads what PlayerPrefs holds.
/// </summary>
public static class SaveDataManager
{
    private const string SaveVersionKey = "SaveData.Version";
    private const int CurrentSaveVersion = 1;
    private const string StageClearedKeyPrefix = "StageCleared.";

    /// <summary>
    /// Marks a fresh save with the current format version; an existing save is left as it is. The
    /// mark is written to disk with the next SaveNow.
    /// </summary>
    public static void EnsureInitialized()
    {
        if (PlayerPrefs.GetInt(SaveVersionKey, 0) == 0)
        {
            PlayerPrefs.SetInt(SaveVersionKey, CurrentSaveVersion);
        }
    }

    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static void SaveNow()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets "StageCleared.{stage}" to 1 and saves at once, together with anything set before it
    /// (GameManager relies on this to keep the points of a clear).
    /// </summary>
    public static void MarkStageCleared(int stage)
    {
        SetInt(StageClearedKeyPrefix + stage, 1);
        SaveNow();
    }
}

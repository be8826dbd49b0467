/// <summary>
/// Which event movies have been seen, kept in the save as "MovieUnlocked.{movieId}" = 1.
/// </summary>
public static class MovieUnlockManager
{
    private const string UnlockedKeyPrefix = "MovieUnlocked.";

    public static bool IsUnlocked(string movieId)
    {
        if (string.IsNullOrWhiteSpace(movieId))
        {
            return false;
        }

        return SaveDataManager.GetInt(UnlockedKeyPrefix + movieId, 0) != 0;
    }
}

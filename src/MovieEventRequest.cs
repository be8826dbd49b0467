public enum MovieEventType
{
    GameOver,
    Clear
}

/// <summary>
/// The movie that the movie event scene should play, kept across the scene load for that scene to
/// read.
/// </summary>
public static class MovieEventRequest
{
    public static bool HasRequest { get; private set; }
    public static MovieEventType Type { get; private set; }
    public static string MovieId { get; private set; }
    /// <summary>
    /// The scene to load once the movie ends.
    /// </summary>
    public static string ReturnSceneName { get; private set; }

    public static void Set(MovieEventType type, string movieId, string returnSceneName)
    {
        HasRequest = true;
        Type = type;
        MovieId = movieId;
        ReturnSceneName = returnSceneName;
    }
}

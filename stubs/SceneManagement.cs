// Stand-in of the Unity engine: UnityEngine.SceneManagement (the active scene's name, LoadScene, sceneLoaded).
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>Raised after a load has destroyed the old objects and the host has built the new scene.</summary>
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(EngineCore.activeScene);

        /// <summary>Loads at the end of this frame: every object but the DontDestroyOnLoad ones goes.</summary>
        public static void LoadScene(string sceneName) => EngineCore.pendingScene = sceneName;

        internal static void RaiseSceneLoaded(string sceneName)
        {
            if (sceneLoaded == null) return;
            foreach (Events.UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(new Scene(sceneName), LoadSceneMode.Single);
                }
                catch (System.Exception e)
                {
                    EngineCore.ReportError(e);
                }
            }
        }
    }
}

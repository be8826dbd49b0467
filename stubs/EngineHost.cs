// Stand-in of the Unity engine: the host's side of it, what the engine's player loop, scene loader
// and input system do for a running game. Not an engine API; only a host (example/, tests/) calls it.
using System;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Starts a fresh world for the named scene: destroys every object at once (the
        /// DontDestroyOnLoad ones and the prefabs too, running OnDisable and OnDestroy), resets
        /// Time (time 0, timeScale 1), the input, the ignored collision pairs, and drops the cached
        /// PlayerPrefs so that they are read again from Application.persistentDataPath.
        /// </summary>
        public static void Reset(string sceneName) => throw new NotImplementedException();

        /// <summary>
        /// Makes a new object (and whatever is later parented under it) a prefab: outside the
        /// scene, no callbacks, never found; Object.Instantiate copies it into the scene.
        /// </summary>
        public static GameObject MakePrefab(GameObject gameObject) => throw new NotImplementedException();

        /// <summary>Plays one frame of the given real length in seconds.</summary>
        public static void Frame(float seconds) => throw new NotImplementedException();

        /// <summary>Holds an input axis ("Horizontal", "Vertical") at a value until changed.</summary>
        public static void SetAxis(string axisName, float value) => throw new NotImplementedException();

        /// <summary>Presses a key for the next frame: GetKeyDown and anyKeyDown see it there.</summary>
        public static void PressKey(KeyCode key) => throw new NotImplementedException();

        /// <summary>Presses a mouse button for the next frame (GetMouseButtonDown).</summary>
        public static void PressMouseButton(int button) => throw new NotImplementedException();
    }
}

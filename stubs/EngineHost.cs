// Stand-in of the Unity engine: the host's side of it, what the engine's player loop, scene loader
// and input system do for a running game. Not an engine API; only a host (example/, tests/) calls it.
using System;
using System.Collections.Generic;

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
        public static void Reset(string sceneName) => EngineCore.Reset(sceneName);

        /// <summary>
        /// Makes a new object (and whatever is later parented under it) a prefab: outside the
        /// scene, no callbacks, never found; Object.Instantiate copies it into the scene.
        /// </summary>
        public static GameObject MakePrefab(GameObject gameObject)
        {
            EngineCore.MakePrefab(gameObject);
            return gameObject;
        }

        /// <summary>Plays one frame of the given real length in seconds.</summary>
        public static void Frame(float seconds) => EngineCore.Frame(seconds);

        /// <summary>Holds an input axis ("Horizontal", "Vertical") at a value until changed.</summary>
        public static void SetAxis(string axisName, float value) => Input.SetAxis(axisName, value);

        /// <summary>Presses a key for the next frame: GetKeyDown and anyKeyDown see it there.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Presses a mouse button for the next frame (GetMouseButtonDown).</summary>

        /// <summary>
        /// Called with the scene's name when SceneManager.LoadScene takes effect, after the old
        /// objects are gone and before SceneManager.sceneLoaded: the host builds that scene there.
        /// </summary>
        public static Action<string> SceneBuilder { get; set; }

        /// <summary>The exceptions thrown by scripts since the last Reset; each was also printed (the engine logs and goes on).</summary>
        public static IReadOnlyList<Exception> ScriptErrors => EngineCore.errors;
    }
}

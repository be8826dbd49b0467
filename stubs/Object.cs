// Stand-in of the Unity engine: UnityEngine.Object (names, destruction, copies, finding) and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int nextInstanceId;

        /// <summary>
        /// Ids count up from 1, so every id is positive, unlike Unity, where objects made at run
        /// time get negative ids.
        /// </summary>
        internal readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;
        private string objectName = string.Empty;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? string.Empty;

        public int GetInstanceID() => instanceId;

        // A destroyed object compares equal to null, as in the engine.
        private static bool IsDead(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null || (object)b == null) return IsDead(a) && IsDead(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsDead(o);

        public override bool Equals(object other) => other == null ? destroyed : other is Object o && this == o;
        public override int GetHashCode() => instanceId;
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys at the end of the frame, or once `t` seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t) => EngineCore.ScheduleDestroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => Copier.Instantiate(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copier.Instantiate(original, position, rotation);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            List<T> found = EngineCore.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            List<T> found = EngineCore.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include, false);
            if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            EngineCore.Send(asset, Msg.Awake);
            EngineCore.Send(asset, Msg.OnEnable);
            return asset;
        }
    }
}

// Stand-in of the Unity engine: Component, Behaviour and MonoBehaviour (with its coroutines).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        // Engine bookkeeping (never copied by Instantiate: the copier skips this class's fields).
        internal GameObject go;
        internal Handler[] handlers;
        internal bool awoken;       // Awake has run
        internal bool enableCalled; // OnEnable has run and OnDisable not since: live and enabled
        internal bool started;      // Start has run

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

        internal override string GetName() => go != null ? go.name : base.GetName();

        internal override void SetName(string value)
        {
            if (go != null) go.name = value;
            else base.SetName(value);
        }

        internal virtual bool IsEnabledFlag => true;

        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(System.Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        /// <summary>Setting it sends OnEnable or OnDisable when the object is active.</summary>
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                EngineCore.EnabledChanged(this);
            }
        }

        internal override bool IsEnabledFlag => enabledFlag;

        public bool isActiveAndEnabled => enabledFlag && go != null && EngineCore.IsLive(go);
    }

    public class MonoBehaviour : Behaviour
    {
        internal int runningCoroutines;

        /// <summary>Runs the routine to its first yield now; refused (null) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null || runningCoroutines == 0) return;
            foreach (Coroutine c in EngineCore.coroutines)
            {
                if (c.owner == this && !c.done && c.root == routine) c.Stop();
            }
        }

    }
}

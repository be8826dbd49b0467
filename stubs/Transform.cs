// Stand-in of the Unity engine: Transform (the hierarchy, local and world placement) and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get
            {
                World(out Vector3 p, out _, out _);
                return p;
            }
            set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get
            {
                World(out _, out Quaternion r, out _);
                return r;
            }
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        /// <summary>The scales of the parents multiplied in (rotations ignored, as for upright 2D objects).</summary>
        public Vector3 lossyScale
        {
            get
            {
                World(out _, out _, out Vector3 s);
                return s;
            }
        }

        // World placement composed from the parents in one pass up the hierarchy.
        internal void World(out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            if (parentT == null)
            {
                pos = localPos;
                rot = localRot;
                scale = localScl;
                return;
            }
            parentT.World(out Vector3 pp, out Quaternion pr, out Vector3 ps);
            pos = pp + pr * Vector3.Scale(ps, localPos);
            rot = pr * localRot;
            scale = Vector3.Scale(ps, localScl);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            World(out Vector3 p, out Quaternion r, out Vector3 s);
            Vector3 v = Quaternion.Inverse(r) * (point - p);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under a new parent (null: to the root), keeping the world placement when asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentT) return;
            for (Transform t = parent; t != null; t = t.parentT)
            {
                if (t == this)
                {
                    Debug.LogError("Can't parent a transform under itself or its children.");
                    return;
                }
            }

            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasLive = EngineCore.IsLive(go);

            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            EngineCore.LivenessChanged(go, wasLive);
        }

        /// <summary>A direct child by name, or a path of names ("a/b"); inactive ones too.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void SetAsFirstSibling() => MoveInParent(0);
        public void SetAsLastSibling() => MoveInParent(-1);

        private void MoveInParent(int index)
        {
            // A root transform keeps its place here, while Unity reorders it among the scene's
            // root objects.
            if (parentT == null) return;
            parentT.children.Remove(this);
            if (index < 0) parentT.children.Add(this);
            else parentT.children.Insert(index, this);
        }

        internal virtual void CopyFrom(Transform source)
        {
            localPos = source.localPos;
            localRot = source.localRot;
            localScl = source.localScl;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// This is a plain stored value in this stub. Setting it leaves localPosition unchanged,
        /// whereas in Unity anchoredPosition and sizeDelta move the transform's local position.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            if (source is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}

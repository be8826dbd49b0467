// Stand-in of the Unity engine: 2D physics without a physics engine. Bodies move by their velocity or
// MovePosition; overlapping colliders get trigger and collision messages; there is no gravity and no
// collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }

    }

    public sealed class Rigidbody2D : Component
    {
        [NonSerialized] private bool hasMoveTarget;
        [NonSerialized] private Vector2 moveTarget;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public float gravityScale { get; set; } = 1f;
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>The body moves there in the next physics step.</summary>
        public void MovePosition(Vector2 position)
        {
            moveTarget = position;
            hasMoveTarget = true;
        }

        internal void Advance(float dt)
        {
            // Only position moves here: gravityScale and angularVelocity are never applied, where
            // Unity pulls Dynamic bodies by gravity and turns any body by its angular velocity.
            if (bodyType == RigidbodyType2D.Static)
            {
                hasMoveTarget = false;
                return;
            }
            if (hasMoveTarget) position = moveTarget;
            else if (linearVelocity != Vector2.zero) position += linearVelocity * dt;
            hasMoveTarget = false;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public bool usedByEffector { get; set; }

        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        /// <summary>The shape's box in the object's local space (before its scale).</summary>
        internal abstract void LocalBox(out Vector2 center, out Vector2 half);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void LocalBox(out Vector2 center, out Vector2 half)
        {
            center = offset;
            half = new Vector2(radius, radius);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }

        internal override void LocalBox(out Vector2 center, out Vector2 half)
        {
            center = offset;
            half = size * 0.5f + new Vector2(edgeRadius, edgeRadius);
        }
    }

    public sealed class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction { get; set; }

        internal override void LocalBox(out Vector2 center, out Vector2 half)
        {
            center = offset;
            // The capsule counts as its plain box here, so its corners touch where Unity's rounded
            // ends would not.
            half = size * 0.5f;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private readonly List<Vector2[]> paths = new List<Vector2[]>
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) },
        };

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count > Math.Max(0, value)) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(Array.Empty<Vector2>());
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])points.Clone();

        internal override void LocalBox(out Vector2 center, out Vector2 half)
        {
            var all = new List<Vector2>();
            foreach (Vector2[] path in paths) all.AddRange(path);
            PointsBox(all, offset, 0f, out center, out half);
        }

        internal static void PointsBox(IReadOnlyList<Vector2> points, Vector2 offset, float pad, out Vector2 center, out Vector2 half)
        {
            if (points.Count == 0)
            {
                center = offset;
                half = new Vector2(pad, pad);
                return;
            }
            Vector2 min = points[0], max = points[0];
            foreach (Vector2 p in points)
            {
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            center = (min + max) * 0.5f + offset;
            half = (max - min) * 0.5f + new Vector2(pad, pad);
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        private Vector2[] edgePoints = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public float edgeRadius { get; set; }

        public Vector2[] points
        {
            get => (Vector2[])edgePoints.Clone();
            set => edgePoints = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone();
        }

        internal override void LocalBox(out Vector2 center, out Vector2 half) =>
            PolygonCollider2D.PointsBox(edgePoints, offset, edgeRadius, out center, out half);
    }

    /// <summary>A contact as seen by one side: collider is the other side's, otherCollider this side's.</summary>
    public class Collision2D
    {
        internal Collision2D(Collider2D self, Collider2D other)
        {
            otherCollider = self;
            collider = other;
        }

        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public static class Physics2D
    {
        private struct Shape
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public bool moving;
            public bool circle;
            public Vector2 center, axisX, axisY;
            public float halfX, halfY, radius;
            public float minX, maxX, minY, maxY;
        }

        private static readonly Dictionary<Collider2D, HashSet<Collider2D>> ignored = new Dictionary<Collider2D, HashSet<Collider2D>>();
        private static readonly List<Shape> shapes = new List<Shape>();
        private static readonly List<(Collider2D a, Collider2D b, bool trigger, bool enter)> touching = new List<(Collider2D, Collider2D, bool, bool)>();
        private static HashSet<long> contacts = new HashSet<long>();
        private static HashSet<long> nextContacts = new HashSet<long>();

        /// <summary>Makes the two colliders pass through each other without messages (or undoes it).</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if ((object)collider1 == null || (object)collider2 == null) throw new ArgumentNullException();
            if (ignore)
            {
                Ignored(collider1, true).Add(collider2);
                Ignored(collider2, true).Add(collider1);
            }
            else
            {
                Ignored(collider1, false)?.Remove(collider2);
                Ignored(collider2, false)?.Remove(collider1);
            }
        }

        private static HashSet<Collider2D> Ignored(Collider2D c, bool create)
        {
            if (!ignored.TryGetValue(c, out HashSet<Collider2D> set) && create) ignored[c] = set = new HashSet<Collider2D>();
            return set;
        }

        internal static void Forget(Collider2D c)
        {
            if (!ignored.Remove(c, out HashSet<Collider2D> set)) return;
            foreach (Collider2D other in set) Ignored(other, false)?.Remove(c);
        }

        internal static void Reset()
        {
            ignored.Clear();
            contacts.Clear();
        }

        /// <summary>One physics step: move the bodies, then find the overlaps and send their messages.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in EngineCore.bodies)
            {
                if (body.enableCalled && !body.destroyed) body.Advance(dt);
            }

            shapes.Clear();
            foreach (Collider2D c in EngineCore.colliders)
            {
                if (c.enableCalled && !c.destroyed) shapes.Add(MakeShape(c));
            }
            shapes.Sort((a, b) => a.minX.CompareTo(b.minX));

            // Sweep along x; test the pairs whose boxes meet, where at least one side has a moving body.
            touching.Clear();
            nextContacts.Clear();
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape a = shapes[i];
                for (int j = i + 1; j < shapes.Count && shapes[j].minX <= a.maxX; j++)
                {
                    Shape b = shapes[j];
                    if (b.minY > a.maxY || a.minY > b.maxY) continue;
                    // Every non-static body counts as moving, so two Kinematic bodies, or a
                    // Kinematic and a Static one, get collision messages here, where Unity by
                    // default gives such pairs only trigger messages.
                    if (!a.moving && !b.moving) continue;
                    if (a.body != null && ReferenceEquals(a.body, b.body)) continue;
                    if (ignored.TryGetValue(a.collider, out HashSet<Collider2D> set) && set.Contains(b.collider)) continue;
                    if (!Overlap(a, b)) continue;
                    int idA = a.collider.instanceId, idB = b.collider.instanceId;
                    long key = ((long)Math.Min(idA, idB) << 32) | (uint)Math.Max(idA, idB);
                    nextContacts.Add(key);
                    touching.Add((a.collider, b.collider, a.collider.isTrigger || b.collider.isTrigger, !contacts.Contains(key)));
                }
            }
            (contacts, nextContacts) = (nextContacts, contacts);

            foreach (var (a, b, trigger, enter) in touching.ToArray())
            {
                if (trigger)
                {
                    Msg msg = enter ? Msg.OnTriggerEnter2D : Msg.OnTriggerStay2D;
                    Notify(a, msg, b);
                    Notify(b, msg, a);
                }
                else
                {
                    Msg msg = enter ? Msg.OnCollisionEnter2D : Msg.OnCollisionStay2D;
                    Notify(a, msg, new Collision2D(a, b));
                    Notify(b, msg, new Collision2D(b, a));
                }
            }
        }

        // The messages go to the collider's object and to its body's object, disabled scripts included.
        private static void Notify(Collider2D self, Msg msg, object arg)
        {
            if (self.destroyed || !EngineCore.IsLive(self.go)) return;
            EngineCore.SendToScripts(self.go, msg, arg);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.go != self.go && EngineCore.IsLive(body.go)) EngineCore.SendToScripts(body.go, msg, arg);
        }

        private static Shape MakeShape(Collider2D c)
        {
            c.transform.World(out Vector3 position, out Quaternion rotation, out Vector3 scale);
            Rigidbody2D body = c.attachedRigidbody;
            if (body != null && !body.enableCalled) body = null;
            var s = new Shape
            {
                collider = c,
                body = body,
                moving = body != null && body.bodyType != RigidbodyType2D.Static,
                axisX = rotation * Vector3.right,
                axisY = rotation * Vector3.up,
            };
            c.LocalBox(out Vector2 localCenter, out Vector2 half);
            s.center = (Vector2)position + s.axisX * (localCenter.x * scale.x) + s.axisY * (localCenter.y * scale.y);
            float extentX, extentY;
            if (c is CircleCollider2D circle)
            {
                s.circle = true;
                s.radius = circle.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
                extentX = extentY = s.radius;
            }
            else
            {
                s.halfX = Math.Abs(half.x * scale.x);
                s.halfY = Math.Abs(half.y * scale.y);
                extentX = Math.Abs(s.axisX.x) * s.halfX + Math.Abs(s.axisY.x) * s.halfY;
                extentY = Math.Abs(s.axisX.y) * s.halfX + Math.Abs(s.axisY.y) * s.halfY;
            }
            s.minX = s.center.x - extentX;
            s.maxX = s.center.x + extentX;
            s.minY = s.center.y - extentY;
            s.maxY = s.center.y + extentY;
            return s;
        }

        // Circles exactly, boxes as oriented boxes; the other shapes as the box of their points.
        private static bool Overlap(in Shape a, in Shape b)
        {
            if (a.circle && b.circle)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            if (a.circle) return CircleBox(a, b);
            if (b.circle) return CircleBox(b, a);
            Vector2 d = b.center - a.center;
            foreach (Vector2 axis in new[] { a.axisX, a.axisY, b.axisX, b.axisY })
            {
                float ra = a.halfX * Math.Abs(Vector2.Dot(a.axisX, axis)) + a.halfY * Math.Abs(Vector2.Dot(a.axisY, axis));
                float rb = b.halfX * Math.Abs(Vector2.Dot(b.axisX, axis)) + b.halfY * Math.Abs(Vector2.Dot(b.axisY, axis));
                if (Math.Abs(Vector2.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }

        private static bool CircleBox(in Shape circle, in Shape box)
        {
            Vector2 d = circle.center - box.center;
            float x = Vector2.Dot(d, box.axisX), y = Vector2.Dot(d, box.axisY);
            float dx = x - Math.Clamp(x, -box.halfX, box.halfX);
            float dy = y - Math.Clamp(y, -box.halfY, box.halfY);
            return dx * dx + dy * dy <= circle.radius * circle.radius;
        }
    }
}

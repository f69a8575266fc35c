// Stand-in for Unity (stubs/): 2D physics: colliders (box, circle, polygon) placed by their transform,
// point queries, Rigidbody2D moved by its velocity, and trigger enter/exit messages from bounds overlap.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);

        /// <summary>World axis-aligned bounds of the shape.</summary>
        public Bounds bounds
        {
            get
            {
                List<Vector2> pts = WorldOutline();
                if (pts.Count == 0) return new Bounds(transform.position, Vector3.zero);
                Bounds b = new Bounds(new Vector3(pts[0].x, pts[0].y, transform.position.z), Vector3.zero);
                foreach (Vector2 p in pts) b.Encapsulate(new Vector3(p.x, p.y, transform.position.z));
                return b;
            }
        }

        /// <summary>Points whose box holds the shape, in world space.</summary>
        internal abstract List<Vector2> WorldOutline();

        public abstract bool OverlapPoint(Vector2 point);

        /// <summary>Can take part in queries: in the scene, active and enabled.</summary>
        internal bool Usable => !destroyed && enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy && !gameObjectRef.IsAsset;

        protected List<Vector2> Transformed(IEnumerable<Vector2> local)
        {
            List<Vector2> list = new List<Vector2>();
            foreach (Vector2 p in local) list.Add(transform.TransformPoint(p + offset));
            return list;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override List<Vector2> WorldOutline()
        {
            Vector2 h = size * 0.5f;
            return Transformed(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) });
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 p = (Vector2)transform.InverseTransformPoint(point) - offset;
            return Math.Abs(p.x) <= size.x * 0.5f && Math.Abs(p.y) <= size.y * 0.5f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        internal override List<Vector2> WorldOutline()
        {
            Vector2 c = transform.TransformPoint(offset);
            float r = WorldRadius;
            return new List<Vector2> { new Vector2(c.x - r, c.y - r), new Vector2(c.x + r, c.y + r) };
        }

        public override bool OverlapPoint(Vector2 point) =>
            ((Vector2)transform.TransformPoint(offset) - point).sqrMagnitude <= WorldRadius * WorldRadius;
    }

    public class PolygonCollider2D : Collider2D
    {
        List<List<Vector2>> paths = new List<List<Vector2>> { new List<Vector2>() };

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count < value) paths.Add(new List<Vector2>());
                if (paths.Count > value) paths.RemoveRange(value, paths.Count - value);
            }
        }

        public Vector2[] points
        {
            get => pathCount > 0 ? paths[0].ToArray() : new Vector2[0];
            set { if (pathCount == 0) pathCount = 1; paths[0] = new List<Vector2>(value); }
        }

        public void SetPath(int index, List<Vector2> points) => paths[index] = new List<Vector2>(points);
        public void SetPath(int index, Vector2[] points) => paths[index] = new List<Vector2>(points);

        internal override List<Vector2> WorldOutline()
        {
            List<Vector2> all = new List<Vector2>();
            foreach (List<Vector2> path in paths) all.AddRange(Transformed(path));
            return all;
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 p = (Vector2)transform.InverseTransformPoint(point) - offset;
            foreach (List<Vector2> path in paths)
            {
                bool inside = false;
                for (int i = 0, j = path.Count - 1; i < path.Count; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) &&
                        p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
                if (inside) return true;
            }
            return false;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool freezeRotation;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            float m = mass > 0f ? mass : 1f;
            linearVelocity += mode == ForceMode2D.Impulse ? force / m : force / m * Time.fixedDeltaTime;
        }

        public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
            // Torque is divided by mass here, unlike Unity, which divides it by the body's
            // rotational inertia, so the same torque gives a different spin.
            angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime;
        }

        internal void Step(float dt)
        {
            // A kinematic body does not move here, unlike Unity, where a kinematic Rigidbody2D
            // still moves by its linearVelocity and angularVelocity and only ignores forces and
            // gravity.
            if (!simulated || bodyType != RigidbodyType2D.Dynamic) return;
            // Physics2D.gravity starts at zero in this stub, so gravityScale changes nothing until
            // gravity is set, unlike Unity, whose default is (0, -9.81).
            linearVelocity += Physics2D.gravity * gravityScale * dt;
            // The position changes by velocity alone, with no drag and no collision response, so
            // solid colliders pass through each other, unlike Unity, which resolves their
            // contacts.
            if (linearVelocity != Vector2.zero) transform.position += (Vector3)(linearVelocity * dt);
            if (!freezeRotation && angularVelocity != 0f)
                transform.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * transform.rotation;
        }
    }

    public static class Physics2D
    {
        /// <summary>Zero by default in the stand-in (no ground to land on): bodies move by their velocity.</summary>
        public static Vector2 gravity { get; set; } = Vector2.zero;

        static IEnumerable<Collider2D> Colliders()
        {
            foreach (Collider2D c in EngineHost.FindLive<Collider2D>(false))
                if (c.Usable) yield return c;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            List<Collider2D> hits = new List<Collider2D>();
            // Every usable collider is tested, with no layer mask, unlike Unity, whose default
            // query skips the Ignore Raycast layer.
            foreach (Collider2D c in Colliders())
                if (c.OverlapPoint(point)) hits.Add(c);
            return hits.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D[] hits = OverlapPointAll(point);
            return hits.Length > 0 ? hits[0] : null;
        }

        /// <summary>Only point casts (zero direction or distance) are modelled: the colliders under the origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            // Direction is never read, so only colliders under the origin come back, each at
            // distance 0, unlike Unity, which also returns colliders further along the ray, sorted
            // by distance.
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in OverlapPointAll(origin))
                hits.Add(new RaycastHit2D { collider = c, point = origin, distance = 0f });
            return hits.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction);
            return hits.Length > 0 ? hits[0] : default;
        }

        /// <summary>One physics step: bodies move by their velocity, then trigger messages are sent.</summary>
        internal static void Step(float dt)
        {
            if (EngineHost.building) return;
            foreach (Rigidbody2D rb in EngineHost.FindLive<Rigidbody2D>(false)) rb.Step(dt);
            EngineHost.UpdateTriggers();
        }
    }

    public static partial class EngineHost
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> physicsContacts = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>Compares this frame's overlaps of trigger pairs (one of them on a dynamic body) with the last frame's and sends
        /// OnTriggerEnter2D / OnTriggerExit2D to the MonoBehaviours on both objects.</summary>
        internal static void UpdateTriggers()
        {
            List<Collider2D> cols = new List<Collider2D>();
            foreach (Collider2D c in FindLive<Collider2D>(false))
                if (c.Usable) cols.Add(c);
            List<Bounds> bounds = cols.ConvertAll(c => c.bounds);
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObjectRef == b.gameObjectRef) continue;
                    if (!IsDynamic(a) && !IsDynamic(b)) continue; // kinematic and static colliders touch only dynamic bodies
                    // Contact is judged on axis-aligned bounds, so a circle or a rotated box
                    // reports overlap near its box corners, unlike Unity, which tests the shapes
                    // themselves.
                    if (!Overlap2D(bounds[i], bounds[j])) continue;
                    now.Add(a.instanceId < b.instanceId ? (a, b) : (b, a));
                }
            List<(Collider2D, Collider2D)> exits = new List<(Collider2D, Collider2D)>();
            foreach ((Collider2D, Collider2D) pair in physicsContacts)
                if (!now.Contains(pair)) exits.Add(pair);
            List<(Collider2D, Collider2D)> enters = new List<(Collider2D, Collider2D)>();
            foreach ((Collider2D, Collider2D) pair in now)
                if (!physicsContacts.Contains(pair)) enters.Add(pair);
            physicsContacts.Clear();
            physicsContacts.UnionWith(now);
            foreach ((Collider2D a, Collider2D b) in exits) { SendTrigger(a, b, "OnTriggerExit2D"); SendTrigger(b, a, "OnTriggerExit2D"); }
            // Only enter and exit are sent, unlike Unity, which also sends OnTriggerStay2D on each
            // step while a pair stays overlapping.
            foreach ((Collider2D a, Collider2D b) in enters) { SendTrigger(a, b, "OnTriggerEnter2D"); SendTrigger(b, a, "OnTriggerEnter2D"); }
        }

        static bool IsDynamic(Collider2D c) => c.attachedRigidbody is Rigidbody2D rb && rb.bodyType == RigidbodyType2D.Dynamic;

        static bool Overlap2D(Bounds a, Bounds b) =>
            a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;

        static void SendTrigger(Collider2D receiver, Collider2D other, string message)
        {
            if (receiver.destroyed || receiver.gameObjectRef == null || !receiver.gameObjectRef.IsLive) return;
            foreach (Component c in receiver.gameObjectRef.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) SendMessageTo(mb, message, other);
        }
    }
}

// Stand-in for Unity (stubs/): Object, the base of engine objects, with Unity's "destroyed equals null" rule,
// Destroy (end of frame), Instantiate (hierarchy clone) and the Find* queries over live scene objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int nextInstanceId;
        internal int instanceId = ++nextInstanceId;
        internal bool destroyed;
        internal bool destroyPending;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public int GetInstanceID() => instanceId;

        internal void RenewInstanceId() => instanceId = ++nextInstanceId;

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null && b is null) return true;
            if (b is null) return a.destroyed;
            if (a is null) return b.destroyed;
            return ReferenceEquals(a, b) || a.instanceId == b.instanceId;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Called when this object is finally destroyed (end of frame or at once).</summary>
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>Copy for Instantiate of a non-scene object (textures, materials...).</summary>
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.RenewInstanceId();
            copy.destroyPending = false;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyPending) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            obj.destroyPending = true;
            EngineHost.pendingDestroy.Add(obj);
        }

        /// <summary>
        /// The delay t is ignored, so the object is still destroyed at the end of this frame,
        /// unlike Unity, which waits t seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) => Destroy(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Cloner.Clone(original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false);

        // ---- Find ----

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            foreach (T found in EngineHost.FindLive<T>(findObjectsInactive == FindObjectsInactive.Include))
                return found;
            return null;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindFirstObjectByType<T>(findObjectsInactive);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            where T : Object
        {
            List<T> list = new List<T>(EngineHost.FindLive<T>(findObjectsInactive == FindObjectsInactive.Include));
            if (sortMode == FindObjectsSortMode.InstanceID) list.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return list.ToArray();
        }
    }
}

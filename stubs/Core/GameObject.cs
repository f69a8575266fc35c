// Stand-in for Unity (stubs/): GameObject, a named holder of components with an active flag.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        internal bool isPrefabRoot;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            foreach (Type t in components)
                if (typeof(Transform).IsAssignableFrom(t)) transformType = t;
            CreateTransform(transformType);
            EngineHost.allGameObjects.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>Builds a bare object for the cloner: a transform of the given type, not yet registered.</summary>
        internal GameObject(string name, Type transformType, bool register)
        {
            this.name = name;
            CreateTransform(transformType);
            if (register) EngineHost.allGameObjects.Add(this);
        }

        void CreateTransform(Type transformType)
        {
            transformComponent = (Transform)Component.Create(transformType, this);
            components.Add(transformComponent);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.gameObjectRef.activeSelfFlag) return false;
                return true;
            }
        }

        /// <summary>True for prefab assets and the objects under them.</summary>
        internal bool IsAsset
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (t.gameObjectRef.isPrefabRoot) return true;
                return false;
            }
        }

        /// <summary>Active in a loaded scene: its components may run.</summary>
        internal bool IsLive => !destroyed && !EngineHost.building && activeInHierarchy && !IsAsset;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineHost.Refresh(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Adding to a destroyed object returns null here; Unity throws a
            // MissingReferenceException.
            if (destroyed) return null;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add " + type);
                return null;
            }
            Type single = type;
            while (single != null && !single.IsDefined(typeof(DisallowMultipleComponent), false)) single = single.BaseType;
            if (single != null && GetComponent(single) != null)
            {
                Debug.LogWarning("AddComponent: " + type.Name + " allows one per object");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    EnsureComponent(r);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transformComponent.GetType() == type || !typeof(Transform).IsAssignableFrom(type)) return transformComponent;
                ReplaceTransform(type);
                return transformComponent;
            }
            Component c = Component.Create(type, this);
            components.Add(c);
            EngineHost.Refresh(this);
            return c;
        }

        void EnsureComponent(Type r)
        {
            if (r == null || GetComponent(r) != null) return;
            if (typeof(Transform).IsAssignableFrom(r)) { ReplaceTransform(r); return; }
            Type concrete = r;
            if (r.IsAbstract)
            {
                if (r == typeof(Collider2D)) concrete = typeof(BoxCollider2D);
                else return;
            }
            AddComponent(concrete);
        }

        /// <summary>Swaps the Transform for a subclass (e.g. RectTransform), keeping place, values and children.</summary>
        internal void ReplaceTransform(Type type)
        {
            Transform old = transformComponent;
            Transform t = (Transform)Component.Create(type, this);
            t.localPositionField = old.localPositionField;
            t.localRotationField = old.localRotationField;
            t.localScaleField = old.localScaleField;
            t.parentTransform = old.parentTransform;
            t.children.AddRange(old.children);
            foreach (Transform c in t.children) c.parentTransform = t;
            if (old.parentTransform != null)
            {
                int i = old.parentTransform.children.IndexOf(old);
                old.parentTransform.children[i] = t;
            }
            old.children.Clear();
            old.parentTransform = null;
            old.destroyed = true;
            components[0] = t;
            transformComponent = t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in InChildren<T>(transformComponent, includeInactive)) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            new List<T>(InChildren<T>(transformComponent, includeInactive)).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(InChildren<T>(transformComponent, includeInactive));
        }

        static IEnumerable<T> InChildren<T>(Transform root, bool includeInactive)
        {
            GameObject go = root.gameObjectRef;
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (Component c in go.components.ToArray())
                if (!c.destroyed && c is T t) yield return t;
            foreach (Transform child in root.children.ToArray())
            {
                if (!includeInactive && !child.gameObjectRef.activeSelfFlag) continue;
                foreach (T t in InChildren<T>(child, includeInactive)) yield return t;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform p = transformComponent; p != null; p = p.parentTransform)
            {
                if (!includeInactive && !p.gameObjectRef.activeInHierarchy) continue;
                T t = p.gameObjectRef.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            for (Transform p = transformComponent; p != null; p = p.parentTransform)
                if (includeInactive || p.gameObjectRef.activeInHierarchy) list.AddRange(p.gameObjectRef.GetComponents<T>());
            return list.ToArray();
        }

        internal override void DestroyNow() => EngineHost.DestroyGameObject(this);
    }
}

// Stand-in for Unity (stubs/): the copy behind Object.Instantiate. New component instances (field initializers run),
// then serialized fields copied (public or [SerializeField], not static/readonly/[NonSerialized]); [Serializable]
// classes, lists and arrays deep-copied; UnityEvents fresh; references into the original hierarchy remapped to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneHierarchy(go, parent, worldSpace);
            if (original is Component c)
            {
                GameObject clone = CloneHierarchy(c.gameObjectRef, parent, worldSpace);
                int index = c.gameObjectRef.components.IndexOf(c);
                return clone.components[index];
            }
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                EngineHost.scriptableObjects.Add(copy);
                EngineHost.SendMessageTo(copy, "Awake", null);
                EngineHost.SendMessageTo(copy, "OnEnable", null);
                return copy;
            }
            Object other = original.CloneAsset();
            other.name = original.name + "(Clone)";
            return other;
        }

        static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldSpace)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject root = Build(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach ((Component from, Component to) in pairs) CopyComponent(from, to, map);

            Transform t = root.transformComponent;
            if (parent is null == false && parent.destroyed) parent = null;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (worldSpace)
            {
                t.position = original.transformComponent.position;
                t.rotation = original.transformComponent.rotation;
            }
            t.OnParentChanged();
            EngineHost.Refresh(root);
            return root;
        }

        static GameObject Build(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject clone = new GameObject(original.name, original.transformComponent.GetType(), true);
            clone.activeSelfFlag = original.activeSelfFlag;
            map[original] = clone;
            map[original.transformComponent] = clone.transformComponent;
            pairs.Add((original.transformComponent, clone.transformComponent));
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = Component.Create(c.GetType(), clone);
                clone.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.transformComponent.children)
            {
                GameObject childClone = Build(child.gameObjectRef, map, pairs);
                childClone.transformComponent.parentTransform = clone.transformComponent;
                clone.transformComponent.children.Add(childClone.transformComponent);
            }
            return clone;
        }

        static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft && to is Transform tt)
            {
                tt.localPositionField = ft.localPositionField;
                tt.localRotationField = ft.localRotationField;
                tt.localScaleField = ft.localScaleField;
            }
            if (from is Behaviour fb && to is Behaviour tb) tb.enabledFlag = fb.enabledFlag;
            CopyFields(from, to, map);
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Fields Unity would serialize. Types of this stand-in count all their instance fields
        /// (they hold what Unity keeps natively), bar the object model's own bookkeeping.</summary>
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) &&
                                t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(ScriptableObject) &&
                                t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !IsSerializableType(f.FieldType)) continue;
                    bool engine = t.Assembly == engineAssembly;
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        static bool IsSerializableType(Type t)
        {
            // Any struct counts here, with or without [Serializable], while Unity skips fields of
            // custom structs that lack it.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (IsUnityEvent(t)) return true;
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType &&
                   !(t.Namespace ?? "").StartsWith("System");
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.FullName == "UnityEngine.Events.UnityEventBase") return true;
            return false;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the copy, whereas Unity's serializer fills a null
                // field of a [Serializable] class with a new instance.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return v;
            }
            // The copy takes the runtime type of the value, so a subclass instance stays a
            // subclass, while Unity, outside [SerializeReference], copies by the field's declared
            // type.
            Type t = v.GetType();
            // Structs are copied whole, including fields Unity would not serialize, where Unity
            // copies only their serialized fields.
            if (t.IsValueType) return v;
            if (depth > 10) return null;
            // Listeners set in the inspector are lost, though Unity copies them along with the
            // rest of the event.
            if (IsUnityEvent(t)) return Activator.CreateInstance(t, true);
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            object obj;
            try { obj = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { obj = RuntimeHelpers.GetUninitializedObject(t); }
            foreach (FieldInfo f in SerializedFields(t))
                f.SetValue(obj, CopyValue(f.GetValue(v), map, depth + 1));
            return obj;
        }
    }
}

// Stand-in for Unity (stubs/): ScriptableObject, a data asset object (Awake/OnEnable run on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            EngineHost.scriptableObjects.Add(so);
            EngineHost.SendMessageTo(so, "Awake", null);
            EngineHost.SendMessageTo(so, "OnEnable", null);
            return so;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            EngineHost.SendMessageTo(this, "OnDisable", null);
            EngineHost.SendMessageTo(this, "OnDestroy", null);
            destroyed = true;
            EngineHost.scriptableObjects.Remove(this);
        }
    }
}

// Stand-in for Unity (stubs/): EngineHost, the host API that plays a scene as Unity would (public part).
//
// Public API (tests/ and example/ use it):
//   Reset()                     destroy every object, clear static engine state, enter building mode
//   LoadScene()                 leave building mode; wake every active object (Awake+OnEnable by
//                               [DefaultExecutionOrder], then creation order); Start runs before the first Update
//   Frame(dt) / Frames(n, dt) / RunSeconds(s, dt)
//                               one frame = time advances; Start (not yet started, enabled); Update; coroutines;
//                               LateUpdate; physics (Rigidbody2D velocity) and trigger messages; end-of-frame
//                               destroys; the mouse "this frame" flags are cleared
//   MoveMouse(p) / PressMouse() / ReleaseMouse()
//   ClickUI(p)                  (UI part, stubs/UI)
//   SetField / GetField, NewPrefab(name, types), ScreenWidth / ScreenHeight
//   Exceptions                  exceptions thrown by messages and coroutines since Reset (they are printed
//                               and swallowed as Unity logs them; tests may assert this list is empty)
//   Quit()                      sends OnApplicationQuit to every live MonoBehaviour (as Application.Quit)
// At start-up the host is in building mode, as after Reset().
// For the UI part (same assembly): `internal static event Action OnReset` runs at the end of Reset();
// subscribe from a [ModuleInitializer] or a static ctor that is sure to run.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Runs at the end of Reset() so other parts of the stand-in clear their static state.</summary>
        internal static event Action OnReset;

        public static int ScreenWidth { get; set; } = 1920;
        public static int ScreenHeight { get; set; } = 1080;

        /// <summary>Exceptions thrown by game code inside messages and coroutines since the last Reset.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static void Reset()
        {
            building = true;
            FlushDestroys();
            foreach (GameObject go in allGameObjects.ToArray())
                if (!go.destroyed && go.transform.parentTransform == null) DestroyQuietly(go);
            allGameObjects.Clear();
            foreach (ScriptableObject so in scriptableObjects) so.destroyed = true;
            scriptableObjects.Clear();
            physicsContacts.Clear();
            Exceptions.Clear();
            ScreenWidth = 1920;
            ScreenHeight = 1080;
            Time.ResetTime();
            Input.ResetMouse();
            PlayerPrefs.ResetCache();
            Random.InitState(12345);
            Physics2D.gravity = Vector2.zero;
            RenderTexture.active = null;
            OnReset?.Invoke();
        }

        public static void LoadScene()
        {
            building = false;
            List<Component> all = new List<Component>();
            foreach (GameObject go in allGameObjects.ToArray())
                if (go.transformComponent.parentTransform == null) CollectSubtree(go.transformComponent, all);
            Wake(all);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            RunFrame();
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            int n = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
            Frames(n, deltaTime);
        }

        public static void MoveMouse(Vector2 screenPoint) => Input.mousePositionValue = screenPoint;

        public static void PressMouse()
        {
            if (Input.buttonHeld) return;
            Input.buttonHeld = true;
            Input.buttonDown = true;
        }

        public static void ReleaseMouse()
        {
            if (!Input.buttonHeld) return;
            Input.buttonHeld = false;
            Input.buttonUp = true;
        }

        /// <summary>Creates a prefab asset root: never woken, not found by Find*; Instantiate makes live clones.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            Type transformType = typeof(Transform);
            foreach (Type t in components)
                if (typeof(Transform).IsAssignableFrom(t)) transformType = t;
            GameObject go = new GameObject(name, transformType, true) { isPrefabRoot = true };
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) go.AddComponent(t);
            return go;
        }

        /// <summary>Sets a field (private [SerializeField] ones too, searching base classes); returns the target.</summary>
        public static T SetField<T>(this T target, string field, object value)
        {
            FieldInfo f = FindField(target.GetType(), field);
            f.SetValue(target, ConvertValue(value, f.FieldType));
            return target;
        }

        public static object GetField(object target, string field) => FindField(target.GetType(), field).GetValue(target);

        static FieldInfo FindField(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
                                                BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.FullName, field);
        }

        static object ConvertValue(object value, Type fieldType)
        {
            if (value == null || fieldType.IsInstanceOfType(value)) return value;
            if (fieldType.IsArray && value is System.Collections.IEnumerable seq)
            {
                List<object> items = new List<object>();
                foreach (object o in seq) items.Add(o);
                Array arr = Array.CreateInstance(fieldType.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(ConvertValue(items[i], fieldType.GetElementType()), i);
                return arr;
            }
            if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>) &&
                value is System.Collections.IEnumerable items2)
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(fieldType);
                Type et = fieldType.GetGenericArguments()[0];
                foreach (object o in items2) list.Add(ConvertValue(o, et));
                return list;
            }
            if (fieldType.IsEnum) return Enum.ToObject(fieldType, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(fieldType))
                return Convert.ChangeType(value, fieldType, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
    }
}

// Stand-in for the Unity engine: the frame loop, messages, coroutines, Instantiate and Destroy.
// A host program registers scenes (SceneManager.AddScene), sets the input and calls Engine.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool building;
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        /// <summary>
        /// One frame: a pending scene load, Start, FixedUpdate, Update, coroutines, LateUpdate, then
        /// the destroys and the input edges.
        /// </summary>
        public static void RunFrame()
        {
            SceneManager.ApplyPending();
            Time.Advance();
            var behaviours = Sorted(objects.ToList().SelectMany(go => go.components));
            foreach (var b in behaviours)
            {
                if (b.live && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, and not at all while timeScale is
            // zero. Unity runs it on its own fixed timestep, zero or several times in a frame.
            if (Time.timeScale > 0f) Broadcast(behaviours, "FixedUpdate");
            Broadcast(behaviours, "Update");
            RunCoroutines();
            Broadcast(behaviours, "LateUpdate");
            foreach (var obj in toDestroy.ToList()) DestroyNow(obj);
            toDestroy.Clear();
            objects.RemoveAll(go => go.destroyed);
            Input.EndFrame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>
        /// Destroys everything, the kept objects too, and starts the clock, the input and the saved
        /// preferences afresh, as a new start of the program would.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
        }

        private static void Broadcast(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var b in behaviours)
                if (b.live && b.started) Send(b, message);
        }

        private static List<MonoBehaviour> Sorted(IEnumerable<Component> components)
            => components.OfType<MonoBehaviour>().OrderBy(Order).ToList();

        private static int Order(MonoBehaviour b)
        {
            Type type = b.GetType();
            if (!orders.TryGetValue(type, out int order))
                orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        /// <summary>
        /// Calls a message by name, public or private, found up the class chain; an exception is
        /// logged and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (Type t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and OnEnable included. Unity runs Start that way but does not run Awake or
                // OnEnable as coroutines.
                if (method.Invoke(b, null) is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Build(Action build)
        {
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            Wake(objects.ToList().SelectMany(go => go.components));
        }

        internal static void Unload()
        {
            foreach (var go in objects.ToList())
                if (go.transform.parent == null && !go.keep) DestroyNow(go);
            objects.RemoveAll(go => go.destroyed);
        }

        /// <summary>
        /// Awake for the active components that never woke, then OnEnable or OnDisable where their
        /// state changed; nothing while a scene is being built.
        /// </summary>
        internal static void Wake(IEnumerable<Component> components)
        {
            if (building) return;
            foreach (var b in Sorted(components))
            {
                if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                Refresh(b);
            }
        }

        internal static void Refresh(MonoBehaviour b)
        {
            bool live = b.awoken && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;
            if (live == b.live) return;
            b.live = live;
            Send(b, live ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go)
        {
            if (!go.activeInHierarchy)
                foreach (var c in coroutines)
                    if (!c.owner.gameObject.activeInHierarchy) c.done = true;
            Wake(go.GetComponentsInChildren<Component>(true));
        }

        internal static void Destroy(Object obj)
        {
            if (obj && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            var components = go != null ? go.GetComponentsInChildren<Component>(true) : new[] { (Component)obj };
            foreach (var b in components.OfType<MonoBehaviour>())
            {
                if (b.live)
                {
                    b.live = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (var b in components.OfType<MonoBehaviour>())
                if (b.awoken) Send(b, "OnDestroy");
            foreach (var c in components)
            {
                c.destroyed = true;
                c.gameObject.destroyed |= c is Transform;
                if (go == null) c.gameObject.components.Remove(c);
            }
            go?.transform.parent?.children.Remove(go.transform);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started on '{owner.name}': the game object is inactive");
                return null;
            }
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void RunCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                if (Time.frameCount < c.resumeFrame || Time.time + 1e-4f < c.resumeAt) continue;
                if (c.waitFor != null && !c.waitFor.done) continue;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>
        /// Runs a coroutine to its next yield: null waits a frame, WaitForSeconds scaled time, a
        /// Coroutine its end, and a nested IEnumerator (WaitUntil too) is run in place.
        /// </summary>
        private static void Step(Coroutine c)
        {
            c.resumeAt = 0f;
            c.waitFor = null;
            c.resumeFrame = Time.frameCount + 1;
            try
            {
                while (c.stack.Count > 0)
                {
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        continue;
                    }
                    switch (top.Current)
                    {
                        case WaitForSeconds wait:
                            c.resumeAt = Time.time + wait.seconds;
                            return;
                        case Coroutine other:
                            if (other.done) continue;
                            c.waitFor = other;
                            return;
                        case IEnumerator nested:
                            c.stack.Push(nested);
                            continue;
                        default:
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c.done = true;
        }

        internal static T Clone<T>(T original, Transform parent, (Vector3, Quaternion)? place) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (place != null)
            {
                copy.transform.position = place.Value.Item1;
                copy.transform.rotation = place.Value.Item2;
            }
            building = wasBuilding;
            Wake(copy.GetComponentsInChildren<Component>(true));
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copy.SetActive(source.activeSelf);
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = copy.Attach(c.GetType());
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Serialized fields: public or [SerializeField] ones, and all of the engine's own; the
        /// bookkeeping of Object, Component and MonoBehaviour is not.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsEngineType(t)))
                        yield return f;
        }

        private static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

        private static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
               && (t.IsDefined(typeof(SerializableAttribute), false) && !t.Namespace.StartsWith("System")
                   || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        internal static void FillSerialized(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
                if (f.GetValue(target) == null && IsSerializableClass(f.FieldType))
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return map.TryGetValue(obj, out var copy) ? copy : obj;
            if (value == null || !IsSerializableClass(value.GetType())) return value;
            var result = Activator.CreateInstance(value.GetType());
            if (value is IList list)
                foreach (var item in list) ((IList)result).Add(CopyValue(item, map));
            else
                CopyFields(value, result, map);
            return result;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal int resumeFrame;
        internal Coroutine waitFor;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }
}

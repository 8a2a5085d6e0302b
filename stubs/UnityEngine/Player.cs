// Stand-in for Unity's player loop: scene registry, frames, script messages and their execution order, coroutines, Destroy and Instantiate cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        static string pendingScene;
        static int suppress;
        internal static double now;
        internal static int frame;

        public static bool hasQuit { get; internal set; }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // Unity's Script Execution Order (a project setting): Update runs by it, lower first, then in creation order.
        public static void SetExecutionOrder(Type type, int order) { executionOrder[type] = order; }

        /// <summary>
        /// Each call is one frame of a fixed 1/30 s: a pending scene load, then Start, then Update,
        /// then coroutines. Unlike Unity, FixedUpdate and LateUpdate are never sent.
        /// </summary>
        public static void Frame()
        {
            now += 1.0 / 30;
            frame++;
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
            // Start runs in creation order, because SetExecutionOrder is applied only to Update.
            // Unity's Script Execution Order also orders Awake, OnEnable and Start.
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour m && !m.destroyed && !m.started && m.awoken && m.isEnabled && m.go.activeInHierarchy)
                {
                    m.started = true;
                    Send(m, "Start");
                }
            }
            // Destroy takes effect during the call here, not at frame end as in Unity. A component
            // destroyed by an earlier Update in this pass therefore gets no Update at all.
            foreach (Component c in components.OrderBy(c => executionOrder.GetValueOrDefault(c.GetType())).ToArray())
                if (c is MonoBehaviour m && !m.destroyed && m.started && m.isEnabled && m.go.activeInHierarchy)
                    Send(m, "Update");
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done)
                    Step(co);
            coroutines.RemoveAll(co => co.done);
            Input.EndFrame();
        }

        public static void Reset()
        {
            pendingScene = null;
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null)
                    DestroyObject(go);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            suppress = 0;
            now = 0;
            frame = 0;
            hasQuit = false;
            Input.Clear();
            Application.ClearHandlers();
            PlayerPrefs.Forget();
        }

        public static IEnumerable<T> FindAll<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToList();
        }

        internal static void RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return;
            }
            pendingScene = name;
        }

        static void LoadNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !go.keep)
                    DestroyObject(go);
            suppress++;
            try
            {
                scenes[name]();
            }
            finally
            {
                suppress--;
            }
            if (suppress == 0)
                foreach (Component c in components.ToArray())
                    Refresh(c);
        }

        // Brings one component's Awake/OnEnable/OnDisable state in line with its object's activity.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.dying)
                return;
            if (c.go.activeInHierarchy && !c.awoken)
            {
                if (suppress > 0)
                    return;
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed)
                    return;
            }
            bool active = c.go.activeInHierarchy;
            if (c is Behaviour b)
            {
                bool on = active && b.isEnabled && b.awoken;
                if (on && !b.onEnabled)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
            }
            if (!active && c is MonoBehaviour m)
                StopCoroutines(m);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (GameObject o in Tree(go))
                foreach (Component c in o.components.ToArray())
                    Refresh(c);
        }

        static List<GameObject> Tree(GameObject go)
        {
            List<GameObject> list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children)
                    list.Add(child.go);
            return list;
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.dying)
                return;
            if (obj is GameObject go)
                DestroyObject(go);
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
            else if (obj is Component c)
            {
                c.dying = true;
                if (c is Behaviour b && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (c.awoken)
                    Send(c, "OnDestroy");
                c.destroyed = true;
                c.go.components.Remove(c);
                components.Remove(c);
                if (c is MonoBehaviour m)
                    StopCoroutines(m);
            }
            else
                obj.destroyed = true;
        }

        static void DestroyObject(GameObject go)
        {
            List<GameObject> tree = Tree(go);
            foreach (GameObject o in tree)
                o.dying = true;
            foreach (GameObject o in tree)
            {
                foreach (Component c in o.components.ToArray())
                {
                    c.dying = true;
                    if (c is Behaviour b && b.onEnabled)
                    {
                        b.onEnabled = false;
                        Send(b, "OnDisable");
                    }
                }
            }
            foreach (GameObject o in tree)
                foreach (Component c in o.components.ToArray())
                    if (c.awoken && c is MonoBehaviour)
                        Send(c, "OnDestroy");
            Transform t = go.transform;
            if (t.parentT != null)
                t.parentT.children.Remove(t);
            t.parentT = null;
            foreach (GameObject o in tree)
            {
                o.destroyed = true;
                foreach (Component c in o.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour m)
                        StopCoroutines(m);
                }
            }
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : target is Component c ? c.go : null;
            if (go != null)
                go.transform.root.go.keep = true;
        }

        // Script messages: found by name on the type or its base types, private or public; exceptions are logged.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (found != null)
                    break;
            }
            methods[(type, name)] = found;
            return found;
        }

        static void Send(Component c, string message)
        {
            MethodInfo method = FindMethod(c.GetType(), message);
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine && c is MonoBehaviour m)
                    StartCoroutine(m, routine);
            }
            catch (Exception e)
            {
                LogException(e, c, message);
            }
        }

        static void LogException(Exception e, Component c, string where)
        {
            // Only the first stack-trace line is kept, whereas Unity's console shows the whole
            // trace.
            string frameLine = (e.StackTrace ?? "").Split('\n')[0].Trim();
            Debug.LogError(e.GetType().FullName + ": " + e.Message + " (" + c.GetType().Name + "." + where + ") " + frameLine);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StopCoroutines(MonoBehaviour m)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, m))
                    co.done = true;
        }

        static void Step(Coroutine co)
        {
            // now advances a fixed 1/30 per Frame, not with real time. For example,
            // WaitForSeconds(0.5f) yielded when now is T passes this check 15 Frame calls later,
            // at T + 15/30. The 1e-9 absorbs the rounding in the summed 1/30 steps.
            if (frame < co.waitFrame || now + 1e-9 < co.waitUntil)
                return;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e, co.owner, "coroutine");
                    Finish(co);
                    return;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                        Finish(co);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Nested IEnumerators run inline, but any other yielded value only waits one
                // frame. That includes a Coroutine returned by StartCoroutine, which Unity would
                // wait on until it finishes.
                co.waitFrame = frame + 1;
                if (y is WaitForSeconds w)
                    co.waitUntil = now + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
        }

        // Instantiate: clone the hierarchy, copy serialized fields, remap references into the clone.
        internal static T Clone<T>(T original) where T : Object
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : original is Component c ? c.go : null;
            if (source == null)
                throw new ArgumentException("Instantiate: cannot clone a " + original.GetType().Name);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            suppress++;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component from)
                    {
                        Component to = (Component)pair.Value;
                        if (from is Behaviour fb)
                            ((Behaviour)to).isEnabled = fb.isEnabled;
                        CopyFields(from, to, typeof(Component), map, 0);
                    }
                }
            }
            finally
            {
                suppress--;
            }
            if (suppress == 0 && root.activeInHierarchy)
                RefreshTree(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed)
                    continue;
                map[c] = c is Transform ? copy.transform : copy.AddRaw(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.go, map);
                childCopy.transform.parentT = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Type stopAt, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Object))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f))
                        f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType)
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object counterpart) ? counterpart : o;
            if (value is Events.UnityEventBase e)
                return e.Copy(d => Rebind(d, map));
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
                return value;
            if (t.IsArray)
            {
                Array from = (Array)value;
                Array to = Array.CreateInstance(t.GetElementType(), from.Length);
                for (int i = 0; i < from.Length; i++)
                    to.SetValue(CloneValue(from.GetValue(i), map, depth), i);
                return to;
            }
            if (value is IList list)
            {
                IList to = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    to.Add(CloneValue(item, map, depth));
                return to;
            }
            if (depth >= 10)
                return t.IsValueType ? value : null;
            object copy = t.IsValueType ? value
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, copy, typeof(object), map, depth + 1);
            return copy;
        }

        static Delegate Rebind(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate[] calls = d.GetInvocationList();
            if (calls.Length > 1)
                return Delegate.Combine(calls.Select(x => Rebind(x, map)).ToArray());
            if (d.Target is Object target && map.TryGetValue(target, out Object counterpart))
                return Delegate.CreateDelegate(d.GetType(), counterpart, d.Method);
            return d;
        }
    }
}

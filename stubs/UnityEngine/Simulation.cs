// Stand-in for the engine's player loop: registers objects, sends the scripts' messages in scene
// order, runs coroutines, defers Destroy to the end of the frame and copies templates on Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Simulation
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        /// <summary>Work that animators hang on the end of the frame.</summary>
        public static event Action LateStep;
        public static Action<string> Output = Console.WriteLine;
        static int loading;
        static readonly List<GameObject> pending = new List<GameObject>();

        public static void Print(string text) => Output?.Invoke($"[{Time.time,8:F2}] {text}");

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (loading > 0) pending.Add(go);
        }

        /// <summary>Builds a scene: objects made inside get Awake and OnEnable only once all exist.</summary>
        public static void Build(Action build)
        {
            loading++;
            try { build(); }
            finally { loading--; }
            if (loading > 0) return;
            var list = pending.ToList();
            pending.Clear();
            foreach (var go in list) if (!go.destroyed && !go.template) go.GetComponents<MonoBehaviour>().ToList().ForEach(b => Wake(b, false));
            foreach (var go in list) if (!go.destroyed && !go.template) go.GetComponents<MonoBehaviour>().ToList().ForEach(b => Wake(b, true));
        }

        /// <summary>Makes an object a template (prefab): no messages, not found, only copied.</summary>
        public static GameObject Template(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.template = true;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) objects.Remove(t.gameObject);
            pending.RemoveAll(g => g.template);
            return go;
        }

        public static void Clear()
        {
            foreach (var go in objects.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); doomed.Clear(); pending.Clear();
            LateStep = null; Physics2D.Clear();
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Wake(MonoBehaviour b, bool enable)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!enable && !b.awoken) { b.awoken = true; if (!behaviours.Contains(b)) behaviours.Add(b); Call(b, "Awake", null); }
            if (enable && b.enabled) Call(b, "OnEnable", null);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b && !b.gameObject.template && loading == 0 && b.gameObject.activeInHierarchy) { Wake(b, false); Wake(b, true); }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.template || (loading > 0 && pending.Contains(go))) return;
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!b.enabled) continue;
                if (nowActive) { if (b.gameObject.activeInHierarchy) { Wake(b, false); Wake(b, true); } }
                else if (b.awoken && !b.gameObject.activeInHierarchy) { b.StopAllCoroutines(); Call(b, "OnDisable", null); }
            }
        }

        internal static void EnabledChanged(Behaviour c, bool enabled)
        {
            if (c is not MonoBehaviour b) return;
            // OnEnable and OnDisable are sent here whether or not the object is active in the
            // hierarchy, whereas Unity sends them only to scripts whose objects are active.
            if (enabled) { if (!b.awoken) Wake(b, false); Call(b, "OnEnable", null); }
            else { Call(b, "OnDisable", null); }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message on one script, by name, if it has it.</summary>
        public static object Call(MonoBehaviour b, string name, object[] args)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++) call[i] = args != null && i < args.Length ? args[i] : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
            try
            {
                var result = m.Invoke(b, call);
                if (result is IEnumerator e && (name == "Start" || name.StartsWith("On"))) b.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); return null; }
        }

        /// <summary>Sends a message to every enabled script on the object, as SendMessage and animation events do.</summary>
        public static void Send(GameObject go, string name, object[] args)
        {
            // A script that lacks the method is skipped silently, whereas Unity's SendMessage by
            // default reports an error when no script on the object receives the message.
            foreach (var b in go.GetComponents<MonoBehaviour>()) if (Live(b)) Call(b, name, args);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            c.Step();
            return c;
        }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            doomed.Add((obj, Time.time + t));
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.destroyed) return;
                foreach (var t in go.GetComponentsInChildren<Transform>(true).Reverse())
                {
                    var g = t.gameObject;
                    foreach (var b in g.GetComponents<MonoBehaviour>())
                    {
                        if (b.awoken && g.activeInHierarchy && b.enabled) Call(b, "OnDisable", null);
                        if (b.awoken) Call(b, "OnDestroy", null);
                        b.StopAllCoroutines();
                    }
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentValue?.children.Remove(go.transform);
            }
            else if (obj is Component c && !c.destroyed)
            {
                // A removed script gets OnDestroy but never OnDisable here, whereas Unity first
                // sends OnDisable when the script was enabled on an active object.
                if (c is MonoBehaviour b) { if (b.awoken) Call(b, "OnDestroy", null); b.StopAllCoroutines(); }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else if (obj != null) obj.destroyed = true;
        }

        /// <summary>One frame: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, then destroys.</summary>
        public static void Frame(float step)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = step;
            Time.unscaledTime += step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            foreach (var b in behaviours.ToArray())
                if (!b.started && Live(b)) { b.started = true; Call(b, "Start", null); }
            // FixedUpdate and the physics step run exactly once per frame that has a nonzero
            // delta, whatever the step size, whereas Unity runs them zero or more times per frame
            // to keep pace with fixedDeltaTime.
            if (Time.deltaTime > 0)
            {
                foreach (var b in behaviours.ToArray()) if (b.started && Live(b)) Call(b, "FixedUpdate", null);
                Physics2D.Step(Time.fixedDeltaTime);
            }
            foreach (var b in behaviours.ToArray()) if (b.started && Live(b)) Call(b, "Update", null);
            foreach (var b in behaviours.ToArray())
                foreach (var c in b.coroutines.ToArray())
                    if (c.Ready && !b.destroyed && b.gameObject.activeInHierarchy) c.Step();
            foreach (var b in behaviours.ToArray()) if (b.started && Live(b)) Call(b, "LateUpdate", null);
            LateStep?.Invoke();
            DG.Tweening.DOTween.Step(Time.deltaTime);
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            var due = doomed.Where(d => d.time <= Time.time).ToList();
            doomed.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
            behaviours.RemoveAll(b => b.destroyed);
        }

        public static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParentQuiet(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && pair.Value is Component to && from is not Transform) CopyFields(from, to, map);
            var all = copy.GetComponentsInChildren<MonoBehaviour>(true);
            if (loading > 0) return (T)map[original];
            foreach (var b in all) Wake(b, false);
            foreach (var b in all) Wake(b, true);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var t = source.transform is RectTransform srt ? new RectTransform { sizeDelta = srt.sizeDelta, anchorMin = srt.anchorMin, anchorMax = srt.anchorMax, pivot = srt.pivot } : new Transform();
            var go = new GameObject(source.name, t) { tag = source.tag, layer = source.layer, activeSelfValue = source.activeSelfValue };
            map[source] = go; map[source.transform] = t;
            t.localPosition = source.transform.localPosition; t.localRotation = source.transform.localRotation; t.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(n);
                map[c] = n;
            }
            Register(go);
            foreach (var child in source.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null || f.DeclaringType.Assembly == typeof(Simulation).Assembly) && f.GetCustomAttribute<NonSerializedAttribute>() == null)
                        yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Serialized(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) nl.Add(CopyValue(e, map));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type.GetCustomAttribute<SerializableAttribute>() == null || type.Assembly == typeof(Simulation).Assembly && type.IsValueType) return v;
            var copy = type.IsValueType ? v : Activator.CreateInstance(type);
            if (type.IsValueType) return v;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}

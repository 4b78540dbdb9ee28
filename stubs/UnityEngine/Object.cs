// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): a plain hierarchy of objects with components, run by Simulation.
// Not the engine itself; only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum HideFlags { None = 0 }

    public class Object
    {
        public string name;
        internal bool destroyed;
        public HideFlags hideFlags;

        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && IsNull(this));
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
        public int GetInstanceID() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0f) => Simulation.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => Simulation.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Simulation.Instantiate(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Simulation.Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Simulation.Instantiate(original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Simulation.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool template;
        public Transform transform { get; private set; }
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Simulation.Register(this);
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform t)
        {
            this.name = name;
            transform = t;
            Attach(t);
        }
        internal void Attach(Component c) { c.gameObjectValue = this; components.Add(c); }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !template && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isTemplate => template;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) Simulation.ActiveChanged(this, !was);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && transform is not RectTransform)
            {
                var rt = new RectTransform();
                rt.CopyFrom(transform);
                components[components.IndexOf(transform)] = rt;
                rt.gameObjectValue = this;
                transform = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            Simulation.ComponentAdded(c);
            return c;
        }
        internal void SetTransform(Transform t) { transform = t; }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.template) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, list, includeInactive);
        }
        /// <summary>
        /// Walks every parent, whether or not its object is active. Unity's GetComponentInParent
        /// without includeInactive passes over inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }


        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = new Mesh();
            if (type == PrimitiveType.Plane)
            {
                // 11 x 11 vertices, row by row: x from 5 to -5 along a row, rows z from 5 to -5.
                var v = new Vector3[121];
                for (int row = 0; row < 11; row++)
                    for (int col = 0; col < 11; col++)
                        v[row * 11 + col] = new Vector3(5 - col, 0, 5 - row);
                mesh.vertices = v;
            }
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a MeshCollider here, and only Plane gets vertices. Unity gives
            // a sphere a SphereCollider, a cube a BoxCollider and a capsule or cylinder a
            // CapsuleCollider, and it builds a mesh for each type.
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;
        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public new string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy) Simulation.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        public bool useGUILayout;

        public Coroutine StartCoroutine(IEnumerator routine) => Simulation.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.Runs(routine)) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitUntil : YieldInstruction { internal Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        float resumeTime;
        Coroutine waitFor;
        Func<bool> until;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal bool Runs(IEnumerator routine) => stack.Contains(routine);
        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal bool Ready => !done && Time.frameCount >= resumeFrame && Time.time >= resumeTime
            && (waitFor == null || waitFor.done) && (until == null || until());

        internal void Step()
        {
            waitFor = null; until = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                more = top.MoveNext();
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: resumeTime = Time.time + w.seconds; resumeFrame = Time.frameCount + 1; return;
                    case Coroutine c: waitFor = c; if (!c.done) return; continue;
                    case WaitUntil u: until = u.predicate; resumeFrame = Time.frameCount + 1; return;
                    default: resumeFrame = Time.frameCount + 1; return;
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The min and max arguments are dropped, while Unity's RangeAttribute keeps them in its min
    /// and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    /// <summary>
    /// The types are discarded, so AddComponent adds nothing for them. Unity adds the required
    /// components along with the one that names them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type a, Type b = null) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
}

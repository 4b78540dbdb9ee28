// Stand-in for the engine's rendering, audio, light, particle and animation components. Nothing is
// drawn or heard: each keeps the values the scripts set and read. The Animator sends the animation
// events that the scripts expose (see Animator).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Blank placeholder art with a size in world units.</summary>
    public class Sprite : Object
    {
        public Bounds bounds;
        public Rect rect;
        public static Sprite Create(string name, float width, float height) =>
            new Sprite { name = name, bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0)), rect = new Rect(0, 0, width * 100, height * 100) };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        /// <summary>
        /// Both recalculations do nothing in this stub, unlike Unity, which recomputes the mesh's
        /// bounds and normals.
        /// </summary>
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;
        public Mesh sharedMesh;
        public Mesh mesh
        {
            // The first read copies only the shared mesh's vertices and not its triangles, unlike
            // Unity, which gives a full instance of the shared mesh.
            get { if (meshValue == null && sharedMesh != null) meshValue = new Mesh { vertices = sharedMesh.vertices.ToArray() }; return meshValue ?? sharedMesh; }
            set { meshValue = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        /// <summary>
        /// Reading or setting material works on the shared material itself, unlike Unity, where
        /// reading material gives this renderer its own copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public string sortingLayerName = "Default";
        public int sortingOrder;
        /// <summary>
        /// Visible here means only enabled and active, unlike Unity, where it also takes a camera
        /// that sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }
    public class MeshCollider : Component { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        Vector2? sizeValue;
        public Vector2 size { get => sizeValue ?? (sprite == null ? Vector2.zero : (Vector2)sprite.bounds.size); set => sizeValue = value; }
        public Bounds bounds => sprite == null ? new Bounds(transform.position, Vector3.zero) : new Bounds(transform.position, Vector3.Scale(sprite.bounds.size, transform.lossyScale));
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    /// <summary>An orthographic camera: maps the viewport to the world around its position.</summary>
    public class Camera : Behaviour
    {
        public Color backgroundColor = Color.black;
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public float aspect = 16f / 9f;
        /// <summary>
        /// When no camera is tagged MainCamera, this falls back to any camera, unlike Unity, which
        /// then gives null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>();

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var p = transform.position;
            // Rotation is ignored, and z is given back as passed, unlike Unity, where z is a
            // distance in front of the camera.
            return new Vector3(p.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2 * orthographicSize, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3((w.x - p.x) / (2 * orthographicSize * aspect) + 0.5f, (w.y - p.y) / (2 * orthographicSize) + 0.5f, w.z);
        }
    }

    public enum LightType { Spot, Directional, Point }
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public LightType type = LightType.Directional;
    }

    /// <summary>Particles are not simulated: the system only knows whether it plays.</summary>
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        bool playing;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule();
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Pause() => playing = false;
        public void Clear() { }
        public void Emit(int count) { }
        public struct MainModule
        {
            readonly ParticleSystem owner;
            public MainModule(ParticleSystem owner) { this.owner = owner; }
            /// <summary>
            /// The getter is always true and the setter is ignored, unlike Unity's main module,
            /// which keeps the value set. The same holds for startColor.
            /// </summary>
            public bool loop { get => true; set { } }
            public MinMaxGradient startColor { get => default; set { } }
        }
        public struct EmissionModule { public bool enabled { get => true; set { } } }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Keeps what it would play; a clip plays for its length unless it loops.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, time;
        public bool loop, mute, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        float endsAt = -1;
        public bool isPlaying => endsAt >= 0 && (loop || Time.time < endsAt);
        public void Play() => endsAt = Time.time + (clip == null ? 0 : clip.length);
        /// <summary>
        /// A one-shot does nothing here and leaves isPlaying as it was, unlike Unity, which plays
        /// the clip.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public void Stop() => endsAt = -1;
        public void Pause() => endsAt = -1;
    }

    public struct AnimatorStateInfo
    {
        public float length;
        /// <summary>
        /// No state name ever matches in this stub, unlike Unity, which compares against the
        /// current state.
        /// </summary>
        public bool IsName(string n) => false;
    }

    /// <summary>
    /// Keeps parameters and sends the animation events the scripts expose: trigger doX sends XAnim at
    /// its clip's event time and XComplete after the clip's length; a bool that is on sends its XAnim
    /// once a length. The clips are the scene's animation data; a state without one lasts
    /// stateLength and sends XAnim at its start.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>The clip of the state that a parameter starts: its length, and the event it sends when; nothing plays after a last state.</summary>
        public struct Clip
        {
            public string state, anim;
            public float length, at;
            public bool last;
            public Clip(string state, float length, float at = 0, string anim = null, bool last = false) { this.state = state; this.length = length; this.at = at; this.anim = anim; this.last = last; }
        }

        public static float stateLength = 0.5f;
        public Clip[] clips = new Clip[0];
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public string[] layers = new string[0];
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<string, float> layerWeights = new Dictionary<string, float>();
        readonly List<(float time, string message)> queued = new List<(float, string)>();
        readonly Dictionary<string, float> loops = new Dictionary<string, float>();
        [NonSerialized] bool hooked;
        [NonSerialized] Clip current;

        void Hook()
        {
            if (hooked) return;
            hooked = true;
            Simulation.LateStep += Tick;
        }

        static string EventName(string parameter)
        {
            var n = parameter.StartsWith("do") || parameter.StartsWith("is") ? parameter.Substring(2) : parameter;
            return n.Length == 0 ? n : char.ToUpper(n[0]) + n.Substring(1);
        }

        Clip ClipOf(string parameter)
        {
            var clip = clips.FirstOrDefault(c => c.state == parameter);
            if (clip.state == null) clip = new Clip(parameter, stateLength);
            clip.anim ??= EventName(parameter) + "Anim";
            return clip;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            if (!gameObject.activeInHierarchy) return;
            Hook();
            var e = EventName(name);
            // A trigger set again while its state still plays does not restart it.
            if (current.last || queued.Any(q => q.message == e + "Complete")) return;
            current = ClipOf(name);
            if (current.last) { queued.Clear(); loops.Clear(); }
            if (current.at > 0) queued.Add((Time.time + current.at, current.anim));
            else Simulation.Send(gameObject, current.anim, null);
            queued.Add((Time.time + current.length, e + "Complete"));
        }
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            if (value && !current.last && !loops.ContainsKey(name)) { Hook(); var clip = ClipOf(name); loops[name] = Time.time + (clip.at > 0 ? clip.at : clip.length); }
            else if (!value) loops.Remove(name);
        }
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public int GetLayerIndex(string name) => Array.IndexOf(layers, name);
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer.ToString()] = weight;
        /// <summary>
        /// A layer that was never set reads as 0, including the base layer, unlike Unity, where the
        /// base layer always weighs 1.
        /// </summary>
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer.ToString(), out var w) ? w : 0f;
        /// <summary>The state that the last trigger started.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { length = current.state == null ? stateLength : current.length };

        void Tick()
        {
            if (destroyed || gameObject == null || gameObject.destroyed) { Simulation.LateStep -= Tick; return; }
            if (!enabled || !gameObject.activeInHierarchy) return;
            foreach (var q in queued.Where(q => q.time <= Time.time).ToList())
            {
                queued.Remove(q);
                Simulation.Send(gameObject, q.message, null);
            }
            foreach (var name in loops.Keys.ToList())
                if (loops.TryGetValue(name, out var t) && t <= Time.time)
                {
                    var clip = ClipOf(name);
                    loops[name] = Time.time + clip.length;
                    Simulation.Send(gameObject, clip.anim, null);
                }
        }
    }

    public class RuntimeAnimatorController : Object { }
}

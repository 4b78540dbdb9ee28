// Stand-in for the engine's 2D physics world; plain, not a physics engine. Each fixed step moves
// bodies by gravity, forces and velocity, rests dynamic bodies on static and kinematic solids and
// sends trigger and collision messages for touching colliders; also the queries. Shapes: boxes,
// circles and capsules are rectangles rounded by a radius (rotation ignored), polygons keep their
// world points. Rules: a dynamic body stands on a polygon's top line at its x (if it sank in by
// less than its height, came down through it, or walks off it by a little), lands on top of any
// other shape it came down on, else is pushed out the shortest way; dynamic bodies never push
// each other. Trigger pairs need a body that is not static, collision pairs a dynamic one; layers
// told to ignore each other never meet. Relative velocity is this body's minus the other's.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A collider's world shape: a core rectangle (center ± half) rounded by r; a polygon
    /// also keeps its world points, its core being its bounds.</summary>
    internal sealed class Shape2D
    {
        static int count;
        internal readonly int id = ++count;
        internal Collider2D c;
        internal Rigidbody2D body;
        internal Vector2 center, half, min, max;
        internal float r;
        internal Vector2[] pts;
        internal int mark, sig, layer;
        internal bool filled;
        internal bool trigger, moves, dynamic; // as of the last refresh
        internal GameObject go => c.gameObject;
        internal void Shift(Vector2 d)
        {
            center += d; min += d; max += d;
            if (pts != null) for (int i = 0; i < pts.Length; i++) pts[i] += d;
        }
    }

    public static partial class Physics2D
    {
        // Skin: contact distance; cells: 4-unit columns of x for the broad phase (shapes wider than
        // 64 are met by all); queries look a margin further for what moved since the step.
        const float Skin = 0.05f, Cell = 4f, Wide = 64f, Margin = 2f;
        static readonly List<Shape2D> shapes = new List<Shape2D>(), wide = new List<Shape2D>(), found = new List<Shape2D>(), picked = new List<Shape2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Component> registered = new List<Component>();
        static readonly Dictionary<int, List<Shape2D>> cells = new Dictionary<int, List<Shape2D>>();
        static readonly Dictionary<long, Pair> pairs = new Dictionary<long, Pair>();
        static readonly List<(Pair pair, int phase)> events = new List<(Pair, int)>();
        static readonly Dictionary<(Type, string), bool> handlers = new Dictionary<(Type, string), bool>();
        static readonly List<float> ys = new List<float>();
        static readonly int[] ignored = new int[32];
        static readonly string[] triggerMessages = { "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D" };
        static readonly string[] collisionMessages = { "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D" };
        static int frame = -1, steps, marks;
        static float dt;

        sealed class Pair { internal Shape2D a, b; internal bool trigger; internal int seen; internal long key; }

        /// <summary>The project's layer collision matrix: all layers meet unless told.</summary>
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore) { ignored[a] |= 1 << b; ignored[b] |= 1 << a; }
            else { ignored[a] &= ~(1 << b); ignored[b] &= ~(1 << a); }
        }
        public static bool GetIgnoreLayerCollision(int a, int b) => (ignored[a] & 1 << b) != 0;
        static bool Meet(Shape2D a, Shape2D b) => (ignored[a.layer] & 1 << b.layer) == 0;

        internal static void Step(float step)
        {
            dt = step; steps++;
            Gather();
            foreach (var rb in bodies) Move(rb);
            Index();
            foreach (var rb in bodies)
                if (rb.bodyType == RigidbodyType2D.Dynamic && !rb.sleeping)
                    foreach (var a in rb.shapes)
                        if (!a.trigger)
                            foreach (var s in Near(a.min.x - Math.Abs(rb.moved.x), a.max.x + Math.Abs(rb.moved.x)))
                                if (!ReferenceEquals(s.body, rb) && !s.trigger && !s.dynamic && Meet(a, s)) Resolve(rb, a, s);
            Contacts();
        }

        /// <summary>Simulated bodies and enabled colliders of active objects (every one made is
        /// registered); a collider belongs to the nearest body up its hierarchy.</summary>
        static void Gather()
        {
            frame = Time.frameCount; shapes.Clear(); bodies.Clear();
            registered.RemoveAll(c => c.destroyed);
            foreach (var comp in registered)
            {
                if (comp.gameObject == null || !comp.gameObject.activeInHierarchy) continue;
                if (comp is Rigidbody2D rb) { if (rb.simulated) bodies.Add(rb); continue; }
                if (comp is not Collider2D c || !c.enabled || c is EdgeCollider2D) continue;
                var s = c.shape ??= new Shape2D { c = c };
                if (!s.filled || (s.id + steps) % 10 == 0 || s.body == null) s.body = c.attachedRigidbody;
                if (s.body == null || s.body.simulated) shapes.Add(s);
            }
            foreach (var rb in bodies) rb.shapes.Clear();
            foreach (var s in shapes) if (s.body != null) s.body.shapes.Add(s);
        }

        static void Move(Rigidbody2D rb)
        {
            rb.moved = Vector2.zero;
            rb.reach = rb.grounded && rb.velocity.y <= 0 ? Skin + 2 * Math.Abs(rb.velocity.x) * dt : 0;
            rb.grounded = false;
            if (rb.bodyType == RigidbodyType2D.Static) { rb.force = rb.hit = Vector2.zero; return; }
            if (rb.sleeping && (rb.velocity != Vector2.zero || rb.force != Vector2.zero)) rb.sleeping = false;
            var v = rb.velocity;
            if (rb.bodyType == RigidbodyType2D.Dynamic && !rb.sleeping)
                v = (v + (gravity * rb.gravityScale + rb.force / (rb.mass > 0 ? rb.mass : 1)) * dt) / (1 + rb.drag * dt);
            rb.force = Vector2.zero;
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
            rb.velocity = rb.hit = v;
            if (rb.sleeping) return;
            rb.moved = v * dt;
            rb.transform.position += (Vector3)rb.moved;
        }

        /// <summary>What a shape is made from: its transforms up the hierarchy and its collider's values.
        /// A shape that does not move with a body is refilled only when this changes (or every 10 steps).</summary>
        static int Signature(Shape2D s)
        {
            var h = new HashCode(); var c = s.c;
            for (var t = c.transform; t != null; t = t.parentValue)
            {
                var q = t.localRotation;
                h.Add(t.localPosition); h.Add(t.localScale); h.Add(q.x + 3 * q.y + 5 * q.z + 7 * q.w);
            }
            h.Add(c.offset); h.Add(c.isTrigger); h.Add(c.gameObject.layer); h.Add(s.body == null ? -1 : (int)s.body.bodyType);
            h.Add(c is BoxCollider2D b ? b.size : c is CapsuleCollider2D k ? k.size : c is CircleCollider2D r ? new Vector2(r.radius, 0) : Vector2.zero);
            h.Add((c as PolygonCollider2D)?.points);
            return h.ToHashCode();
        }

        static Shape2D Fill(Shape2D s)
        {
            var c = s.c; var t = c.transform; var sc = t.lossyScale;
            float sx = Math.Abs(sc.x), sy = Math.Abs(sc.y);
            s.filled = true; s.trigger = c.isTrigger; s.layer = c.gameObject.layer & 31; s.r = 0;
            s.moves = s.body != null && s.body.bodyType != RigidbodyType2D.Static;
            s.dynamic = s.moves && s.body.bodyType == RigidbodyType2D.Dynamic;
            s.sig = s.moves ? 0 : Signature(s);
            s.half = Vector2.zero; s.center = t.TransformPoint(c.offset);
            if (c is PolygonCollider2D p)
            {
                var src = p.points ?? new Vector2[0];
                Vector3 pos = t.position; var rot = t.rotation;
                if (s.pts == null || s.pts.Length != src.Length) s.pts = new Vector2[src.Length];
                Vector2 lo = s.center, hi = s.center;
                for (int i = 0; i < src.Length; i++)
                {
                    Vector2 w = s.pts[i] = pos + rot * Vector3.Scale(sc, src[i] + p.offset);
                    if (i == 0) lo = hi = w;
                    lo = new Vector2(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y)); hi = new Vector2(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y));
                }
                s.center = (lo + hi) / 2; s.half = (hi - lo) / 2;
            }
            else
            {
                s.pts = null;
                if (c is BoxCollider2D b) s.half = new Vector2(b.size.x * sx, b.size.y * sy) / 2;
                else if (c is CircleCollider2D ci) s.r = ci.radius * Math.Max(sx, sy);
                else if (c is CapsuleCollider2D cp)
                {
                    var e = new Vector2(cp.size.x * sx, cp.size.y * sy) / 2;
                    s.r = Math.Min(e.x, e.y); s.half = e - new Vector2(s.r, s.r);
                }
            }
            s.min = s.center - s.half - new Vector2(s.r, s.r); s.max = s.center + s.half + new Vector2(s.r, s.r);
            return s;
        }

        static int Column(float x) => (int)Math.Floor(x / Cell);
        static void Index()
        {
            foreach (var l in cells.Values) l.Clear();
            wide.Clear();
            foreach (var s in shapes)
            {
                if (!s.filled || (s.id + steps) % 10 == 0 || s.body != null && s.body.bodyType != RigidbodyType2D.Static || Signature(s) != s.sig) Fill(s);
                if (!(s.max.x - s.min.x < Wide)) { wide.Add(s); continue; }
                for (int i = Column(s.min.x), n = Column(s.max.x); i <= n; i++)
                {
                    if (!cells.TryGetValue(i, out var l)) cells[i] = l = new List<Shape2D>();
                    l.Add(s);
                }
            }
        }
        /// <summary>The shapes whose columns meet x from lo to hi, each once.</summary>
        static List<Shape2D> Near(float lo, float hi)
        {
            found.Clear(); int m = ++marks;
            if (!(hi - lo < 16 * Wide)) { found.AddRange(shapes); return found; }
            found.AddRange(wide);
            for (int i = Column(lo), n = Column(hi); i <= n; i++)
                if (cells.TryGetValue(i, out var l))
                    foreach (var s in l) if (s.mark != m) { s.mark = m; found.Add(s); }
            return found;
        }

        /// <summary>Pushes a dynamic body's solid out of a static or kinematic one and stops its
        /// velocity into it; on ground, friction also slows its x.</summary>
        static void Resolve(Rigidbody2D rb, Shape2D a, Shape2D s)
        {
            float b = a.min.y, before = b - rb.moved.y, top = float.NaN;
            if (s.pts != null)
            {
                Crossings(s.pts, (a.min.x + a.max.x) / 2);
                for (int i = 1; i < ys.Count; i += 2)
                    if (b < ys[i] + rb.reach && (ys[i] - b <= Math.Max(0.5f, a.max.y - a.min.y) || before >= ys[i] - 0.01f) && !(top >= ys[i])) top = ys[i];
            }
            else if (a.max.x > s.min.x && a.min.x < s.max.x && b < s.max.y && before >= s.max.y - 0.01f) top = s.max.y;
            Vector2 push, n = Vector2.up;
            if (!float.IsNaN(top)) push = new Vector2(0, top - b);
            else if (s.pts != null) return;
            else
            {
                var d = Measure(a, s);
                if (d.distance >= 0) return;
                n = -d.normal; push = n * -d.distance;
            }
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) push.x = 0;
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) push.y = 0;
            rb.transform.position += (Vector3)push;
            rb.moved += push;
            foreach (var o in rb.shapes) o.Shift(push);
            var v = rb.velocity;
            float into = Vector2.Dot(v, n);
            if (into < 0) v -= n * into;
            if (n.y > 0.5f)
            {
                rb.grounded = true;
                v.x = Mathf.MoveTowards(v.x, 0, Mathf.Sqrt(Friction(a) * Friction(s)) * Math.Abs(gravity.y * rb.gravityScale) * dt);
            }
            rb.velocity = v;
        }
        static float Friction(Shape2D s) => (s.c.sharedMaterial ?? s.body?.sharedMaterial)?.friction ?? 0.4f;

        /// <summary>The heights where the vertical line at x crosses the polygon's edges, lowest first.</summary>
        static void Crossings(Vector2[] p, float x)
        {
            ys.Clear();
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                if ((p[i].x <= x) != (p[j].x <= x)) ys.Add(p[j].y + (x - p[j].x) * (p[i].y - p[j].y) / (p[i].x - p[j].x));
            ys.Sort();
        }

        /// <summary>Pairs are kept, so Enter comes once, Stay each step, Exit when they part or one goes.</summary>
        static void Contacts()
        {
            events.Clear();
            foreach (var a in shapes)
            {
                if (!a.moves) continue;
                foreach (var b in Near(a.min.x - Skin, a.max.x + Skin))
                {
                    if (b.min.x > a.max.x + Skin || a.min.x > b.max.x + Skin || b.min.y > a.max.y + Skin || a.min.y > b.max.y + Skin) continue;
                    if (b == a || ReferenceEquals(b.body, a.body) || (b.moves && b.id < a.id) || !Meet(a, b)) continue;
                    bool trigger = a.trigger || b.trigger;
                    if (!trigger && !a.dynamic && !b.dynamic || !Touches(a, b, trigger ? 0 : Skin)) continue;
                    long key = Math.Min(a.id, b.id) * (1L << 32) + Math.Max(a.id, b.id);
                    if (!pairs.TryGetValue(key, out var p)) events.Add((pairs[key] = new Pair { a = a, b = b, trigger = trigger, key = key, seen = steps }, 0));
                    else if (p.seen != steps) { p.seen = steps; events.Add((p, 1)); }
                }
            }
            foreach (var p in pairs.Values) if (p.seen != steps) events.Add((p, 2));
            foreach (var (p, phase) in events) if (phase == 2) pairs.Remove(p.key);
            foreach (var (p, phase) in events)
            {
                if (p.trigger)
                {
                    if (Wants(p.a.go, triggerMessages[phase])) Simulation.Send(p.a.go, triggerMessages[phase], new object[] { p.b.c });
                    if (Wants(p.b.go, triggerMessages[phase])) Simulation.Send(p.b.go, triggerMessages[phase], new object[] { p.a.c });
                }
                else { Tell(p.a, p.b, collisionMessages[phase]); Tell(p.b, p.a, collisionMessages[phase]); }
            }
        }

        /// <summary>A collision goes to the collider's object and to its body's object, if another.</summary>
        static void Tell(Shape2D me, Shape2D other, string message)
        {
            var owner = me.body != null && me.body.gameObject != me.go ? me.body.gameObject : null;
            if (!Wants(me.go, message) && (owner == null || !Wants(owner, message))) return;
            var args = new object[] { new Collision2D { collider = other.c, otherCollider = me.c, rigidbody = other.body, relativeVelocity = Velocity(me) - Velocity(other) } };
            Simulation.Send(me.go, message, args);
            if (owner != null) Simulation.Send(owner, message, args);
        }
        static Vector2 Velocity(Shape2D s) => s.moves && s.body != null ? s.body.hit : Vector2.zero;

        /// <summary>Whether a script on the object has the message, so most Stay messages cost nothing.</summary>
        static bool Wants(GameObject go, string message)
        {
            foreach (var comp in go.components)
            {
                if (comp is not MonoBehaviour) continue;
                var key = (comp.GetType(), message);
                if (!handlers.TryGetValue(key, out bool has))
                    for (var t = key.Item1; t != null && !has; t = t.BaseType)
                        has = Array.Exists(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), m => m.Name == message);
                if (handlers[key] = has) return true;
            }
            return false;
        }

        /// <summary>Within skin of each other: rounded shapes by distance, a polygon against the other's bounds.</summary>
        static bool Touches(Shape2D a, Shape2D b, float skin)
        {
            if (!(a.min.x <= b.max.x + skin && b.min.x <= a.max.x + skin && a.min.y <= b.max.y + skin && b.min.y <= a.max.y + skin)) return false;
            if (a.pts == null && b.pts == null) return Measure(a, b).distance <= skin;
            var (p, o) = a.pts != null ? (a, b) : (b, a);
            Vector2 lo = o.min - new Vector2(skin, skin), hi = o.max + new Vector2(skin, skin), mid = (lo + hi) / 2;
            Crossings(p.pts, mid.x);
            if (ys.FindAll(y => y > mid.y).Count % 2 == 1) return true;
            for (int i = 0, j = p.pts.Length - 1; i < p.pts.Length; j = i++)
            {
                Vector2 e = p.pts[j], f = p.pts[i];
                if (Math.Max(e.x, f.x) < lo.x || Math.Min(e.x, f.x) > hi.x || Math.Max(e.y, f.y) < lo.y || Math.Min(e.y, f.y) > hi.y) continue;
                // The box's corners lie on both sides of the edge's line, or on it.
                float nx = f.y - e.y, ny = e.x - f.x, k = nx * e.x + ny * e.y;
                int Side(float x, float y) => nx * x + ny * y > k ? 1 : nx * x + ny * y < k ? 2 : 3;
                if ((Side(lo.x, lo.y) | Side(hi.x, lo.y) | Side(lo.x, hi.y) | Side(hi.x, hi.y)) == 3) return true;
            }
            return false;
        }

        /// <summary>Signed distance between two rounded rectangles (polygons by their bounds); the
        /// normal points from A to B, and pointB = pointA + normal * distance.</summary>
        static ColliderDistance2D Measure(Shape2D a, Shape2D b)
        {
            Axis(a.center.x, a.half.x, b.center.x, b.half.x, out float ax, out float bx);
            Axis(a.center.y, a.half.y, b.center.y, b.half.y, out float ay, out float by);
            Vector2 pa = new Vector2(ax, ay), d = new Vector2(bx, by) - pa, n;
            float dist = d.magnitude;
            if (dist > 1e-6f) n = d / dist;
            else
            {
                // The cores overlap: out along the axis that needs the least.
                float gx = Math.Abs(b.center.x - a.center.x) - a.half.x - b.half.x, gy = Math.Abs(b.center.y - a.center.y) - a.half.y - b.half.y;
                if (gx > gy) { n = new Vector2(b.center.x >= a.center.x ? 1 : -1, 0); pa.x = a.center.x + n.x * a.half.x; dist = gx; }
                else { n = new Vector2(0, b.center.y >= a.center.y ? 1 : -1); pa.y = a.center.y + n.y * a.half.y; dist = gy; }
            }
            dist -= a.r + b.r;
            var pointA = pa + n * a.r;
            return new ColliderDistance2D { distance = dist, isOverlapped = dist < 0, isValid = true, normal = n, pointA = pointA, pointB = pointA + n * dist };
        }
        static void Axis(float ca, float ha, float cb, float hb, out float pa, out float pb)
        {
            float lo = Math.Max(ca - ha, cb - hb), hi = Math.Min(ca + ha, cb + hb);
            if (lo <= hi) pa = pb = (lo + hi) / 2;
            else if (ca < cb) { pa = ca + ha; pb = cb - hb; }
            else { pa = ca - ha; pb = cb + hb; }
        }

        // Queries: this frame's colliders (gathered once if no step ran yet), refreshed when met.
        static bool Live(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;
        static Shape2D ShapeOf(Collider2D c)
        {
            var s = c.shape ??= new Shape2D { c = c };
            s.body = c.attachedRigidbody;
            return Fill(s);
        }
        static List<Shape2D> Around(Shape2D q, int mask)
        {
            if (frame != Time.frameCount) { Gather(); Index(); }
            picked.Clear();
            foreach (var s in Near(q.min.x - Margin, q.max.x + Margin)) if (s != q && (mask & 1 << s.go.layer) != 0 && Live(s.c)) picked.Add(Fill(s));
            return picked;
        }

        public static bool IsTouchingLayers(Collider2D c, int mask)
        {
            if (!Live(c)) return false;
            var me = ShapeOf(c);
            foreach (var s in Around(me, mask)) if ((me.body == null || !ReferenceEquals(s.body, me.body)) && Touches(me, s, Skin)) return true;
            return false;
        }

        public static ColliderDistance2D Distance(Collider2D a, Collider2D b) => a == null || b == null ? new ColliderDistance2D() : Measure(ShapeOf(a), ShapeOf(b));

        internal static Bounds BoundsOf(Collider2D c)
        {
            var s = ShapeOf(c);
            return new Bounds((s.min + s.max) / 2, s.max - s.min);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) => Circle(point, radius, layerMask).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
        {
            var hits = Circle(point, radius, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }
        static List<Collider2D> Circle(Vector2 point, float radius, int mask)
        {
            var e = new Vector2(radius, radius);
            var q = new Shape2D { center = point, r = radius, min = point - e, max = point + e };
            return Around(q, mask).FindAll(s => Touches(q, s, 0)).ConvertAll(s => s.c);
        }
    }
}

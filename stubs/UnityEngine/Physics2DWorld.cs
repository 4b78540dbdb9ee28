// Stand-in for the engine's 2D physics world; plain, not a physics engine. Each fixed step moves
// bodies by gravity, forces and velocity, rests dynamic bodies on static and kinematic solids and
// sends trigger and collision messages; also the queries. Boxes, circles and capsules are
// rectangles rounded by a radius (rotation ignored); polygons keep their world points.
// Rules: a dynamic body stands on a polygon's top line at its x (if it sank in by less than its
// height, came down through it, or walks off it by a little), lands on top of another shape it
// came down on, else is pushed out the shortest way; dynamic bodies never push each other.
// Trigger pairs need a body that is not static, collision pairs a dynamic one, and layers that
// meet (IgnoreLayerCollision). Relative velocity: this body's minus the other's as the step began,
// before this step's gravity (which the ground takes away from a resting body) and the hit.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

// A collider's world shape: a core rectangle (center ± half) rounded by r; a polygon
// also keeps its points, its core being its bounds. Flags as of the last fill.
internal sealed class Shape2D
{
    internal static int count;
    internal readonly int id = ++count;
    internal Collider2D c;
    internal Rigidbody2D body;
    internal Vector2 center, half, min, max;
    internal Vector2[] pts;
    internal float r;
    internal int mark, sig, layer;
    internal bool filled, trigger, moves, dynamic;
    internal GameObject go => c.gameObject;
}

public static partial class Physics2D
{
    // Skin: contact distance. Broad phase: columns of x, 4 wide (shapes wider than 256 columns meet
    // all); queries look half a column further, for what moved since the step.
    const float Skin = 0.05f, Cell = 4f;
    internal static readonly List<Component> registered = new();
    static readonly List<Shape2D> shapes = new(), found = new(), wide = new();
    static readonly List<Rigidbody2D> bodies = new();
    static readonly Dictionary<int, List<Shape2D>> cells = new();
    static readonly Dictionary<long, Pair> pairs = new();
    static readonly List<(Pair pair, int phase)> events = new();
    static readonly Dictionary<(Type, string), bool> handlers = new();
    static readonly List<float> ys = new();
    static readonly int[] ignored = new int[32];
    static readonly string[] messages = { "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D", "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D" };
    static int frame = -1, steps, marks;
    static float dt;

    sealed class Pair { internal Shape2D a, b; internal bool trigger; internal int seen; internal long key; }

    // A scene load ends all objects: numbering and step counts start again, so a run goes the same
    // whatever ran before it in the process.
    internal static void Clear()
    {
        registered.Clear(); pairs.Clear(); cells.Clear();
        Shape2D.count = steps = marks = 0; frame = -1;
    }

    public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
    {
        ignored[a] = ignore ? ignored[a] | 1 << b : ignored[a] & ~(1 << b);
        ignored[b] = ignore ? ignored[b] | 1 << a : ignored[b] & ~(1 << a);
    }
    public static bool GetIgnoreLayerCollision(int a, int b) => (ignored[a] & 1 << b) != 0;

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
                            if (!ReferenceEquals(s.body, rb) && !s.trigger && !s.dynamic && (ignored[a.layer] & 1 << s.layer) == 0) Resolve(rb, a, s);
        Contacts();
    }

    // Simulated bodies and enabled colliders of active objects (each one made is
    // registered); a collider belongs to the nearest body up its hierarchy.
    static void Gather()
    {
        frame = Time.frameCount; shapes.Clear(); bodies.Clear();
        registered.RemoveAll(c => c.destroyed);
        foreach (var comp in registered)
        {
            if (comp.gameObject?.activeInHierarchy != true) continue;
            if (comp is Rigidbody2D rb) { if (rb.simulated) bodies.Add(rb); continue; }
            if (comp is not Collider2D c || !c.enabled || c is EdgeCollider2D) continue;
            var s = c.shape ??= new Shape2D { c = c };
            if (!s.filled || (s.id + steps) % 10 == 0 || s.body?.destroyed == true) s.body = c.attachedRigidbody;
            if (s.body == null || s.body.simulated) shapes.Add(s);
        }
        foreach (var rb in bodies) rb.shapes.Clear();
        foreach (var s in shapes) if (s.body != null) s.body.shapes.Add(s);
    }

    static Vector2 Free(Rigidbody2D rb, Vector2 v) => new Vector2((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0 ? 0 : v.x, (rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0 ? 0 : v.y);
    static void Move(Rigidbody2D rb)
    {
        rb.moved = Vector2.zero;
        rb.reach = rb.grounded && rb.velocity.y <= 0 ? Skin + 2 * Math.Abs(rb.velocity.x) * dt : 0;
        rb.grounded = false;
        if (rb.bodyType == RigidbodyType2D.Static) { rb.force = rb.hit = Vector2.zero; return; }
        if (rb.velocity != Vector2.zero || rb.force != Vector2.zero) rb.sleeping = false;
        var v = rb.hit = Free(rb, rb.velocity);
        if (rb.bodyType == RigidbodyType2D.Dynamic && !rb.sleeping)
            v = (v + (gravity * rb.gravityScale + rb.force / (rb.mass > 0 ? rb.mass : 1)) * dt) / (1 + rb.drag * dt);
        rb.force = Vector2.zero;
        rb.velocity = v = Free(rb, v);
        if (!rb.sleeping) Push(rb, v * dt);
    }
    static void Push(Rigidbody2D rb, Vector2 d)
    {
        rb.transform.position += (Vector3)d;
        rb.moved += d;
        foreach (var s in rb.shapes)
        {
            s.center += d; s.min += d; s.max += d;
            if (s.pts != null) for (int i = 0; i < s.pts.Length; i++) s.pts[i] += d;
        }
    }

    // What a shape is made from; one without a moving body is refilled only when this changes
    // (looked at every 4 steps).
    static int Signature(Shape2D s)
    {
        var h = new HashCode();
        for (var t = s.c.transform; t != null; t = t.parentValue)
        {
            var q = t.localRotation;
            h.Add(t.localPosition); h.Add(t.localScale); h.Add(q.x + 3 * q.y + 5 * q.z + 7 * q.w);
        }
        h.Add(s.c.offset); h.Add(s.c.isTrigger); h.Add(s.go.layer); h.Add(s.body?.bodyType); h.Add((s.c as PolygonCollider2D)?.points);
        return h.ToHashCode();
    }

    static Shape2D Fill(Shape2D s)
    {
        var c = s.c; var t = c.transform; var sc = t.lossyScale;
        float sx = Math.Abs(sc.x), sy = Math.Abs(sc.y);
        s.filled = true; s.trigger = c.isTrigger; s.layer = s.go.layer & 31;
        s.moves = s.body != null && s.body.bodyType != RigidbodyType2D.Static;
        s.dynamic = s.moves && s.body.bodyType == RigidbodyType2D.Dynamic;
        s.sig = s.moves ? 0 : Signature(s);
        s.r = 0; s.half = Vector2.zero; s.center = t.TransformPoint(c.offset); s.pts = null;
        if (c is BoxCollider2D b) s.half = new Vector2(b.size.x * sx, b.size.y * sy) / 2;
        else if (c is CircleCollider2D ci) s.r = ci.radius * Math.Max(sx, sy);
        else if (c is CapsuleCollider2D cp)
        {
            var e = new Vector2(cp.size.x * sx, cp.size.y * sy) / 2;
            s.r = Math.Min(e.x, e.y); s.half = e - new Vector2(s.r, s.r);
        }
        else if (c is PolygonCollider2D p && p.points?.Length > 0)
        {
            Vector3 pos = t.position; var rot = t.rotation;
            s.pts = Array.ConvertAll(p.points, v => (Vector2)(pos + rot * Vector3.Scale(sc, v + c.offset)));
            Vector2 lo = s.pts[0], hi = lo;
            foreach (var w in s.pts) { lo = new Vector2(Math.Min(lo.x, w.x), Math.Min(lo.y, w.y)); hi = new Vector2(Math.Max(hi.x, w.x), Math.Max(hi.y, w.y)); }
            s.center = (lo + hi) / 2; s.half = (hi - lo) / 2;
        }
        s.min = s.center - s.half - new Vector2(s.r, s.r); s.max = s.center + s.half + new Vector2(s.r, s.r);
        return s;
    }

    static IEnumerable<List<Shape2D>> Columns(float lo, float hi)
    {
        for (int i = (int)Math.Floor(lo / Cell), n = (int)Math.Floor(hi / Cell); i <= n; i++)
        {
            if (!cells.TryGetValue(i, out var l)) cells[i] = l = new List<Shape2D>();
            yield return l;
        }
    }
    static void Index()
    {
        foreach (var l in cells.Values) l.Clear();
        wide.Clear();
        foreach (var s in shapes)
        {
            if (!s.filled || s.body != null && s.body.bodyType != RigidbodyType2D.Static || (s.id + steps) % 4 == 0 && Signature(s) != s.sig) Fill(s);
            if (s.max.x - s.min.x < 256 * Cell) foreach (var l in Columns(s.min.x, s.max.x)) l.Add(s);
            else wide.Add(s);
        }
    }
    // The shapes in the columns from lo to hi, each once.
    static List<Shape2D> Near(float lo, float hi)
    {
        found.Clear(); int m = ++marks;
        if (!(hi - lo < 256 * Cell)) { found.AddRange(shapes); return found; }
        found.AddRange(wide);
        foreach (var l in Columns(lo, hi))
            foreach (var s in l) if (s.mark != m) { s.mark = m; found.Add(s); }
        return found;
    }

    // Pushes a dynamic body's solid out of a static or kinematic one and stops its
    // velocity into it; on ground, friction slows its x.
    static void Resolve(Rigidbody2D rb, Shape2D a, Shape2D s)
    {
        float b = a.min.y, before = b - rb.moved.y, top = float.NaN;
        if (s.pts != null)
        {
            Crossings(s.pts, (a.min.x + a.max.x) / 2);
            for (int i = 1; i < ys.Count; i += 2)
                if (b < ys[i] + rb.reach && (ys[i] - b <= Math.Max(0.5f, a.max.y - a.min.y) || before >= ys[i] - 0.01f) && (float.IsNaN(top) || ys[i] > top)) top = ys[i];
        }
        else if (a.max.x > s.min.x && a.min.x < s.max.x && b < s.max.y && before >= s.max.y - 0.01f) top = s.max.y;
        Vector2 push, n = Vector2.up;
        if (!float.IsNaN(top)) push = new Vector2(0, top - b);
        else if (s.pts != null || Measure(a, s) is var d && d.distance >= 0) return;
        else { n = -d.normal; push = n * -d.distance; }
        Push(rb, Free(rb, push));
        var v = rb.velocity;
        float into = Vector2.Dot(v, n);
        if (into < 0) v -= n * into;
        if (n.y > 0.5f)
        {
            float Friction(Shape2D x) => (x.c.sharedMaterial ?? x.body?.sharedMaterial)?.friction ?? 0.4f;
            rb.grounded = true;
            v.x = Mathf.MoveTowards(v.x, 0, Mathf.Sqrt(Friction(a) * Friction(s)) * Math.Abs(gravity.y * rb.gravityScale) * dt);
        }
        rb.velocity = v;
    }

    // The heights where the vertical line at x crosses the polygon's edges, lowest first.
    static void Crossings(Vector2[] p, float x)
    {
        ys.Clear();
        for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            if ((p[i].x <= x) != (p[j].x <= x)) ys.Add(p[j].y + (x - p[j].x) * (p[i].y - p[j].y) / (p[i].x - p[j].x));
        ys.Sort();
    }

    // Pairs are kept: Enter comes once, Stay each step, Exit when they part or one goes.
    static void Contacts()
    {
        events.Clear();
        foreach (var a in shapes)
        {
            if (!a.moves) continue;
            foreach (var b in Near(a.min.x - Skin, a.max.x + Skin))
            {
                if (b.min.x > a.max.x + Skin || a.min.x > b.max.x + Skin || b.min.y > a.max.y + Skin || a.min.y > b.max.y + Skin) continue;
                if (b == a || ReferenceEquals(b.body, a.body) || (b.moves && b.id < a.id) || (ignored[a.layer] & 1 << b.layer) != 0) continue;
                bool trigger = a.trigger || b.trigger;
                if (!trigger && !a.dynamic && !b.dynamic || !Touches(a, b, trigger ? 0 : Skin)) continue;
                long key = Math.Min(a.id, b.id) * (1L << 32) + Math.Max(a.id, b.id);
                if (!pairs.TryGetValue(key, out var p)) events.Add((pairs[key] = new Pair { a = a, b = b, trigger = trigger, key = key, seen = steps }, 0));
                else if (p.seen != steps) { p.seen = steps; events.Add((p, 1)); }
            }
        }
        foreach (var p in pairs.Values) if (p.seen != steps) events.Add((p, 2));
        foreach (var (p, phase) in events)
        {
            if (phase == 2) pairs.Remove(p.key);
            Tell(p.a, p.b, p.trigger, messages[phase + (p.trigger ? 0 : 3)]);
            Tell(p.b, p.a, p.trigger, messages[phase + (p.trigger ? 0 : 3)]);
        }
    }

    // A trigger message goes to the collider's object; a collision also to its body's object.
    static void Tell(Shape2D me, Shape2D other, bool trigger, string message)
    {
        var owner = !trigger && me.body != null && me.body.gameObject != me.go ? me.body.gameObject : null;
        if (!Wants(me.go, message) && (owner == null || !Wants(owner, message))) return;
        Vector2 Velocity(Shape2D s) => s.moves && s.body != null ? s.body.hit : Vector2.zero;
        var args = new object[] { trigger ? other.c : new Collision2D { collider = other.c, otherCollider = me.c, rigidbody = other.body, relativeVelocity = Velocity(me) - Velocity(other) } };
        Simulation.Send(me.go, message, args);
        if (owner != null) Simulation.Send(owner, message, args);
    }

    // Whether a script on the object has the message, so unheard Stay messages cost little.
    static bool Wants(GameObject go, string message) => go.components.Exists(c => c is MonoBehaviour && Has(c.GetType(), message));
    static bool Has(Type t, string m) => t != null && (handlers.TryGetValue((t, m), out var has) ? has : handlers[(t, m)] =
        Array.Exists(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), x => x.Name == m) || Has(t.BaseType, m));

    // Within skin: rounded shapes by distance; a polygon if its inside meets the other's
    // bounds on a vertical line at their left, middle or right.
    static bool Touches(Shape2D a, Shape2D b, float skin)
    {
        if (!(a.min.x <= b.max.x + skin && b.min.x <= a.max.x + skin && a.min.y <= b.max.y + skin && b.min.y <= a.max.y + skin)) return false;
        if (a.pts == null && b.pts == null) return Measure(a, b).distance <= skin;
        var (p, o) = a.pts != null ? (a, b) : (b, a);
        for (int k = 0; k < 3; k++)
        {
            Crossings(p.pts, Math.Clamp(o.min.x + (o.max.x - o.min.x) * k / 2, p.min.x + 1e-4f, p.max.x - 1e-4f));
            for (int i = 1; i < ys.Count; i += 2) if (ys[i - 1] <= o.max.y + skin && ys[i] >= o.min.y - skin) return true;
        }
        return false;
    }

    // Signed distance of two rounded rectangles (a polygon by its bounds); the normal
    // points from A to B, and pointB = pointA + normal * distance.
    static ColliderDistance2D Measure(Shape2D a, Shape2D b)
    {
        // Per axis, the closest points of the cores: the middle of their overlap, or facing sides.
        float Closest(float ca, float ha, float cb, float hb) { float lo = Math.Max(ca - ha, cb - hb), hi = Math.Min(ca + ha, cb + hb); return lo <= hi ? (lo + hi) / 2 : ca < cb ? ca + ha : ca - ha; }
        Vector2 pa = new Vector2(Closest(a.center.x, a.half.x, b.center.x, b.half.x), Closest(a.center.y, a.half.y, b.center.y, b.half.y));
        Vector2 d = new Vector2(Closest(b.center.x, b.half.x, a.center.x, a.half.x), Closest(b.center.y, b.half.y, a.center.y, a.half.y)) - pa, n;
        float dist = d.magnitude;
        if (dist > 1e-6f) n = d / dist;
        else
        {
            // The cores overlap: out along the axis that needs the least.
            float gx = Math.Abs(b.center.x - a.center.x) - a.half.x - b.half.x, gy = Math.Abs(b.center.y - a.center.y) - a.half.y - b.half.y;
            if (gx > gy) { n = new Vector2(b.center.x >= a.center.x ? 1 : -1, 0); pa.x = a.center.x + n.x * a.half.x; dist = gx; }
            else { n = new Vector2(0, b.center.y >= a.center.y ? 1 : -1); pa.y = a.center.y + n.y * a.half.y; dist = gy; }
        }
        dist -= a.r + b.r; pa += n * a.r;
        return new ColliderDistance2D { distance = dist, isOverlapped = dist < 0, isValid = true, normal = n, pointA = pa, pointB = pa + n * dist };
    }

    // Queries: this frame's shapes (gathered once if no step ran yet), refreshed when met.
    static Shape2D ShapeOf(Collider2D c)
    {
        var s = c.shape ??= new Shape2D { c = c };
        s.body = c.attachedRigidbody;
        return Fill(s);
    }
    static List<Shape2D> Around(Shape2D q, int mask)
    {
        if (frame != Time.frameCount) { Gather(); Index(); }
        return Near(q.min.x - Cell / 2, q.max.x + Cell / 2).FindAll(s => s != q && (mask & 1 << s.go.layer) != 0 && s.c.enabled && !s.c.destroyed && s.go.activeInHierarchy).ConvertAll(Fill);
    }
    public static bool IsTouchingLayers(Collider2D c, int mask)
    {
        if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) return false;
        var me = ShapeOf(c);
        return Around(me, mask).Exists(s => (me.body == null || !ReferenceEquals(s.body, me.body)) && Touches(me, s, Skin));
    }
    public static ColliderDistance2D Distance(Collider2D a, Collider2D b) => a == null || b == null ? new ColliderDistance2D() : Measure(ShapeOf(a), ShapeOf(b));
    internal static Bounds BoundsOf(Collider2D c) { var s = ShapeOf(c); return new Bounds((s.min + s.max) / 2, s.max - s.min); }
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

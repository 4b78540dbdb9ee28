// Stand-in for the engine's 2D physics world: simulation and queries (placeholder until contacts are done).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        internal static void Step(float dt) { }
        public static bool IsTouchingLayers(Collider2D c, int mask) => false;
        public static ColliderDistance2D Distance(Collider2D a, Collider2D b) => new ColliderDistance2D { distance = Vector2.Distance(a.transform.position, b.transform.position), isValid = true, pointA = a.transform.position, pointB = b.transform.position };
        internal static Bounds BoundsOf(Collider2D c) => new Bounds(c.transform.position, Vector3.one);
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1) => 0;
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) => new Collider2D[0];
    }
}

// Stand-in for the engine's 2D physics: bodies, colliders and the types the scripts see. The
// stepping, contacts and queries live in Physics2DWorld.cs (Physics2D.Step, called each fixed step).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum RigidbodyType2D { Dynamic, Kinematic, Static }
public enum CollisionDetectionMode2D { Discrete, Continuous }
public enum ForceMode2D { Force, Impulse }
[Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
public enum CapsuleDirection2D { Vertical, Horizontal }

public class PhysicsMaterial2D : Object
{
    public float friction = 0.4f, bounciness;
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float angularVelocity, mass = 1f, gravityScale = 1f, drag, angularDrag;
    public RigidbodyType2D bodyType;
    public CollisionDetectionMode2D collisionDetectionMode;
    public RigidbodyConstraints2D constraints;
    public PhysicsMaterial2D sharedMaterial;
    public bool simulated = true, freezeRotation;
    internal bool sleeping;
    internal Vector2 force;
    // Step state: the body's colliders, how far it moved, its velocity at impact, ground contact.
    [NonSerialized] internal List<Shape2D> shapes = new List<Shape2D>();
    [NonSerialized] internal Vector2 moved, hit;
    [NonSerialized] internal bool grounded;
    [NonSerialized] internal float reach;
    public Rigidbody2D() => Physics2D.registered.Add(this);
    public bool isKinematic { get => bodyType != RigidbodyType2D.Dynamic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
    public Vector2 position { get => transform.position; set => transform.position = value; }
    public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
    {
        sleeping = false;
        if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f;
    }
    /// <summary>
    /// Moves the transform at once, while Unity's MovePosition moves the body during the next
    /// physics step.
    /// </summary>
    public void MovePosition(Vector2 p) => transform.position = p;
    public void Sleep() { sleeping = true; velocity = force = Vector2.zero; }
    public void WakeUp() => sleeping = false;
    public bool IsSleeping() => sleeping;
}

public abstract class Collider2D : Behaviour
{
    public bool isTrigger;
    public Vector2 offset;
    public PhysicsMaterial2D sharedMaterial;
    [NonSerialized] internal Shape2D shape;
    protected Collider2D() => Physics2D.registered.Add(this);
    public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    public bool IsTouchingLayers(int layerMask = -1) => Physics2D.IsTouchingLayers(this, layerMask);
    public ColliderDistance2D Distance(Collider2D other) => Physics2D.Distance(this, other);
    public Bounds bounds => Physics2D.BoundsOf(this);
}

public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
public class CapsuleCollider2D : Collider2D { public Vector2 size = new Vector2(0.5f, 1f); public CapsuleDirection2D direction; }
public class PolygonCollider2D : Collider2D
{
    public Vector2[] points = new Vector2[0];
    /// <summary>
    /// There is always exactly one path: SetPath ignores index and replaces all points, unlike
    /// Unity, which can hold several paths.
    /// </summary>
    public int pathCount => 1;
    public void SetPath(int index, Vector2[] path) => points = path;
    public Vector2[] GetPath(int index) => points;
}
public class EdgeCollider2D : Collider2D { public Vector2[] points = new Vector2[0]; }

public class Collision2D
{
    public Collider2D collider, otherCollider;
    public Rigidbody2D rigidbody;
    public Vector2 relativeVelocity;
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public struct ColliderDistance2D
{
    public float distance;
    public bool isOverlapped, isValid;
    public Vector2 pointA, pointB, normal;
}

public static partial class Physics2D
{
    public static Vector2 gravity = new Vector2(0, -9.81f);
}

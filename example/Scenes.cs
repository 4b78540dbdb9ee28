// Scene data and wiring: the four scenes in build order, built from code as their scene files
// would hold them, and the small helpers that make their objects. No game logic.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
    public static void Register()
    {
        SceneManager.Register(0, "Splash", BuildSplash);
        SceneManager.Register(1, "Menu", BuildMenu);
        SceneManager.Register(2, "Game", BuildGame);
        SceneManager.Register(3, "End", BuildEnd);
    }

    /// <summary>A new object with a layer from src/Layers.cs, under a parent, at a local position.</summary>
    public static GameObject Obj(string name, Transform parent = null, string layer = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (parent != null) { go.transform.SetParent(parent, false); }
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>Adds a component and sets its inspector values.</summary>
    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    /// <summary>Blank placeholder art of a size in world units.</summary>
    public static Sprite Art(string name, float width = 1, float height = 1) => Sprite.Create(name, width, height);

    /// <summary>A sprite renderer with placeholder art.</summary>
    public static SpriteRenderer Renderer(GameObject go, float width = 1, float height = 1) =>
        Add<SpriteRenderer>(go, r => r.sprite = Art(go.name, width, height));
}

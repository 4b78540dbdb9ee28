// Scene 0, the splash: the logo that fades in and out, and the camera. Also the camera, terrain and
// UI shapes that the other scene builders share. Scene data only.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void BuildSplash()
    {
        var logo = Img("Logo", Canvas(), 0, 0, 800, 400);
        var cam = Cam();
        Add<SplashScreen>(logo.gameObject, s => { s.cam = cam; s.targetCameraColor = new Color(0.95f, 0.9f, 0.8f); });
    }

    /// <summary>The main camera, tagged as the scripts find it.</summary>
    static Camera Cam(float size = 5)
    {
        var go = Obj("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 0, -10);
        return Add<Camera>(go, c => { c.orthographicSize = size; c.backgroundColor = Color.black; });
    }

    /// <summary>The terrain generator with its templates, shared by the menu and the game.</summary>
    static TerrainController Terrain(Prefabs p, PhysicsMaterial2D land)
    {
        var go = Obj("TerrainController");
        Add<PolygonCollider2D>(go, c => c.isTrigger = true); // camera confiner
        return Add<TerrainController>(go, t =>
        {
            t.stickPrefab = p.stick; t.grassPrefab = p.grass; t.poiPrefab = p.poi; t.plantPrefab = p.plant;
            t.foodPrefab = p.food; t.woodPrefab = p.wood; t.rockPrefab = p.rock; t.firePrefab = p.fire;
            t.cavePrefab = p.cave; t.lairPrefab = p.lair; t.restPrefab = p.rest; t.landMaterial = land;
            t.heightScale = 4; t.chanceCave = 0.2f;
            t.backgroundMaterial = new Material { name = "Background" };
            t.grassMaterial = new Material { name = "Grass" };
            t.dirtMaterial = new Material { name = "Dirt" };
        });
    }

    static Transform Canvas() => UI("Canvas", null, 0, 0, 1920, 1080).transform;

    /// <summary>A UI object: RectTransform at an anchored position with a size.</summary>
    static RectTransform UI(string name, Transform parent, float x = 0, float y = 0, float w = 200, float h = 50, bool active = true)
    {
        var go = Obj(name, parent, Layers.UI);
        var rt = go.AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        go.SetActive(active);
        return rt;
    }

    static Image Img(string name, Transform parent, float x = 0, float y = 0, float w = 50, float h = 50, bool active = true) =>
        Add<Image>(UI(name, parent, x, y, w, h, active).gameObject, i => i.sprite = Art(name, w / 100, h / 100));

    static TextMeshProUGUI Text(string name, Transform parent, float x = 0, float y = 0, string text = "") =>
        Add<TextMeshProUGUI>(UI(name, parent, x, y, 1200, 60).gameObject, t => t.text = text);

    static Button Btn(string name, Transform parent, float x, float y, Action click)
    {
        var b = Add<Button>(Img(name, parent, x, y, 300, 60).gameObject);
        if (click != null) b.onClick.AddListener(click);
        return b;
    }

    /// <summary>A slider with its fill image as first child.</summary>
    static Slider Sld(string name, Transform parent, float x, float y, float min = 0, float max = 1, bool whole = false, bool active = true)
    {
        var s = Add<Slider>(UI(name, parent, x, y, 300, 30, active).gameObject, s => { s.minValue = min; s.maxValue = max; s.wholeNumbers = whole; });
        Img("Fill", s.transform, 0, 0, 300, 30);
        return s;
    }

    static Toggle Tgl(string name, Transform parent, float x, float y) => Add<Toggle>(Img(name, parent, x, y).gameObject);
}

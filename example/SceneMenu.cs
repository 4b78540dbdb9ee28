// Scene 1, the menu: a demo world with a walking player and actors behind the main menu, its four
// panels (main, controls, options, achievements) and the button wiring. Scene data only.
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Achievement names in index order (SettingsController.SteamAchievement).</summary>
    static readonly string[] AchievementNames = typeof(SaveAchievements).GetFields().Where(f => f.FieldType == typeof(bool)).Select(f => f.Name).ToArray();

    /// <summary>
    /// Builds the menu scene top to bottom, then sets all MenuController fields at the end. The
    /// MenuController is created before any button, because each Btn call binds one of its methods
    /// as the click handler.
    /// </summary>
    public static void BuildMenu()
    {
        var p = new Prefabs();
        Add<MenuControllers>(Obj("MenuControllers"));
        var ui = Canvas();
        // The SteamDebug image sits on the canvas at (0, 500), 100 by 40, and starts inactive
        // because of the final false argument.
        Add<SettingsController>(Obj("SettingsController"), s => s.steamDebugImage = Add<RawImage>(UI("SteamDebug", ui, 0, 500, 100, 40, false).gameObject));
        Terrain(p, new PhysicsMaterial2D { name = "Land", friction = 0.4f });
        var go = Obj("MenuController");
        // The looping menu music shares its object with the MenuController added on the next line.
        Add<AudioSource>(go, a => { a.clip = new AudioClip { name = "Menu Theme", length = 120 }; a.loop = true; a.volume = 0.5f; });
        var menu = Add<MenuController>(go);

        // Demo player (no Player script: the menu only walks it) and the actors around it
        var player = Obj("Player", null, Layers.Neutral, 0, 8);
        Renderer(player, 0.6f, 1.2f);
        Add<Rigidbody2D>(player, r => r.freezeRotation = true);
        Add<CapsuleCollider2D>(player, c => c.size = new Vector2(0.5f, 1.2f));

        // Main menu and the panels that slide in: controls from above, options from the right,
        // achievements from the left
        var panel = Img("Panel", ui, 0, 0, 1920, 1080);
        panel.color = Color.black;
        var main = UI("MainMenu", ui).transform;
        // The buttons are spaced 70 apart from y = 210 down to -210, and Continue sits above Play.
        var play = Btn("Play", main, 0, 140, menu.Play);
        var cont = Btn("Continue", main, 0, 210, menu.Continue);
        Btn("Controls", main, 0, 70, menu.Controls);
        Btn("Options", main, 0, 0, menu.Options);
        Btn("Achievements", main, 0, -70, menu.Achievements);
        Btn("Credits", main, 0, -140, menu.Credits);
        Btn("Quit", main, 0, -210, menu.Quit);

        // The panel offsets are 1000 up for controls, 2000 right for options and 2000 left for
        // achievements.
        var controls = UI("ControlsMenu", ui, 0, 1000).transform;
        Text("ControlsText", controls, 0, 100, "LEFT/RIGHT move, SHIFT run, CTRL/ALT smash and throw, UP carry or give, DOWN pick or kindle, ESC pause");
        Btn("ControlsBack", controls, 0, -200, menu.Back);

        var options = UI("OptionsMenu", ui, 2000).transform;
        var volume = Sld("Volume", options, 0, 150);
        // The slider's new value v is dropped, and SetVolume is called with no argument.
        volume.onValueChanged.AddListener(v => menu.SetVolume());
        // Whole-number slider from 40 to 60.
        var worldSize = Sld("WorldSize", options, 0, 70, 40, 60, true);
        var tutorial = Tgl("Tutorial", options, 0, -10);
        var fullscreen = Tgl("Fullscreen", options, 0, -90);
        Btn("Back", options, 0, -200, menu.Back);

        var achievementsMenu = UI("AchievementsMenu", ui, -2000).transform;
        // Lays the buttons out in rows of 9, 120 apart. Column i % 9 gives x = -480 + 120·column,
        // and row i / 9 gives y = 300 - 120·row. For example, index 10 is column 1, row 1, so it
        // lands at (-360, 180).
        var buttons = AchievementNames.Select((n, i) =>
        {
            // b is declared before it is assigned, so the click lambda captures the variable. By
            // the time anyone clicks, b already holds this same button.
            Button b = null;
            b = Btn(n, achievementsMenu, -480 + i % 9 * 120, 300 - i / 9 * 120, () => menu.AchievementDescription(b));
            b.image.sprite = Art("Locked");
            return b;
        }).ToArray();
        var achievementImage = Img("AchievementImage", achievementsMenu, 0, -200, 120, 120);
        achievementImage.sprite = Art("Transparent");
        var achievementText = Text("AchievementDescription", achievementsMenu, 0, -300);
        Btn("AchievementsBack", achievementsMenu, 0, -400, menu.Back);

        // Three text lines named Hint0 to Hint2, all placed at (1500, -450) on the canvas.
        var hints = new[] { "Smash ROCKS and TREES to gather", "Build CAMPFIRES to make the land safe", "Help the CAVEMEN and they will help you" }
            .Select((h, i) => Text("Hint" + i, ui, 1500, -450, h).rectTransform).ToList();

        var pointer = Obj("MousePointer");
        Renderer(pointer, 0.3f, 0.3f);
        Add<MousePointer>(pointer);
        Cam();
        var vCam = Add<CinemachineVirtualCamera>(Obj("CM vcam"), v => { v.Follow = player.transform; v.m_Lens.OrthographicSize = 5; });

        menu.vCam = vCam; menu.mousePointer = pointer; menu.player = player;
        // actors is set to 10, separate from the actorObjects list that comes from the prefabs.
        menu.actorObjects = p.menuActors; menu.actors = 10; menu.panel = panel.gameObject;
        menu.volumeSlider = volume; menu.wolrdSizeSlider = worldSize; menu.tutorialToggle = tutorial; menu.fullscreenToggle = fullscreen;
        menu.mainMenu = main.gameObject; menu.controlsMenu = controls.gameObject; menu.optionsMenu = options.gameObject; menu.achievementsMenu = achievementsMenu.gameObject;
        menu.firstButton = play; menu.continueButton = cont.gameObject;
        menu.achievementImage = achievementImage; menu.achievementDescription = achievementText;
        // Both arrays come from AchievementNames in the same order, so button i and sprite i
        // belong to the same achievement.
        menu.achievements = buttons; menu.achievementSprites = AchievementNames.Select(n => Art(n)).ToArray();
        menu.distance = 200; menu.speed = 1; menu.uiHints = hints;
    }
}

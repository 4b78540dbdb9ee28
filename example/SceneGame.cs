// Scene 2, the game: the controllers, the HUD and pause menu, the sky, the player, the camera with
// its parallax background, the rooster, the egg and its nest. Scene data only.
using System.Linq;
using Cinemachine;
using DigitalRuby.RainMaker;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void BuildGame()
    {
        // A fresh Prefabs is built for this scene; the game reads all its templates from this
        // instance.
        var p = new Prefabs();
        Add<Controllers>(Obj("Controllers"));
        var ui = Canvas();
        var cam = Cam();
        // The same land material is handed both to Terrain and to the TimeController below.
        var land = new PhysicsMaterial2D { name = "Land", friction = 0.4f, bounciness = 0.1f };
        // The Steam debug image is made inactive and given to the settings controller, whose
        // SaveQuit the pause menu also calls.
        var settings = Add<SettingsController>(Obj("SettingsController"), s => s.steamDebugImage = Add<RawImage>(UI("SteamDebug", ui, 0, 500, 100, 40, false).gameObject));

        // Every sound name the scripts play; music, fire and panting loop
        var loops = new[] { "Theme", "Danger", "Campfire", "Pant" };
        // The list holds 4 looping names, 19 single ones and 7 kinds times 4 numbers, 51 in all;
        // for example "Dino Hurt 3".
        var names = loops.Concat(new[] { "Death", "Chicken", "Chicken Happy", "Cludgel Hit", "Collect", "Drop", "Eat", "Hit Plant", "Hit Poo", "Hit Rock",
            "Hit Wood", "Hurt", "Kindle", "Pterodactyl", "RockDestroyed", "Run", "Throw", "Walk", "WoodDestroyed" })
            .Concat(from kind in new[] { "Dino Death ", "Dino Hurt ", "Dino Walk ", "Pet Death ", "Pet Eat ", "Pet Hurt ", "Pet Walk " }
                    from n in Enumerable.Range(1, 4) select kind + n);
        Add<AudioController>(Obj("AudioController"), a =>
        {
            a.defaultMixerGroup = new UnityEngine.Audio.AudioMixerGroup { name = "Master" };
            // Theme and Danger play at 0.5 and every other sound at 0.75. Looping clips last 120
            // seconds and the rest 1 second.
            a.sounds = names.Select(n => new Sound { name = n, loop = loops.Contains(n), volume = n == "Theme" || n == "Danger" ? 0.5f : 0.75f,
                clip = new AudioClip { name = n, length = loops.Contains(n) ? 120 : 1 } }).ToArray();
        });
        Add<InputController>(Obj("InputController"));
        Terrain(p, land);

        // The basket at the bottom of the view, where collected items fall
        var inventory = Obj("InventoryController", cam.transform, Layers.Inventory, 0, -3.5f);
        var basket = Obj("Basket", inventory.transform, Layers.Inventory);
        // The basket's polygon collider is added with no points set here.
        Add<PolygonCollider2D>(basket);
        Add<InventoryController>(inventory, i =>
        {
            i.inventory = basket; i.rockPrefab = p.inventoryRock; i.woodPrefab = p.inventoryWood; i.fruitPrefab = p.inventoryFruit;
            // These values limit how far the basket shifts and tilts: an offset of 0.5, an angle
            // of 10 and a rotation speed of 5.
            i.maxOffset = 0.5f; i.maxAngle = 10; i.maxRotationSpeed = 5; i.rotate = true;
        });

        // HUD, pause menu and achievement popup
        var uic = Add<UIController>(Obj("UIController"));
        var panel = Img("Panel", ui, 0, 0, 1920, 1080);
        panel.color = Color.black;
        var staminaBar = Sld("StaminaBar", ui, -650, 480);
        Add<Animator>(staminaBar.gameObject);
        var campfires = UI("Campfires", ui, 900, 480).transform;
        var pause = UI("Pause", ui, 0, 0, 1920, 1080, false).transform;
        // The continue button starts with no action; the player's TogglePause is attached once the
        // Player exists.
        var pauseContinue = Btn("PauseContinue", pause, 0, 60, null);
        var saveQuit = Btn("SaveQuit", pause, 0, -60, settings.SaveQuit);
        var popup = UI("Achievement", ui, 0, -380, 600, 120).gameObject;
        Add<Animator>(popup);
        var achievements = UI("Achievements", ui, 0, 0, 100, 100, false).gameObject;
        // The hidden achievements container gets one image per name in AchievementNames.
        foreach (var n in AchievementNames) Img(n, achievements.transform);
        var pointer = Obj("MousePointer");
        Renderer(pointer, 0.3f, 0.3f);
        Add<MousePointer>(pointer);
        uic.mousePointer = pointer; uic.panel = panel.gameObject; uic.pause = pause.gameObject; uic.continueButton = pauseContinue;
        uic.achievement = popup; uic.achievementsPrefab = achievements;
        uic.achievementImage = Img("AchievementImage", popup.transform, -220, 0, 100, 100);
        uic.achievementText = Text("AchievementText", popup.transform, 80);
        uic.record = Img("Record", ui, 0, 450);
        uic.actionTop = Img("ActionTop", ui, 0, 220, 80, 80, false);
        uic.actionBottom = Img("ActionBottom", ui, 0, -220, 80, 80, false);
        uic.pointerLeft = Img("PointerLeft", ui, -900, 0, 60, 60, false);
        uic.pointerRight = Img("PointerRight", ui, 900, 0, 60, 60, false);
        uic.campfireIcon = Img("CampfireIcon", campfires, 0, 0, 40, 40, false);
        uic.arnoldIcon = Img("ArnoldIcon", ui, -900, 400, 60, 60, false);
        uic.petIcon = Img("PetIcon", ui, -820, 400, 60, 60, false);
        uic.textReminder = Text("TextReminder", ui, 0, 330);
        uic.textTop = Text("TextTop", ui, 0, 400);
        uic.textBottom = Text("TextBottom", ui, 0, -400);
        uic.textDuration = 4; uic.textFadeDuration = 1;
        uic.progressBar = Sld("ProgressBar", ui, 0, -300, 0, 1, false, false);
        uic.progressHideTime = 1;
        uic.staminaImage = Img("StaminaImage", ui, -860, 480);
        uic.staminaImageSprites = new[] { Art("Tired"), Art("Weary"), Art("Fit") };
        uic.staminaBar = staminaBar;
        // This relies on the slider's first child being its fill image.
        uic.staminaFillImage = staminaBar.transform.GetChild(0).GetComponent<Image>();
        uic.imageBoulder = Art("Boulder"); uic.imageCampfire = Art("Campfire"); uic.imageRocks = Art("Rocks");
        uic.imageWoods = Art("Woods"); uic.imageFruit = Art("Fruit");
        uic.textQuit = Text("TextQuit", saveQuit.transform);

        // Sky: stars, clouds, the turning sun and moon, light and rain, all following the camera
        var time = Add<TimeController>(Obj("TimeController"));
        GameObject Sky(string name, float y)
        {
            var go = Obj(name, cam.transform, null, 0, y);
            // Sky layers draw at sorting order -20, behind the parallax images at -10.
            Renderer(go, 20, 6).sortingOrder = -20;
            return go;
        }
        // The sun is placed 9 above the SunMoon pivot and the moon 9 below it, so turning the
        // pivot swaps which one is up.
        var rotate = Obj("SunMoon", cam.transform, null, 0, -6);
        Add<DayNight>(rotate, d => { d.colorDay = new Color(0.6f, 0.8f, 1f); d.colorNight = new Color(0.05f, 0.05f, 0.2f); });
        Renderer(Obj("Sun", rotate.transform, null, 0, 9), 1.5f, 1.5f);
        Renderer(Obj("Moon", rotate.transform, null, 0, -9), 1.2f, 1.2f);
        time.starsObject = Sky("Stars", 2); time.cloudsObject0 = Sky("Clouds0", 3); time.cloudsObject1 = Sky("Clouds1", 3.5f); time.cloudsObject2 = Sky("Clouds2", 4);
        time.rotateObject = rotate;
        time.lightSource = Add<Light>(Obj("Light"), l => l.intensity = 1);
        time.rainMaker = Add<RainScript2D>(Obj("Rain", cam.transform, null, 0, 5));
        // A pterodactyl is due every 60 seconds, and rain has a chance of 0.25.
        time.rainChance = 0.25f; time.pterodactylPrefab = p.pterodactyl; time.pterodactylSpawnTime = 60; time.landMaterial = land;
        time.colorDay = new Color(0.6f, 0.8f, 1f); time.colorNight = new Color(0.05f, 0.05f, 0.2f); time.colorMorning = new Color(1f, 0.8f, 0.6f);
        time.colorEvening = new Color(1f, 0.5f, 0.3f); time.colorMidnight = new Color(0.2f, 0.2f, 0.5f);
        // A full day lasts 240 seconds.
        time.cameraTarget = cam; time.loopTime = 240;

        // Game flow, with the follow camera and the tutorial's temporary camera
        var gameObject = Obj("GameController");
        Add<Animator>(gameObject);
        var game = Add<GameController>(gameObject);
        // The follow camera has priority 10 and a lens size of 5; the temporary camera has 5 and
        // 4.
        var vCam = Add<CinemachineVirtualCamera>(Obj("CM vcam", gameObject.transform), v => { v.m_Lens.OrthographicSize = 5; v.Priority = 10; });
        uic.shaker = Add<CMCameraShaker>(vCam.gameObject);
        var vCamTmp = Add<CinemachineVirtualCamera>(Obj("CM vcam tmp", gameObject.transform), v => { v.m_Lens.OrthographicSize = 4; v.Priority = 5; });

        // The player, its detector and effects
        var player = Obj("Player", null, Layers.Player);
        player.tag = "Player";
        Renderer(player, 0.6f, 1.2f).sortingLayerName = "Player";
        // Continuous collision detection and a frozen rotation keep the player upright.
        Add<Rigidbody2D>(player, r => { r.freezeRotation = true; r.collisionDetectionMode = CollisionDetectionMode2D.Continuous; });
        Add<CapsuleCollider2D>(player, c => c.size = new Vector2(0.5f, 1.2f));
        // The player's clips send the player's events; the strike lands partway through the attack
        Add<Animator>(player, a => a.clips = new[] { new Animator.Clip("isWalking", 0.5f, 0, "WalkAnim"), new Animator.Clip("isRunning", 0.4f, 0, "RunAnim"),
            new Animator.Clip("isKindling", 0.5f, 0, "KindleAnim"), new Animator.Clip("doAttack", 0.5f, 0.2f), new Animator.Clip("doHurt", 0.3f),
            new Animator.Clip("doDeath", Animator.stateLength, last: true) });
        // The detector is a trigger circle of radius 1 on the Detector layer, and it follows the
        // player as a child.
        var detector = Obj("Detector", player.transform, Layers.Detector);
        Add<CircleCollider2D>(detector, c => { c.isTrigger = true; c.radius = 1; });
        Add<ParticleSystem>(detector);
        Add<Detector>(detector, d => { d.eggImage = Art("Egg"); d.restHealPerSecond = 10; });
        // Each of these effects is a child of the player that does not play on awake.
        ParticleSystem Fx(string name) => Add<ParticleSystem>(Obj(name, player.transform), f => f.playOnAwake = false);
        GameObject Child(GameObject template, float y, bool active)
        {
            // The copy keeps the template's name and is placed y above the player.
            var go = Object.Instantiate(template, player.transform);
            go.name = template.name; go.transform.localPosition = new Vector3(0, y, 0); go.SetActive(active);
            return go;
        }
        var useFood = Obj("UseFood", player.transform, null, 0, 1);
        Renderer(useFood, 0.5f, 0.5f);
        // The food image starts at a scale of 0.001 and inactive.
        useFood.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
        useFood.SetActive(false);
        Add<Player>(player, s =>
        {
            s.dustCloud = Child(p.dustCloud, -0.6f, true); s.bloodSplash = Child(p.bloodSplash, 0, false); s.useFood = useFood;
            s.gotRock = Fx("GotRock"); s.gotWood = Fx("GotWood"); s.gotFruit = Fx("GotFruit"); s.smell = Fx("Smell");
            s.boulderDamage = 5; s.boulderMagnitudeMin = 3; s.stamina = 100;
        });
        // This listener can be attached only here, after Player has been added to the player
        // object.
        pauseContinue.onClick.AddListener(player.GetComponent<Player>().TogglePause);

        // Parallax background: each layer tiles its first child
        var images = Obj("Parallax");
        Add<EndlessParallaxCamera>(cam.gameObject, e => { e.imagesContainer = images; e.offsetY = 3; });
        // A smaller distance marks a nearer layer: mountains 0.9, hills 0.7, forest 0.5.
        foreach (var (name, distance) in new[] { ("Mountains", 0.9f), ("Hills", 0.7f), ("Forest", 0.5f) })
        {
            var layer = Obj(name, images.transform);
            Renderer(Obj(name + " Image", layer.transform), 40, 10).sortingOrder = -10;
            // Each layer looks up the parallax camera component added to the camera above.
            Add<EndlessParallaxLayer>(layer, l => { l.endlessParallaxCamera = cam.GetComponent<EndlessParallaxCamera>(); l.distance = distance; });
        }

        // The rooster (the chicken tagged Boss: it loads a boulder and hunts), the egg and its nest
        GameObject Place(GameObject template, float x)
        {
            // Each copy is placed 20 above the origin at its x (rooster 0, egg 5, nest -5),
            // without rotation, and keeps its template's name.
            var go = Object.Instantiate(template, new Vector3(x, 20, 0), Quaternion.identity);
            go.name = template.name;
            return go;
        }
        var rooster = Place(p.rooster, 0);
        var egg = Place(p.egg, 5);
        var nest = Place(p.nest, -5);

        // Fireflies at night, waves far below, and the destroyer under the world
        var fireflies = Obj("Fireflies", cam.transform, null, 0, -2);
        Add<Fireflies>(fireflies, f => f.particles = Add<ParticleSystem>(fireflies));
        // The waves sit 14 below the origin and draw at sorting order 10, in front of the sky and
        // the parallax layers.
        Add<Waves>(Obj("Waves", null, Layers.Water, 0, -14), w => { w.heightScale = 1; w.detailScale = 4; w.speed = 1; w.material = new Material { name = "Water" }; w.sortingOrder = 10; });
        var destroyer = Obj("Destroyer", null, null, 0, -80);
        // The destroyer is a 4000 by 10 trigger placed 80 below the world.
        Add<BoxCollider2D>(destroyer, c => { c.isTrigger = true; c.size = new Vector2(4000, 10); });
        Add<Destroyer>(destroyer);

        // The follow camera tracks the player.
        vCam.Follow = player.transform;
        game.player = player; game.arnoldPrefab = p.arnold; game.pets = p.pets; game.chickenPrefab = p.chicken;
        game.rooster = rooster; game.mysteryEgg = egg; game.mysteryNest = nest;
        // The game starts with 3 cavemen and 4 enemies, and the first caveman and enemy are placed
        // 10 and 30 away.
        game.startCavemen = 3; game.startEnemies = 4; game.chickenSpawnMultiplier = 0.2f; game.initRandomSide = false;
        game.initCavemanOffset = 10; game.initEnemyOffset = 30; game.ovalPrefab = p.oval; game.campfireImage = Art("Campfire");
        game.vCam = vCam; game.vCamTmp = vCamTmp;
    }
}

// The templates (prefabs) that the scenes' public fields take, built from code with the components
// the scripts look up and plain inspector values. Placeholder art only. No game logic.
using System.Linq;
using NodeCanvas.StateMachines;
using UnityEngine;
using static Scenes;

public class Prefabs
{
    // Terrain and stations
    public GameObject poi, stick, grass, food, plant, wood, rock, fire, cave, lair, rest;
    // Characters and creatures
    public GameObject caveman, arnold, midBoss, endBoss, chicken, pterodactyl;
    public GameObject[] enemies, pets;
    // Things that are dropped, thrown or collected
    public GameObject poo, boulder, collectableRock, collectableWood, collectableFruit;
    public GameObject inventoryRock, inventoryWood, inventoryFruit, rockProjectile, torchProjectile;
    // Effects
    public GameObject dustCloud, leavesCloud, hitCloud, bloodSplash, smoke, explosion, oval;
    // Game scene objects made from a template once (GameController.rooster, mysteryEgg, mysteryNest)
    public GameObject rooster, egg, nest;
    // Menu actors (MenuController.actorObjects) and the credits' falling things (Endgame)
    public GameObject[] menuActors, creditsEnemies;
    public GameObject creditsCaveman, creditsArnold, creditsWood, creditsRock, creditsFood, creditsFruit;

    /// <summary>
    /// Building runs inside Simulation.Build with Make as the callback, so every public field is
    /// assigned only once Make has run; until then each field is null.
    /// </summary>
    public Prefabs() => Simulation.Build(Make);

    /// <summary>
    /// The order of steps matters because later templates copy earlier ones into their fields.
    /// collectableRock must exist before the boulder, campfire, rock and cave; the boulder before
    /// the chickens; poo before the pterodactyl; collectableFruit and collectableWood before the
    /// trees; the projectiles before the caveman; caveman and arnold before the cave; the enemies
    /// and both bosses before the lair.
    /// </summary>
    void Make()
    {
        // Effects
        dustCloud = Template(Fx("Dust Cloud")); leavesCloud = Template(Fx("Leaves Cloud")); hitCloud = Template(Fx("Hit Cloud"));
        bloodSplash = Template(Fx("Blood Splash")); smoke = Template(Fx("Smoke")); explosion = Template(Fx("Explosion"));
        oval = Template(Img("Oval", null, null, 3, 1));

        // Collectables, projectiles and the inventory's items
        collectableRock = Template(Shot("rock", Layers.Collectable, 100, 1));
        // The wood box collider has the same 0.5 by 0.2 size as its image and is not a trigger, so
        // the piece lies on the ground as a solid body.
        var cw = Item("wood", Layers.Collectable, 0.5f, 0.2f); Box(cw, 0.5f, 0.2f); collectableWood = Template(cw);
        collectableFruit = Fruit(false);
        rockProjectile = Template(Shot("rock", Layers.Projectile, 30, 1.5f));
        // The torch flies on the Campfire layer rather than the Projectile layer, and it carries a
        // Fire effect child placed 0.2 above its centre.
        var torch = Shot("torch", Layers.Campfire, 5, 2); Fx("Fire", torch.transform, 0, 0.2f); torchProjectile = Template(torch);
        inventoryRock = Template(Inv("Rock", 0.3f, 0.25f)); inventoryWood = Template(Inv("Wood", 0.6f, 0.2f));
        // Inventory fruit is built by hand with a 0.15 circle, while Inv gives rocks and wood a
        // horizontal capsule the size of their image.
        var inf = Item("Fruit", Layers.Inventory, 0.3f, 0.3f); Circle(inf, 0.15f); inventoryFruit = Template(inf);

        // Boulder, poo and the nest's egg
        var bo = Item("Boulder", Layers.Boulder, 0.9f, 0.9f, mass: 20); Circle(bo, 0.45f); Circle(bo, 0.7f, true); Add<AudioSource>(bo);
        Add<Boulder>(bo, b => b.collectablePrefab = collectableRock); boulder = Template(bo);
        var po = Item("Poo", Layers.Poo, 0.3f, 0.3f); Circle(po, 0.15f); Add<Animator>(po); Add<AudioSource>(po);
        // Ps places the explosion 0.5 above the poo with playOnAwake off, and hands back the
        // ParticleSystem itself rather than its GameObject.
        Add<Poo>(po, p => p.explosion = Ps("Explosion", po.transform)); poo = Template(po);
        // The egg shares the Boulder layer and carries the Boss tag, like the rooster and both
        // boss dinosaurs.
        var eg = Item("Egg", Layers.Boulder, 0.5f, 0.6f); eg.tag = "Boss"; Circle(eg, 0.28f); Add<Egg>(eg); egg = Template(eg);
        // The nest's box is a 1.5 by 1 trigger raised 0.5, so things pass through it instead of
        // resting on it.
        var ne = Img("Nest", null, Layers.Nest, 1.2f, 0.4f); Box(ne, 1.5f, 1, 0.5f, true); nest = Template(ne);

        // Terrain: points of interest and what grows on them
        var pg = Obj("POI", null, Layers.POI); Add<POI>(pg); Box(pg, 0.4f, 2, 0.5f, true); poi = Template(pg);
        stick = Template(Img("Stick", null, null, 0.2f, 0.6f));
        var gr = Img("Grass", null, null, 0.4f, 0.6f); Box(gr, 0.4f, 0.6f, 0, true);
        Add<Grass>(gr, g => { g.grass = Art("Grass", 0.4f, 0.6f); g.flower1 = Art("Flower 1", 0.4f, 0.7f); g.flower2 = Art("Flower 2", 0.4f, 0.7f);
            // The images array holds grass twice, and the three chances 0.8, 0.1 and 0.1 add up to
            // 1.
            g.images = new[] { g.grass, g.flower1, g.flower2, g.grass }; g.chanceGrass = 0.8f; g.chanceFower1 = 0.1f; g.chanceFower2 = 0.1f; });
        grass = Template(gr);
        food = Food(false); rock = Rock(false); wood = Tree(false);
        // The plant is on the Enemy layer with a Static body, so it is struck like an enemy but
        // never moves.
        var pl = Img("Plant", null, Layers.Enemy, 1, 1); pl.tag = "Plant"; Body(pl, RigidbodyType2D.Static); Box(pl, 0.6f, 1); Add<Animator>(pl); Add<AudioSource>(pl);
        Add<Plant>(pl, p => { p.explosion = Fx("Explosion", pl.transform, on: false); p.fire = Fx("Fire", pl.transform, on: false); p.strengthAttack = 10; p.boulderMagnitudeMin = 2; });
        plant = Template(pl);
        var cf = Img("Campfire", null, Layers.Campfire, 1, 1); Body(cf, RigidbodyType2D.Static); Box(cf, 0.8f, 1); Add<AudioSource>(cf);
        // The flames container gets an orange point light and is handed to the Campfire as
        // fireObjectsContainer.
        var flames = Fx("Fire Objects", cf.transform); Add<Light>(flames, l => { l.type = LightType.Point; l.color = new Color(1, 0.6f, 0.2f); });
        Add<Campfire>(cf, c => { c.collectablePrefab = collectableRock; c.fireObjectsContainer = flames; }); fire = Template(cf);

        // Creatures
        caveman = Caveman(false); arnold = Arnold(false);
        // Each tuple is name, size, walk, run, stamina, strength and trigger distance, in rising
        // difficulty; the Trike has a run speed of 0.
        var dinos = new (string name, float size, float walk, float run, float stamina, float strength, float trigger)[] {
            ("Compy", 0.4f, 1.5f, 4, 10, 5, 5), ("Raptor", 0.6f, 1.5f, 4.5f, 25, 10, 6), ("Trike", 0.8f, 1, 0, 60, 20, 4), ("Rex", 1, 1.2f, 3.5f, 100, 30, 7) };
        // Each dinosaur gets sound i + 1, so Compy plays sound 1 and Rex sound 4. The credits list
        // calls Dino again, so its copies are separate objects with credits set.
        enemies = dinos.Select((d, i) => Template(Dino(d, i + 1, false))).ToArray();
        creditsEnemies = dinos.Select((d, i) => Template(Dino(d, i + 1, true))).ToArray();
        // Dino hands back the object without making it a template. That lets the mid boss take its
        // music trigger first and become a template only afterwards; it uses sound 3, and the end
        // boss uses sound 4.
        var mb = Dino(("Mid Boss", 1, 1.5f, 3, 300, 40, 6), 3, false, true); mb.GetComponent<Dinosaur>().musicTrigger = Music(mb.transform); midBoss = Template(mb);
        endBoss = Template(Dino(("End Boss", 1, 2, 4, 500, 50, 7), 4, false, true));
        // Arguments are stage, width, height, stamina, strength and grow. Only the last stage
        // passes grow 0, which turns on multipleHit.
        pets = new[] { Pet(0, 0.5f, 0.4f, 30, 0, 2), Pet(1, 0.8f, 0.6f, 60, 5, 3), Pet(2, 1.2f, 0.9f, 120, 10, 4), Pet(3, 1.6f, 1.2f, 250, 20, 0) };
        chicken = Chicken("Chicken", false); rooster = Chicken("Rooster", true);
        // Gravity scale 0 keeps the pterodactyl in the air, and it sits on the Neutral layer.
        var pt = Img("Pterodactyl", null, Layers.Neutral, 2, 1); Body(pt, gravity: 0); Add<Animator>(pt); Add<AudioSource>(pt);
        Add<Pterodactyl>(pt, p => { p.pooPrefab = poo; p.chancePoo = 0.3f; p.speed = 6; p.screamTime = 5; p.screamTimeOffset = 1; }); pterodactyl = Template(pt);

        // Stations: cave (with its wake-and-shake door), lair (pointer, music trigger), rest
        var cv = Img("Cave", null, null, 3, 2.5f); Body(cv, gravity: 0);
        // The WnS child sits 0.6 above the cave's centre and starts inactive.
        var wns = Img("WnS", cv.transform, null, 0.8f, 1.2f, 0, 0.6f, false); Add<Animator>(wns); Add<AudioSource>(wns);
        Add<Cave>(cv, c => { c.wns = wns; c.cavemanPrefab = caveman; c.arnoldPrefab = arnold; c.collectableRockPrefab = collectableRock; c.collectableWoodPrefab = collectableWood; });
        cave = Template(cv);
        var lr = Img("Lair", null, null, 3, 2); Body(lr, gravity: 0); Add<Animator>(lr);
        // The pointer is placed 2.5 above the lair and starts hidden. The lair also gets its own
        // music trigger, which starts inactive.
        Add<Lair>(lr, l => { l.pointer = Img("Pointer", lr.transform, null, 0.5f, 0.5f, 0, 2.5f, false); l.musicTrigger = Music(lr.transform); l.midBossPrefab = midBoss;
            l.endBossPrefab = endBoss; l.enemies = enemies; l.timeRespawn = 240; l.timeRespawnMin = 60; l.timeReductionPerCicle = 0.1f; });
        lair = Template(lr);
        // The rest area is only a 3 by 2 trigger raised 1, with no body.
        var rs = Img("Rest", null, Layers.Rest, 3, 2); Box(rs, 3, 2, 1, true); rest = Template(rs);

        // Menu actors and credits variants
        menuActors = new[] { ("Caveman", 0.6f, 1f), ("Dinosaur", 1.5f, 1.2f), ("Chicken", 0.5f, 0.5f) }.Select(a => Actor(a.Item1, a.Item2, a.Item3)).ToArray();
        creditsCaveman = Caveman(true); creditsArnold = Arnold(true);
        creditsWood = Tree(true); creditsRock = Rock(true); creditsFood = Food(true); creditsFruit = Fruit(true);
    }

    GameObject Caveman(bool credits)
    {
        // Only Caveman and Arnold pass extra animator layers to Creature; here the one extra layer
        // is "Torch".
        var go = Creature("Caveman", Layers.NPC, 0.6f, 1, 1, 0.6f, "Torch"); var t = go.transform;
        Add<Caveman>(go, c =>
        {
            (c.dustCloud, c.bloodSplash, c.gotRock, c.gotWood, c.smell, c.askFruitImage) = Kit(t);
            c.smoke = Fx("Smoke", t, 0.3f, 0.4f, false); c.friendshipImage = Img("Friendship", t, null, 0.3f, 0.3f, 0, 1.3f);
            c.askRocksImage = Img("Ask Rocks", t, null, 0.4f, 0.4f, 0, 0.9f, false); c.askWoodImage = Img("Ask Wood", t, null, 0.4f, 0.4f, 0, 0.9f, false);
            c.walkSpeed = 1.5f; c.runSpeed = 3.5f; c.staminaMax = 100; c.staminaRun = 20; c.staminaPick = 50; c.staminaAskFruit = 30; c.staminaRunDecrease = 2;
            c.staminaFoodMultiplier = 10; c.staminaEgg = 50; c.moveMin = 3; c.moveMax = 10; c.pauseMin = 1; c.pauseMax = 3; c.stareDistance = 2;
            c.playerMinDistance = 3; c.playerMaxDistance = 15; c.rocksStartMin = 2; c.rocksStartMax = 6; c.woodsStartMin = 0; c.woodsStartMax = 3;
            c.rocksMin = 3; c.woodsMin = 1; c.kindleTime = 2; c.chanceWalk = 0.7f; c.chanceRun = 0.3f; c.triggerDistance = 6;
            c.rockProjectilePrefab = rockProjectile; c.rockProjectileDistance = 6; c.rockProjectileOffset = 1; c.rockProjectileTime = 0.8f;
            c.torchProjectilePrefab = torchProjectile; c.torchProjectileDistance = 6; c.torchProjectileOffset = 1; c.torchProjectileTime = 0.8f;
            c.boulderDamage = 10; c.boulderMagnitudeMin = 5; c.rockProjectileDamage = 2; c.rockProjectileMagnitudeMin = 6;
            c.friendshipTarget = 50; c.friendshipDecrease = 0.5f; c.friendshipRocks = 10; c.friendshipWoods = 10; c.friendshipFruit = 20; c.credits = credits;
        });
        return Template(go);
    }

    GameObject Arnold(bool credits)
    {
        // Arnold's component is Sturdy, with two extra animator layers, and the object carries the
        // Hero tag.
        var go = Creature("Arnold", Layers.NPC, 0.7f, 1.1f, 1, 0.6f, "Zenlenor", "Trump"); go.tag = "Hero"; var t = go.transform;
        Add<Sturdy>(go, s =>
        {
            (s.dustCloud, s.bloodSplash, s.gotRock, s.gotWood, s.smell, s.askFruitImage) = Kit(t);
            s.walkSpeed = 1.5f; s.runSpeed = 3.8f; s.staminaMax = 200; s.staminaRun = 20; s.staminaPick = 100; s.staminaAskFruit = 50; s.staminaRunDecrease = 1;
            s.staminaFoodMultiplier = 10; s.kindleTime = 3; s.maxDistance = 6; s.triggerDistance = 3; s.pauseMin = 0.5f; s.pauseMax = 2;
            s.boulderDamage = 10; s.boulderMagnitudeMin = 5; s.rockProjectileDamage = 2; s.rockProjectileMagnitudeMin = 6;
            // The three chances 0.6, 0.2 and 0.2 add up to 1.
            s.chanceArnold = 0.6f; s.chanceZenlenor = 0.2f; s.chanceTrump = 0.2f; s.credits = credits;
        });
        return Template(go);
    }

    // Dinosaurs: enemies by difficulty (their index is their DinoType), and the two bosses
    static GameObject Dino((string name, float size, float walk, float run, float stamina, float strength, float trigger) s, int sound, bool credits, bool boss = false)
    {
        // Bosses get a 3.5 by 3 body of mass 150 and a 1.2 second attack, against 2.5 by 2, mass
        // 60 and 0.8 for common dinosaurs.
        var go = Creature(s.name, Layers.Enemy, boss ? 3.5f : 2.5f, boss ? 3 : 2, boss ? 150 : 60, boss ? 1.2f : 0.8f); var t = go.transform;
        if (boss) go.tag = "Boss";
        Add<Dinosaur>(go, d =>
        {
            d.size = s.size; d.walkSpeed = s.walk; d.runSpeed = s.run; d.stamina = s.stamina; d.strengthAttack = s.strength; d.triggerDistance = s.trigger;
            d.sound = sound; d.credits = credits; d.attackRange = boss ? 2 : 1.5f; d.moveMin = 5; d.moveMax = 15; d.pauseMin = 1; d.pauseMax = 3;
            // scareTime is 0 for bosses and 5 for the others.
            d.projectileDamage = 1; d.boulderDamage = 3; d.boulderMagnitudeMin = 2; d.cavemanDamage = 5; d.fireDamage = 10; d.heroDamage = 10; d.scareTime = boss ? 0 : 5;
            d.dustCloud = Fx("Dust Cloud", t, 0, -0.9f); d.hitCloud = Fx("Hit Cloud", t, on: false); d.fire = Fx("Fire", t, on: false);
        });
        // The object is not passed through Template here; callers do that, after any additions of
        // their own.
        return go;
    }

    // Pet stages: the first escapes (no attack), the last hits all around and grows no more
    static GameObject Pet(int stage, float w, float h, float stamina, float strength, int grow)
    {
        // Names run from "Pet 1" to "Pet 4", and mass grows by 5 per stage: stage 3 gives 1 + 15 =
        // 16.
        var go = Creature("Pet " + (stage + 1), Layers.Pet, w, h, 1 + stage * 5, 0.6f); var t = go.transform;
        Add<Pet>(go, p =>
        {
            // The dust cloud sits at the feet (-h / 2) and the ask-fruit image sits h above the
            // centre.
            p.dustCloud = Fx("Dust Cloud", t, 0, -h / 2); p.bloodSplash = Fx("Blood Splash", t, on: false); p.askFruitImage = Img("Ask Fruit", t, null, 0.4f, 0.4f, 0, h, false);
            // staminaAskFruit is a quarter of the maximum: 250 gives 62.5 for the last stage.
            p.sound = stage + 1; p.multipleHit = grow == 0; p.staminaMax = stamina; p.staminaAskFruit = stamina / 4; p.walkSpeed = 1.5f; p.runSpeed = 4.5f;
            p.moveMin = 2; p.moveMax = 5; p.pauseMin = 1; p.pauseMax = 3; p.strengthAttack = strength; p.playerMinDistance = 2; p.playerMaxDistance = 6;
            // attackDistance grows by 0.3 per stage, from 1 at stage 0 to 1.9 at stage 3.
            p.triggerDistance = 4; p.attackDistance = 1 + stage * 0.3f; p.boulderDamage = 2; p.boulderMagnitudeMin = 5; p.foodGrow = grow; p.askTime = 90;
        });
        return Template(go);
    }

    // Chickens; the rooster is the one tagged Boss (it loads the boulder)
    GameObject Chicken(string name, bool boss)
    {
        var go = Creature(name, Layers.Neutral, 0.5f, 0.5f, 1, 0.6f); var t = go.transform;
        // The Boss tag is the only thing that sets the rooster apart from a common chicken.
        if (boss) go.tag = "Boss";
        Add<Pterochicken>(go, c =>
        {
            // The fake boulder is hidden 0.5 below the chicken, and the real boulder template is
            // passed in as boulderPrefab.
            c.friendship = Img("Friendship", t, null, 0.3f, 0.3f, 0, 0.6f, false); c.boulderFake = Img("Boulder Fake", t, null, 0.6f, 0.6f, 0, -0.5f, false);
            c.boulderPrefab = boulder; c.walkSpeed = 1; c.runSpeed = 3; c.flySpeed = 4; c.pauseMin = 1; c.pauseMax = 4; c.walkMin = 1; c.walkMax = 4;
            c.chanceEat = 0.5f; c.chanceWalk = 0.5f; c.chanceLoad = 0.5f; c.triggerDistance = 2; c.jumpForce = 300;
        });
        return Template(go);
    }

    GameObject Rock(bool credits)
    {
        var go = Img("Rock", null, Layers.Rock, 1, 0.8f); var t = go.transform;
        Add<Rock>(go, r => { r.images = new[] { Art("Rock 1", 0.6f, 0.4f), Art("Rock 2", 0.8f, 0.6f), Art("Rock 3", 1.1f, 0.8f), Art("Rock 4", 1.4f, 1) };
            r.dustCloud = Fx("Dust Cloud", t, 0, 0.2f); r.collectablePrefab = collectableRock; r.boulderPrefab = boulder; r.credits = credits; });
        // Outside the credits the rock's box is a trigger. The credits rock gets a solid box and a
        // dynamic body, so it can drop and land on the end scene's floor.
        Box(go, 1, 0.8f, 0.4f, !credits); if (credits) Body(go);
        return Template(go);
    }

    // Trees grow through their images; Wood.Size adds the collider
    GameObject Tree(bool credits)
    {
        var go = Img("Wood", null, Layers.Wood, 1, 1); var t = go.transform;
        Add<Wood>(go, w => { w.images = new[] { Art("Bush", 1, 1), Art("Sapling", 1.5f, 2), Art("Tree", 2, 3.5f), Art("Big Tree", 3, 5) };
            w.dustCloud = Fx("Dust Cloud", t, 0, 0.2f); w.leavesCloud = Fx("Leaves Cloud", t, 0, 1.5f); w.fruitPrefab = collectableFruit; w.collectablePrefab = collectableWood; w.credits = credits; });
        // Only the credits tree gets a body; no collider is added here.
        if (credits) Body(go);
        return Template(go);
    }

    static GameObject Food(bool credits)
    {
        var go = Img("Food", null, Layers.Food, 0.6f, 0.4f);
        Add<Food>(go, f => f.images = new[] { Art("Berries", 0.4f, 0.3f), Art("Mushrooms", 0.5f, 0.4f), Art("Roots", 0.6f, 0.4f) });
        // Food follows the rock's pattern: a trigger box in play, and a solid box with a dynamic
        // body in the credits.
        Box(go, 0.6f, 0.4f, 0.2f, !credits); if (credits) Body(go);
        return Template(go);
    }

    // Fruit hangs still on its tree until it drops; the credits' one is not collected
    static GameObject Fruit(bool credits)
    {
        // In play the fruit is a Kinematic Collectable; the credits fruit is a Dynamic body on the
        // Neutral layer.
        var go = Item("fruit", credits ? Layers.Neutral : Layers.Collectable, 0.3f, 0.3f, credits ? RigidbodyType2D.Dynamic : RigidbodyType2D.Kinematic);
        Circle(go, 0.15f); Add<Fruit>(go, f => f.credits = credits);
        return Template(go);
    }

    static GameObject Actor(string name, float w, float h)
    {
        // The actor's own SpriteRenderer is added bare, and its images come from the two children
        // made below.
        var go = Obj(name + " Actor"); Add<SpriteRenderer>(go);
        // The rest image is 60% of the base height and starts inactive.
        Add<Neutral>(go, n => { n.baseImage = Img("Base", go.transform, null, w, h); n.restImage = Img("Rest", go.transform, null, w, h * 0.6f, 0, 0, false); n.restChance = 0.3f; });
        return Template(go);
    }

    // Small helpers
    static GameObject Template(GameObject go) => Simulation.Template(go);

    static GameObject Img(string name, Transform parent = null, string layer = null, float w = 1, float h = 1, float x = 0, float y = 0, bool on = true)
    {
        // Obj places the object, Scenes.Renderer sizes a renderer to w by h, and the object is
        // then left active or inactive according to on.
        var go = Obj(name, parent, layer, x, y); Scenes.Renderer(go, w, h); go.SetActive(on); return go;
    }

    static GameObject Fx(string name, Transform parent = null, float x = 0, float y = 0, bool on = true, bool play = true)
    {
        // play sets the particle system's playOnAwake, and on sets whether the object starts
        // active.
        var go = Obj(name, parent, null, x, y); Add<ParticleSystem>(go, p => p.playOnAwake = play); go.SetActive(on); return go;
    }

    static ParticleSystem Ps(string name, Transform parent) => Fx(name, parent, 0, 0.5f, play: false).GetComponent<ParticleSystem>();

    /// <summary>
    /// The six parts come in a fixed order: dust cloud, blood splash, got rock, got wood, smell and
    /// ask-fruit image. Only the dust cloud starts active and playing; the three Ps effects do not
    /// play on awake.
    /// </summary>
    static (GameObject, GameObject, ParticleSystem, ParticleSystem, ParticleSystem, GameObject) Kit(Transform t) =>
        (Fx("Dust Cloud", t, 0, -0.45f), Fx("Blood Splash", t, on: false), Ps("Got Rock", t), Ps("Got Wood", t), Ps("Smell", t), Img("Ask Fruit", t, null, 0.4f, 0.4f, 0, 0.9f, false));

    /// <summary>
    /// With the defaults this gives a Dynamic body of mass 1 and gravity scale 1.
    /// </summary>
    static Rigidbody2D Body(GameObject go, RigidbodyType2D type = RigidbodyType2D.Dynamic, float mass = 1, float gravity = 1) =>
        Add<Rigidbody2D>(go, b => { b.bodyType = type; b.mass = mass; b.gravityScale = gravity; });

    /// <summary>
    /// y moves the box up or down from the centre; there is no sideways offset.
    /// </summary>
    static BoxCollider2D Box(GameObject go, float w, float h, float y = 0, bool trigger = false) =>
        Add<BoxCollider2D>(go, c => { c.size = new Vector2(w, h); c.offset = new Vector2(0, y); c.isTrigger = trigger; });

    static CircleCollider2D Circle(GameObject go, float r, bool trigger = false) => Add<CircleCollider2D>(go, c => { c.radius = r; c.isTrigger = trigger; });

    static GameObject Item(string name, string layer, float w, float h, RigidbodyType2D type = RigidbodyType2D.Dynamic, float mass = 1)
    {
        // Every Item gets a Dynamic body unless a type is given, but no collider; callers add one.
        var go = Img(name, null, layer, w, h); Body(go, type, mass); return go;
    }

    static GameObject Inv(string name, float w, float h)
    {
        var go = Item(name, Layers.Inventory, w, h);
        // The capsule matches the image's size and lies horizontally.
        Add<CapsuleCollider2D>(go, c => { c.size = new Vector2(w, h); c.direction = CapsuleDirection2D.Horizontal; });
        return go;
    }

    static GameObject Shot(string name, string layer, float remove, float harmless)
    {
        // Every shot is a 0.3 by 0.25 image with a solid 0.12 circle.
        var go = Item(name, layer, 0.3f, 0.25f); Circle(go, 0.12f);
        Add<Projectile>(go, p => { p.timeRemove = remove; p.timeHarmless = harmless; });
        return go;
    }

    // Music switches to danger near the boss; off until the game turns it on
    static GameObject Music(Transform parent)
    {
        // The 40 by 20 trigger box is centred on its parent; the object is left inactive at the
        // end of the method.
        var go = Obj("Music Trigger", parent); Box(go, 40, 20, 0, true);
        Add<MusicTrigger>(go, m => { m.musicOut = "Theme"; m.musicIn = "Danger"; }); go.SetActive(false);
        return go;
    }

    // Characters: upright body, capsule, animator with the layers the scripts ask for and the clips'
    // lengths (a short hurt; the strike's event halfway through the attack), audio, state machine
    static GameObject Creature(string name, string layer, float w, float h, float mass, float attack, params string[] animatorLayers)
    {
        var go = Img(name, null, layer, w, h);
        // Rotation is frozen both through constraints and through freezeRotation.
        Add<Rigidbody2D>(go, b => { b.mass = mass; b.constraints = RigidbodyConstraints2D.FreezeRotation; b.freezeRotation = true; });
        // The capsule is 60% of the image width and lies horizontal only when w > h. For a 2.5 by
        // 2 dinosaur that means a horizontal capsule of 1.5 by 2; for the caveman, 0.6 by 1, a
        // vertical one of 0.36 by 1.
        Add<CapsuleCollider2D>(go, c => { c.size = new Vector2(w * 0.6f, h); c.direction = w > h ? CapsuleDirection2D.Horizontal : CapsuleDirection2D.Vertical; });
        // "Base Layer" always comes first, followed by any extra layers. The attack clip lasts
        // attack seconds with its event at half that: 0.4 for a common dinosaur and 0.6 for a
        // boss.
        Add<Animator>(go, a => { a.layers = new[] { "Base Layer" }.Concat(animatorLayers).ToArray(); a.clips = new[] { new Animator.Clip("doAttack", attack, attack / 2), new Animator.Clip("doHurt", 0.3f) }; });
        Add<AudioSource>(go, a => a.playOnAwake = false);
        Add<FSMOwner>(go);
        return go;
    }
}

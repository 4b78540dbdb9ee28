// Scene 3, the end: the statistics screens, with credits copies of the templates dropping from
// above onto a floor, then the credits. Scene data only.
using UnityEngine;

public static partial class Scenes
{
    public static void BuildEnd()
    {
        // Prefabs is built again for this scene, and only its credits variants are used here.
        var p = new Prefabs();
        var cam = Cam();
        cam.backgroundColor = new Color(0.6f, 0.8f, 1f);
        var ui = Canvas();
        // The floor is a solid 20 by 1 box on the Land layer at y -4.5, where the dropped credits
        // copies land.
        var floor = Obj("Floor", null, Layers.Land, 0, -4.5f);
        Renderer(floor, 20, 1);
        Add<BoxCollider2D>(floor, c => c.size = new Vector2(20, 1));
        var credits = UI("Credits", ui, 0, 0, 1920, 1080, false);
        Text("CreditsText", credits, 0, 0, "A game about a tribe, its fires and its friends. Thanks for playing! (ESC to the menu)");
        var stats = Text("Stats", ui, 0, 200);
        var go = Obj("Endgame");
        // The credits theme loops at half volume.
        Add<AudioSource>(go, a => { a.clip = new AudioClip { name = "Credits Theme", length = 120 }; a.loop = true; a.volume = 0.5f; });
        Add<Endgame>(go, e =>
        {
            // The stats text gets its own Animator, and Endgame receives both the text and its
            // animator.
            e.credits = credits.gameObject; e.statsText = stats; e.statsAnimator = Add<Animator>(stats.gameObject);
            e.caveman = p.creditsCaveman; e.arnold = p.creditsArnold; e.wood = p.creditsWood; e.stone = p.creditsRock;
            // The credits copies of the templates, not the game's own, are what Endgame drops.
            e.food = p.creditsFood; e.fruit = p.creditsFruit; e.enemies = p.creditsEnemies;
        });
    }
}

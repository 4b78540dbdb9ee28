/// <summary>
/// Holds layer names as string constants, so code can name a layer by field instead of by literal
/// text. Each value is the exact layer name, so IgnoreRaycast holds "Ignore Raycast" with a space
/// that its field name lacks. The first five are Unity's built-in layers; the rest name game
/// elements, from food and projectiles to nests.
/// </summary>
public static class Layers {
    // Main layers
    public const string Default = "Default";
    public const string TransparentFX = "TransparentFX";
    public const string IgnoreRaycast = "Ignore Raycast";
    public const string Water = "Water";
    public const string UI = "UI";  
    public const string Land = "Land";

    // Elements
    public const string POI = "POI";
    public const string Food = "Food";
    public const string Wood = "Wood";
    public const string Rock = "Rock";
    public const string Collectable = "Collectable";
    public const string Player = "Player";
    public const string NPC = "NPC";
    public const string Enemy = "Enemy";
    public const string Boulder = "Boulder";
    public const string Detector = "Detector";
    public const string Campfire = "Campfire";
    public const string Inventory = "Inventory";
    public const string Neutral = "Neutral";
    public const string Pet = "Pet";
    public const string Projectile = "Projectile";
    public const string Poo = "Poo";
    public const string Rest = "Rest";
    public const string Nest = "Nest";
}

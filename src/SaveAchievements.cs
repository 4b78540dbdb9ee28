/*
 * Records which achievements are unlocked, one bool each, all false in a new struct. Wood's
 * harvest step reads a tree flag with the tree count, and on first reaching its threshold sets the
 * flag and passes the matching AchievementCodes value to StoreAchievements.
 */
using UnityEngine;

[System.Serializable]
public struct SaveAchievements {
    // Indices as SettingsController.SteamAchievement maps them
    public enum AchievementCodes { destroy10trees = 6, destroy30trees = 7, destroy75trees = 8 }

   // Story achievements
    public bool collect20wood;
    public bool collect50wood;
    public bool collect150wood;
    public bool collect20stones;
    public bool collect50stones;
    public bool collect150stones;
    /// <summary>
    /// Set true once SaveStats.trees reaches 10; being true skips that check, so it is stored once.
    /// </summary>
    public bool destroy10trees;
    public bool destroy30trees;
    public bool destroy75trees;
    public bool destroy10rocks;
    public bool destroy30rocks;
    public bool destroy75rocks;
    public bool collect5fruits;
    public bool collect15fruits;
    public bool collect40fruits;
    public bool use5fruits;
    public bool use10fruits;
    public bool use25fruits;
    public bool kill10plants;
    public bool kill20plants;
    public bool kill50plants;
    public bool kill10enemies;
    public bool kill20enemies;
    public bool kill50enemies;
    public bool eat10food;
    public bool eat20food;
    public bool eat50food;
    public bool build3campfires;
    public bool build5campfires;
    public bool build20campfires;
    // Extra achievements
    public bool findPet;
    public bool growPet;
    public bool maxPet;
    public bool findAlpha;
    public bool step25poo;
    public bool martyr;
}

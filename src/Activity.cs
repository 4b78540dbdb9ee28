// Enum for NPC activities
public enum Activity
{
    // Specific states for the cavemen
    Nothing,
    /// <summary>
    /// Each value after Nothing names the kind of object a caveman is busy with.
    /// </summary>
    Boulder,
    Campfire,
    Fruit,
    Rock,
    Wood
}

// Enum with the possible POI types
public enum PoiType
{
    /// <summary>
    /// Undefined is the value the tree passes when it looks for the nearest POI of any type.
    /// </summary>
    Undefined,
    Empty,
    Plant,
    Food,
    Wood,
    Rock,
    Cave,
    Lair,
    Rest,
    Campfire
}

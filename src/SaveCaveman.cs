/*
 * Holds a caveman's stamina, friendship, rock, wood and torch counts, and X/Y position.
 */
using UnityEngine;

[System.Serializable]
public struct SaveCaveman {
    public float stamina;
    public float friendship;
    public int rocks;
    public int woods;
    public int torches;
    public float positionX;
    public float positionY;
}

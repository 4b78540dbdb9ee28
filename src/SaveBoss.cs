/*
 * Holds a boss's final flag, lair, stamina and X/Y position.
 */
using UnityEngine;

[System.Serializable]
public struct SaveBoss {
    public bool final;
    public int lair;
    public float stamina;
    public float positionX;
    public float positionY;
}

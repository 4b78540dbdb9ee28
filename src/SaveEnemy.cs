/*
 * Holds an enemy's type as an int, its stamina and X/Y position.
 */
using UnityEngine;

[System.Serializable]
public struct SaveEnemy {
    public int type;
    public float stamina;
    public float positionX;
    public float positionY;
}

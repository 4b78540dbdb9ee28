/*
 * Holds one POI's index, clean flag and type as an int.
 */
using UnityEngine;

[System.Serializable]
public struct SavePOI {
    public int index;
    public bool clean;
    public int type;
}

/*
 * Counters for a run kept in a serializable struct. Wood's harvest step adds one to trees for each
 * felled tree larger than size one, then checks it against 10, 30 and 75 for the tree
 * achievements. Totals sit beside killed, destroyed or given counts.
 */
using UnityEngine;

[System.Serializable]
public struct SaveStats {
    public float time;
    public int cavemenTotal;
    public int cavemenKilled;
    public int arnoldsTotal;
    public int arnoldsKilled;
    public int petsTotal;
    public int petsKilled;
    public int campfiresTotal;
    public int campfiresDestroyed;
    public int rocksCollected;
    public int rocksGiven;
    public int woodsCollected;
    public int woodsGiven;
    public int fruitsCollected;
    public int fruitsGiven;
    public int enemiesKilled;
    public int plantsKilled;
    public int trees;
    public int stones;
    public int boulders;
    public int food;
    public int poo;
    public bool playerSurvived;
    public bool arnoldSurvived;
    public bool petSurvived;
}

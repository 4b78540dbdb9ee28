/*
 * Serializable data for one saved game: world state, resource counts, stamina and positions of the
 * player, arnold and the pet, and lists of saved pois, cavemen, enemies and bosses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveGame
{
    public int slices;
    public float seed;
    public Boolean night;
    public float rain;

    public int rocks;
    public int woods;
    public int fruits;

    public float playerStamina;
    public float playerPositionX;
    public float playerPositionY;
    public float arnoldStamina;
    public float arnoldPositionX;
    public float arnoldPositionY;
    public int petSize;
    public float petStamina;
    public float petPositionX;
    public float petPositionY;
    
    public List<SavePOI> pois;
    public List<SaveCaveman> cavemen;
    public List<SaveEnemy> enemies;
    public List<SaveBoss> bosses;
}

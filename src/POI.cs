/*
 * Plain per-point data that the player reads on entering its trigger.
 */
using UnityEngine;

public class POI : MonoBehaviour
{
    public int index;
    public bool clean;
    public PoiType type;
    public GameObject element;
    public POI safe;
    public float perlin;
}

/*
 * Builds a side-scrolling 2D world from Perlin noise and manages the points of interest (POIs)
 * laid along its surface. Init reads the world size and seed from settings or a save. Generate
 * then builds each 10-unit slice as three meshes plus a polygon collider and drops a POI on every
 * flat segment. After that, stations and resources are spawned, or saved objects are restored, on
 * those POIs. The children of the "POIs" object are the shared state: every lookup scans them in
 * child order, which is their index order, and the campfire methods keep each POI's safe field
 * pointing at a campfire that covers it. Init must run before the other public methods, because it
 * creates the containers they iterate.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the inspector tuning and the runtime POI registry. chanceEmpty, chancePlant, chanceWood
/// and chanceRock are relative weights that get summed, so they need not add up to 1.
/// </summary>
public class TerrainController : Controller
{
    /// <summary>
    /// Layer given to the terrain root, both barriers and every slice.
    /// </summary>
    [Range(0, 32)]
    public int layer = 8;
    public GameObject stickPrefab;
    public bool randomizeTerrain = true;
    public Material backgroundMaterial;
    public Material grassMaterial;
    public Material dirtMaterial;
    public PhysicsMaterial2D landMaterial;
    public bool perlinSpawnPrefabs = true;
    public GameObject grassPrefab;
    public GameObject poiPrefab;
    public GameObject plantPrefab;
    public GameObject foodPrefab;
    public GameObject woodPrefab;
    public GameObject rockPrefab;
    public GameObject firePrefab;
    public GameObject cavePrefab;
    public GameObject lairPrefab;
    public GameObject restPrefab;
    public int yStart = -3;
    /// <summary>
    /// Number of 10-unit slices. Init overwrites it from the settings world size, or from a save
    /// when one exists.
    /// </summary>
    [Range(1, 4096)]
    public int slices = 50;
    /// <summary>
    /// Noise output is multiplied by this, so a row's surface height varies over up to heightScale
    /// units.
    /// </summary>
    [Range(0.1f, 20f)]
    public float heightScale = 6f;
    /// <summary>
    /// World x is divided by this before sampling, so larger values give wider, gentler hills.
    /// </summary>
    [Range(0.1f, 20f)]
    public float detailScale = 12f;
    /// <summary>
    /// Added to world x before sampling, which shifts which stretch of the noise the terrain shows.
    /// </summary>
    [Range(-65536f, 65536f)]
    public float offset = 4096f;
    /// <summary>
    /// The dirt mesh sits grassAmount minus 0.02 below the grass mesh, which sets how thick the
    /// visible grass strip is.
    /// </summary>
    [Range(0f, 1f)]
    public float grassAmount = 0.2f;

    /// <summary>
    /// Largest height change between two neighbouring surface vertices that still gets a POI.
    /// Steeper segments get grass tufts instead.
    /// </summary>
    [Range(0.1f, 0.5f)]
    public float spawnYDiff = 0.15f;
    /// <summary>
    /// Probability that a roll landing in the plant share gives food rather than a plant.
    /// </summary>
    [Range(0f, 1f)]
    public float chancePlantFood = 0.8f;

    /// <summary>
    /// One draw over the four summed weights picks empty, plant, wood or rock. With the defaults
    /// the sum is 1.8, so empty gets 0.4 / 1.8, about 22%.
    /// </summary>
    [Range(0f, 1f)]
    public float chanceEmpty = 0.4f;
    /// <summary>
    /// Weights for cave, lair and rest. They are used only for stations that are neither the first,
    /// the middle nor the last.
    /// </summary>
    [Range(0f, 1f)]
    public float chanceCave = 0.15f;
    [Range(0f, 1f)]
    public float chanceLair = 0.15f;
    [Range(0f, 1f)]
    public float chanceRest = 0.15f;
    [Range(0f, 1f)]
    public float chancePlant = 0.2f;
    [Range(0f, 1f)]
    public float chanceWood = 0.5f;
    [Range(0f, 1f)]
    public float chanceRock = 0.7f;

    /// <summary>
    /// Half-width, in world units, of the stretch of POIs a campfire marks as safe.
    /// </summary>
    [Range(0.1f, 100f)]
    public float campfireSafeSide = 25;

    /// <summary>
    /// A station needs this many POIs on each side in an unbroken run. With 3, that is seven
    /// consecutive POIs one unit apart.
    /// </summary>
    [Range(1, 10)]
    public int stationSideLength = 3;

    // Terrain offset after planes are created
    float yTop = -65536f;
    /// <summary>
    /// yTop starts very low and yBottom very high, so Generate's first vertex replaces both. Until
    /// Generate runs they keep these starting values.
    /// </summary>
    float yBottom = 65536f;

    /// <summary>
    /// The collider top, and so every POI, lies this far below the grass surface.
    /// </summary>
    public float grassColliderOffset = 0.15f;

    /// <summary>
    /// Number of POIs created so far. It is also the index given to the next one.
    /// </summary>
    public int poisCount = 0;
    public float xLeft;
    public float xRight;    
    /// <summary>
    /// topPoi and btmPoi are the highest and lowest POIs left of the first station's x. perlinMin
    /// and perlinMax are the POIs with the extreme raw noise values.
    /// </summary>
    public POI topPoi, btmPoi, perlinMin, perlinMax;
    private GameObject terrain;
    public GameObject pois;
    private GameObject objects, campfires;
    /// <summary>
    /// POIs chosen as station sites, in the order Generate found them, which is ascending index.
    /// </summary>
    public List<POI> stations = new List<POI>();
    /// <summary>
    /// Queue of sites marked by CampfireAsk, oldest first. Campfire removes an entry once it is
    /// built.
    /// </summary>
    public List<POI> campfireBuildLocations = new List<POI>();
    PolygonCollider2D cameraConfiner;    
    public float seed;
    int xStart;
    SaveGame gameStatus;
    /// <summary>
    /// Incremented for each tree and used as its sorting order, so every new tree draws in front of
    /// earlier ones.
    /// </summary>
    public int treeCounter;

    public override void Init() {
        // Without a settings controller, the inspector values of slices and seed are used.
        if(Controllers.settingsController != null) {
            slices = Controllers.settingsController.worldSize;
            if(Controllers.settingsController.HasStatus()) {
                // Load saved variables
                gameStatus = Controllers.settingsController.LoadStatus();
                // With the same slices and seed, Generate lays the same POIs with the same
                // indices, which RestorePrefabs depends on when it matches saved entries by index.
                slices = gameStatus.slices;
                seed = gameStatus.seed;
            }
        }
        // Each slice is 10 units wide, so the world is centred on x = 0; with 50 slices it runs
        // from -250 to 250.
        xLeft = -slices * 10 / 2;
        xRight = slices * 10 / 2;
        // The pois, objects and campfires containers group spawned objects under this root. The
        // child order of pois is what every lookup iterates.
        terrain = new GameObject("Generated Terrain") { layer = layer };
        pois = new GameObject("POIs");
        pois.transform.parent = terrain.transform;
        objects = new GameObject("Objects");
        objects.transform.parent = terrain.transform;
        campfires = new GameObject("Campfires");
        campfires.transform.parent = terrain.transform;
        // Built before Generate, so yTop and yBottom still hold their starting values and the
        // centre y works out to 0. The 100-unit-tall box sits half a unit past the right edge.
        GameObject rightBarrier = new GameObject("Right barrier") {
            layer = layer,
            transform = {
                parent = terrain.transform,
                position = new Vector3(xRight + 0.5f, (yTop + yBottom)/2, 0),
                localScale = new Vector3(1,100,1)
            }
        };
        rightBarrier.AddComponent<BoxCollider2D>();
        // A fresh game with randomizeTerrain draws a new seed. A loaded game keeps the saved seed,
        // and otherwise the inspector seed is used.
        if(gameStatus == null && randomizeTerrain) {
            seed = Random.Range(-65536f, 65536f);
        }

        // Centre x of slice 0. With 50 slices xStart is -245, so slice i is centred at i*10 - 245,
        // and slice 0's local -5..5 span covers -250..-240.
        xStart = (1-slices)*5;

        // Must come before the loops below, because it fills pois, stations, yTop and yBottom.
        Generate();

        // The limits start outside any value they will meet, so the first POI replaces each of
        // them.
        float lowestY = 65536;
        float highestY = -65536;
        float perlinMinT = 2f;
        float perlinMaxT = -2f;
        foreach(Transform poi in pois.transform) {
            POI thisPOI = poi.GetComponent<POI>();
            // Noise is sampled again per POI, along its index scaled to 0..2*detailScale, with the
            // seed as the second coordinate. Neighbouring POIs therefore get similar values, which
            // SpawnPrefabs turns into patches of the same resource.
            thisPOI.perlin = Mathf.PerlinNoise(thisPOI.index/(float)poisCount * detailScale * 2, seed);

            //Calculate perlin min max
            if(thisPOI.perlin < perlinMinT) {
                perlinMin = thisPOI;
                perlinMinT = thisPOI.perlin;
            }
            if(thisPOI.perlin > perlinMaxT) {
                perlinMax = thisPOI;
                perlinMaxT = thisPOI.perlin;
            }

            //Calculate top and bottom POIs
            if(poi.position.y > highestY && poi.transform.position.x < stations[0].transform.position.x) {
                topPoi = thisPOI;
                highestY = poi.position.y;
            }
            if(poi.position.y < lowestY && poi.transform.position.x < stations[0].transform.position.x) {
                btmPoi = thisPOI;
                lowestY = poi.position.y;
            }
        }
        foreach(Transform _poi in pois.transform) {
            POI thisPOI = _poi.GetComponent<POI>();
            // Rescales each value so perlinMin maps to 0 and perlinMax to 1. For example, raw 0.3,
            // 0.5 and 0.7 become 0, 0.5 and 1.
            thisPOI.perlin = (thisPOI.perlin - perlinMinT)/(perlinMaxT-perlinMinT);
        }
        // Unlike the right barrier, this one is made after Generate, so its centre y is the
        // midpoint of the real yTop and yBottom.
        var leftBarrier = new GameObject("Left barrier") {
            layer = layer,
            transform = {
                parent = terrain.transform,
                position = new Vector3(xLeft - 0.5f, (yTop + yBottom)/2,0),
                localScale = new Vector3(1,100,1)
            }
        };
        leftBarrier.AddComponent<BoxCollider2D>();

        // A new game places stations first, so their neighbours are already marked clean when
        // SpawnPrefabs skips clean POIs. A loaded game rebuilds each POI from its saved type
        // instead.
        if(gameStatus == null) {
            SpawnStations();
            SpawnPrefabs();
        } else {
            RestorePrefabs();
        }
        // The camera confiner is a rectangle spanning the generated terrain's lowest dirt and
        // highest background vertex, at yStart as the terrain's pieces are.
        cameraConfiner = GetComponent<PolygonCollider2D>();
        cameraConfiner.points = new Vector2[] {
            new Vector2(xLeft, yTop + yStart),
            new Vector2(xRight, yTop + yStart),
            new Vector2(xRight, yBottom + yStart),
            new Vector2(xLeft, yBottom + yStart)
        };
    }

    /// <summary>
    /// Linear scan over the POI children. Returns null when no POI has index i, for example i = -1
    /// or i &gt;= poisCount.
    /// </summary>
    public POI PoiAtIndex(int i) {
        foreach(Transform poi in pois.transform) {
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(thisPOI.index == i) {
                return thisPOI;
            }
        }       

        return null;
    }

    /// <summary>
    /// Returns the POI nearest targetX, optionally limited to one type (Undefined accepts any). The
    /// starting best distance is the world width, so for a target inside the world any POI beats
    /// it. Because the test is strict, a tie keeps the earlier, lower-index POI. Returns null when
    /// no POI matches.
    /// </summary>
    public POI PoiCloseToX(float targetX, PoiType type = PoiType.Undefined) {
        POI bestPoi = null;
        float diffPivot = xRight - xLeft;

        foreach(Transform poi in pois.transform) {
            float diff = Mathf.Abs(poi.transform.position.x - targetX);
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(diff < diffPivot) {
                if(type == PoiType.Undefined || type == thisPOI.type) {
                    bestPoi = thisPOI;
                    diffPivot = diff;
                }
            }
        }

        return bestPoi;
    }

    /// <summary>
    /// Same nearest search, limited to POIs a campfire covers (safe is set).
    /// </summary>
    public POI PoiSafeCloseToX(float targetX, PoiType type = PoiType.Undefined) {
        POI bestPoi = null;
        float diffPivot = xRight - xLeft;

        foreach(Transform poi in pois.transform) {
            float diff = Mathf.Abs(poi.transform.position.x - targetX);
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(diff < diffPivot) {
                if(type == PoiType.Undefined || type == thisPOI.type) {
                    if(thisPOI.safe != null) {
                        bestPoi = thisPOI;
                        diffPivot = diff;
                    }
                }
            }
        }

        return bestPoi;
    }

    /// <summary>
    /// Same nearest search, limited to POIs no campfire covers.
    /// </summary>
    public POI PoiUnsafeCloseToX(float targetX, PoiType type = PoiType.Undefined) {
        POI bestPoi = null;
        float diffPivot = xRight - xLeft;

        foreach(Transform poi in pois.transform) {
            float diff = Mathf.Abs(poi.transform.position.x - targetX);
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(diff < diffPivot) {
                if(type == PoiType.Undefined || type == thisPOI.type) {
                    if(thisPOI.safe == null) {
                        bestPoi = thisPOI;
                        diffPivot = diff;
                    }
                }
            }
        }

        return bestPoi;
    }

    // Clean POIs from index set, leaving an empty isle between resources
    public void CleanFromIndex(int i, int size = 1) {        
        // Clears and marks clean the indices i to i+size-1. Clean POIs are skipped by SpawnPrefabs
        // and GrowResources, and DeployResources avoids them. Indices with no POI are simply not
        // matched.
        foreach(Transform poi in pois.transform) {
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(thisPOI.index >= i && thisPOI.index < i + size) {
                ClearAtPOI(thisPOI);
                thisPOI.clean = true;
            }
        }       
    }

    // Clears resources at poi, cleans isle
    public int ClearAtPOI(POI poi) {
        // Earn resource at POI
        int val = 0;
        // A null or already empty POI returns 0 and is left unchanged. Food, wood and rock return
        // their element's value; every other type returns 0 but is still cleared below.
        if(poi != null && poi.type != PoiType.Empty) {
            switch(poi.type) {
                case PoiType.Food:
                    val = poi.element.GetComponent<Food>().value;
                    break;
                case PoiType.Wood:
                    val = poi.element.GetComponent<Wood>().value;
                    break;
                case PoiType.Rock:
                    val = poi.element.GetComponent<Rock>().value;
                    break;
                case PoiType.Campfire:
                    //Recalculate safe
                    foreach(Transform _poi in pois.transform) {
                        POI thisPOI = _poi.gameObject.GetComponent<POI>();
                        thisPOI.safe = null;
                    }

                    foreach(Transform _poi in pois.transform) {
                        POI thisPOI = _poi.gameObject.GetComponent<POI>();
                        if(thisPOI != poi && thisPOI.type == PoiType.Campfire) {
                            CampfireSafe(thisPOI);
                        }
                    }
                    break;
            }
            // Whatever the type, the element's object is destroyed and the POI is reset to Empty.
            if(poi.element != null) {
                Destroy(poi.element.gameObject);
            }
            poi.element = null;
            poi.type = PoiType.Empty;
        }

        return val;
    }

    // Grows resources on every poi, except for skip1 and skip2
    public void GrowResources(POI skip1 = null, POI skip2 = null) {
        foreach(Transform poi in pois.transform) {
            POI thisPOI = poi.gameObject.GetComponent<POI>();
            if(!thisPOI.clean && (skip1 == null || thisPOI != skip1) && (skip2 == null || thisPOI != skip2)) { //Guarantee that this POI won't start with any resource
                // Only empty POIs without an element can sprout, so a pending campfire stick
                // blocks one. The POI must also be neither the first nor the last index, which
                // guarantees both neighbours exist, and neither neighbour may be a campfire.
                if(thisPOI.type == PoiType.Empty && thisPOI.element == null && thisPOI.index > 0 && thisPOI.index < poisCount - 1 && PoiAtIndex(thisPOI.index - 1).type != PoiType.Campfire && PoiAtIndex(thisPOI.index + 1).type != PoiType.Campfire) {

                    float chanceSum = chanceEmpty + chancePlant + chanceWood + chanceRock;

                    // With the defaults (sum 1.8), a rand of 0.5 falls in the plant share
                    // (0.4..0.6) and 1.0 falls in wood (0.6..1.1). A rand of 1.5 falls in the rock
                    // share, which grows nothing here.
                    float rand = Random.Range(0, chanceSum);

                    // The empty share leaves the POI empty, and food and plants appear only
                    // outside campfire cover.
                    if(rand > chanceEmpty && rand <= chanceEmpty + chancePlant && thisPOI.safe == null) {
                        if(Random.value < chancePlantFood) {
                            thisPOI.element = Instantiate(foodPrefab, poi.position, Quaternion.identity, objects.transform);
                            thisPOI.type = PoiType.Food;
                        } else {
                            thisPOI.element = Instantiate(plantPrefab, new Vector2(poi.position.x, poi.position.y + 0.5f), Quaternion.identity, objects.transform);
                            thisPOI.type = PoiType.Plant;
                            thisPOI.element.GetComponent<Plant>().location = thisPOI;
                        }
                    } else if(rand > chanceEmpty + chancePlant && rand <= chanceEmpty + chancePlant + chanceWood) {
                        thisPOI.element = Instantiate(woodPrefab, poi.position, Quaternion.identity, objects.transform);
                        // A new tree starts at size 1, and the Grow call below reaches it in this
                        // same pass.
                        thisPOI.element.GetComponent<Wood>().Size(1);
                        thisPOI.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
                        thisPOI.type = PoiType.Wood;
                    }
                }
            }
            // Runs for every Wood POI, including clean and skipped ones, so each call of this
            // method is one growth step for all trees.
            if(thisPOI.type == PoiType.Wood) {
                thisPOI.element.GetComponent<Wood>().Grow();
            }
        }
    }

    /// <summary>
    /// Reserves an empty site by giving it a stick marker as its element (created at the scene
    /// root) and queueing it. Its type stays Empty, but the element keeps GrowResources off it. A
    /// POI already holding anything is ignored.
    /// </summary>
    public void CampfireAsk(POI poi) {
        if(poi.type == PoiType.Empty && poi.element == null) {
            poi.element = Instantiate(stickPrefab, poi.transform.position, Quaternion.identity);
            campfireBuildLocations.Add(poi);
        }
    }

    /// <summary>
    /// Peeks at the oldest queued site without removing it. Campfire removes it once built.
    /// </summary>
    public POI CampfireNext() {
        if(campfireBuildLocations.Count > 0) {
            return campfireBuildLocations[0];
        } else {
            return null;
        }
    }

    public bool Campfire(POI poi) {
        // Collects nothing on an empty site, but turns any resource on the POI into Empty, so the
        // build branch below runs for it.
        ClearAtPOI(poi);

        // Build campfire
        if(poi.type == PoiType.Empty) {
            // On a queued site this element is the stick placed by CampfireAsk.
            if(poi.element != null) {
                Destroy(poi.element);
            }
            // Finds the POI's queue position by index. The POI must be queued: if none matches, i
            // ends equal to Count and RemoveAt throws.
            int i = 0;
            for(; i < campfireBuildLocations.Count; i++) {
                if(campfireBuildLocations[i].index == poi.index) {
                    break;
                }
            }
            campfireBuildLocations.RemoveAt(i);
            // The fire sits half a unit above the POI under the campfires container, and gets a
            // back reference to its POI.
            poi.element = Instantiate(firePrefab, new Vector2(poi.transform.position.x, poi.transform.position.y + 0.5f), Quaternion.identity, campfires.transform);
            poi.type = PoiType.Campfire;
            poi.element.GetComponent<Campfire>().poi = poi;

            CampfireSafe(poi);
            return true;
        } else {
            Debug.Log("Can't build campfire because POI not EMPTY " + poi);
            return false;
        }
    }

    /// <summary>
    /// Shows or hides each campfire's fire objects. The campfires themselves stay, and so does
    /// their cover.
    /// </summary>
    public void CampfiresBurning(bool burn = true) {
        foreach(Transform _poi in pois.transform) {
            POI thisPOI = _poi.gameObject.GetComponent<POI>();
            if(thisPOI.type == PoiType.Campfire) {
                thisPOI.element.GetComponent<Campfire>().fireObjectsContainer.SetActive(burn);                
            }
        }
    }

    /// <summary>
    /// Halves the distance until an existing, non-clean POI is found on each side; a side that
    /// finds none before distance reaches 0 falls back to the centre POI.
    /// </summary>
    public void DeployResources(POI center, int distance = 5, bool randomSides = true) {
        // distance is shared by both searches, so the second side starts where the first stopped.
        // With the default 5, the first tries center+5 and distance becomes 2; if that POI exists
        // and is not clean, the second tries center-2, then center-1. If the first side uses up
        // distance, the second tests center itself. Only a null result falls back to center; a
        // clean POI found on the last try is kept.
        POI poi1, poi2;
        do {
            poi1 = PoiAtIndex(center.index + distance);
            distance = distance / 2;
        } while((poi1 == null || poi1.clean) && distance > 0);
        if(poi1 == null) {
            poi1 = center;
        }
        // Whatever stood on the chosen POI is destroyed, and its type is overwritten below.
        if(poi1.element != null) {
            Destroy(poi1.element);
        }

        do {     //Prevent Null poi or clean
            poi2 = PoiAtIndex(center.index - distance);
            distance = distance / 2;
        } while((poi2 == null || poi2.clean) && distance > 0);
        if(poi2 == null) {
            poi2 = center;
        }
        if(poi2.element != null) {
            Destroy(poi2.element);
        }

        Wood wood;
        // With randomSides, a coin flip may put the full-size tree on the lower-index side.
        // Otherwise the tree always goes to the higher-index side and the rock to the lower.
        if(randomSides && Random.value < 0.5f) {
            poi2.element = Instantiate(woodPrefab, poi2.transform.position, Quaternion.identity, objects.transform);
            poi2.type = PoiType.Wood;
            wood = poi2.element.GetComponent<Wood>();
            wood.Size(wood.MaxSize());
            poi2.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
            poi1.element = Instantiate(rockPrefab, poi1.transform.position, Quaternion.identity, objects.transform);
            poi1.type = PoiType.Rock;
        } else {
            poi1.element = Instantiate(woodPrefab, poi1.transform.position, Quaternion.identity, objects.transform);
            poi1.type = PoiType.Wood;
            wood = poi1.element.GetComponent<Wood>();
            wood.Size(wood.MaxSize());
            poi1.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
            poi2.element = Instantiate(rockPrefab, poi2.transform.position, Quaternion.identity, objects.transform);
            poi2.type = PoiType.Rock;
        }
    }

    /// <summary>
    /// Rebuilds all campfire cover: every safe link is cleared, then each campfire reapplies its
    /// range. Where ranges overlap, the later campfire in child order keeps the link.
    /// </summary>
    public void SetSafe() {
        foreach(Transform _poi in pois.transform) {
            POI thisPOI = _poi.gameObject.GetComponent<POI>();
            thisPOI.safe = null;
        }

        foreach(Transform _poi in pois.transform) {
            POI thisPOI = _poi.gameObject.GetComponent<POI>();
            if(thisPOI.type == PoiType.Campfire) {
                CampfireSafe(thisPOI);
            }
        }
    }

    /// <summary>
    /// Covers every POI whose x lies between the POIs nearest x - campfireSafeSide and x +
    /// campfireSafeSide. If a nearest POI lies outside that range, the POI one index over is taken
    /// instead: index - 1 for the start, index + 1 for the end. For example, a fire at x 10 with
    /// side 25 covers the POIs between the ones chosen around -15 and 35.
    /// </summary>
    void CampfireSafe(POI poi) {
        POI start = PoiCloseToX(poi.transform.position.x - campfireSafeSide);
        if(start.transform.position.x < poi.transform.position.x - campfireSafeSide) {
            start = PoiAtIndex(start.index - 1);
        }
        POI end = PoiCloseToX(poi.transform.position.x + campfireSafeSide);
        if(end.transform.position.x > poi.transform.position.x + campfireSafeSide) {
            end = PoiAtIndex(end.index + 1);
        }

        foreach(Transform _poi in pois.transform) {
            POI thisPOI = _poi.gameObject.GetComponent<POI>();
            if(thisPOI.transform.position.x >= start.transform.position.x && thisPOI.transform.position.x <= end.transform.position.x) {
                thisPOI.safe = poi;
            }
        }
    }

    void Generate() {
        // count is the width of a station run in POIs. distance is the lowest poisCount at which
        // the next station test may run, which keeps stations from overlapping.
        int count = stationSideLength * 2;
        int distance = count;
        // Slices are built from the highest i, the rightmost, down to 0.
        for(int i = slices - 1; i >= 0; i--) {
            GameObject newSlice = new GameObject("Slice " + (i + 1));
            newSlice.transform.parent = terrain.transform;
            newSlice.layer = layer;

            #region Plane Creation
            // All three planes sit at the slice position. Grass and background use sorting order 8
            // and dirt uses 9, so dirt draws over the grass.
            var grass = CreatePlane("Grass Plane", newSlice.transform, grassMaterial, 8);
            var grassMesh = grass.GetComponent<MeshFilter>().mesh;
            grass.transform.position = new Vector3(i * 10 + xStart, yStart, 0);
            var dirt = CreatePlane("Dirt Plane", newSlice.transform, dirtMaterial, 9);
            var dirtMesh = dirt.GetComponent<MeshFilter>().mesh;
            dirt.transform.position = new Vector3(i * 10 + xStart, yStart, 0);
            var back = CreatePlane("Background Plane", newSlice.transform, backgroundMaterial, 8);
            var backMesh = back.GetComponent<MeshFilter>().mesh;
            back.transform.position = new Vector3(i * 10 + xStart, yStart, 0);
            var grassVertices = grassMesh.vertices;
            var dirtVertices = dirtMesh.vertices;
            var backVertices = backMesh.vertices;
            int k = 0;
            // The plane primitive has 11 x 11 vertices one unit apart, and k walks them row by
            // row. After the -90 degree rotation a vertex's local z is its height. Height is noise
            // of world x plus offset, scaled by heightScale; the second coordinate is constant for
            // a given seed. Row l is lowered by l, so the mesh hangs as a band below its first
            // row.
            for(int l = 0; l <= 10; l++) {
                for(int j = 0; j <= 10; j++) {
                    // Generate Mesh Vertices //
                    grassVertices[k].z = Mathf.PerlinNoise((grassVertices[k].x + grass.transform.position.x + offset) / detailScale, (grassVertices[k].y + grass.transform.position.y + seed) / detailScale) * heightScale - l;
                    // Dirt follows the grass shape but lower, and the background sits 10 units
                    // above the surface.
                    dirtVertices[k].z = grassVertices[k].z - grassAmount + 0.02f;
                    backVertices[k].z = grassVertices[k].z + 10;
                    // Tracks the highest background vertex and the lowest dirt vertex across all
                    // slices, for the left barrier and the camera confiner.
                    if(yTop < backVertices[k].z) {
                        yTop = backVertices[k].z;
                    }
                    if(yBottom > dirtVertices[k].z) {
                        yBottom = dirtVertices[k].z;
                    }
                    k++;
                }
            }
            MeshVertices(grassMesh, grassVertices);
            MeshVertices(dirtMesh, dirtVertices);
            MeshVertices(backMesh, backVertices);
            #endregion

            // Generate terrain heights
            Vector2[] heights = new Vector2[22];
            // heights is the collider outline: 11 top points, then the same x positions 1 unit
            // lower in reverse order, which closes the 22-point polygon.
            Vector2 lastH = Vector2.zero;
            Vector2 lastHH = Vector2.zero;
            k = 0;
            for(int j = 0; j < 11; j++) {
                // Top points are in world coordinates and lie grassColliderOffset below the grass
                // surface.
                lastH = new Vector2(grassVertices[j].x + i * 10 + xStart, grassVertices[j].z + yStart - grassColliderOffset);
                heights[k] = lastH;
                // Skipped for the first vertex of each slice, where no previous point exists yet.
                if(lastHH != Vector2.zero) {
                    // A segment whose ends differ by at most spawnYDiff becomes a POI at its
                    // midpoint.
                    if(Mathf.Abs(lastHH.y-lastH.y) <= spawnYDiff) {
                        var poi = Instantiate(poiPrefab, new Vector3((lastHH.x + lastH.x) / 2, (lastHH.y + lastH.y) / 2, 0), Quaternion.identity, pois.transform);
                        poi.name = "POI " + poisCount;

                        POI poiComp = poi.GetComponent<POI>();
                        poiComp.index = poisCount;
                        poiComp.clean = false;

                        //STATIONS
                        if(poisCount >= distance && PoiAtIndex(poisCount - count).transform.position.x == poiComp.transform.position.x + count) {
                            stations.Add(PoiAtIndex(poisCount - stationSideLength));
                            distance = poisCount + stationSideLength + 1 + stationSideLength;
                        }

                        // Incremented only after the station test, which therefore sees the new
                        // POI's own index as poisCount.
                        poisCount++;
                    } else {
                        // Generate random grass
                        if(Random.value < 0.5f) {
                            Instantiate(grassPrefab, new Vector3((lastHH.x + lastH.x) / 2 + Random.Range(-0.05f, 0.05f), (lastHH.y + lastH.y) / 2 + 0.3f, 0), Quaternion.identity, objects.transform);
                        }
                        else {
                            Instantiate(grassPrefab, new Vector3((lastHH.x + lastH.x) / 2 - 0.25f + Random.Range(-0.05f, 0.05f), (lastHH.y + lastH.y) / 2 + 0.3f, 0), Quaternion.identity, objects.transform);
                            Instantiate(grassPrefab, new Vector3((lastHH.x + lastH.x) / 2 + 0.25f + Random.Range(-0.05f, 0.05f), (lastHH.y + lastH.y) / 2 + 0.3f, 0), Quaternion.identity, objects.transform);
                        }                        
                    }
                }
                lastHH = lastH;
                k++;
            }
            // Bottom edge of the collider, one unit below the grass vertices and walked back from
            // right to left.
            for(int j = 10; j >= 0; j--) {
                heights[k] = new Vector2(grassVertices[j].x + i * 10 + xStart, grassVertices[j].z + yStart - 1);
                k++;
            }

            // Create collider
            var poly = newSlice.gameObject.AddComponent<PolygonCollider2D>();
            poly.points = heights;

            // Attach Rigidbody2D and Collider2D
            var body = newSlice.gameObject.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Static;
            body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            if(landMaterial != null){
                body.sharedMaterial = landMaterial;
            }
        }
    }

    // Create Stations and clean around them
    void SpawnStations() {
        // j walks through stations in order while the POIs are scanned by ascending index, so each
        // station is matched once. l is the middle station. With 5 stations: 0 is a lair, 1 and 3
        // are weighted random picks, 2 is a lair and 4 is a rest. With 2 stations both become
        // lairs, because the last one is also the middle.
        int j = 0;
        int l = stations.Count / 2;

        foreach(Transform poi in pois.transform) {
            var POI = poi.gameObject.GetComponent<POI>();
            if(j == l && POI.index == stations[j].index) {
                POI.type = PoiType.Lair;
                POI.clean = true;
                POI.element = Instantiate(lairPrefab, poi.position, Quaternion.identity, objects.transform);
                POI.element.GetComponent<Lair>().location = POI;
                j++;
            } else if(j < stations.Count && POI.index == stations[j].index) {// Cave, lair or rest

                if(j == 0) {
                    POI.type = PoiType.Lair;
                    POI.clean = true;
                    POI.element = Instantiate(lairPrefab, poi.position, Quaternion.identity, objects.transform);
                    POI.element.GetComponent<Lair>().location = POI;
                    j++;
                } else if(j == stations.Count - 1) {
                    POI.type = PoiType.Rest;
                    POI.clean = true;
                    POI.element = Instantiate(restPrefab, poi.position, Quaternion.identity, objects.transform);
                    j++;
                    // Rest and random stations clear and clean both neighbours, so nothing spawns
                    // beside them. Lairs from the first and middle branches do not do this.
                    CleanFromIndex(POI.index + 1);
                    CleanFromIndex(POI.index - 1);
                } else {
                    // With the default weights of 0.15 each, cave, lair and rest are equally
                    // likely.
                    float rand = Random.Range(0,chanceCave + chanceLair + chanceRest);
                    if(rand < chanceCave) {
                        // Spawn cave
                        POI.type = PoiType.Cave;
                        POI.clean = true;
                        POI.element = Instantiate(cavePrefab, poi.transform.position, Quaternion.identity, objects.transform);
                        POI.element.GetComponent<Cave>().location = POI;
                    } else if(rand < chanceCave + chanceLair) {
                        // Spawn Lair
                        POI.type = PoiType.Lair;
                        POI.clean = true;
                        POI.element = Instantiate(lairPrefab, poi.position, Quaternion.identity, objects.transform);
                        POI.element.GetComponent<Lair>().location = POI;
                    } else {
                        // Spawn Rest
                        POI.type = PoiType.Rest;
                        POI.clean = true;
                        POI.element = Instantiate(restPrefab, poi.position, Quaternion.identity, objects.transform);
                    }

                    j++;
                    CleanFromIndex(POI.index + 1);
                    CleanFromIndex(POI.index - 1);

                }
            }
        }
    }

    // Create prefabs
    void SpawnPrefabs() {
        // Walks stations from the last entry backward and takes the first one whose x is at least
        // xLeft + 25, then adds 5. For example, with xLeft -250 and a last station at -240, -235
        // is below -220, so the walk moves on to the previous station.
        float barrier;
        int i = stations.Count;
        do {
            i--;
            barrier = stations[i].transform.position.x + 5;
        } while(barrier < (xLeft+30));

        foreach(Transform poi in pois.transform) {
            var POI = poi.gameObject.GetComponent<POI>();

            if(!POI.clean) {
                float chanceSum = chanceEmpty + chancePlant + chanceWood + chanceRock;
                // The normalised perlin is compared with cumulative shares. The defaults give
                // empty below 0.222, food or plant below 0.333, wood below 0.611 and rock below 1.
                // The POI whose value is exactly 1 matches no branch and is left untouched.
                if(perlinSpawnPrefabs) {
                    if(POI.perlin < chanceEmpty / chanceSum) { // Leave empty
                        POI.element = null;
                        POI.type = PoiType.Empty;
                    } else if(POI.perlin < (chanceEmpty + chancePlant) / chanceSum) { // Spawn food or plant
                        // In the perlin branch, a food-or-plant POI left of barrier always gets
                        // food.
                        if(Random.value < chancePlantFood || POI.transform.position.x < barrier) {
                            POI.element = Instantiate(foodPrefab, poi.position, Quaternion.identity, objects.transform);
                            POI.type = PoiType.Food;
                        } else {
                            POI.element = Instantiate(plantPrefab, new Vector2(poi.position.x, poi.position.y + 0.5f), Quaternion.identity, objects.transform);
                            POI.type = PoiType.Plant;
                            POI.element.GetComponent<Plant>().location = POI;
                        }
                    } else if(POI.perlin < (chanceEmpty + chancePlant + chanceWood) / chanceSum) {
                        POI.element = Instantiate(woodPrefab, poi.position, Quaternion.identity, objects.transform);
                        POI.type = PoiType.Wood;
                        var wood = POI.element.GetComponent<Wood>();
                        // Integer Random.Range excludes its upper bound, so size runs from 1 to
                        // MaxSize. Only full-size trees may get fruit, at even odds.
                        int size = Random.Range(1, wood.MaxSize() + 1);
                        wood.Size(size);
                        POI.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
                        if(size == wood.MaxSize() && Random.value < 0.5f) {
                            wood.DeployFruit();
                        }
                    } else if(POI.perlin < (chanceEmpty + chancePlant + chanceWood + chanceRock) / chanceSum) {
                        POI.element = Instantiate(rockPrefab, poi.position, Quaternion.identity, objects.transform);
                        POI.type = PoiType.Rock;
                    }
                } else {
                    // Without perlin, each POI draws on its own, and the barrier rule does not
                    // apply.
                    float rand = Random.Range(0, chanceSum);
                    if(rand < chanceEmpty) { // Leave empty
                        POI.element = null;
                        POI.type = PoiType.Empty;
                    } else if(rand < chanceEmpty + chancePlant) { // Spawn food or plant
                        if(Random.value < chancePlantFood) {
                            POI.element = Instantiate(foodPrefab, poi.position, Quaternion.identity, objects.transform);
                            POI.type = PoiType.Food;
                        } else {
                            POI.element = Instantiate(plantPrefab, new Vector2(poi.position.x, poi.position.y + 0.5f), Quaternion.identity, objects.transform);
                            POI.type = PoiType.Plant;
                            POI.element.GetComponent<Plant>().location = POI;
                        }
                    } else if(rand < chanceEmpty + chancePlant + chanceWood) {
                        POI.element = Instantiate(woodPrefab, poi.position, Quaternion.identity, objects.transform);
                        POI.type = PoiType.Wood;
                        var wood = POI.element.GetComponent<Wood>();
                        int size = Random.Range(1, wood.MaxSize() + 1);
                        wood.Size(size);
                        POI.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
                        if(size == wood.MaxSize() && Random.Range(0f, 1f) < 0.5f) {
                            wood.DeployFruit();
                        }
                    } else if(rand < chanceEmpty + chancePlant + chanceWood + chanceRock) {
                        POI.element = Instantiate(rockPrefab, poi.position, Quaternion.identity, objects.transform);
                        POI.type = PoiType.Rock;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds each POI from the saved list. Only type and clean are restored, so trees get a
    /// fresh random size and fruit roll.
    /// </summary>
    void RestorePrefabs() {
        foreach(Transform poi in pois.transform) {
            var POI = poi.gameObject.GetComponent<POI>();

            // The entry at position index is the fallback, and the search replaces it with the
            // entry whose index field matches. The list needs at least index + 1 entries for the
            // fallback lookup.
            SavePOI sp = gameStatus.pois[POI.index];
            for (int i = 0; i < gameStatus.pois.Count; i++)
            {
                if (gameStatus.pois[i].index == POI.index)
                {
                    sp = gameStatus.pois[i];
                    break;
                }
            }
            POI.type = (PoiType)sp.type;
            POI.clean = sp.clean;

            switch(POI.type) {
                case PoiType.Plant:
                    POI.element = Instantiate(plantPrefab, new Vector2(poi.position.x, poi.position.y + 0.5f), Quaternion.identity, objects.transform);
                    POI.element.GetComponent<Plant>().location = POI;
                    break;
                case PoiType.Food:
                    POI.element = Instantiate(foodPrefab, poi.position, Quaternion.identity, objects.transform);
                    break;
                case PoiType.Wood:
                    POI.element = Instantiate(woodPrefab, poi.position, Quaternion.identity, objects.transform);
                    var wood = POI.element.GetComponent<Wood>();
                    int size = Random.Range(1, wood.MaxSize() + 1);
                    wood.Size(size);
                    POI.element.GetComponent<SpriteRenderer>().sortingOrder = ++treeCounter;
                    if(size == wood.MaxSize() && Random.value < 0.5f) {
                        wood.DeployFruit();
                    }
                    break;
                case PoiType.Rock:
                    POI.element = Instantiate(rockPrefab, poi.position, Quaternion.identity, objects.transform);
                    break;
                case PoiType.Cave:
                    POI.element = Instantiate(cavePrefab, poi.position, Quaternion.identity, objects.transform);
                    POI.element.GetComponent<Cave>().location = POI;
                    break;
                case PoiType.Lair:
                    POI.element = Instantiate(lairPrefab, poi.position, Quaternion.identity, objects.transform);
                    POI.element.GetComponent<Lair>().location = POI;
                    break;
                case PoiType.Rest:
                    POI.element = Instantiate(restPrefab, poi.position, Quaternion.identity, objects.transform);
                    break;
                // Campfires are restored in child order and each applies its cover. Where ranges
                // overlap the later one keeps the link, as in SetSafe.
                case PoiType.Campfire:
                    POI.element = Instantiate(firePrefab, new Vector2(POI.transform.position.x, POI.transform.position.y + 0.5f), Quaternion.identity, campfires.transform);
                    POI.element.GetComponent<Campfire>().poi = POI;
                    CampfireSafe(POI);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Makes a plane primitive (10 x 10 units) on the Background sorting layer, turned -90 degrees
    /// about x so its local z becomes world height. Its 3D MeshCollider is destroyed; collision
    /// comes from the slice's PolygonCollider2D.
    /// </summary>
    GameObject CreatePlane(string name, Transform parent, Material material, int sortingOrder) {
        var plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.name = name;
        plane.transform.parent = parent;
        plane.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        var meshRenderer = plane.GetComponent<MeshRenderer>();
        meshRenderer.material = material;
        meshRenderer.sortingLayerName = "Background";
        meshRenderer.sortingOrder = sortingOrder;
        Destroy(plane.GetComponent<MeshCollider>());
        return plane;
    }

    /// <summary>
    /// Writes the edited vertex array back to the mesh. Bounds are recalculated so culling uses the
    /// new shape, and normals so shading follows it.
    /// </summary>
    void MeshVertices(Mesh mesh, Vector3[] vertices) {
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
    }
}

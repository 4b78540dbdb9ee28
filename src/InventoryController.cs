/*
 * Keeps the player's stones, wood and fruit as physical objects: each item is a spawned prefab
 * parented under one of three container objects built in Init, and every count is that container's
 * child count. Add methods drop a new item from just above the screen into a walled collider whose
 * shape is fitted to the camera width. Get, Give and CampfireBuild remove items by tweening them
 * to a target and destroying them when the tween ends. Init must run first, since every count and
 * spawn goes through the containers it creates. One coroutine then shapes the collider, loads the
 * saved inventory and tilts this object as it moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class InventoryController : Controller {
    /// <summary>
    /// Used only to pick a drop position in ItemDropPosition.
    /// </summary>
    public enum Item {Stone, Fruit, Wood};

    public GameObject inventory;
    /// <summary>
    /// Checked only by AddRock and AddWood, so LoadInventory also stops rocks and wood at this
    /// count.
    /// </summary>
    public int maxItems = 50;
    public int startRocks = 8;
    public int startWoods = 4;
    public int startFruits = 2;
    public int campfireRocks = 8;
    public int campfireWoods = 4;
    public int packageRocks = 5;
    public int packageWoods = 5;
    /// <summary>
    /// maxOffset and maxAngle map one frame's horizontal move to a tilt, and maxRotationSpeed sets
    /// how fast the tilt follows; see RotateInventory.
    /// </summary>
    public float maxOffset;
    public float maxAngle;
    public float maxRotationSpeed;

    public GameObject rockPrefab;
    public GameObject woodPrefab;
    public GameObject fruitPrefab;

    private GameObject rocksContainer;
    private GameObject fruitsContainer;
    private GameObject woodsContainer;

    /// <summary>
    /// Set only by AddRock and GetRock (and the wood pair by AddWood and GetWood); CampfireBuild
    /// and the Give methods leave both flags as they were.
    /// </summary>
    public bool enoughRocksCampfire;
    public bool enoughWoodsCampfire;

    public bool rotate;

    /// <summary>
    /// Must run before any Add, Get or count call, since those all use the containers created here;
    /// the coroutine also loads the saved inventory two frames later.
    /// </summary>
    public override void Init() {
        rocksContainer = new GameObject("Rocks");
        rocksContainer.transform.parent = inventory.transform;

        fruitsContainer = new GameObject("Fruits");
        fruitsContainer.transform.parent = inventory.transform;

        woodsContainer = new GameObject("Woods");
        woodsContainer.transform.parent = inventory.transform;

        StartCoroutine(RotateInventory());
    }

    #region Rock
    public void AddRock() {
        if(Rocks() < maxItems) {
            Instantiate(rockPrefab, ItemDropPosition(Item.Stone), Quaternion.identity, rocksContainer.transform);
            // Instantiate with a parent attaches the new rock at once, so this count already
            // includes it.
            enoughRocksCampfire = Rocks() >= campfireRocks;
        }
    }

    public bool GetRock() {
        int rockCount = Rocks();

        if(rockCount > 0) {
            Destroy(rocksContainer.transform.GetChild(0).gameObject);
            // rockCount was read before removal, so rockCount > campfireRocks means the rocks left
            // (rockCount - 1) still reach campfireRocks; with campfireRocks 8, taking from 9 keeps
            // the flag true and taking from 8 clears it.
            enoughRocksCampfire = rockCount > campfireRocks;
            return true;
        } else {
            return false;
        }
    }

    public int Rocks() {
        return rocksContainer.transform.childCount;
    }
    #endregion

    #region Wood
    public void AddWood() {
        if(Woods() < maxItems) {
            // Each new log also gets a DisableRigidBody coroutine that acts on it three seconds
            // after it spawns.
            StartCoroutine(DisableRigidBody(Instantiate(woodPrefab, ItemDropPosition(Item.Wood), Quaternion.identity, woodsContainer.transform)));
            enoughWoodsCampfire = Woods() >= campfireWoods;
        }
    }

    public bool GetWood(Vector2 iconPosition) {
        int woodCount = Woods();

        if(woodCount > 0) {
            // The log leaves the basket, flies to the campfire's icon and is destroyed there, as
            // CampfireBuild does.
            Transform wood = woodsContainer.transform.GetChild(0);
            // Unparenting takes the log out of Woods() at once, so later counts no longer see it
            // while it flies.
            wood.SetParent(null);
            wood.DOMove(iconPosition, 0.6f).OnComplete(delegate {
                Destroy(wood.gameObject);
            });
            enoughWoodsCampfire = woodCount > campfireWoods;
            return true;
        } else {
            return false;
        }
    }

    public int Woods() {
        return woodsContainer.transform.childCount;
    }
    #endregion

    #region Fruit
    /// <summary>
    /// Adds one fruit with no count check, dropped at the centre x.
    /// </summary>
    public void AddFruit() {
        Instantiate(fruitPrefab, ItemDropPosition(Item.Fruit), Quaternion.identity, fruitsContainer.transform);
    }
    public bool GetFruit() {
        if(Fruits() > 0) {
            Destroy(fruitsContainer.transform.GetChild(0).gameObject);
            return true;
        } else {
            return false;
        }
    }
    public int Fruits() {
        return fruitsContainer.transform.childCount;
    }
    #endregion

    #region Campfire
    public bool CampfireCheck() {
        // True only when both counts reach their campfire thresholds.
        return !(Rocks() < campfireRocks || Woods() < campfireWoods);
    }

    /// <summary>
    /// Items leave their container as their 0.6 s tween starts and are destroyed when it ends, so
    /// a second call inside the window counts only what is left.
    /// </summary>
    public bool CampfireBuild(Vector2 position) {
        if(CampfireCheck()) {
            // Walks from the highest index down because SetParent(null) removes child i and shifts
            // later children left; going upward, after detaching child 0 the old child 1 becomes
            // child 0 and GetChild(1) would skip it. The items taken are the first campfireRocks
            // children.
            for(int i = campfireRocks - 1; i >= 0 ; i--) {
                Transform rock = rocksContainer.transform.GetChild(i);
                rock.SetParent(null);
                rock.DOMove(position, 0.6f).OnComplete(delegate {
                    Destroy(rock.gameObject);
                });
            }
            for(int i = campfireWoods - 1; i >= 0 ; i--) {
                Transform wood = woodsContainer.transform.GetChild(i);
                wood.SetParent(null);
                wood.DOMove(position, 0.6f).OnComplete(delegate {
                    Destroy(wood.gameObject);
                });
            }
            
            return true;
        } else {
            return false;
        }
    }
    #endregion

    #region Gifts
    public bool GiveRocks(Vector3 position) {
        // Unlike CampfireBuild, these rocks stay in the container during the 0.5 s tween, so
        // Rocks() still counts them until each is destroyed.
        if(rocksContainer.transform.childCount >= packageRocks) {
            for(int i = packageRocks - 1; i >= 0 ; i--) {
                Transform rock = rocksContainer.transform.GetChild(i);
                // A kinematic body with its collider off is moved only by the tween, with no
                // gravity or collisions acting on it.
                rock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                rock.GetComponent<CapsuleCollider2D>().enabled = false;
                rock.DOMove(position, 0.5f).OnComplete(delegate {
                    Destroy(rock.gameObject);
                });
            }
            
            return true;
        } else {
            return false;
        }
    }

    public bool GiveWood(Vector3 position) {
        if(woodsContainer.transform.childCount >= packageWoods) {
            for(int i = packageWoods - 1; i >= 0 ; i--) {
                Transform wood = woodsContainer.transform.GetChild(i);
                wood.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                wood.GetComponent<CapsuleCollider2D>().enabled = false;
                wood.DOMove(position, 0.5f).OnComplete(delegate {
                    Destroy(wood.gameObject);
                });
            }
            
            return true;
        } else {
            return false;
        }
    }
    public bool GiveFruit(Vector3 position) {
        if(fruitsContainer.transform.childCount > 0) {
            Transform fruit = fruitsContainer.transform.GetChild(0);
            fruit.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            // Fruit carries a CircleCollider2D rather than the CapsuleCollider2D used on rocks and
            // wood.
            fruit.GetComponent<CircleCollider2D>().enabled = false;
            fruit.DOMove(position, 0.5f).OnComplete(delegate {
                Destroy(fruit.gameObject);
            });
            return true;
        } else {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Replays the saved counts through the Add methods, so saved rock and wood totals above
    /// maxItems are cut to maxItems and each loaded log gets its DisableRigidBody coroutine; with
    /// no saved status nothing is added.
    /// </summary>
    public void LoadInventory() {
        if(Controllers.settingsController.HasStatus()) {
            SaveGame status = Controllers.settingsController.LoadStatus();

            for(int i = 0; i < status.rocks; i++) {
                AddRock();
            }
            for(int i = 0; i < status.woods; i++) {
                AddWood();
            }
            for(int i = 0; i < status.fruits; i++) {
                AddFruit();
            }
        }
    }

    #region Inventory
    IEnumerator RotateInventory() {
        yield return null;
        PolygonCollider2D inventoryCollider = inventory.GetComponent<PolygonCollider2D>();
        Vector3 leftUpCorner = Camera.main.ViewportToWorldPoint(new Vector2(0, 1));
        float width = Camera.main.ViewportToWorldPoint(new Vector2(1, 1)).x - leftUpCorner.x;
        // Local points of the basket outline: outer walls at plus and minus width/2 and two thin
        // dividers at plus and minus width/7, each spanning y from -1 to 3, with the floor at
        // -1.2. For a view 10 units wide the dividers sit near x = ±1.43, leaving three bays.
        Vector2[] points = {new Vector2(-width/2 - 0.2f, 3), new Vector2(-width/2, 3), new Vector2(-width/2 + 0.2f, -1),
                            new Vector2(-width/7 - 0.2f, -1), new Vector2(-width/7, 3), new Vector2(-width/7 + 0.2f, -1),
                            new Vector2(width/7 - 0.2f, -1), new Vector2(width/7, 3), new Vector2(width/7 + 0.2f, -1),
                            new Vector2(width/2 - 0.2f, -1), new Vector2(width/2, 3), new Vector2(width/2 + 0.2f, 3),
                            new Vector2(width/2, -1.2f),     new Vector2(-width/2, -1.2f)};
        inventoryCollider.points = points;

        yield return null;
        // Runs one frame after the collider points are set.
        LoadInventory();

        // oldPosition is refreshed only while rotate is true, so after a pause the first frame
        // measures the whole move made while paused.
        Vector2 oldPosition = transform.position;
        float oldAngle = 0;

        while(true) {
            if(rotate) {
                // The horizontal move since the last frame is clamped to ±maxOffset and scaled to
                // ±maxAngle, then Lerp eases from the last angle. With maxOffset 0.1, maxAngle 20
                // and a 0.05 move the target is 10°, and a Lerp factor of 0.2 turns 0° into 2°
                // this frame.
                float angle = Mathf.Clamp(transform.position.x - oldPosition.x, -maxOffset, maxOffset) / maxOffset * maxAngle;
                angle = Mathf.Lerp(oldAngle, angle, Time.deltaTime * maxRotationSpeed);
                oldAngle = angle;
                // Rotates the transform this component sits on, not the inventory field.
                transform.rotation = Quaternion.Euler(0, 0, angle);
                oldPosition = transform.position;
            }

            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Switches the body to kinematic for 0.1 s, then back to dynamic and puts it to sleep, so it
    /// stays at rest until a contact or force wakes it.
    /// </summary>
    IEnumerator DisableRigidBody(GameObject target) {
        yield return new WaitForSeconds(3);
        Rigidbody2D rb = target.GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        yield return new WaitForSeconds(0.1f);
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.Sleep();
    }

    Vector2 ItemDropPosition(Item item) {
        // A viewport y of 1.05 is just above the top edge, so items fall in from off screen.
        Vector3 leftUpCorner = Camera.main.ViewportToWorldPoint(new Vector2(0, 1.05f));
        Vector3 rightUpCorner = Camera.main.ViewportToWorldPoint(new Vector2(1, 1.05f));

        float width = rightUpCorner.x - leftUpCorner.x;
        float xPos = leftUpCorner.x + width / 2;
        // Fruit keeps the centre x; stones go a quarter of the width in from the left with ±0.2
        // jitter, wood a quarter in from the right with ±0.5. For a view from x = -5 to 5, stones
        // land in [-2.7, -2.3], wood in [2, 3] and fruit at 0.
        switch(item) {
            case Item.Stone: xPos = leftUpCorner.x + width / 4 + Random.Range(-0.2f, 0.2f); break;
            case Item.Wood: xPos = rightUpCorner.x - width / 4 + Random.Range(-0.5f, 0.5f); break;
        }

        return new Vector2(xPos, leftUpCorner.y);
    }
}

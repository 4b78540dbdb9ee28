/*
 * Runs the in-game HUD: action and activity icons, stamina and progress bars, campfire counters,
 * fading messages, direction pointers, companion icons, achievement popups and the pause menu.
 * Other controllers push state in through the public methods. Update and four looping coroutines
 * started in Init keep the pointers, companion icons and progress bar in step, either every frame
 * or every few tenths of a second. Pause toggles Time.timeScale between 0 and 1. It is also
 * called, when not already paused, if the Steam overlay opens or a connected gamepad disappears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Steamworks;

public class UIController : Controller
{
    public CMCameraShaker shaker;

    public GameObject mousePointer;

    public GameObject panel;
    public GameObject pause;
    public Button continueButton;

    public GameObject achievement;
    public Image achievementImage;
    public TextMeshProUGUI achievementText;
    public GameObject achievementsPrefab;

    public Image record;

    public Image actionTop;
    public Image actionBottom;
    public Image pointerLeft;
    public Image pointerRight;
    public Image campfireIcon;
    public Image arnoldIcon;
    public Image petIcon;

    public TextMeshProUGUI textReminder;
    public TextMeshProUGUI textTop;
    public TextMeshProUGUI textBottom;

    public float textDuration;
    public float textFadeDuration;

    public Slider progressBar;
    public float progressHideTime;

    public Image staminaImage;
    public Sprite[] staminaImageSprites;
    public Slider staminaBar;
    public Image staminaFillImage;

    public Sprite imageBoulder;
    public Sprite imageCampfire;
    public Sprite imageRocks;
    public Sprite imageWoods;
    public Sprite imageFruit;

    public TextMeshProUGUI textQuit;

    public Activity currentActivity;

    private Animator animator;
    private InventoryController inventoryController;
    private TerrainController terrainController;

    private List<Image> campfireIcons;

    private GameObject pointedTarget;
    private GameObject pointedSource;
    private GameObject arnold;
    private GameObject pet;

    private bool _gamepad;
    private float _progressTimer;

    /// <summary>
    /// Held in a field so the registered Steam callback object stays referenced.
    /// </summary>
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    public override void Init()
    {
        // This animator receives the stamina value in Stamina.
        this.animator = this.staminaBar.GetComponent<Animator>();
        this.inventoryController = Controllers.inventoryController;
        this.terrainController = Controllers.terrainController;

        this.mousePointer.SetActive(false);

        this.campfireIcons = new List<Image>();

        this.pointedTarget = null;

        // Initial gamepad state; CheckGamepad pauses only on a change from connected to none.
        this._gamepad = Input.GetJoystickNames().Length > 0;

        StartCoroutine(PulseImage(this.pointerLeft));
        StartCoroutine(PulseImage(this.pointerRight));
        StartCoroutine(FadeProgressBar());
        StartCoroutine(CheckGamepad());
    }

    void OnEnable()
    {
        // If the Steam API is not initialised, no overlay callback is registered and the overlay
        // never pauses the game.
        if(SteamManager.Initialized)
		{
            this.m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // A non-zero m_bActive means the overlay opened; closing it does not unpause.
        if (pCallback.m_bActive != 0)
        {
            if(this.pause.activeSelf == false)
            {
                this.Pause();
            }
        }
    }

    void Update()
    {
        // Copies arnold's current sprite frame into the HUD icon every frame; a negative x scale
        // reproduces flipX.
        if(this.arnold != null)
        {
            SpriteRenderer arnoldSpriteRenderer = this.arnold.GetComponent<SpriteRenderer>();
            this.arnoldIcon.sprite = arnoldSpriteRenderer.sprite;
            this.arnoldIcon.rectTransform.localScale = new Vector3(arnoldSpriteRenderer.flipX ? -1 : 1, 1, 1);
        }

        if(this.pet != null)
        {
            SpriteRenderer petSpriteRenderer = this.pet.GetComponent<SpriteRenderer>();
            this.petIcon.sprite = petSpriteRenderer.sprite;
            this.petIcon.rectTransform.localScale = new Vector3(petSpriteRenderer.flipX ? -1 : 1, 1, 1);
        }

        // Pointers show only when the target is more than 10 units away along x: a difference of
        // -12 shows the left arrow, 5 shows neither. pointedSource must be set whenever
        // pointedTarget is.
        if(this.pointedTarget != null)
        {
            float xDifference = this.pointedTarget.transform.position.x - this.pointedSource.transform.position.x;
            if(xDifference < -10f)
            {
                this.pointerLeft.gameObject.SetActive(true);
                this.pointerRight.gameObject.SetActive(false);
            }
            else if(xDifference > 10f)
            {
                this.pointerLeft.gameObject.SetActive(false);
                this.pointerRight.gameObject.SetActive(true);
            }
            else
            {
                this.pointerLeft.gameObject.SetActive(false);
                this.pointerRight.gameObject.SetActive(false);
            }
        }

        // Time since the last Progress call; FadeProgressBar hides the bar once this passes
        // progressHideTime.
        _progressTimer += Time.deltaTime;
    }

    /// <summary>
    /// With transparent true, the panel snaps opaque and fades clear over time; false does the
    /// reverse. Only alpha changes.
    /// </summary>
    public void FadePanel(bool transparent, float time = 2.0f)
    {
        Image panelImage = this.panel.GetComponent<Image>();
        Color color = panelImage.color;
        if(transparent == true)
        {
            panelImage.color = new Color(color.r, color.g, color.b, 1f);
            panelImage.DOColor(new Color(color.r, color.g, color.b, 0f), time);
        }
        else
        {
            panelImage.color = new Color(color.r, color.g, color.b, 0f);
            panelImage.DOColor(new Color(color.r, color.g, color.b, 1f), time);
        }
    }

    /// <summary>
    /// Returns true only when the campfire action is offered. Wood, rock, food and explicit images
    /// show an icon but return false, and when nothing matches the bottom icon is left as it was.
    /// </summary>
    public bool ShowActions(POI playerPoi, Sprite image = null)
    {
        if(image != null)
        {
            this.actionBottom.sprite = image;
            this.actionBottom.gameObject.SetActive(true);
        }
        else if(playerPoi.type == PoiType.Wood)
        {
            this.actionBottom.sprite = this.imageWoods;
            this.actionBottom.gameObject.SetActive(true);
        }
        else if(playerPoi.type == PoiType.Rock)
        {
            this.actionBottom.sprite = this.imageRocks;
            this.actionBottom.gameObject.SetActive(true);
        }
        else if(playerPoi.type == PoiType.Food)
        {
            // Food uses the sprite of the POI's own element.
            this.actionBottom.sprite = playerPoi.element.GetComponent<SpriteRenderer>().sprite;
            this.actionBottom.gameObject.SetActive(true);
        }
        else if(Controllers.timeController.raining == false && playerPoi.type == PoiType.Empty && this.inventoryController.CampfireCheck() &&
            playerPoi.index > 1 && playerPoi.index < this.terrainController.poisCount - 1)
        {
            // The index bounds above keep index-1 and index+1 inside the POI list.
            POI poiPrevious = this.terrainController.PoiAtIndex(playerPoi.index-1);
            POI poiNext = this.terrainController.PoiAtIndex(playerPoi.index+1);

            // Both neighbours must be empty, and the previous POI's x must exceed the next one's
            // by exactly 2, for example 6 and 4.
            if(poiNext.type == PoiType.Empty && poiPrevious.type == PoiType.Empty &&
                (poiPrevious.transform.position.x - poiNext.transform.position.x) == 2)
            {
                this.actionBottom.sprite = this.imageCampfire;
                this.actionBottom.gameObject.SetActive(true);
                return true;
            }
        }
        return false;
    }

    public void HideActions()
    {
        this.actionBottom.gameObject.SetActive(false);
    }

    public void Progress(float progress)
    {
        this.progressBar.value = progress;
        // Resets the idle timer, so the bar stays until no update has arrived for
        // progressHideTime.
        _progressTimer = 0;
    }

    public void ShowProgressBar()
    {
        this.progressBar.gameObject.SetActive(true);
    }

    public void HideProgressBar()
    {
        this.progressBar.gameObject.SetActive(false);
    }

    public void Stamina(float stamina)
    {
        this.staminaBar.value = stamina;
        // Fill shifts from red at 0 to green at 1; 0.25 gives (0.75, 0.25, 0). Stamina is expected
        // in 0–1.
        this.staminaFillImage.color = new Color(1f - stamina, stamina, 0);
        animator.SetFloat("stamina", stamina);
    }

    public void StaminaImage()
    {

        // Three bands by the bar's current value, so staminaImageSprites needs at least three
        // entries; 0.5 picks index 1.
        if(this.staminaBar.value < 0.33f)
        {
            this.staminaImage.sprite = this.staminaImageSprites[0];
        }
        else if(this.staminaBar.value < 0.66f)
        {
            this.staminaImage.sprite = this.staminaImageSprites[1];
        }
        else
        {
            this.staminaImage.sprite = this.staminaImageSprites[2];
        }
    }

    public void ShowStaminaBar()
    {
        this.staminaBar.gameObject.SetActive(true);
    }

    public void HideStaminaBar()
    {
        this.staminaBar.gameObject.SetActive(false);
    }

    public void ShowActivity(Activity activity, Sprite image = null)
    {
        // An explicit image takes priority and leaves currentActivity at Nothing while it shows.
        if(image != null)
        {
            this.actionTop.sprite = image;
            this.actionTop.gameObject.SetActive(true);
            this.currentActivity = Activity.Nothing;
        }
        else
        {
            this.currentActivity = activity;
            if(this.currentActivity == Activity.Boulder)
            {
                this.actionTop.sprite = this.imageBoulder;
                this.actionTop.gameObject.SetActive(true);
            }
            else if(this.currentActivity == Activity.Rock)
            {
                this.actionTop.sprite = this.imageRocks;
                this.actionTop.gameObject.SetActive(true);
            }
            else if(this.currentActivity == Activity.Wood)
            {
                this.actionTop.sprite = this.imageWoods;
                this.actionTop.gameObject.SetActive(true);
            }
            else if(this.currentActivity == Activity.Fruit)
            {
                this.actionTop.sprite = this.imageFruit;
                this.actionTop.gameObject.SetActive(true);
            }
            else
            {
                // Any other activity is set to Nothing and hides the top icon.
                this.currentActivity = Activity.Nothing;
                this.actionTop.gameObject.SetActive(false);
            }
        }
    }

    public void HideActivity()
    {
        this.actionTop.gameObject.SetActive(false);
    }

    public void CampfireAdd()
    {
        // Each clone copies the template icon and joins the template's parent; the template itself
        // is left unchanged.
        Image image = Instantiate(this.campfireIcon);
        image.transform.SetParent(this.campfireIcon.transform.parent, false);
        this.campfireIcons.Add(image);
        
        RectTransform rectTransform = image.GetComponent<RectTransform>();
        float margin = rectTransform.sizeDelta.x / 4;
        // Icons run leftwards with a gap of a quarter icon width. For width 40, the first sits at
        // -40, the second at -90 and the third at -140.
        float anchorX = (this.campfireIcons.Count) * rectTransform.sizeDelta.x + (margin * (this.campfireIcons.Count - 1));
        rectTransform.anchoredPosition = new Vector2(-anchorX, rectTransform.anchoredPosition.y);

        image.gameObject.SetActive(true);
    }

    public void CampfireDel()
    {
        if(this.campfireIcons.Count > 0)
        {
            // Removes the most recently added icon; does nothing when none remain.
            Image image = this.campfireIcons[this.campfireIcons.Count-1];
            Destroy(image.gameObject);
            this.campfireIcons.Remove(image);
        }
    }

    public Vector2 CampfireIconPosition(int i)
    {
        // i must be a valid index into the added icons. Corners 0 and 2 are opposite corners, so
        // their mean is the icon's centre.
        RectTransform rectTransform = this.campfireIcons[i].GetComponent<RectTransform>();
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);
        // The overlay's corners are screen points; the icon's centre is taken into the world.
        return Camera.main.ScreenToWorldPoint((worldCorners[0] + worldCorners[2]) / 2);
    }

    public void ShowTextTop(string message, string reminder = "")
    {
        // Each call starts its own coroutine: textDuration seconds fully visible, then
        // textFadeDuration seconds of fading.
        StartCoroutine(FadingTextTop(message, this.textDuration, reminder));
    }

    public void ShowTextTopTime(string message, float time, string reminder = "")
    {
        StartCoroutine(FadingTextTop(message, time, reminder));
    }

    public void ShowTextBottom(string message)
    {
        StartCoroutine(FadingTextBottom(message, this.textDuration));
    }

    public void ShowTextBottomTime(string message, float time)
    {
        StartCoroutine(FadingTextBottom(message, time));
    }

    public void Pointer(GameObject target = null, GameObject source = null)
    {
        // Clearing the target hides both arrows at once; while a target is set, Update picks the
        // arrow each frame.
        if(target == null)
        {
            this.pointerLeft.gameObject.SetActive(false);
            this.pointerRight.gameObject.SetActive(false);
        }

        this.pointedTarget = target;
        this.pointedSource = source;
    }

    public void Arnold(GameObject target)
    {
        if(target != null)
        {
            this.arnoldIcon.gameObject.SetActive(true);
        }
        else
        {
            this.arnoldIcon.gameObject.SetActive(false);
        }

        // Stored so Update can copy its sprite; null stops the copying.
        this.arnold = target;
    }

    public void Pet(GameObject target)
    {
        if(target != null)
        {
            this.petIcon.gameObject.SetActive(true);
        }
        else
        {
            this.petIcon.gameObject.SetActive(false);
        }

        this.pet = target;
    }

    public void Shake()
    {
        shaker.Shake();
    }

    public void Pause()
    {
        // Acts as a toggle: if the pause menu is visible, the game resumes.
        if(this.pause.activeSelf == true)
        {
            Time.timeScale = 1;
            this.pause.SetActive(false);
            this.mousePointer.SetActive(false);
            Cursor.visible = false;
        }
        else
        {
            if(Controllers.gameController.tutorial == true)
            {
                this.textQuit.text = "QUIT";
            }
            else
            {
                this.textQuit.text = "SAVE & QUIT";
            }

            // Status is saved before time stops; SaveToPrefs ignores the first call.
            Controllers.timeController.SaveToPrefs();
            // With timeScale 0, code driven by deltaTime, scaled WaitForSeconds and tweens on
            // default scaled time all stop, including the HUD coroutines here.
            Time.timeScale = 0;
            this.pause.SetActive(true);
            this.mousePointer.SetActive(true);
            Cursor.visible = true;
            // Selecting the continue button gives gamepad navigation a starting point.
            this.continueButton.Select();
        }
    }

    public void Achievement(int index)
    {
        // index selects a child of achievementsPrefab; that child's Image sprite and GameObject
        // name become the popup's picture and text.
        this.achievementImage.sprite = this.achievementsPrefab.transform.GetChild(index).GetComponent<Image>().sprite;
        this.achievementText.text = this.achievementsPrefab.transform.GetChild(index).gameObject.name;
        this.achievement.GetComponent<Animator>().SetTrigger("doShow");
    }

    private IEnumerator FadingTextTop(string message, float time, string reminder)
    {
        // The text becomes fully opaque, and the reminder stays blank until the fade ends.
        Color color = this.textTop.color;
        color.a = 1f;
        this.textTop.color = color;
        this.textTop.text = message;
        this.textReminder.text = "";

        yield return new WaitForSeconds(time);

        float currentTime = 0f;
        // Alpha falls linearly with frame time; with a 2 s fade, 0.5 s in gives 0.75.
        while(currentTime < this.textFadeDuration)
        {
            currentTime += Time.deltaTime;
            color = this.textTop.color;
            color.a = 1f - currentTime/this.textFadeDuration;
            this.textTop.color = color;
            yield return null;
        }

        this.textTop.text = "";
        // The reminder takes the message's place only after it has faded.
        this.textReminder.text = reminder;
    }

    private IEnumerator FadingTextBottom(string message, float time)
    {
        Color color = this.textBottom.color;
        color.a = 1f;
        this.textBottom.color = color;
        this.textBottom.text = message;

        yield return new WaitForSeconds(time);

        float currentTime = 0f;
        while(currentTime < this.textFadeDuration)
        {
            currentTime += Time.deltaTime;
            color = this.textBottom.color;
            color.a = 1f - currentTime/this.textFadeDuration;
            this.textBottom.color = color;
            yield return null;
        }

        this.textBottom.text = "";
    }

    private IEnumerator PulseImage(Image image)
    {
        while(true)
        {
            // One pulse grows to 1.5 in 0.2 s and shrinks back over the next 0.2 s; the cycle
            // repeats every 1.4 s.
            image.rectTransform.DOScale(1.5f, 0.2f);
            yield return new WaitForSeconds(0.2f);
            image.rectTransform.DOScale(1.0f, 0.2f);
            yield return new WaitForSeconds(1.2f);
        }
    }

    private IEnumerator CheckGamepad()
    {
        while (true)
        {
            if(this._gamepad == true)
            {
                // Losing every joystick pauses the game if it is not already paused; plugging one
                // in only records it.
                if(Input.GetJoystickNames().Length == 0)
                {
                    this._gamepad = false;
                    if(this.pause.activeSelf == false)
                    {
                        this.Pause();
                    }
                }
            }
            else
            {
                if(Input.GetJoystickNames().Length > 0)
                {
                    this._gamepad = true;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    private IEnumerator FadeProgressBar()
    {
        while(true)
        {
            // Polled every 0.2 s; showing the bar again is left to ShowProgressBar.
            if(_progressTimer > progressHideTime)
            {
                HideProgressBar();
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
}

/*
 * Runs the title screen: it reads the current settings and unlocked achievements from the settings
 * controller, shows them in sliding sub-panels, and applies edited settings only when the player
 * leaves a panel through Back. MenuControllers calls Init during Awake and Run during Start. Run
 * then fades the scene in, starts the player walking back and forth as a backdrop, and spawns
 * random background actors. Play, Continue and Credits fade the screen and music out before
 * loading a later scene, and the last value of submenu decides which panel Back slides away.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuController : Controller
{
    /// <summary>
    /// Tells Back which panel is open and so which slide to reverse; Main means no sub-panel is
    /// open.
    /// </summary>
    public enum Submenu { Main, Controls, Options, Achievements}

    public CinemachineVirtualCamera vCam;
    public GameObject mousePointer;
    public GameObject player;

    public GameObject[] actorObjects;
    /// <summary>
    /// Number of background actors Run spawns; zero or below spawns none.
    /// </summary>
    public int actors = 10;

    /// <summary>
    /// Full-screen image whose alpha FadePanel animates for the fade-in at start and the fade-out
    /// before a scene change.
    /// </summary>
    public GameObject panel;

    public Slider volumeSlider;
    public Slider wolrdSizeSlider;
    public Toggle tutorialToggle;
    public Toggle fullscreenToggle;

    public GameObject mainMenu;
    public GameObject controlsMenu;
    public GameObject optionsMenu;
    public GameObject achievementsMenu;
    public Button firstButton;
    public GameObject continueButton;
    public Image achievementImage;
    public TextMeshProUGUI achievementDescription;
    public Button[] achievements;
    public Sprite[] achievementSprites;

    /// <summary>
    /// The backdrop player walks up to distance units each side of its starting x at speed units
    /// per second.
    /// </summary>
    public float distance = 200f;
    public float speed = 1f;
    /// <summary>
    /// Panels that SlideHints brings on screen one after another, each starting off to one side.
    /// </summary>
    public List<RectTransform> uiHints;

    private Rigidbody2D rigidBody;
    private AudioSource audioSource;

    private SettingsController settingsController;
    /// <summary>
    /// These hold the values last sent to the settings controller, so Back only calls a setter when
    /// a control really changed.
    /// </summary>
    private float oldVolume;
    private int oldWorldSize;
    private bool oldTutorial;
    private bool oldFullscreen;

    private float timeMouse;

    /// <summary>
    /// Set by Controls, Options and Achievements and reset to Main by Back.
    /// </summary>
    private Submenu submenu;

    /// <summary>
    /// The sprite that achievementImage starts with, saved by ShowAchievements and put back
    /// whenever no unlocked achievement is shown.
    /// </summary>
    private Sprite transparent;

    /// <summary>
    /// Needs MenuControllers.settingsController to be set already, which holds because
    /// MenuControllers.Awake sets up SettingsController before this controller.
    /// </summary>
    public override void Init()
    {
        audioSource = GetComponent<AudioSource>();

        rigidBody = player.GetComponent<Rigidbody2D>();

        settingsController = MenuControllers.settingsController;

        // Each control is loaded from the stored setting, and the same value is kept as the
        // baseline that Back compares against.
        oldVolume = settingsController.volume;
        volumeSlider.value = oldVolume;

        oldWorldSize = settingsController.worldSize;
        wolrdSizeSlider.value = oldWorldSize;

        oldTutorial = settingsController.tutorial;
        tutorialToggle.isOn = oldTutorial;

        oldFullscreen = settingsController.fullscreen;
        fullscreenToggle.isOn = oldFullscreen;

        // With no saved status the continue button is hidden and the inspector's firstButton keeps
        // focus; otherwise focus moves to continue.
        if (!settingsController.HasStatus())
        {
            continueButton.SetActive(false);
        } else
        {
            firstButton = continueButton.GetComponent<Button>();
        }

        // Selecting a button gives keyboard and gamepad navigation a starting point.
        firstButton.Select();

        ShowAchievements();

        Cursor.visible = true;
        submenu = Submenu.Main;

        // Runs for the whole life of the menu.
        StartCoroutine(SlideHints());
    }

    /// <summary>
    /// Called once from MenuControllers.Start, after every controller's Init has run.
    /// </summary>
    public void Run()
    {
        // Fades the panel from opaque to clear over 2 seconds and then hides it.
        FadePanel(true);
        StartCoroutine(MoveTarget());

        if (actorObjects.Length > 0 && actors > 0)
        {
            int layer = 0;
            for (int i = 0; i < actors; ++i)
            {
                Vector2 spawnPosition = player.transform.position;
                spawnPosition.x += Random.Range(-50f, 50f);
                // Each actor is a random prefab placed up to 50 units left or right of the player.
                // The integer Random.Range excludes its upper bound, so the index runs from 0 to
                // Length-1.
                SpriteRenderer spawned = Instantiate(actorObjects[Random.Range(0, actorObjects.Length)],
                                                     spawnPosition, Quaternion.identity).GetComponent<SpriteRenderer>();

                // Later spawns draw above earlier ones; with actors = 10 the sorting orders are 0
                // through 9.
                spawned.sortingOrder = layer++;
            }
        }
    }

    /// <summary>
    /// Starts a new game, unlike Continue, which keeps the status that Init checked with HasStatus.
    /// </summary>
    public void Play()
    {
        // Clear status first
        settingsController.ClearStatus();

        StartCoroutine(CloseToPlay());
    }

    public void Continue()
    {
        StartCoroutine(CloseToPlay());
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Main slides down to -1000 while Controls slides in to 0 over half a second; Back reverses
    /// both moves.
    /// </summary>
    public void Controls()
    {
        submenu = Submenu.Controls;
        mainMenu.transform.DOLocalMoveY(-1000, 0.5f);
        controlsMenu.transform.DOLocalMoveY(0, 0.5f);
    }

    /// <summary>
    /// Main slides left off screen while Options comes in from the right.
    /// </summary>
    public void Options()
    {
        submenu = Submenu.Options;
        mainMenu.transform.DOLocalMoveX(-2000, 0.5f);
        optionsMenu.transform.DOLocalMoveX(0, 0.5f);
    }

    public void Achievements()
    {
        // The description and image are shown only while this panel is open, and Back hides them
        // again.
        achievementDescription.gameObject.SetActive(true);
        achievementImage.gameObject.SetActive(true);

        submenu = Submenu.Achievements;
        mainMenu.transform.DOLocalMoveX(2000, 0.5f);
        achievementsMenu.transform.DOLocalMoveX(0, 0.5f);
    }

    /// <summary>
    /// Called with the pressed achievement button. Only buttons tagged Unlocked by ShowAchievements
    /// show their object name and sprite, popping the text from 5% to full size over 0.25s. Locked
    /// ones clear the text and show the saved blank sprite.
    /// </summary>
    public void AchievementDescription(Button achievement)
    {
        if (achievement.gameObject.CompareTag("Unlocked"))
        {
            achievementDescription.transform.localScale = new Vector2(0.05f, 0.05f);
            achievementDescription.transform.DOScale(new Vector2(1, 1), 0.25f);
            achievementDescription.text = achievement.gameObject.name;
            achievementImage.sprite = achievement.image.sprite;
        } else
        {
            achievementDescription.text = "";
            achievementImage.sprite = transparent;
        }
    }

    public void Credits()
    {
        StartCoroutine(CloseToCredits());
    }

    /// <summary>
    /// Writes back only the settings that changed, then slides away whichever panel submenu names.
    /// Pressing it from Main only does the settings check.
    /// </summary>
    public void Back()
    {
        if (volumeSlider.value != oldVolume)
        {
            settingsController.Volume(volumeSlider.value);
            oldVolume = volumeSlider.value;
        }

        // The int baseline is compared as a float. A slider at 3.0 against a baseline of 3 makes
        // no call, while 4.0 calls WorldSize(4) and stores 4.
        if (wolrdSizeSlider.value != oldWorldSize)
        {
            settingsController.WorldSize((int)wolrdSizeSlider.value);
            oldWorldSize = (int)wolrdSizeSlider.value;
        }

        if (tutorialToggle.isOn != oldTutorial)
        {
            settingsController.Tutorial(tutorialToggle.isOn);
            oldTutorial = tutorialToggle.isOn;
        }

        if (fullscreenToggle.isOn != oldFullscreen)
        {
            settingsController.Fullscreen(fullscreenToggle.isOn);
            oldFullscreen = fullscreenToggle.isOn;
        }

        // Each panel goes back to the side it came from: Controls up to 1000, Options right to
        // 2000, Achievements left to -2000.
        if (submenu == Submenu.Controls)
        {
            mainMenu.transform.DOLocalMoveY(0, 0.5f);
            controlsMenu.transform.DOLocalMoveY(1000, 0.5f);
        }
        else if (submenu == Submenu.Options)
        {
            mainMenu.transform.DOLocalMoveX(0, 0.5f);
            optionsMenu.transform.DOLocalMoveX(2000, 0.5f);
        }
        else if (submenu == Submenu.Achievements)
        {
            mainMenu.transform.DOLocalMoveX(0, 0.5f);
            achievementsMenu.transform.DOLocalMoveX(-2000, 0.5f);
            achievementDescription.text = "";
            achievementDescription.gameObject.SetActive(false);
            achievementImage.sprite = transparent;
            achievementImage.gameObject.SetActive(false);
        }

        submenu = Submenu.Main;
    }

    /// <summary>
    /// Previews the slider on this menu's own music as it moves; the volume setting itself is saved
    /// only in Back.
    /// </summary>
    public void SetVolume()
    {
        audioSource.volume = volumeSlider.value;
    }

    /// <summary>
    /// Inside this method, transparent is the bool parameter, not the sprite field. True fades from
    /// opaque to clear and then disables the panel so it no longer covers the menu. False fades
    /// from clear to opaque and leaves the panel active.
    /// </summary>
    private void FadePanel(bool transparent, float time = 2f)
    {
        panel.SetActive(true);
        Image image = panel.GetComponent<Image>();
        Color color = image.color;

        if (transparent)
        {
            image.color = new Color(color.r, color.g, color.b, 1);
            image.DOColor(new Color(color.r, color.g, color.b, 0), time);
            // Waits the same time as the fade so the panel is hidden only once it is fully clear.
            StartCoroutine(DisableAfter(time, panel));
        }
        else
        {
            image.color = new Color(color.r, color.g, color.b, 0);
            image.DOColor(new Color(color.r, color.g, color.b, 1), time);
        }
    }

    /// <summary>
    /// Runs once from Init. It saves the blank sprite, hides the description area, and marks each
    /// earned achievement.
    /// </summary>
    private void ShowAchievements()
    {
        // This must run before any unlocked sprite is shown, since the image's starting sprite
        // becomes the blank that later code restores.
        transparent = achievementImage.sprite;
        achievementDescription.text = "";
        achievementDescription.gameObject.SetActive(false);
        achievementImage.gameObject.SetActive(false);

        // Index i pairs the i-th achievement flag with button i and sprite i, so both arrays need
        // an entry at every index whose flag is set, up to 35. The Unlocked tag is what
        // AchievementDescription checks.
        if (settingsController.achievements.collect20wood)
        {
            achievements[0].image.sprite = achievementSprites[0];
            achievements[0].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect50wood)
        {
            achievements[1].image.sprite = achievementSprites[1];
            achievements[1].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect150wood)
        {
            achievements[2].image.sprite = achievementSprites[2];
            achievements[2].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect20stones)
        {
            achievements[3].image.sprite = achievementSprites[3];
            achievements[3].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect50stones)
        {
            achievements[4].image.sprite = achievementSprites[4];
            achievements[4].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect150stones)
        {
            achievements[5].image.sprite = achievementSprites[5];
            achievements[5].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy10trees)
        {
            achievements[6].image.sprite = achievementSprites[6];
            achievements[6].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy30trees)
        {
            achievements[7].image.sprite = achievementSprites[7];
            achievements[7].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy75trees)
        {
            achievements[8].image.sprite = achievementSprites[8];
            achievements[8].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy10rocks)
        {
            achievements[9].image.sprite = achievementSprites[9];
            achievements[9].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy30rocks)
        {
            achievements[10].image.sprite = achievementSprites[10];
            achievements[10].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.destroy75rocks)
        {
            achievements[11].image.sprite = achievementSprites[11];
            achievements[11].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect5fruits)
        {
            achievements[12].image.sprite = achievementSprites[12];
            achievements[12].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect15fruits)
        {
            achievements[13].image.sprite = achievementSprites[13];
            achievements[13].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.collect40fruits)
        {
            achievements[14].image.sprite = achievementSprites[14];
            achievements[14].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.use5fruits)
        {
            achievements[15].image.sprite = achievementSprites[15];
            achievements[15].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.use10fruits)
        {
            achievements[16].image.sprite = achievementSprites[16];
            achievements[16].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.use25fruits)
        {
            achievements[17].image.sprite = achievementSprites[17];
            achievements[17].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill10plants)
        {
            achievements[18].image.sprite = achievementSprites[18];
            achievements[18].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill20plants)
        {
            achievements[19].image.sprite = achievementSprites[19];
            achievements[19].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill50plants)
        {
            achievements[20].image.sprite = achievementSprites[20];
            achievements[20].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill10enemies)
        {
            achievements[21].image.sprite = achievementSprites[21];
            achievements[21].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill20enemies)
        {
            achievements[22].image.sprite = achievementSprites[22];
            achievements[22].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.kill50enemies)
        {
            achievements[23].image.sprite = achievementSprites[23];
            achievements[23].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.eat10food)
        {
            achievements[24].image.sprite = achievementSprites[24];
            achievements[24].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.eat20food)
        {
            achievements[25].image.sprite = achievementSprites[25];
            achievements[25].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.eat50food)
        {
            achievements[26].image.sprite = achievementSprites[26];
            achievements[26].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.build3campfires)
        {
            achievements[27].image.sprite = achievementSprites[27];
            achievements[27].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.build5campfires)
        {
            achievements[28].image.sprite = achievementSprites[28];
            achievements[28].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.build20campfires)
        {
            achievements[29].image.sprite = achievementSprites[29];
            achievements[29].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.findPet)
        {
            achievements[30].image.sprite = achievementSprites[30];
            achievements[30].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.growPet)
        {
            achievements[31].image.sprite = achievementSprites[31];
            achievements[31].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.maxPet)
        {
            achievements[32].image.sprite = achievementSprites[32];
            achievements[32].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.findAlpha)
        {
            achievements[33].image.sprite = achievementSprites[33];
            achievements[33].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.step25poo)
        {
            achievements[34].image.sprite = achievementSprites[34];
            achievements[34].gameObject.tag = "Unlocked";
        }

        if (settingsController.achievements.martyr)
        {
            achievements[35].image.sprite = achievementSprites[35];
            achievements[35].gameObject.tag = "Unlocked";
        }
    }

    /// <summary>
    /// xPos is read once, so the player always turns around the same two points. With x = 0 and
    /// distance = 200 it walks right until x ≥ 200, pauses 0.25s, then walks left until x ≤ -200.
    /// </summary>
    private IEnumerator MoveTarget()
    {
        float xPos = player.transform.position.x;

        while (true)
        {
            yield return new WaitForSeconds(0.25f);

            while (player.transform.position.x < xPos + distance)
            {
                // Only the horizontal velocity is set each frame; the vertical one is kept so
                // gravity and jumps still act.
                rigidBody.velocity = new Vector2(speed, rigidBody.velocity.y);
                yield return null;
            }

            yield return new WaitForSeconds(0.25f);

            while (player.transform.position.x > xPos - distance)
            {
                rigidBody.velocity = new Vector2(-speed, rigidBody.velocity.y);
                yield return null;
            }
        }
    }

    /// <summary>
    /// The 2.6s wait is a little longer than the 2.5s fades, so the screen is black and the music
    /// silent before the next build-index scene loads.
    /// </summary>
    private IEnumerator CloseToPlay()
    {
        FadePanel(false, 2.5f);
        audioSource.DOFade(0, 2.5f);

        yield return new WaitForSeconds(2.6f);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
    
    /// <summary>
    /// Same as CloseToPlay with a 0.5s fade, but it loads the scene two build indices ahead.
    /// </summary>
    private IEnumerator CloseToCredits()
    {
        FadePanel(false, 0.5f);
        audioSource.DOFade(0, 0.5f);

        yield return new WaitForSeconds(0.6f);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 2);
    }

    private IEnumerator DisableAfter(float time, GameObject what)
    {
        yield return new WaitForSeconds(time);
        what.SetActive(false);
    }

    /// <summary>
    /// Cycles the hints forever, one at a time.
    /// </summary>
    private IEnumerator SlideHints()
    {
        while (true)
        {
            foreach (RectTransform hint in uiHints)
            {
                Vector2 originalPosition = hint.anchoredPosition;

                // The hint slides to x = 0 in 0.5s; the wait below covers that slide plus 4.5s on
                // screen.
                hint.DOAnchorPosX(0, 0.5f);
                yield return new WaitForSeconds(0.5f + 4.5f);

                // It exits to the mirror of its start and snaps back once off screen. A hint
                // starting at x = -300 leaves toward +300, then resets to -300. The next hint
                // starts entering while this one is still leaving.
                hint.DOAnchorPosX(-originalPosition.x, 0.5f).OnComplete(() => {
                    hint.anchoredPosition = originalPosition;
                });
            }
            // Each round gives back at least one frame, so an empty hint list does not freeze the game.
            yield return null;
        }
    }
}

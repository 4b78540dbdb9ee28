/*
 * Plays the end-of-game sequence. Saved run statistics from PlayerPrefs are used, or sample
 * figures when none exist and statsShow is set in the Inspector. They appear as a series of text
 * panels, each preceded by a shower of physics objects matching its counts, and then the credits
 * object is enabled. With no statistics to show, the credits appear at once. Start chooses the
 * path, the ShowStats coroutine runs the panels in a fixed order while ducking the music, and
 * Update lets Escape fade the music and load the scene at build index 1 at any point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Endgame : MonoBehaviour
{
    public GameObject credits;
    public TextMeshProUGUI statsText;
    public Animator statsAnimator;
    public GameObject caveman;
	public GameObject arnold;
	public GameObject wood;
	public GameObject stone;
	public GameObject food;
	public GameObject fruit;
	public GameObject[] enemies;
	private AudioSource audioSource;
	private SaveStats saveStats;
	/// <summary>
	/// Also works as an Inspector switch: when nothing is saved, setting it true shows the sample
	/// figures built in Start instead of going straight to the credits.
	/// </summary>
	public bool statsShow;

    // Start is called before the first frame update
    void Start()
    {
		audioSource = GetComponent<AudioSource>();
		// The empty-string default makes a missing key read as length zero, so only a saved,
		// non-empty JSON string is parsed.
		if (PlayerPrefs.GetString("stats", "").Length > 0)
		{
			saveStats = JsonUtility.FromJson<SaveStats>(PlayerPrefs.GetString("stats"));
			statsShow = true;
		}
		else if (statsShow)
		{
			// Sample figures are used only when nothing is saved and statsShow was already on,
			// which lets the sequence run without a finished game.
			saveStats = new SaveStats();
			saveStats.time = 900;
			saveStats.cavemenTotal = 10;
			saveStats.cavemenKilled = 2;
			saveStats.arnoldsTotal = 1;
			saveStats.campfiresTotal = 10;
			saveStats.enemiesKilled = 90;
			saveStats.food = 40;
			saveStats.fruitsGiven = 10;
			saveStats.stones = 30;
			saveStats.trees = 50;
		}

        if (statsShow) StartCoroutine(ShowStats());
		else credits.SetActive(true);
    }

	void Update()
	{
		// GetKeyDown is true only on the frame the key goes down, so one fade and load are queued.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// The load happens in OnComplete, so the music reaches silence over half a second
			// before the scene changes.
			audioSource.DOFade(0f, 0.5f).OnComplete(() => {
				SceneManager.LoadScene(1);
			});
		}
	}

    IEnumerator ShowStats() {
		// The starting volume is kept so the music can be ducked to a third during the panels and
		// restored at the end. For example, 0.9 drops to 0.3 over two seconds, and the first panel
		// starts half a second after that fade.
		float originalVolume = audioSource.volume;
		audioSource.DOFade(originalVolume / 3f, 2f);
		yield return new WaitForSeconds(2.5f);
		// Every panel follows the same cadence: trigger doBounce, wait one frame, write the text,
		// hold four seconds, trigger doAway, clear the text after 0.45 seconds and wait 0.55 more.
		// Panels therefore come about five seconds apart.
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		// time is a float, so the division is exact and RoundToInt rounds to the nearest minute,
		// halves to the even one: 150 seconds shows as 2 minutes.
		statsText.text = "It took <b>" + Mathf.RoundToInt(saveStats.time / 60) + "</b> minutes to complete your journey.\nDuring which...";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		for (int f = 0; f < saveStats.cavemenTotal; f++) {
			// Viewport y from 1 to 2 places each spawn up to one screen height above the top edge,
			// so drops arrive staggered; x keeps 10% away from the side edges.
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			GameObject caveClone = Instantiate(caveman, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
			// The push is up to 100 units sideways in a random direction and at most 10 upward, so
			// the falling figures scatter. Alpha cavemen and enemies get the same push, while
			// wood, stone, food and fruit just fall.
			caveClone.GetComponent<Rigidbody2D> ().AddForce (new Vector2 (Random.value * 100f * (Random.value < 0.5f ? -1 : 1), Random.value * 10f));
        }
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		statsText.text = "You rescued <b>" + saveStats.cavemenTotal + "</b> cavemen.";
		if (saveStats.cavemenKilled > 0) statsText.text += "\n<b>" + saveStats.cavemenKilled + "</b> of them unfortunately passed away.";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		for (int f = 0; f < saveStats.arnoldsTotal; f++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			GameObject caveClone = Instantiate(arnold, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
			caveClone.GetComponent<Rigidbody2D> ().AddForce (new Vector2 (Random.value * 100f * (Random.value < 0.5f ? -1 : 1), Random.value * 10f));
        }
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		statsText.text = "The assistance provided by <b>";
		// Exactly one gives the singular wording; any other count, zero included, gives the number
		// followed by the plural.
		statsText.text += saveStats.arnoldsTotal == 1 ? "an alpha caveman" : saveStats.arnoldsTotal + " alpha cavemen";
		statsText.text += "</b> has been precious, and not just for the <b>" + saveStats.campfiresTotal + "</b> campfires.";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		// One piece of wood per tree and one stone per rock are dropped together before their
		// shared panel.
		for (int i = 0; i < saveStats.trees; i++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			Instantiate(wood, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
        }
		for (int i = 0; i < saveStats.stones; i++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			Instantiate(stone, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
        }
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		statsText.text = "To gather the needed resources, you had to chop <b>" + saveStats.trees + " trees</b> ";
		statsText.text += "and to break <b>" + saveStats.stones + " rocks.</b>";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		for (int f = 0; f < saveStats.enemiesKilled; f++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			// Random.Range with integer bounds excludes the upper one, so every index of enemies
			// can be picked; the array must hold at least one prefab.
			GameObject enemyClone = Instantiate(enemies[Random.Range(0, enemies.Length)], pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
			enemyClone.GetComponent<Rigidbody2D> ().AddForce (new Vector2 (Random.value * 100f * (Random.value < 0.5f ? -1 : 1), Random.value * 10f));
        }
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		statsText.text = "You learned to cooperate and, together, you managed to kill <b>";
		statsText.text += saveStats.enemiesKilled + "</b> evil creatures.";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		for (int i = 0; i < saveStats.food; i++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			Instantiate(food, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
        }
		for (int i = 0; i < saveStats.fruitsGiven; i++) {
			Vector2 pos = Camera.main.ViewportToWorldPoint(new Vector2(Random.Range(0.1f, 0.9f), 1f + Random.value));
			Instantiate(fruit, pos, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
        }
		statsAnimator.SetTrigger("doBounce");
		yield return null;
		statsText.text = "But your tribe could not survive without picking up <b>food " + saveStats.food  + "</b> times ";
		statsText.text += "and eating <b>" + saveStats.fruitsGiven + " fruits.</b>";
		yield return new WaitForSeconds(4f);
		statsAnimator.SetTrigger("doAway");
        yield return new WaitForSeconds(0.45f);
        statsText.text = "";
        yield return new WaitForSeconds(0.55f);
		// Volume returns to its starting value over one second as the credits appear.
		audioSource.DOFade(originalVolume, 1f);
        credits.SetActive(true);
    }
}

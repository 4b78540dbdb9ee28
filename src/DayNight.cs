/*
 * Runs an endless day and night cycle. The object spins a full turn each loop, while the main
 * camera background fades from the day colour to the night colour and back, each fade taking half
 * a loop.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class DayNight : MonoBehaviour {

	public bool autoStart;
	public Color colorDay;
	public Color colorNight;

	private void Start () {
		if (autoStart) Init(30f);
	}
	
	private void Update () {
		
	}

	public void Init (float loopTime = 30f) {
		Debug.Log("Called DayNight Init()");
		// Relative rotation with incremental loops adds another 360 degrees each loop, so the spin
		// never snaps back.
		transform.DORotate(new Vector3(0f, 0f, 360f), loopTime, RotateMode.FastBeyond360).SetRelative().SetLoops(-1, LoopType.Incremental);
		StartCoroutine(RotateColor(loopTime));
	}

	private IEnumerator RotateColor (float loopTime) {
		Camera.main.backgroundColor = colorDay;
		while (true) {
			Camera.main.DOColor(colorNight, loopTime / 2f);
			yield return new WaitForSeconds(loopTime / 2f);
			Camera.main.DOColor(colorDay, loopTime / 2f);
			yield return new WaitForSeconds(loopTime / 2f);
		}
	}

}

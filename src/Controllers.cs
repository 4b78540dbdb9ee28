/*
 * Finds the active instance of each controller type when this object awakes, calls its Init and
 * exposes it through a static field, so any script can reach it as Controllers.x. Controllers are
 * set up in the fixed order of Awake, so an Init can use any controller set before it. Each
 * controller found is also added to a list, and the static level load and save methods broadcast
 * to it in that same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class Controllers : MonoBehaviour {

	// Controllers
	public static SettingsController settingsController;
	public static AudioController audioController;
	public static InputController inputController;
	public static TerrainController terrainController;
	public static InventoryController inventoryController;
	public static UIController uiController;
	public static TimeController timeController;
	public static GameController gameController;
	public static List<Controller> controllers;

	private void Awake () {
		Controllers.controllers = new List<Controller>();
		Controllers.settingsController = Init<SettingsController>();
		Controllers.audioController = Init<AudioController>();
		Controllers.inputController = Init<InputController>();
		Controllers.terrainController = Init<TerrainController>();
		Controllers.inventoryController = Init<InventoryController>();
		Controllers.uiController = Init<UIController>();
		Controllers.timeController = Init<TimeController>();
		Controllers.gameController = Init<GameController>();
	}
	
	/// <summary>
	/// Start comes after every Awake in the scene, so the game only runs once all controllers are
	/// set up.
	/// </summary>
	private void Start () {
		Controllers.gameController.Run();
	}
	
	/// <summary>
	/// A controller that is absent or inactive is only logged. Its field stays null and it is left
	/// out of the broadcast list.
	/// </summary>
	private T Init<T>() where T : Controller {
		T controller = GameObject.FindObjectOfType<T>();
		if (controller != null) {
			controller.Init();
			Controllers.controllers.Add(controller);
		} else {
			Debug.LogWarning("Controller '" + typeof(T).FullName + "' not found or disabled.");
		}
		return controller;
	}

	public static void OnLevelLoaded(object storage = null) {
		foreach (Controller controller in Controllers.controllers) {
			controller.OnLevelLoaded(storage);
		}
	}

	public static void OnLevelSaved(object storage) {
		foreach (Controller controller in Controllers.controllers) {
			controller.OnLevelSaved(storage);
		}
	}

}

/*
 * Finds the scene's controllers, initializes them in a fixed order and publishes them through
 * static fields. It starts the menu and passes level load and save events to every registered
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuControllers : MonoBehaviour
{
    public static SettingsController settingsController;
    public static TerrainController terrainController;
    public static MenuController menuController;

    public static List<Controller> controllers;

    void Awake()
    {
        controllers = new List<Controller>();

        // The order matters: MenuController.Init reads settingsController, so SettingsController
        // must be set up first.
        settingsController = Init<SettingsController>();
        terrainController = Init<TerrainController>();
        menuController = Init<MenuController>();
    }

    void Start()
    {
        menuController.Run();
    }

    /// <summary>
    /// Controllers that are not found are logged, left out of the list, and returned as null.
    /// </summary>
    T Init<T>() where T : Controller
    {
        T c = Object.FindObjectOfType<T>();

        if (c != null)
        {
            c.Init();
            controllers.Add(c);
        }
        else
        {
            Debug.LogWarning("Controller '" + typeof(T).FullName + "' not found or disabled.");
        }

        return c;
    }

    /// <summary>
    /// Each controller is called in registration order. The list exists only after Awake has run.
    /// </summary>
    public static void OnLevelLoaded(object storage = null)
    {
        foreach (Controller c in controllers)
        {
            c.OnLevelLoaded(storage);
        }
    }

    public static void OnLevelSaved(object storage)
    {
        foreach (Controller c in controllers)
        {
            c.OnLevelSaved(storage);
        }
    }
}

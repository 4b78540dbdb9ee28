// Stand-in for the engine's UnityEngine.SceneManagement: scenes are builders registered by build
// index; LoadScene swaps the running scene for the next one at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static Scene active = new Scene { buildIndex = -1 };
        static int? next;

        public static void Register(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);
        public static Scene GetActiveScene() => active;
        public static void LoadScene(int buildIndex) => next = buildIndex;
        public static void LoadScene(string name) { foreach (var s in scenes) if (s.Value.name == name) next = s.Key; }

        /// <summary>Loads the scene asked for, if any; called between frames.</summary>
        public static bool LoadPending()
        {
            if (next == null) return false;
            int index = next.Value;
            next = null;
            Simulation.Clear();
            DG.Tweening.DOTween.KillAll();
            active = new Scene { buildIndex = index, name = scenes[index].name };
            Time.timeSinceLevelLoad = 0;
            Simulation.Print("scene " + index + " " + active.name + " loaded");
            Simulation.Build(scenes[index].build);
            return true;
        }
    }
}

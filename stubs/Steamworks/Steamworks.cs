// Stand-in for the Steamworks.NET library and its SteamManager script: there is no Steam client.
// Initialized is true; achievements are kept in memory for the run; a callback keeps its handler
// so that an overlay event can be delivered.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();
        public static int stored;
        public static bool GetAchievement(string name, out bool unlocked) { unlocked = achieved.Contains(name); return true; }
        public static bool SetAchievement(string name) { achieved.Add(name); return true; }
        public static bool StoreStats() { stored++; return true; }
    }

    public class Callback<T>
    {
        static readonly List<Callback<T>> live = new List<Callback<T>>();
        readonly Action<T> handler;
        Callback(Action<T> handler) { this.handler = handler; }
        public static Callback<T> Create(Action<T> handler) { var c = new Callback<T>(handler); live.Add(c); return c; }
        /// <summary>Delivers an event to every callback created for it, as the Steam client would.</summary>
        public static void Deliver(T data) { foreach (var c in live.ToArray()) c.handler(data); }
        public static void Clear() => live.Clear();
    }
}

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized => true;
}

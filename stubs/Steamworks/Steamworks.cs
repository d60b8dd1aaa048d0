// Stand-in for Steamworks.NET with the Steam client absent: initialisation fails, stats calls fail, the overlay does nothing.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>False: no Steam client is running.</summary>
        public static bool Init() { return false; }

        public static void Shutdown() { }
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() { return false; }
    }

    /// <summary>Every call fails, as it does before SteamAPI.Init succeeded.</summary>
    public static class SteamUserStats
    {
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) { return false; }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool SetStat(string pchName, int nData) { return false; }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) { return false; }

        public static bool StoreStats() { return false; }
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default = 0
    }

    public static class SteamFriends
    {
        /// <summary>Does nothing: there is no overlay without the client.</summary>
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    /// <summary>A registered Steam callback; without the client it is never called.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private event DispatchDelegate m_Func;
        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

        public Callback(DispatchDelegate func)
        {
            Register(func);
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null) throw new Exception("Callback function must not be null.");
            m_Func = func;
        }

        public void Unregister()
        {
            m_Func = null;
        }
    }
}

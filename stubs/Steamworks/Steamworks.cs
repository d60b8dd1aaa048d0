// Stand-in for Steamworks.NET with the Steam client absent: initialisation fails, stats calls fail, the overlay does nothing.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>False: no Steam client is running.</summary>
        public static bool Init() { return false; }

        public static bool IsSteamRunning() { return false; }

        public static void RunCallbacks() { }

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
        k_EActivateGameOverlayToWebPageMode_Default = 0,
        k_EActivateGameOverlayToWebPageMode_Modal = 1
    }

    public static class SteamFriends
    {
        /// <summary>Does nothing: there is no overlay without the client.</summary>
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

        public bool IsValid() { return m_SteamID != 0; }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object other) { return other is CSteamID id && Equals(id); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct GameOverlayActivated_t
    {
        public const int k_iCallback = 331;
        public byte m_bActive;
        public byte m_bUserInitiated;
        public uint m_nAppID;
    }

    public abstract class Callback
    {
        public abstract bool IsGameServer { get; }
    }

    /// <summary>A registered Steam callback; without the client it is never called.</summary>
    public sealed class Callback<T> : Callback, IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private event DispatchDelegate m_Func;
        private readonly bool m_bGameServer;

        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func, false); }

        public static Callback<T> CreateGameServer(DispatchDelegate func) { return new Callback<T>(func, true); }

        public Callback(DispatchDelegate func, bool bGameServer = false)
        {
            m_bGameServer = bGameServer;
            Register(func);
        }

        public override bool IsGameServer { get { return m_bGameServer; } }

        public bool IsRegistered { get; private set; }

        public void Register(DispatchDelegate func)
        {
            if (func == null) throw new Exception("Callback function must not be null.");
            m_Func = func;
            IsRegistered = true;
        }

        public void Unregister()
        {
            m_Func = null;
            IsRegistered = false;
        }

        public void Dispose() { Unregister(); }
    }
}

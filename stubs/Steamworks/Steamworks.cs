// Stand-in for Steamworks.NET (the Steam client API): Steam is offline and no DLC is owned, unless a test's own call says otherwise through SteamStandIn.
using System.Collections.Generic;

namespace Steamworks
{
    // Test hook only: nothing in player/ or src/ calls it.
    public static class SteamStandIn
    {
        public static bool Online { get; set; }
        public static HashSet<uint> OwnedDlc { get; } = new HashSet<uint>();
        public static HashSet<string> Achievements { get; } = new HashSet<string>();

        public static void Reset()
        {
            Online = false;
            OwnedDlc.Clear();
            Achievements.Clear();
        }
    }

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0u);
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
        public override bool Equals(object other) => other is AppId_t id && id == this;
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_AddToCart = 1 }
    public enum EFloatingGamepadTextInputMode { k_EFloatingGamepadTextInputModeModeSingleLine = 0 }

    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID) => SteamStandIn.Online && SteamStandIn.OwnedDlc.Contains(appID.m_AppId);
        public static string GetCurrentGameLanguage() => "english";
    }

    public static class SteamUserStats
    {
        // Offline, nothing is set or stored.
        public static bool SetAchievement(string pchName)
        {
            if (!SteamStandIn.Online || pchName == null)
            {
                return false;
            }
            SteamStandIn.Achievements.Add(pchName);
            return true;
        }

        public static bool StoreStats() => SteamStandIn.Online;
    }

    public static class SteamFriends
    {
        // No overlay: the store page does not open here.
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
        public static bool ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode eKeyboardMode, int nTextFieldXPosition, int nTextFieldYPosition, int nTextFieldWidth, int nTextFieldHeight) => false;
    }
}

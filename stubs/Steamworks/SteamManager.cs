// Stand-in for Steamworks.NET's SteamManager (global namespace, as it ships): Initialized says whether Steam is running, which here is SteamStandIn.Online.
public static class SteamManager
{
    public static bool Initialized => Steamworks.SteamStandIn.Online;
}

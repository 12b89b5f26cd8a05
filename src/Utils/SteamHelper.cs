using JALVIVIK.DirtyRace;
using Steamworks;

namespace Utils
{
    public static class SteamHelper
    {
        // The game's language for the language Steam runs in; AUS when Steam is offline or the language is not one of the game's.
        public static Language GetLanguage()
        {
            // The Steamworks API is queried only once SteamManager reports it initialised.
            if (!SteamManager.Initialized)
                return Language.AUS;

            // These are Steam's API language names. Matching is exact, so any other name, English
            // included, gives AUS.
            switch (SteamApps.GetCurrentGameLanguage())
            {
                case "german": return Language.GER;
                case "french": return Language.FRA;
                case "spanish": return Language.ESP;
                case "italian": return Language.ITA;
                case "polish": return Language.POL;
                case "brazilian": return Language.BRA;
                case "danish": return Language.DAN;
                case "turkish": return Language.TUR;
                case "czech": return Language.CZE;
                case "dutch": return Language.NED;
                case "hungarian": return Language.HUN;
                case "ukrainian": return Language.UKR;
                case "romanian": return Language.ROM;
                case "russian": return Language.RUS;
                default: return Language.AUS;
            }
        }
    }
}

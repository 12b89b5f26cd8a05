/*
 * Keeps the achievements still to be earned and turns each one that completes into a profile
 * record, a Steam achievement and an on-screen message. The constructor builds every achievement
 * and then drops those the profile already marks complete, so the set reflects whichever
 * Profile.Instance is current when the constructor runs. UpdateAchievements tests each pending
 * entry, handles a completed one once and removes it.
 */
using System.Collections.Generic;
using UnityEngine;

using Steamworks;

namespace JALVIVIK.DirtyRace
{
public sealed class AchievementManager
{
	/// <summary>
	/// Built when the type is first initialized, which already reads Profile.Instance; Init
	/// replaces it, and Instance returns whichever object is current.
	/// </summary>
	private static AchievementManager instance = new AchievementManager();

    public static AchievementManager Instance
    {
        get { return instance; }
    }

    // a profile's game starts: every achievement is registered again, less those the profile has already
    public static void Init()
    {
        instance = new AchievementManager();
    }

	/// <summary>
	/// Pending achievements only; entries leave the list once completed, so it shrinks over a
	/// session.
	/// </summary>
	private List<AchievementBase> achievements = new List<AchievementBase>();

    private AchievementManager()
    {
        achievements.Add(new AchievementFirstCar());
        achievements.Add(new AchievementDealer());
        achievements.Add(new AchievementMechanic());
        achievements.Add(new AchievementRacer());
        achievements.Add(new AchievementRevhead());
        achievements.Add(new AchievementBackyardBonehead());    // GM.Redland
        achievements.Add(new AchievementDesertDasher());    // GM.Imalona
        achievements.Add(new AchievementRustyRambler());
        achievements.Add(new AchievementAsphaltAutocrat()); // GM.Gutta
        achievements.Add(new AchievementForrestRunner());   // GM.Yanagin
        achievements.Add(new AchievementHillClimber());     // GM.MountYanagin
        achievements.Add(new AchievementDragKing());     // GM.BoodjaLake
        achievements.Add(new AchievementBeastOfTimes());
        achievements.Add(new AchievementPinkSlip());
        achievements.Add(new AchievementFlyingSaucer());    // GM.BulletRun
        achievements.Add(new AchievementExplorer());
        achievements.Add(new AchievementDragster1600());
        achievements.Add(new AchievementDragster800());
        achievements.Add(new AchievementDragster400());
        achievements.Add(new AchievementUnderground());
        achievements.Add(new AchievementButhanbangist());
        achievements.Add(new AchievementWanjist());
        achievements.Add(new AchievementPananist());
        achievements.Add(new AchievementMagurist());
        achievements.Add(new AchievementJinguist());
        achievements.Add(new AchievementNarnooist());
        achievements.Add(new AchievementWaleist());
        achievements.Add(new AchievementYellowAngel());
        achievements.Add(new AchievementTreasureHunter());
        achievements.Add(new AchievementMasterOfRestoration());
        achievements.Add(new AchievementTopDealer());
        achievements.Add(new AchievementTheCollector());
        achievements.Add(new AchievementGasGuzzler());
        achievements.Add(new AchievementBigSpender());
        achievements.Add(new AchievementImTired());
        achievements.Add(new AchievementMedalOfHonor());
        achievements.Add(new AchievementSmoky());
		achievements.Add(new AchievementTheFanatic());
		achievements.Add(new AchievementRealtimeJob());

		// remove all already achieved for performance
        for (int i = achievements.Count - 1; i >=0; i--)
		{
			// Matches by id, not platformId, so this filter relies on the same id string that
			// UpdateAchievements passes to AchievementComplete.
			if (Profile.Instance.IsAchievementCompleted (achievements [i].id))
			{
				achievements.RemoveAt (i);
			}
		}
    }

    public void UpdateAchievements()
    {
        // Walks backwards so RemoveAt(i) shifts only entries already visited; a forward loop would
        // skip the entry after each removal.
        for (int i = achievements.Count - 1; i >= 0; --i)
        {
            if (achievements[i].IsCompleted())
            {
				string id = achievements [i].id;
				string platformId = achievements [i].platformId;
				// The profile records the id before the platform call, so the completion is kept
				// even when RegisterAchievement returns early.
				Profile.Instance.AchievementComplete (id);
				RegisterAchievement(platformId, id);
				GM.Instance.CreateUI("AchievementMessage", 280);
				// The message text is the name and description read with i18n() from keys
				// achievements.<id>.name and achievements.<id>.description, joined by a newline.
				GM.Instance.Event(GameEventType.UI, "achievement", string.Format("{0}\n{1}", ("achievements." + id + ".name").i18n(), ("achievements." + id + ".description").i18n()));
                // Removal stops the message and platform call from repeating on later updates.
                achievements.RemoveAt(i);
            }
        }
    }

    private void RegisterAchievement(string platformId, string id)
	{
		// With no initialized Steam client nothing is sent; otherwise SetAchievement marks
		// platformId and StoreStats submits the change.
		if (!SteamManager.Initialized)
		{
			return;
		}

		SteamUserStats.SetAchievement (platformId);
		SteamUserStats.StoreStats ();
    }

	private void ShowDebugPanel(string platformId, string id)
	{
	}
}
}

/*
 * Grants explorer once the profile reports all six named areas as discovered.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
public class AchievementExplorer : AchievementBase
{
    public override string id => "explorer";
    public override string platformId => id;

    public override bool IsCompleted()
    {
        Profile profile = Profile.Instance;
        // Uses & rather than &&, so all six IsDiscovered calls run even after one returns false;
        // the result is true only when every one is true.
        return profile.IsDiscovered("Imalona") & profile.IsDiscovered("Gutta") & profile.IsDiscovered("Yanagin") &
            profile.IsDiscovered("MountYanagin") & profile.IsDiscovered("BoodjaLake") & profile.IsDiscovered("DoogaMine");
    }
}
}

using System.Collections.Generic;
namespace JALVIVIK.DirtyRace;

/// <summary>
/// A comparer that sorts non-player drivers by their ai skill times the cars max power, from strongest to weakest.
/// Sort is ordered descendingly.
/// </summary>
internal class NpcComparer : IComparer<Driver>
{
    /// <summary>
    /// Casting truncates the difference, so products less than 1 apart compare equal.
    /// </summary>
    public int Compare(Driver a, Driver b) =>
        (int)((b.car.MaxPower * b.car.GetAI(false).npcSkill) - (a.car.MaxPower * a.car.GetAI(false).npcSkill));
}

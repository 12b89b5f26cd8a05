/*
 * Contract every achievement implements: an id, a platform id and a completion test.
 */
namespace JALVIVIK.DirtyRace
{
public abstract class AchievementBase
{
	public abstract string id { get; }
	public abstract string platformId { get; }

	public abstract bool IsCompleted();
}
}

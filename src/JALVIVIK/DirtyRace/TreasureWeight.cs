using System;

namespace JALVIVIK.DirtyRace
{
	// One entry of a container's loot table: the treasure, its relative chance to be drawn, and whether it is epic (at most one epic per container).
	[Serializable]
	public struct TreasureWeight
	{
		public Treasure treasure;
		/// <summary>
		/// A chance of zero or less means the entry is never drawn.
		/// </summary>
		public int chance;
		public bool epic;
	}
}

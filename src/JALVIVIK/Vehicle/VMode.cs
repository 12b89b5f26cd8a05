namespace JALVIVIK.Vehicle
{
	// When a part's 3D model is shown (VComp.visualMode): None never, All always, Edit only in the garage edit mode,
	// Drive only when driving; Cockpit/Full/Cabin are the instruments' views, left as they are by CarLogic.
	public enum VMode
	{
		/// <summary>
		/// Default value, so a zero-initialised visualMode hides the part.
		/// </summary>
		None,
		All,
		Edit,
		Drive,
		Cockpit,
		Full,
		Cabin
	}
}

namespace JALVIVIK.Vehicle
{
	// System of the car a part belongs to (VComp.subsystem); None in CarLogic.Event addresses every system.
	public enum SubSystem
	{
		/// <summary>
		/// First member, so it is the value of any unset SubSystem field.
		/// </summary>
		None,
		Hull,
		Electric,
		Cooling
	}
}

namespace JALVIVIK.Vehicle
{
	// What drives a car: the player, the race AI, a taxi or police run, or a parked/stopped/towed state.
	public enum AIMode
	{
		/// <summary>
		/// Body skips downforce in Parking, TowWait and Towed, and turns damage triggers off in
		/// Parking, Stop and Finish.
		/// </summary>
		None,
		Player,
		Race,
		Taxi,
		Police,
		Ready,
		Stop,
		Finish,
		Reset,
		Parking,
		TowWait,
		TowPullIn,
		TowRelease,
		Towed
	}
}

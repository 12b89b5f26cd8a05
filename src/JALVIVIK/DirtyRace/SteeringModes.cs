namespace JALVIVIK.DirtyRace
{
	// How the driver avatar holds the steering wheel (SteeringWheelAnimator.SteeringMode).
	public enum SteeringModes
	{
		/// <summary>
		/// Values are implicitly 0, 1 and 2, so reordering them changes their numeric values.
		/// </summary>
		TwoHanded,
		PalmSteering,
		MissingWheel
	}
}

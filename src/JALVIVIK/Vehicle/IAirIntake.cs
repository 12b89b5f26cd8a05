namespace JALVIVIK.Vehicle
{
	// A part that lets air into the motor; CarLogic adds up the CFM of all of them.
	public interface IAirIntake
	{
		float CFM { get; }
	}
}

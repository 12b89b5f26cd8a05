namespace JALVIVIK.Vehicle
{
	// A part that adds air drag to the car; CarLogic adds up the Drag of all of them.
	public interface IAirDrag
	{
		float Drag { get; }
	}
}

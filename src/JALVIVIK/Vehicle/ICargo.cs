namespace JALVIVIK.Vehicle
{
	// A part that carries cargo (Body, Bed).
	public interface ICargo
	{
		float GetCargoMassCapacity();
		float GetCargoSpaceCapacity();
		void UpdateCargoVisibility(float usedSpace);
	}
}

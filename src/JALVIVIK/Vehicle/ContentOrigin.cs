namespace JALVIVIK.Vehicle
{
	// Where a part comes from: the game itself or a DLC package of that name.
	public enum ContentOrigin
	{
		BuiltIn,
		Turbo,
		Vision
	}
}

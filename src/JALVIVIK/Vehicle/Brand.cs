namespace JALVIVIK.Vehicle
{
	// Maker of a car or a part (VComp.Brand); None is a generic part that fits any brand.
	public enum Brand
	{
		/// <summary>
		/// None is value 0, so an unset Brand field reads as a generic part.
		/// </summary>
		None,
		Walea,
		MuscleCar,
		SmallCar,
		Buthanbang,
		Narnoo,
		Wanja,
		Jingu,
		Magura,
		Burnu,
		Euroa1,
		Euroa2,
		NicoOil,
		Panania,
		Camira,
		Kanji,
		Beetle,
		Abrogard
	}
}

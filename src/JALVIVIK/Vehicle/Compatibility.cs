namespace JALVIVIK.Vehicle
{
	// Result of VComp.CheckCompatibility: Compatible, or the reason a part does not fit (GM.GetCompatibilityResult shows
	// the text "vcomp.compatibility.<reason in lower case>").
	public enum Compatibility
	{
		Compatible,
		Incompatible,
		Brand,
		Size,
		Distribution,
		Manifold,
		Midpipe,
		/// <summary>
		/// Carburetor returns this when a raised supercharger meets a hood-mounted air intake.
		/// </summary>
		Scoop
	}
}

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// A part of the drivetrain: takes torque (tq), brake torque (bq) and the inertia of the parts before it (ic).
	/// </summary>
	public interface IDrivetrain {
		/// <summary>
		/// Motor passes negative drive torque as positive bq, never both at once.
		/// </summary>
		void ApplyTorque(float tq, float bq, float ic);
	}
}

namespace JALVIVIK.Utility
{
	// Counts seconds given to Tick; Elapsed once Interval seconds have gone by since the last Reset.
	public class Timer
	{
		public float Interval { get; set; }

		public bool Elapsed
		{
			get
			{
				// Stays true until Reset, since Tick only adds; an Interval of 0 is elapsed at
				// once.
				return time >= Interval;
			}
		}

		public void Tick(float deltaTime)
		{
			time += deltaTime;
		}

		/// <summary>
		/// A positive startTime shortens the next wait and a negative one lengthens it.
		/// </summary>
		public void Reset(float startTime)
		{
			time = startTime;
		}

		private float time;
	}
}

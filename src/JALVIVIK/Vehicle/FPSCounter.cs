using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class FPSCounter : MonoBehaviour
	{
		public float   updateInterval;

		float    accum   = 0.0f; // Time accumulated over the interval
		float    timeleft; // Left time for current interval
		int      fpsFrames = 0;	// Frames Per Second
		int      lpsFrames = 0;	// Logic Per Second
		float    lps = 0;
		float    fps = 0;

		void  Awake()
		{
			timeleft  = updateInterval;
			accum   = 0;
			fpsFrames   = 0;
			lpsFrames   = 0;
			lps = 0;
			fps = 0;
		}
		
		// Update is called once per frame
		void Update()
		{
			float deltaTime = Time.deltaTime; // Esto no es tiempo delta, sino la duracion del frame
			timeleft -= deltaTime;
			accum += deltaTime;
			// Paused frames (deltaTime 0) add no time and are not counted as rendered frames.
			if (deltaTime != 0f) ++fpsFrames;

			// Interval ended - update gui text and start new interval
			if(timeleft <= 0.0)
			{
				//UPDATE VALUES
				lps = (float) lpsFrames / accum;
				// Rates divide by the measured accum rather than updateInterval, because the last
				// frame overshoots the interval. For example, 31 frames in 0.52 s gives about 59.6
				// fps.
				fps = (float) fpsFrames / accum;
				OnTrigger(fps, lps);

				//Reset variables
				timeleft = updateInterval;
				accum = 0.0f;
				fpsFrames = 0;
				lpsFrames = 0;
	        }
		}
		
		void FixedUpdate()
		{
			// Counts physics steps; the count is reported as lps over the same interval.
			++lpsFrames;
		}

		public virtual void OnTrigger (float fps, float lps)
		{
		}

	}
}

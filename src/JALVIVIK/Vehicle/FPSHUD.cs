/*
 * Shows the frame rate and the LPS figure in a UI Text on the same object, rewritten on each
 * OnTrigger call from the counter base, and colours it by frame rate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
	public class FPSHUD : FPSCounter
	{
		public Text fpsText;
		private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(16);

		void Start()
		{
			this.fpsText = this.GetComponent<Text>();
			if (this.fpsText == null)
			{
				this.enabled = false;
				return;
			}
			// The text starts hidden, and OnTrigger writes nothing until something enables it.
			this.fpsText.enabled = false;
		}

		public override void OnTrigger(float fps, float lps)
		{
			if (this.fpsText.enabled)
			{
				// One builder is cleared and reused for every refresh.
				this.stringBuilder.Clear();
				this.stringBuilder.Append("FPS:");
				this.stringBuilder.Concat(Mathf.RoundToInt(fps), 1);
				this.stringBuilder.Append(" LPS:");
				this.stringBuilder.Concat(Mathf.RoundToInt(lps), 1);
				this.fpsText.text = stringBuilder.ToString();
				// Example: 25 fps is not under 10 but is under 30, so it shows yellow.
				if (fps < 10f)
				{
					this.fpsText.color = Color.red;
				}
				else
				{
					if (fps < 30f)
					{
						this.fpsText.color = Color.yellow;
					}
					else
					{
						this.fpsText.color = Color.green;
					}
				}
			}
		}
	}
}

/*
 * Every frame, shows the player car's DifferentialBox gearPosR on a slider and two texts. The
 * slider turns red when the value is exactly 0.5 and white otherwise. It also tracks a running
 * maximum of torque times ratio. With no car, or no box found under "Root", the slider is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;

public class GearposSlider : MonoBehaviour
{
	public Slider slider;

    public Text text;

    public Text text2;

    public Text text3;

    /// <summary>
    /// Starts at zero and is never reset, so it holds the highest positive torque * ratio seen
    /// since this component was created.
    /// </summary>
    private float max;


    // Update is called once per frame
    void Update () {
	    if (GM.Instance.Player.car != null)
        {
            DifferentialBox div = (DifferentialBox)GM.Instance.Player.car.Get("DifferentialBox", "Root");

            if (div != null)
            {
                slider.value = div.gearPosR;

                // Exact float comparison, so only a value of precisely 0.5 turns the slider red.
                if (div.gearPosR == 0.5f)
                {
                    ColorBlock colors = slider.colors;
                    colors.normalColor = Color.red;
                    slider.colors = colors;
                }
                else
                {
                    ColorBlock colors = slider.colors;
                    colors.normalColor = Color.white;
                    slider.colors = colors;
                }

                text.text = string.Format("gearpos:{0:F2}", div.gearPosR);

                // Example: torque 200 at ratio 3.5 gives 700, shown with no decimals.
                float torqueByRatio = div.torque * div.ratio;

                text2.text = string.Format("tq*ratio: {0:F0}", torqueByRatio);

                if (torqueByRatio > max)
                {
                    max = torqueByRatio;
                }

                text3.text = string.Format("max: {0:F0}", max);
            }
            else
            {
                slider.enabled = false;
            }
        } else
        {
            slider.enabled = false;
        }
	}
}

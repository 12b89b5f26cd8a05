/*
 * Debug overlay for the player car's tires, toggled with F1 by default. Init collects every Tire
 * under the car and hides the four corner texts. Update runs Init again while the tire array is
 * null or the player's car changes. While the overlay is visible, Update writes each tire's line
 * into the text for its corner.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

public class TireDebug : MonoBehaviour
{
    public bool dontDestroyOnLoad = true;

    public KeyCode activateKey = KeyCode.F1;

    public Text textFR;

    public Text textFL;

    public Text textRR;

    public Text textRL;

    private JALVIVIK.Vehicle.CarLogic car = null;

    private Tire[] tires;

    private bool isVisible = false;

    private void Awake()
    {
        if (dontDestroyOnLoad == true)
        {
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
    }

    private void OnEnable()
    {
        Init();
    }

    private void Init()
    {
        car = null;
        tires = null;

        if (GM.Instance.Player != null && GM.Instance.Player.car != null)
        {
            car = GM.Instance.Player.car;
            tires = car.GetComponentsInChildren<Tire>();
        }

        // Runs inside SetVisible(true) as well; the caller then assigns isVisible afterwards, so a
        // show request ends with the overlay visible and freshly collected tires.
        SetVisible(false);
    }

    private void SetVisible(bool visible)
    {
        if (visible && !isVisible)
        {
            Init();
        }

        isVisible = visible;
        textFL.enabled = visible;
        textFR.enabled = visible;
        textRL.enabled = visible;
        textRR.enabled = visible;
    }

    private void Update()
    {
        // With no player car, tires stays null and Init runs every frame.
        if (tires == null || (GM.Instance.Player != null && car != GM.Instance.Player.car))
        {
            Init();
            return;
        }


        if (Input.GetKeyDown(activateKey))
        {
            SetVisible(!isVisible);
        }

        if (isVisible)
        {
            foreach (Tire tire in tires)
            {

                // Modifier and grip are fractions printed as percentages: 0.95 becomes "95.00%".
                // Temperature is in C and pressure in bar.
                string text = string.Format("S:{0:F2}% T:{1:F2}C P:{2:F2}bar Grip:{3:F2}%", tire.Modifier * 100f,
                                            tire.SurfaceTemperature,
                                            tire.AirPressure, tire.SurfaceGrip * 100f);

                // Tires are matched by IsFront and IsLeft. If two tires share a corner, the later
                // one in the array overwrites the earlier one's line.
                if (tire.IsFront && tire.IsLeft)
                {
                    textFL.text = text;

                }
                else if (tire.IsFront && !tire.IsLeft)
                {

                    textFR.text = text;
                }
                else if (!tire.IsFront && tire.IsLeft)
                {

                    textRL.text = text;

                }
                else if (!tire.IsFront && !tire.IsLeft)
                {
                    textRR.text = text;

                }
            }
        }
    }

}

/*
 * Shows brake readouts for each wheel of the player's car in four UI texts, and a key toggles
 * them. Init takes the car and its Brake components from GM.Instance.Player and hides the texts.
 * Update runs Init again whenever no brakes are cached or the player has changed cars. Otherwise
 * it handles the toggle key, and while the texts are visible it formats each brake's modifier,
 * temperature and torque into the text for that brake's corner.
 */
using JALVIVIK.Vehicle;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;

public class BrakeDebug : MonoBehaviour
{
    public bool dontDestroyOnLoad = true;

    public KeyCode activateKey = KeyCode.F4;
    
    public Text textFR;
    public Text textFL;
    public Text textRR;
    public Text textRL;

    /// <summary>
    /// Both fields stay null until a player car exists, so Update keeps calling Init each frame
    /// until then.
    /// </summary>
    private CarLogic car;
    private Brake[] brakes;
    
    private bool isVisible;

    private void Awake()
    {
        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnEnable()
    {
        Init();
    }

    private void Init()
    {
        // Cleared first so that a missing player or car leaves nothing stale behind.
        car = null;
        brakes = null;

        if (GM.Instance.Player != null && GM.Instance.Player.car != null)
        {
            car = GM.Instance.Player.car;
            brakes = car.GetComponentsInChildren<Brake>();
        }
        
        // Every re-init hides the panel, including the one triggered by a car change.
        SetVisible(false);
    }

    private void SetVisible(bool visible)
    {
        if (visible)
        {
            if (!isVisible)
            {
                // Init ends with SetVisible(false), which clears isVisible. The lines below then
                // apply the requested state, so the panel still ends up shown, now with fresh
                // brake references.
                Init();
            }
        }

        isVisible = visible;

        textFL.enabled = visible;
        textFR.enabled = visible;
        textRL.enabled = visible;
        textRR.enabled = visible;
    }

    private void Update()
    {
        // Returns right after Init, so that frame reads no key and draws nothing.
        if (brakes == null || (GM.Instance.Player != null && car != GM.Instance.Player.car))
        {
            Init();
            return;
        }
        
        if (Input.GetKeyDown(activateKey))
        {
            SetVisible(!isVisible);
        }

        if (!isVisible)
        {
            return;
        }
        
        foreach (var brake in brakes)
        {
            if (brake != null && brake.Inited)
            {
                // Foot brake and handbrake inputs are added together and clamped to 0..1.
                var brakePressure = Mathf.Clamp01(car.brake + car.handbrake);
                // Applied torque as a percent of the maximum for the current pressure. For
                // example, brakePower 1000, pressure 0.5 and brakeTorque 400 give 400 / 500 * 100
                // = 80%. A pressure of 0 yields 0 so there is no division by zero.
                var brakeCurr = brakePressure > 0f ? (brake.brakeTorque / (brake.brakePower * brakePressure)) * 100f : 0f;
                var output =
                    $"S:{brake.Modifier * 100f:F2}% T:{brake.Temperature:F2}C B:{brake.brakeTorque:F2}  {brakeCurr:F1}%";

                // The corner comes from IsFront and IsLeft. If two brakes share a corner, the
                // later one in the array overwrites the text.
                if (brake.IsFront && brake.IsLeft)
                {
                    textFL.text = output;
                }
                else if (brake.IsFront && !brake.IsLeft)
                {
                    textFR.text = output;
                }
                else if (!brake.IsFront && brake.IsLeft)
                {
                    textRL.text = output;
                }
                else if (!brake.IsFront && !brake.IsLeft)
                {
                    textRR.text = output;
                }
            }
        }
    }
}

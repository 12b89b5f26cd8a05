/*
 * Toggles two panels that print the player car's oldFrame and newFrame as text. F2 and F3 flip the
 * panels by default. Update re-reads the car through Init whenever a text field is missing or the
 * player's car changes. Init keeps the visibility flags, so a panel stays open across car changes.
 * While a panel is visible, its text is rewritten every frame.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

public class FrameDebug : MonoBehaviour
{
    public KeyCode activateOldFrame = KeyCode.F2;

    public KeyCode activateNewFrame = KeyCode.F3;

    public GameObject panelOld;

    public GameObject panelNew;

    public Text textOldframe;

    public Text textNewframe;

    private JALVIVIK.Vehicle.CarLogic car;

    private bool isVisibleOld = false;
    private bool isVisibleNew = false;

    private void Awake()
    {
    }

    private void OnEnable()
    {
        Init();
    }

    private void Init()
    {
        car = null;

        if (GM.Instance.Player != null && GM.Instance.Player.car != null)
        {
            car = GM.Instance.Player.car;
        }

        // Panels are re-applied from the stored flags, which Init never resets.
        SetVisible();
    }

    private void SetVisible()
    {
        panelOld.SetActive(isVisibleOld);
        panelNew.SetActive(isVisibleNew);
    }

    private void Update()
    {
        if (textOldframe == null || textNewframe == null || (GM.Instance.Player != null && car != GM.Instance.Player.car))
        {
            Init();
            return;
        }

        if (car != null)
        {
            // The else-if means that when both keys are pressed in one frame, only the old-frame
            // panel toggles.
            if (Input.GetKeyDown(activateOldFrame))
            {
                isVisibleOld = !isVisibleOld;
                SetVisible();
            } else if (Input.GetKeyDown(activateNewFrame))
            {
                isVisibleNew = !isVisibleNew;
                SetVisible();
            }

            if (isVisibleOld)
            {
                textOldframe.text = car.oldFrame.ToString();
            }

            if (isVisibleNew)
            {
                textNewframe.text = car.newFrame.ToString();
            }
        }
    }
}

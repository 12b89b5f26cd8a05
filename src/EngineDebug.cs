/*
 * Engine telemetry panel for the player's car. Init reads the motor's fixed data into text fields
 * and builds two chart datasets. Each LateUpdate, while the panel is visible, Refresh reads
 * car.oldFrame into sliders, coloured labels and a moving rpm marker. Init gets car and motor from
 * GM.Instance.Player and resets the measured maxima. If it gets past its early exits, it ends by
 * hiding the panel. LateUpdate runs Init again whenever car or motor is missing or the player's
 * car changes. totalDataSet is filled row by row, and SetPosition derives rpmDataSet from its row
 * 2, so that row must be built before SetPosition reads it.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine.UI;
using JALVIVIK.ProChart;

public class EngineDebug : MonoBehaviour
{
    /// <summary>
    /// Selects how SetPosition draws the current rpm into rpmDataSet: one column holding live
    /// torque, a 0/1 fill up to the rpm, or the net torque row copied up to the rpm.
    /// </summary>
    public enum PositionMode
    {
        SINGLE,
        FILL,
        FILL_WITH_TORQUE
    };

    public PositionMode rpmPositionMode = PositionMode.SINGLE;

    public bool dontDestroyOnLoad = true;

    public GameObject mainPanel;

    public Text textRpmInfo;
    public Text maxInfo;
    public Text textInfo;
    public Text textRpm;
    public Text textTorque;
    public Text textTorquePerc;
    public Text textHP;
    public Text textCFM;
    public Text textBoost;
    public Text torqueLabel;
    public Text textPowerValue;
    public Text textDamageValue;
    public Text textTemp;

    public Slider throttleSlider;

    public Slider brakeSlider;

    public Slider airBrakeSlider;

    public Slider clutchSlider;

    public Slider torqueSlider;

    public Slider flywheelSlider;

    public Slider frictionSlider;

    public Slider loadSlider;

    public Slider loadOtherSlider;

    public Slider rpmSlider;

    public Slider airSlider;

    public Slider boostSlider;

    public Slider powerSlider;

    public Slider damageSlider;

    public Image revlimiterFlag;

    public LineChart totalChart;

    public BarChart rpmChart;

    /// <summary>
    /// Fixed full scale for boostSlider and the figure printed in textBoost; nothing in this class
    /// changes it.
    /// </summary>
    private float maxBoost = 5.0f;
    private JALVIVIK.Vehicle.CarLogic car = null;
    private JALVIVIK.Vehicle.Motor motor = null;
    private JALVIVIK.Vehicle.Carburetor carb = null;
    private bool isVisible = false;

    /// <summary>
    /// Showing the panel from a hidden state first runs Init, and Init itself sets Visible to
    /// false. The assignments below run after Init returns and overwrite that, so the panel ends up
    /// shown with freshly reset maxima.
    /// </summary>
    public bool Visible
    {
        get
        {
            return isVisible;
        }

        set
        {
            if (value == true && isVisible == false)
            {
                Init();
            }

            isVisible = value;
            mainPanel.SetActive(value);
            textInfo.enabled = value;
            textRpmInfo.enabled = value;
            maxInfo.enabled = value;
        }
    }

    /// <summary>
    /// Peak torque from motor.FindMaxTorque; every torque slider and torque percentage in Refresh
    /// is divided by it.
    /// </summary>
    private float maxTorque = 0f;
    /// <summary>
    /// Running maxima taken from frames in Refresh. Only Init resets them to zero, so they cover
    /// the time since the last Init.
    /// </summary>
    private float measuredMaxTq = 0f;
    private float measuredMaxRpm = 0f;
    private float measuredMaxCfm = 0f;
    private float measuredBestCFM = 0f;
    private float measuredBestRpm = 0f;

    private void Awake()
    {
        // With the flag set, the panel survives scene loads, and LateUpdate notices the new player
        // car and calls Init.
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
        // The references are cleared first, so any early return below leaves car or motor null and
        // LateUpdate retries Init on the next frame.
        car = null;
        motor = null;
        measuredMaxCfm = 0f;
        measuredBestCFM = 0f;
        measuredMaxRpm = 0f;
        measuredBestRpm = 0f;
        measuredMaxTq = 0f;
        maxTorque = 0f;

        if (textInfo == null || textRpmInfo == null)
        {
            return;
        }

        if (GM.Instance.Player != null && GM.Instance.Player.car != null)
        {
            car = GM.Instance.Player.car;
            motor = car.motor;

            //Get racer car
            if (car == null)
            {
                textInfo.text = "No car!";
                return;
            }

            if (motor == null)
            {
                textInfo.text = "No engine!";
            }
            else if (motor.Inited == false)
            {
                textInfo.text = "Engine not yet intited!";
            }
            else
            {
                maxTorque = motor.FindMaxTorque();

                // Worked example: displacement 2000 and MaxRPM 6000 give 2000 * 0.0610237441 =
                // 122.05, then * 6000 / 3456 = 211.9, floored to 211, which is printed after "real
                // CFM".
                float displacement = Mathf.Floor(motor.displacement * 0.0610237441f * motor.MaxRPM / 3456f);
                // The same product scales torque curve row 0 in the chart, so the text and the
                // chart use one scale.
                float factor = motor.PerformanceUpgrade * VFactory.powerDistributionFactor;

                float rpm = motor.BestRPM;
                float tq = motor.torqueCurve.Evaluate(rpm) * factor;
                float tq2 = motor.GetFlywheelTorqueAtRPM(rpm, 0f) * factor;
                float brakeTq = motor.frictionCurve.Evaluate(rpm) * motor.brakeForce * VFactory.powerDistributionFactor;
                // Net torque at BestRPM is the flywheel term plus scaled torque minus friction
                // times brakeForce; for example 40 + 300 - 25 = 315.
                float tqSum = tq2 + tq - brakeTq;

                // Placeholders 1 and 0 put the brand before the motor name, and DropRPM is passed
                // negated.
                textInfo.text = string.Format("<color=orange>{1} {0}</color>\n" +
                    "Min/Best/Max/Top/Cut/Drop:\n<color=white>@{2} / @{3}</color> / <color=orange>@{4}</color> / <color=red>@{5}</color> / <color=yellow>@{6}</color> / {7}\n" +
                    "maxTorque:{8}\n" +
                    "netTq:{9}\n" +
                    "flyTq:{10} frTq:{11}\n" +
                    "total:{12}\n" +
                    "Max CFM:{13} / real CFM:{14}",
                    motor.name, motor.Brand, motor.MinRPM, motor.BestRPM, motor.MaxRPM, motor.TopRPM, motor.LimitRPM, -motor.DropRPM, motor.MaxTorque,
                    tq,
                    tq2, brakeTq, tqSum, motor.optimalFlow, displacement);

                textRpmInfo.text = string.Format("HP:{0:F0} perfExtra:{1:F2}\nRPM: -", car.MaxPower, motor.PerformanceUpgrade);

                textHP.text = string.Format("{0:F0}", car.MaxPower);

                textPowerValue.text = string.Format("{0:F0}%", motor.Power);
                textDamageValue.text = string.Format("{0:F0}%", 1f - motor.Modifier);
                textTemp.text = string.Format("{0:F0} C", motor.temperature);

                //construct dataset
                Color green = Color.green;
                Color red = Color.red;
                Color blue = Color.blue;
                Color white = Color.white;
                Color black = Color.black;

                // An existing dataset with rows is cleared and reused; a missing or row-less one
                // is replaced by a new instance.
                if (totalDataSet != null && totalDataSet.Rows > 0)
                {
                    totalDataSet.Clear();

                }
                else
                {
                    totalDataSet = new ChartData2D();
                }

                if (rpmDataSet != null && rpmDataSet.Rows > 0)
                {
                    rpmDataSet.Clear();
                }
                else
                {
                    rpmDataSet = new ChartData2D();
                }

                // Column width in rpm, so each chart column covers one step of this size; for
                // example MaxRPM 6000 gives 120, and a curve ending at 7000 rpm then fills columns
                // 0 to 58.
                int sample = System.Convert.ToInt32(motor.MaxRPM / 50);
                // Rows 0 to 3 hold scaled torque, scaled friction, net torque and flywheel torque.
                // The SetColor calls below address the same indices, so the two must stay in step.
                SetCurve(ref totalDataSet, motor.torqueCurve, 0, motor.PerformanceUpgrade * VFactory.powerDistributionFactor, sample);
                SetCurve(ref totalDataSet, motor.frictionCurve, 1, motor.brakeForce * VFactory.powerDistributionFactor, sample);
                GenerateTorqueCurve(motor, ref totalDataSet, 2, sample);
                GenerateFlywheelCurve(motor, ref totalDataSet, 3, sample);

                totalChart.SetColor(0, green);
                totalChart.SetColor(1, red);
                totalChart.SetColor(2, white);
                totalChart.SetColor(3, blue);
                totalChart.SetValues(ref totalDataSet);

                // A value of 0 puts the marker in the first column before any live rpm is known;
                // row 2 is the net torque row used by FILL_WITH_TORQUE.
                SetPosition(ref rpmDataSet, 0, 0, totalDataSet, 2, sample);

                rpmChart.SetColor(0, black);
                rpmChart.SetValues(ref rpmDataSet);
            }
        }

        Visible = false;
    }

    private void LateUpdate()
    {
        // This is also true while the player has no car, so Init then runs every frame and keeps
        // the panel hidden.
        if (car == null || motor == null || (GM.Instance.Player != null && car != GM.Instance.Player.car))
        {
            Init();
            return;
        }

        if (isVisible)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        // oldFrame is the only source for the live readouts, so nothing updates until the car has
        // one.
        if (car == null || motor == null || car.oldFrame == null)
        {
            return;
        }

        VFrame frame = car.oldFrame;

        // Rpm and airflow are captured from the same frame as the torque peak, so the "TQ @rpm"
        // and "best" CFM figures describe that one moment.
        if (measuredMaxTq < frame.torqueMotor)
        {
            measuredMaxTq = frame.torqueMotor;
            measuredBestRpm = frame.rpmMotor;
            measuredBestCFM = frame.airFlowMotor;
        }

        if (measuredMaxRpm < frame.rpmMotor)
        {
            measuredMaxRpm = frame.rpmMotor;
        }

        if (measuredMaxCfm < frame.airFlowMotor)
        {
            measuredMaxCfm = frame.airFlowMotor;
        }

        if (textRpmInfo != null)
        {
            textRpmInfo.text = string.Format("rpmStep:{0} / {1}  torque:{2} brake:{3}\nHP:{4:F0} perfExtra:{5:F2}", motor.RpmInc, motor.MaxRpmInc, motor.torque, motor.brakeTorque, car.MaxPower, motor.PerformanceUpgrade);
        }

        if (maxInfo != null)
        {
            maxInfo.text = string.Format("<color=white>Measured MAX:</color>\n\nRPM: <color=white>@{0:F0}</color>\nBest RPM: <color=white>@{1:F0}</color>\nTQ:<color=white>{2:F0}</color> @{3:F0}\nCFM: best:{4:F0} max:<color=white>{5:F0}</color>",
                measuredMaxRpm, motor.BestRPM, measuredMaxTq, measuredBestRpm, measuredBestCFM, measuredMaxCfm);
        }

        // Any positive engine brake torque takes over the torque slider: it then shows brake
        // torque in red labelled BRK, and otherwise drive torque in green labelled T+A.
        if (frame.brakeTorqueMotor > 0f)
        {
            torqueSlider.value = frame.brakeTorqueMotor / maxTorque;
            SetFillColor(torqueSlider, Color.red);
            torqueLabel.color = Color.red;
            torqueLabel.text = "BRK";
        }
        else
        {
            torqueSlider.value = frame.torqueMotor / maxTorque;
            SetFillColor(torqueSlider, Color.green);
            torqueLabel.color = Color.white;
            torqueLabel.text = "T+A";
        }

        throttleSlider.value = frame.throttleCarb;
        brakeSlider.value = frame.brakeTorque / car.MaxBrakePower;
        // Flywheel torque is shown by magnitude, and its sign is carried by the fill colour set
        // two lines below.
        flywheelSlider.value = Mathf.Abs(frame.torqueFlywheel / maxTorque);
        frictionSlider.value = frame.frictionMotor / maxTorque;
        airBrakeSlider.value = frame.airBrakeMotor / maxTorque;
        SetFillColor(flywheelSlider, frame.torqueFlywheel < 0f ? Color.red : Color.green);
        loadSlider.value = frame.loadMotor / maxTorque;
        // Load minus reflected torque, scaled like the other torque sliders.
        loadOtherSlider.value = (frame.loadMotor - frame.torqueReflected) / maxTorque;
        clutchSlider.value = frame.shiftClutch;
        // Scaled against TopRPM. The fill turns yellow from BestRPM and red from MaxRPM.
        rpmSlider.value = frame.rpmMotor / motor.TopRPM;
        SetFillColor(rpmSlider, frame.rpmMotor >= motor.MaxRPM ? Color.red : (frame.rpmMotor >= motor.BestRPM ? Color.yellow : Color.white));
        // Share of torque attributed to boost: 300 torque at airBoost 1.5 gives 300 - 300 / 1.5 =
        // 100. Zero or negative boost shows 0.
        airSlider.value = frame.airBoost > 0f ? frame.torqueMotor - frame.torqueMotor / frame.airBoost : 0f;
        boostSlider.value = frame.airBoost / maxBoost;
        powerSlider.value = frame.powerMotor / motor.Power;
        damageSlider.value = 1.0f - motor.Modifier;
        revlimiterFlag.color = motor.revlimiter ? Color.red : Color.green;

        textBoost.text = string.Format("{0} Bar", maxBoost);
        textRpm.text = string.Format("<color={0}>{1:F0}</color>", frame.rpmMotor > motor.MaxRPM ? "red" : "white", frame.rpmMotor);
        // Orange above the FindMaxTorque peak, red below zero, lime in between; the percentage
        // line below also shows exactly zero in red.
        textTorque.text = string.Format("<color={0}>{1:F0}</color>", frame.torqueMotor > maxTorque ? "orange" : (frame.torqueMotor < 0 ? "red" : "lime"), frame.torqueMotor);
        textTorquePerc.text = string.Format("<color={0}>{1:F0}%</color>", frame.torqueMotor > maxTorque ? "orange" : (frame.torqueMotor <= 0 ? "red" : "lime"), frame.torqueMotor / maxTorque * 100f);
        textCFM.text = string.Format("{0:F0}", frame.airFlow);
        textTemp.text = string.Format("{0:F0} C", frame.tempMotor);
        // Red from 100 C, cyan below 70 C, green in between.
        textTemp.color = frame.tempMotor >= 100.0f ? Color.red : (frame.tempMotor < 70.0 ? Color.cyan : Color.green);
        textPowerValue.text = string.Format("{0:F0}%", frame.powerMotor * 100f);
        textDamageValue.text = string.Format("{0:F0}%", (1f - motor.Modifier) * 100f);

        // Uses the same column width as Init so that marker columns line up with totalDataSet
        // columns.
        SetPosition(ref rpmDataSet, 0, Mathf.FloorToInt(frame.rpmMotor), totalDataSet, 2, System.Convert.ToInt32(motor.MaxRPM / 50));
    }

    /// <summary>
    /// Expects the standard Unity slider hierarchy, with a child "Fill Area" holding "Fill" with an
    /// Image; a null slider is ignored.
    /// </summary>
    private void SetFillColor(Slider slider, Color color)
    {
        if (slider != null)
        {
            slider.gameObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color = color;
        }
    }

    /// <summary>
    /// Writes net torque into one row: flywheel torque at each rpm, plus the torque curve times
    /// PerformanceUpgrade and powerDistributionFactor, minus the friction curve times brakeForce
    /// and powerDistributionFactor. Column = rpm / sample.
    /// </summary>
    public void GenerateTorqueCurve(Motor motor, ref ChartData2D dataSet, int row = 0, int sample = 100)
    {
        if (motor == null)
        {
            return;
        }

        if (dataSet != null && motor.torqueCurve != null && motor.frictionCurve != null && sample > 0 && row >= 0 && motor != null)
        {
            int lengthTq = motor.torqueCurve.length;
            int lengthFr = motor.frictionCurve.length;


            // Both curves need at least two keys, otherwise the row is left untouched.
            if (lengthTq > 1 && lengthFr > 1)
            {
                float endTq = motor.torqueCurve[lengthTq - 1].time;
                float endFr = motor.frictionCurve[lengthFr - 1].time;

                // Columns run up to the torque curve's last key time. Past the friction curve's
                // last key, the friction term is taken as zero.
                for (int rpm = 0; rpm < endTq; rpm += sample)
                {
                    float tq2 = motor.GetFlywheelTorqueAtRPM(rpm, 0f);
                    float tq = motor.torqueCurve.Evaluate(rpm) * motor.PerformanceUpgrade * VFactory.powerDistributionFactor;
                    float brakeTq = 0f;

                    if (rpm < endFr)
                    {
                        brakeTq = motor.frictionCurve.Evaluate(rpm) * motor.brakeForce * VFactory.powerDistributionFactor;
                    }


                    dataSet[row, rpm / sample] = tq2 + tq - brakeTq;
                }
            }
        }
    }

    /// <summary>
    /// Writes curveA plus curveB, or curveA minus curveB when deduct is set, into one row using the
    /// same column scheme as SetCurve. curveB counts as zero past its last key, and both curves
    /// need at least two keys.
    /// </summary>
    public void SumCurves(ref ChartData2D dataSet, AnimationCurve curveA, AnimationCurve curveB, int row = 0, bool deduct = false, int sample = 100)
    {
        if (dataSet != null && curveA != null && curveB != null && sample > 0 && row >= 0)
        {
            int lengthA = curveA.length;
            int lengthB = curveB.length;


            if (lengthA > 1 && lengthB > 1)
            {
                float endA = curveA[lengthA - 1].time;
                float endB = curveB[lengthB - 1].time;

                for (int rpm = 0; rpm < endA; rpm += sample)
                {
                    float torqueA = curveA.Evaluate(rpm);
                    float torqueB = 0f;

                    if (rpm < endB)
                    {
                        torqueB = curveB.Evaluate(rpm);
                    }


                    float result = deduct ? torqueA - torqueB : torqueA + torqueB;

                    dataSet[row, rpm / sample] = result;
                }
            }
        }
    }

    /// <summary>
    /// Unlike the curve-based rows, this row runs up to and including TopRPM; for example TopRPM
    /// 7200 with sample 120 ends at column 60.
    /// </summary>
    public void GenerateFlywheelCurve(Motor motor, ref ChartData2D dataSet, int row = 0, int sample = 100)
    {
        if (motor != null && sample > 0 && row >= 0)
        {
            float endFlywheel = motor.TopRPM;

            for (int rpm = 0; rpm <= endFlywheel; rpm += sample)
            {
                int step = rpm / sample;
                dataSet[row, step] = motor.GetFlywheelTorqueAtRPM(rpm, 0f);
            }
        }
    }

    /// <summary>
    /// Writes a single curve scaled by multiplier. It needs only one key, and sampling stops before
    /// that key's time; for example a last key at 7000 with sample 120 writes columns 0 to 58.
    /// </summary>
    public void SetCurve(ref ChartData2D dataSet, AnimationCurve curve, int row = 0, float multiplier = 1f, int sample = 100)
    {
        if (curve != null && sample > 0 && row >= 0)
        {
            int length = curve.length;

            if (length > 0)
            {
                float endTq = curve[length - 1].time;

                for (int rpm = 0; rpm < endTq; rpm += sample)
                {
                    int step = rpm / sample;
                    float tq = curve.Evaluate(rpm) * multiplier;

                    dataSet[row, step] = tq;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the marker row over columns 0 up to TopRPM in steps of sample. A value outside 0 to
    /// TopRPM returns early, so the previous marker stays in place.
    /// </summary>
    private void SetPosition(ref ChartData2D dataSet, int row = 0, int value = 0, ChartData2D extraSet = null, int extraRow = 0, int sample = 100)
    {
        if (car == null || motor == null)
        {
            return;
        }

        float topRpm = motor.TopRPM;
        VFrame frame = car.oldFrame;

        if (value >= 0 && value < topRpm)
        {
            for (int rpm = 0; rpm < topRpm; rpm += sample)
            {
                int step = rpm / sample;

                switch (rpmPositionMode)
                {
                    case PositionMode.SINGLE:
                        // Only the column containing value gets the frame's torque; for example
                        // value 3050 with sample 120 lands in column 25 (3000 to 3119), and every
                        // other column is set to 0.
                        dataSet[row, step] = (frame != null && value >= rpm && value < rpm + sample) ? frame.torqueMotor : 0;
                        break;
                    case PositionMode.FILL:
                        // Every column whose start is at or below value is set to 1, giving a bar
                        // that grows with rpm.
                        dataSet[row, step] = value >= rpm ? 1 : 0;
                        break;
                    case PositionMode.FILL_WITH_TORQUE:
                        // The net torque row is copied only when this dataset is at least as wide
                        // as extraSet and extraSet has the requested row; otherwise these columns
                        // keep their old values.
                        if (extraSet != null && dataSet.Columns >= extraSet.Columns && extraSet.Rows > extraRow)
                        {
                            dataSet[row, step] = value >= rpm ? extraSet[extraRow, step] : 0;
                        }
                        break;
                }
            }
        }
    }

    private ChartData2D totalDataSet;
    private ChartData2D rpmDataSet;

    /// <summary>
    /// Button hook that re-reads the motor and resets the measured maxima. Because Init ends by
    /// hiding the panel, the panel is normally hidden afterwards.
    /// </summary>
    public void ClickActual()
    {
        Init();
    }

    public void ClickTorque()
    {
        if (car != null)
        {
        }
    }

    public void ClickFriction()
    {
        if (car != null)
        {
        }
    }
}

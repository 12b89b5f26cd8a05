/*
 * A keyboard test driver for a car built from parts. Start fetches the four suspension parts from
 * car by part type and mount name. Unless directDrive is set, it initialises the car and takes a
 * WheelCollider from each suspension. Each frame, Update calls DirectDrive or CarLogicDrive. Both
 * use the arrow keys to set motor and brake torque on the rear colliders and steer angle on the
 * front ones. Apart from the suspensions, the part fields are only held as references.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using JALVIVIK.DirtyRace;

public class GreenCarController : MonoBehaviour
{
    /// <summary>
    /// Used both as motor torque and as brake torque on the rear colliders.
    /// </summary>
    public float power = 2000f;
    
    /// <summary>
    /// When true, Start skips car.Init and the collider lookup, so wc1 to wc4 must be assigned in
    /// the Inspector.
    /// </summary>
    public bool directDrive = false;

    public CarLogic car;
    public JALVIVIK.Vehicle.Frame frame;
    public Body body;
    public Bumper bumper1, bumper2;
    public Suspension suspension1, suspension2, suspension3, suspension4;
    public Hub hub1, hub2, hub3, hub4;
    public Rim rim1, rim2, rim3, rim4;
    public Tire tire1, tire2, tire3, tire4;
    
    /// <summary>
    /// By the mount order in Start, 1 is FR, 2 is FL, 3 is RR and 4 is RL. So wc1 and wc2 steer,
    /// and wc3 and wc4 drive and brake.
    /// </summary>
    public WheelCollider wc1, wc2, wc3, wc4;
    
    private void Awake()
    {
        
    }


    // Start is called before the first frame update
    void Start()
    {
        // The cast expects Get to return a Suspension part for these mount names.
        suspension1 = (Suspension)car.Get("Suspension", "SuspensionMountFR");
        suspension2 = (Suspension)car.Get("Suspension", "SuspensionMountFL");
        suspension3 = (Suspension)car.Get("Suspension", "SuspensionMountRR");
        suspension4 = (Suspension)car.Get("Suspension", "SuspensionMountRL");

        if (!directDrive)
        {
            car.Init();
            wc1 = suspension1.GetComponent<WheelCollider>();
            wc2 = suspension2.GetComponent<WheelCollider>();
            wc3 = suspension3.GetComponent<WheelCollider>();
            wc4 = suspension4.GetComponent<WheelCollider>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (directDrive)
        {
            DirectDrive();
            return;
        }

        CarLogicDrive();
    }
    
    private void CarLogicDrive()
    {
        // Torque stays on a WheelCollider until it is overwritten, so releasing a key keeps the
        // last values. Holding Up and Down together ends the frame braking, because the Down block
        // runs second.
        if (Input.GetKey(KeyCode.UpArrow))
        {
        	wc3.motorTorque = power;
        	wc4.motorTorque = power;
        	wc3.brakeTorque = 0;
        	wc4.brakeTorque = 0;
    	}
        
        if (Input.GetKey(KeyCode.DownArrow))
    	{
    	    wc3.motorTorque = 0;
    	    wc4.motorTorque = 0;
            wc3.brakeTorque = power;
            wc4.brakeTorque = power;
    	}
        
        // Right wins over Left. Holding neither recentres the wheels at 0 every frame.
        if (Input.GetKey(KeyCode.RightArrow))
        {
        	wc1.steerAngle = 10f;
        	wc2.steerAngle = 10f;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
        	wc1.steerAngle = -10f;
        	wc2.steerAngle = -10f;
        }
        else
        {
        	wc1.steerAngle = 0f;
        	wc2.steerAngle = 0f;
        }
    }

    /// <summary>
    /// Same key handling as CarLogicDrive. The modes differ only in how Start obtained the
    /// colliders.
    /// </summary>
    private void DirectDrive()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
        	wc3.motorTorque = power;
        	wc4.motorTorque = power;
        	wc3.brakeTorque = 0;
        	wc4.brakeTorque = 0;
    	}
        
        if (Input.GetKey(KeyCode.DownArrow))
    	{
            wc3.motorTorque = 0;
            wc4.motorTorque = 0;
            wc3.brakeTorque = power;
            wc4.brakeTorque = power;
    	}
        
        if (Input.GetKey(KeyCode.RightArrow))
        {
        	wc1.steerAngle = 10f;
        	wc2.steerAngle = 10f;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
        	wc1.steerAngle = -10f;
        	wc2.steerAngle = -10f;
        }
        else
        {
        	wc1.steerAngle = 0f;
        	wc2.steerAngle = 0f;
        }
    }
}

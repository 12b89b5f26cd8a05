/*
 * Maps the arrow keys each frame to drive and brake torque on wc3 and wc4, and to steering on wc1
 * and wc2.
 */
using UnityEngine;

public class TestCar : MonoBehaviour {

    public WheelCollider wc1, wc2, wc3, wc4;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        float u = 300f;
        if(Input.GetKey(KeyCode.UpArrow))
        {
            wc3.motorTorque = u;
            wc4.motorTorque = u;
            wc3.brakeTorque = 0f;
            wc4.brakeTorque = 0f;
            
        }

        // Runs after the Up check, so holding both keys brakes; torques stay set after release.
        if (Input.GetKey(KeyCode.DownArrow))
        {
            wc3.motorTorque = 0f;
            wc4.motorTorque = 0f;
            wc3.brakeTorque = u;
            wc4.brakeTorque = u;
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            wc1.steerAngle = 10f;
            wc2.steerAngle = 10f;
        }
        else if(Input.GetKey(KeyCode.LeftArrow))
        {
            wc1.steerAngle = -10f;
            wc2.steerAngle = -10f;
        }
        else
        {
            // Steering recentres when neither key is held, and Right wins over Left.
            wc1.steerAngle = 0f;
            wc2.steerAngle = 0f;
        }

    }
}

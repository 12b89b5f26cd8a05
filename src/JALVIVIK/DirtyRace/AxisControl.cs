/*
 * Reads Unity's Input Manager axes and keys on each ProcessInput call and writes them onto the car
 * of GM.Instance.Player: steering, one vertical axis split into throttle and brake, handbrake,
 * clutch and single-step gear changes, plus reset and camera keys. A call returns early until a
 * player with an active car exists. The player is cached on the first call that finds one, and
 * gearSwitchFlag carries the shift latch from one call to the next.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class AxisControl : IControl
    {
        public InfoPanel infoPanel;
        Driver player;
        float steering;

        public string moveAxis = "Vertical";
        public string turnAxis = "Horizontal";
        public GameObject controllerA;
        public GameObject controllerB;

        public float keyDelay = 0.2f;

        string controllerReset = "joystick button 10";
        string controllerCamera = "joystick button 9";

        /// <summary>
        /// Latch for the GearShift axis: it is set after a shift and cleared only when the axis
        /// reads exactly 0, so holding the axis changes one gear rather than one gear per call.
        /// </summary>
        bool gearSwitchFlag;

        public void ProcessEvent(string type, string eventName)
        {
        }


        public void SetProfile(string name)
        {

        }


        public void ProcessInput()
        {
            // return if there is no player yet
            if (GM.Instance.Player == null)
            {
                return;
            }

            if (player == null)
            {
                player = GM.Instance.Player;
            }

            if (player.car == null)
            {
                return;
            }

            if (!GM.Instance.Player.car.gameObject.activeSelf)
            {
                return;
            }

            // =================================================
            // STEERING
            steering = Input.GetAxis(turnAxis);
            player.car.SteerAngle = steering;



            // =================================================
            // ACCELERATION
            player.car.acceleration = Input.GetAxis(moveAxis);

            // One axis drives both pedals: -0.6 gives brake 0.6 and acceleration 0, while 0.4
            // gives acceleration 0.4 and brake 0.
            if (player.car.acceleration < 0)
            {
                player.car.brake = -player.car.acceleration;
                player.car.acceleration = 0;
            }
            else
            {
                player.car.brake = 0;
            }

            // =================================================
            // HANDBRAKE
            player.car.handbrake = Input.GetAxisRaw("Fire7");


            // =================================================
            // DEBUG

            // DEBUG: reset car stats
            if (Input.GetKeyUp(controllerReset) || Input.GetKey(KeyCode.R))
            {
                // The controller button requests a reset only on release, while holding R requests
                // it on every call.
                player.car.isResetPosition = true;
            }

            if (Input.GetKeyUp(controllerCamera) || Input.GetKeyUp(KeyCode.C))
            {
                CameraManager.Instance.NextCamButtonPressed();
            }

            if (Input.GetKeyUp(KeyCode.V))
            {
                RaceManager.Instance.NextDriverCamera();
            }

            // =================================================
            // GEAR SHIFTING


            if (player.car.ShiftAllowed)
            {
                var gearInput = Input.GetAxis("GearShift");

                // Example: axis 0.7 with the latch clear raises Gear by one and sets the latch,
                // which stays set through 0.7 and 0.3 until the axis returns to 0.
                if (gearInput > 0 && !gearSwitchFlag)
                {
                    player.car.Gear++;
                    gearSwitchFlag = true;
                }
                else if (gearInput < 0 && !gearSwitchFlag)
                {
                    player.car.Gear--;
                    gearSwitchFlag = true;
                }
                else if (gearInput == 0)
                {
                    gearSwitchFlag = false;
                }
            }
            player.car.clutch = Input.GetAxisRaw("Clutch");
        }
    }

}

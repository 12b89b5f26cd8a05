/*
 * Maps one Rewired player's actions onto a driver's CarLogic and the shared CameraManager on each
 * ProcessInput call. A call does nothing unless the driver, its active car and the input player
 * exist and the driver's AI mode is Player or Ready. The steering action's controller type picks
 * joystick or keyboard steering settings on Profile and the wheel rotation range, then pedals,
 * clutch, handbrake, gears, horn, lights, ignition and tow are written to the car. Camera group
 * switches and look-around handling follow. currentController and stickyGear persist between calls
 * and change how later calls read the same input.
 */
using UnityEngine;
using Rewired;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class CarControl : IControl
    {
        public enum ControllerType { Keyboard, Joystick }

        /// <summary>
        /// Rewired action names looked up on the input player for every read below.
        /// </summary>
        private string steerAction = "Steering";
        private string accAction = "Accelerate";
        private string brakeAction = "Brake";
        private string handbrakeAction = "Handbrake";
        private string ignitionAction = "Ignition";
        private string gearUpAction = "GearUp";
        private string gearDownAction = "GearDown";
        private string clutchAction = "Clutch";

        private string hornAction = "Horn";
        private string resetAction = "Reset";
        private string nextDriverAction = "NextDriver";
        private string driveCameraAction = "DriveCamera";
        private string toggleTVCam = "TVCam";
        private string toggleHeliCam = "HeliCam";
        private string lightsAction = "Lights";
        private string lookBackAction = "LookBack";
        private string lookLeftAction = "LookLeft";
        private string lookRightAction = "LookRight";
        private string towAction = "Tow";
        private string mapAction = "Map";
        private string gearRAction = "GearR";
        private string gearNAction = "GearN";
        private string gearD1Action = "GearD1";
        private string gearD2Action = "GearD2";
        private string gearD3Action = "GearD3";
        private string gearD4Action = "GearD4";
        private string gearD5Action = "GearD5";
        private string gearD6Action = "GearD6";

        public InfoPanel infoPanel;

        Driver driver;
        Rewired.Player input;

        /// <summary>
        /// Kept between calls so that a joystick at rest, which reports no active source, is not
        /// reclassified as keyboard.
        /// </summary>
        ControllerType currentController;

        public ControllerType CurrentController
        {
            get { return currentController; }
        }

        /// <summary>
        /// Set from the source of the last H-pattern gear button: true for keyboard, so the gear
        /// holds after the key is released; false for a joystick shifter, so releasing it drops to
        /// neutral (Gear 1).
        /// </summary>
        bool stickyGear;

        public CarControl(Rewired.Player playerInput, Driver carDriver)
        {
            driver = carDriver;
            input = playerInput;

            // The gearbox is fetched once here; if the driver has no car at construction, _gBox
            // stays null and the shift damping in ProcessInput is skipped.
            if (driver.car)
                _gBox = (GearBox)(object)driver.car.Get("GearBox", "Root");

            stickyGear = false;

        }

        public void SetProfile(string name)
        {
        }

        GearBox _gBox;

        public void ProcessInput()
        {
            // Head-angle easing below scales by the fixed timestep, not the frame time.
            float deltaTime = Time.fixedDeltaTime;

            if (driver == null)
            {
                return;
            }

            var CarController = driver.car;

            if (CarController == null)
            {
                return;
            }

            if (!CarController.gameObject.activeSelf)
            {
                return;
            }

            if (input == null)
            {
                return;
            }

            // Cars in any other AI mode get neither car input nor camera handling from this call.
            if (driver.AI != AIMode.Player && driver.AI != AIMode.Ready)
            {
                return;
            }

            if (driver.AI != AIMode.Race)
            {
                var lastCotroller = currentController;
                // Example: joystick was current and the steering axis now reads 0; the lookup
                // finds no joystick source and returns Keyboard, but the second condition keeps
                // joystick settings and restores currentController to Joystick. Nonzero keyboard
                // steering switches to keyboard settings with half the profile's keyboard
                // sensitivity.
                currentController = GetCurrentControllerType(steerAction);
                var tarSteering = input.GetAxis(steerAction);

                if (currentController == ControllerType.Joystick || (lastCotroller == ControllerType.Joystick && tarSteering == 0))
                {
                    if (tarSteering == 0)
                    {
                        currentController = ControllerType.Joystick;
                    }
                    Profile.SteeringSensitivity = Profile.JoystickSensitivity;
                    Profile.SteeringGamma = Profile.JoystickGamma;
                }
                else
                {
                    Profile.SteeringSensitivity = Profile.KeyboardSensitivity / 2;
                    Profile.SteeringGamma = Profile.KeyboardGamma;
                }

                // Joystick steering uses the profile's wheel rotation and the raw axis; keyboard
                // steering uses a fixed 120 and clamps the axis to -1..1.
                if (currentController != ControllerType.Keyboard)
                {
                    if (CarController.steering != null && CarController.steering.Inited)
                    {
                        CarController.steering.maxSteeringWheelRotation = Profile.Instance.joyMaxSteeringWheelRotation;
                        CarController.SteerAngle = tarSteering;
                    }

                    // Mathf.Abs keeps pedal values non-negative even when a binding reports a
                    // negative axis.
                    CarController.acceleration = Mathf.Abs(input.GetAxis(accAction));
                    CarController.brake = Mathf.Abs(input.GetAxis(brakeAction));
                    CarController.acceleration = Mathf.Abs(input.GetAxis(accAction));

                }
                else
                {
                    float handbrakeMod = 0;

                    if (CarController.IsFrontWheelDrive)
                    {
                        handbrakeMod = CarController.frontSideSlide;
                    }

                    if (CarController.IsRearWheelDrive)
                    {
                        if (handbrakeMod > 0)
                        {
                            handbrakeMod = (handbrakeMod + CarController.rearSideSlide) / 2;
                        }
                        else
                        {
                            handbrakeMod = CarController.rearSideSlide;
                        }
                    }

                    if (CarController.steering != null && CarController.steering.Inited)
                    {
                        CarController.steering.maxSteeringWheelRotation = 120;
                        CarController.SteerAngle = Mathf.Clamp(tarSteering, -1, 1);
                    }

                    CarController.acceleration = Mathf.Abs(input.GetAxis(accAction));
                    CarController.brake = Mathf.Abs(input.GetAxis(brakeAction));
                }

                // In Ready mode the clutch is held fully pressed and reset is not read; otherwise
                // isResetPosition is reassigned on each call, so it is true only on the call where
                // the button goes down.
                if (CarController.AiMode != AIMode.Ready)
                {
                    CarController.clutch = Mathf.Abs(input.GetAxis(clutchAction));
                    CarController.isResetPosition = input.GetButtonDown(resetAction);
                }
                else
                {
                    CarController.clutch = 1;
                }
                var tarHandBrake = input.GetAxis(handbrakeAction);
                // Handbrake input is tripled and clamped: 0.2 gives 0.6, and anything from about
                // 0.34 up gives 1. Without H-pattern shifting it also presses the clutch fully,
                // overriding the clutch axis.
                if (tarHandBrake > 0)
                {
                    CarController.handbrake = Mathf.Clamp01(tarHandBrake*3);
                    if (!Profile.UseHShift)
                            CarController.clutch = 1;
                    
                }
                else
                {
                    CarController.handbrake = 0;
                }

                // Buttons are checked in the order R, then D1 to D6, so the first held one wins;
                // gear indices are R 0, neutral 1 and D1 to D6 as 2 to 7. With none held, neutral
                // is chosen when N is held or the last gear came from a joystick.
                if (Profile.UseHShift)
                {

                    if (input.GetButton(gearRAction))
                    {
                        CarController.Gear = 0;
                        stickyGear = GetCurrentControllerType(gearRAction) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD1Action))
                    {
                        CarController.Gear = 2;
                        stickyGear = GetCurrentControllerType(gearD1Action) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD2Action))
                    {
                        CarController.Gear = 3;
                        stickyGear = GetCurrentControllerType(gearD2Action) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD3Action))
                    {
                        CarController.Gear = 4;
                        stickyGear = GetCurrentControllerType(gearD3Action) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD4Action))
                    {
                        CarController.Gear = 5;
                        stickyGear = GetCurrentControllerType(gearD4Action) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD5Action))
                    {
                        CarController.Gear = 6;
                        stickyGear = GetCurrentControllerType(gearD5Action) == ControllerType.Keyboard;
                    }
                    else if (input.GetButton(gearD6Action))
                    {
                        CarController.Gear = 7;
                        stickyGear = GetCurrentControllerType(gearD6Action) == ControllerType.Keyboard;
                    }
                    else if ((!stickyGear || input.GetButton(gearNAction)))
                    {
                        CarController.Gear = 1;
                    }
                }
                else
                {
                    // In sequential mode only the N button is read here; up and down steps are
                    // handled further on.
                    if (input.GetButton(gearNAction))
                    {
                        CarController.Gear = 1;
                    }
                }


                // Handle map button
                if (input.GetButtonDown(mapAction) && !RaceManager.Instance.IsRacing)
                {
                    // The CarMap UI is created only while RaceManager reports no race in progress.
                    GM.Instance.CreateUI("CarMap", 240);
                }


                if (input.GetButtonDown(lightsAction))
                {
                    CarController.lightSwitch = !CarController.lightSwitch;
                }

                // The horn sounds only if pressed with the handbrake at 0 and no shift in
                // progress, and it is silenced on release or as soon as the handbrake or a shift
                // starts.
                if (input.GetButtonDown(hornAction) && CarController.handbrake == 0 && !CarController.shiftInProgress)
                {
                    CarController.hornSwitch = true;
                }
                else if (input.GetButtonUp(hornAction) || CarController.handbrake != 0 || CarController.shiftInProgress)
                {
                    CarController.hornSwitch = false;
                }

                // Up and down steps apply in either shifting mode, one gear per press, and only
                // while the car allows shifting.
                if (CarController.ShiftAllowed)
                {
                    if (input.GetButtonDown(gearUpAction))
                    {
                        CarController.Gear = (CarController.Gear + 1);
                    }
                    else if (input.GetButtonDown(gearDownAction))
                    {
                        CarController.Gear = (CarController.Gear - 1);
                    }
                }

                // Runs after the pedal reads so it overrides them: during a gearbox shift, outside
                // Ready and without H-pattern shifting, throttle 0.8 becomes 0.16 and the clutch
                // is pressed fully.
                if (_gBox && _gBox.Shifting && CarController.AiMode != AIMode.Ready && !Profile.UseHShift)
                {
                    CarController.acceleration *= 0.2f;
                    CarController.clutch = 1;
                }

                if (input.GetButtonDown(ignitionAction))
                {
                    CarController.Ignition = !CarController.Ignition;
                }

                if (input.GetButtonDown(towAction))
                {
                    CarController.OperateTow();
                }
            }


            // handle camera switches

            var camManager = CameraManager.Instance;
            // Only one of the three camera buttons is handled per call. If SetIsActive returns
            // true for the group, the next camera in it is selected; otherwise the group is
            // started in Drive mode. TV is available only in RACE mode.
            if (input.GetButtonDown(driveCameraAction))
            {
                if (camManager.SetIsActive("Race"))
                {
                    camManager.NextCamButtonPressed();
                }
                else
                {
                    CameraManager.Instance.Init("Race", CameraManager.CMMode.Drive);
                }
            }
            else if (input.GetButtonDown(toggleHeliCam))
            {
                if (camManager.SetIsActive("Heli"))
                {
                    camManager.NextCamButtonPressed();
                }
                else
                {
                    camManager.Init("Heli", CameraManager.CMMode.Drive);
                }
            }
            else if (input.GetButtonDown(toggleTVCam) && GM.Instance.gameController.ActiveMode == GameController.Mode.RACE)
            {
                if (camManager.SetIsActive("TV"))
                {
                    camManager.NextCamButtonPressed();
                }
                else
                {
                    camManager.Init("TV", CameraManager.CMMode.Drive);
                }

            }

            if (input.GetButtonDown(nextDriverAction))
            {
                RaceManager.Instance.NextDriverCamera();
            }

            // Look inputs are made exclusive: back above 0.6 clears both sides first, then a side
            // above 0.3 clears back and the other side, with left winning ties. Example: left 0.5,
            // right 0.5, back 0.7 leaves only back; left 0.4, right 0.2, back 0.5 leaves only
            // left.
            var lookLeft = input.GetAxis(lookLeftAction);
            var lookRight = input.GetAxis(lookRightAction);
            var lookBack = input.GetAxis(lookBackAction);

            if (lookBack > 0.6f)
            {
                lookLeft = 0;
                lookRight = 0;
            }

            if (lookLeft >= lookRight && lookLeft > 0.3f)
            {
                lookRight = 0;
                lookBack = 0;
            }
            else if (lookRight > 0.3f)
            {
                lookLeft = 0;
                lookBack = 0;
            }

            if (lookBack >= 0.6f)
            {
                camManager.SetCameraDirection("Backward");
            }

            // In a cockpit camera the head turns smoothly: with a 0.02 fixed step, each call moves
            // headAngle 5% of the way toward -left or +right, and 20% back toward 0 once both
            // sides are under 0.3.
            if (camManager.Cmmode == CameraManager.CMMode.Drive &&
                camManager.ActiveCamera.name.Contains("Cockpit"))
            {
                if (lookLeft >= 0.3f)
                {
                    camManager.headAngle = Mathf.Lerp(camManager.headAngle, -lookLeft, 2.5f * deltaTime);
                }

                if (lookRight >= 0.3f)
                {
                    camManager.headAngle = Mathf.Lerp(camManager.headAngle, lookRight, 2.5f * deltaTime);
                }

                if (lookRight < 0.3f && lookLeft < 0.3f)
                {
                    camManager.headAngle = Mathf.Lerp(camManager.headAngle, 0, 10f * deltaTime);
                }

                if (lookBack < 0.6f)
                {
                    camManager.SetCameraDirection("Forward");
                }
            }
            else
            {
                // Other cameras snap to a discrete direction, with left taking precedence, and
                // return to Forward when neither a side nor back passes its threshold.
                if (lookLeft >= 0.3f || lookRight >= 0.3f)
                {
                    if (lookLeft >= 0.3f)
                    {
                        camManager.SetCameraDirection("Left");
                    }
                    else
                    {
                        camManager.SetCameraDirection("Right");
                    }
                }
                else if (lookBack < 0.6f)
                {
                    camManager.SetCameraDirection("Forward");
                }
            }
        }

        /// <summary>
        /// With no active source the result is Keyboard. One source maps Joystick or Custom to
        /// Joystick and anything else to Keyboard. With several sources, the last Keyboard, Mouse,
        /// Joystick or Custom source in the list decides, so [Joystick, Keyboard] gives Keyboard.
        /// </summary>
        private ControllerType GetCurrentControllerType(string action)
        {
            var type = ControllerType.Keyboard;

            var sources = input.GetCurrentInputSources(action);

            if (sources.Count == 1)
            {
                if (sources[0].controllerType == Rewired.ControllerType.Joystick ||
                    sources[0].controllerType == Rewired.ControllerType.Custom)
                {
                    type = ControllerType.Joystick;
                }
                else
                {
                    type = ControllerType.Keyboard;
                }
            }
            else if (sources.Count > 1)
            {
                foreach (var source in sources)
                {
                    switch (source.controllerType)
                    {
                        case Rewired.ControllerType.Keyboard:
                        case Rewired.ControllerType.Mouse:
                            type = ControllerType.Keyboard;
                            break;
                        case Rewired.ControllerType.Joystick:
                        case Rewired.ControllerType.Custom:
                            type = ControllerType.Joystick;
                            break;
                    }
                }
            }

            return type;
        }
    }
}

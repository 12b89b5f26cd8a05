/*
 * Turns on-screen touch buttons and sliders into driving input for the player's car. ProcessEvent
 * routes "Down" and "Up" events into boolean flags, and the slider methods store axis values.
 * ProcessInput reads that state and writes steering, throttle, brake, gear and clutch onto the
 * car. Held flags stay set until the matching Up event, while reset, camera, shift and clutch
 * presses are cleared once ProcessInput acts on them. SetProfile picks one of three layouts: it
 * sets which button object shows, whether sliders drive the car, and whether throttle is
 * automatic.
 */
using System;
using UnityEngine;
using Rewired;
using Random = UnityEngine.Random;

namespace JALVIVIK.DirtyRace {
	public sealed class TouchControl : IControl {

		private Driver player;

		public float steeringLimit = 1;
		
		// soft keys
		private bool touch_acceleration;
		private bool touch_brake;
		private bool touch_left;
		private bool touch_right;
		private bool touch_shiftup;
		private bool touch_shiftdown;
		private bool touch_clutch;
		private bool touch_reset;
		private bool touch_camera;

		// hard buttons
		public GameObject controllerA;
		public GameObject controllerB;
		public GameObject controllerC;
		/// <summary>
		/// Latest slider values. They are read only while useAxis is set, which only the TouchB
		/// profile does.
		/// </summary>
		private float horizontalValue;
		private float verticalValue;
		private float steering;
		private bool useAxis = false;

		void OnEnable() {
			this.player = GM.Instance.Player;
		}

		void DownEvent(string e) {
			switch(e) {
			case "Acceleration":
				this.touch_acceleration = true;
				break;
			case "Right":
				this.touch_right = true;
				break;
			case "Left":
				this.touch_left = true;
				break;
			case "Brake":
				this.touch_brake = true;
				break;
			case "ShiftDown":
				this.touch_shiftdown = true;
				break;
			case "ShiftUp":
				this.touch_shiftup = true;
				break;
			case "Clutch":
				this.touch_clutch = true;
				break;
			case "Reset":
				this.touch_reset = true;
				break;
			case "Camera":
				this.touch_camera = true;
				break;
			}
		}

		/// <summary>
		/// Releases the held flags. The layout and garage buttons act on release rather than on
		/// press.
		/// </summary>
		void UpEvent(string e) {
			switch(e) {
			case "Acceleration":
				this.touch_acceleration = false;
				break;
			case "Right":
				this.touch_right = false;
				break;
			case "Left":
				this.touch_left = false;
				break;
			case "Brake":
				this.touch_brake = false;
				break;
			case "ShiftDown":
				this.touch_shiftdown = false;
				break;
			case "ShiftUp":
				this.touch_shiftup = false;
				break;
			case "Clutch":
				this.touch_clutch = false;
				break;
			case "Reset":
				this.touch_reset = false;
				break;
			case "Camera":
				this.touch_camera = false;
				break;
			case "ControllerA":
				SetProfile("TouchA");
				break;
			case "ControllerB":
				SetProfile("TouchB");
				break;
			case "ControllerC":
				SetProfile("TouchC");
				break;
			case "Garage":
				GM.Instance.LoadLevel("Redland");
				break;
			}
		}

		/// <summary>
		/// Each case shows exactly one of the three button objects, and an unknown name changes
		/// nothing. The method reads GM.Instance.Player.controller before the switch, so a player
		/// must exist.
		/// </summary>
		public void SetProfile(string name) {
			PlayerController controller = GM.Instance.Player.controller;
			switch(name) {
			case "TouchA":
				this.controllerA.SetActive(true);
				this.controllerB.SetActive(false);
				this.controllerC.SetActive(false);
				controller.autoAcceleration = false;
				this.useAxis = false;
				break;
			case "TouchB":
				this.controllerA.SetActive(false);
				this.controllerB.SetActive(true);
				this.controllerC.SetActive(false);
				controller.autoAcceleration = false;
				this.useAxis = true;
				break;
			case "TouchC":
				this.controllerA.SetActive(false);
				this.controllerB.SetActive(false);
				this.controllerC.SetActive(true);
				controller.autoAcceleration = true;
				this.useAxis = false;
				break;
			}
		}

		void HorizontalSlider(float val) {
			this.horizontalValue = val;
		}

		void VerticalSlider(float val) {
			this.verticalValue = val;
		}

		public void ProcessEvent(string type, string eventName) {
			if (type == "Down") {
				DownEvent(eventName);
			} else if (type == "Up") {
				UpEvent(eventName);
			}
		}

		public void ProcessInput() {
			if (GM.Instance.Player == null)
				return;

			if (this.player == null)
				this.player = GM.Instance.Player;

			if (this.player.car == null)
				return;

			// steering
			float steer = 0f;
			if (this.useAxis) {
				steer = this.horizontalValue;
			} else if (this.touch_left) {
				steer = -1f;
			} else if (this.touch_right) {
				steer = 1f;
			}
			this.steering = steer;
			this.player.car.SteerAngle = this.steering;
			// Reads the angle back after setting it, so the field holds the value the car reports
			// rather than the raw input.
			this.steering = this.player.car.SteerAngle;

			// acceleration
			if (!this.player.controller.autoAcceleration) {
				if (this.useAxis) {
					this.player.car.acceleration = this.verticalValue;
				} else {
					this.player.car.acceleration = this.touch_acceleration ? 1f : 0f;
				}
			} else if (!this.touch_brake) {
				this.player.car.acceleration = 1f;
				if (this.player.car.Gear == 0)
					this.player.car.Gear = 2;
			}

			// brake
			if (this.touch_brake) {
				// Above speed 10 in a gear above 1, braking gives a light 0.01 brake and cuts
				// throttle. Otherwise the car is put in gear 0 with full throttle and no brake;
				// for example, holding brake at speed 5 sets Gear 0 and acceleration 1. Either
				// branch overrides the acceleration set above.
				if (this.player.car.speed > 10f && this.player.car.Gear > 1) {
					this.player.car.brake = 0.01f;
					this.player.car.acceleration = 0f;
				} else {
					this.player.car.Gear = 0;
					this.player.car.brake = 0f;
					this.player.car.acceleration = 1f;
				}
			} else {
				this.player.car.brake = 0f;
			}

			// One-shot action: the flag is cleared here, so one press triggers it once however
			// long the button is held.
			if (this.touch_reset) {
				this.player.car.isResetPosition = true;
				this.touch_reset = false;
			}

			if (this.touch_camera) {
				CameraManager.Instance.NextCamera(true);
				this.touch_camera = false;
			}

			// gears
			if (this.touch_shiftup) {
				this.player.car.Gear++;
				this.touch_shiftup = false;
			} else if (this.touch_shiftdown) {
				this.player.car.Gear--;
				this.touch_shiftdown = false;
			}

			// clutch
			if (this.touch_clutch) {
				if (this.player.car.clutch == 0f)
					this.player.car.clutch = 1f;
				this.touch_clutch = false;
			} else {
				this.player.car.clutch = 0f;
			}
		}
	}
}

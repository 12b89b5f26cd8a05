/*
 * Keeps one camera active out of a named camera set and ties it to the current car, render quality
 * and UI. Init turns off the previous set, fetches the new one from Cams, applies cockpit FoV and
 * mode, picks a camera through SetCamera and attaches the car. SetCamera activates the camera and
 * reapplies sky, clip distance, post-processing and cockpit state. Mode, car, body, active camera
 * and child index are shared by most methods, and the Car and Cmmode setters feed into
 * SetCockpitMode. ToggleSpecialMode saves this state, switches to a mode-named set and restores it
 * on a second call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace JALVIVIK.DirtyRace
{
	public sealed class CameraManager
	{
		public enum CMMode
		{
			Normal,
			Drive,
			Free,
			TV,
			Walk,
			CutScene
		}

		private static readonly CameraManager instance = new CameraManager();

		private CMMode cmmode;

		private GameObject cameras;

		private Cams sceneCameraSets;

		private Camera activeCamera;

		private float cockPitFoV;

		public float headAngle;

		private CarLogic car;

		/// <summary>
		/// Child position of the active camera in the current set. NextCamera steps from it;
		/// SetCamera recomputes it from the chosen name or resets it to 0.
		/// </summary>
		private int index;

		private Body body;

		/// <summary>
		/// Mode, set, car and camera name saved on entering a special mode, so ToggleSpecialMode
		/// can restore them on exit.
		/// </summary>
		private CMMode oldmode;

		private GameObject oldset;

		private CarLogic oldcar;

		private string oldcameraname;

		private string activeCameraSet = "";

		/// <summary>
		/// True while a set chosen by ToggleSpecialMode is in use. Init and SetCamera clear it.
		/// </summary>
		private bool specialMode;

		/// <summary>
		/// Canvases hidden by ToggleUI(false). Only these are re-enabled when the UI is shown
		/// again.
		/// </summary>
		private List<Canvas> canvases;

		public static CameraManager Instance
		{
			get
			{
				return instance;
			}
		}

		public CMMode Cmmode
		{
			get
			{
				return cmmode;
			}
			set
			{
				if (value != cmmode)
				{
					cmmode = value;
					// Switching to Normal, TV or Walk detaches the car through the Car setter,
					// which also refreshes cockpit state. Drive, Free and CutScene keep the car.
					if (cmmode != CMMode.Drive && cmmode != CMMode.Free && cmmode != CMMode.CutScene)
					{
						Car = null;
					}
				}
			}
		}

		public Camera[] Cameras
		{
			get
			{
				// Null rather than an empty array when there is no set or it has no children.
				Camera[] childCameras = null;
				if (cameras != null && cameras.transform.childCount != 0)
				{
					childCameras = cameras.GetComponentsInChildren<Camera>();
				}
				return childCameras;
			}
		}

		public Cams SceneCameraSets
		{
			get
			{
				return sceneCameraSets;
			}
			set
			{
				sceneCameraSets = value;
			}
		}

		public Camera ActiveCamera
		{
			get
			{
				return activeCamera;
			}
		}

		public float drawDistance
		{
			get
			{
				// -1 marks an unset draw distance. It is replaced by the quality-based default,
				// and the far clip plane is refreshed; the nested read inside SetFarClipPlane then
				// sees the stored value.
				if (Profile.VisualQualitySettings.drawDistance == -1f)
				{
					Profile.VisualQualitySettings.drawDistance = GetDefaultDrawDistance();
					SetFarClipPlane();
				}
				return Profile.VisualQualitySettings.drawDistance;
			}
			set
			{
				if (Profile.VisualQualitySettings.drawDistance != value)
				{
					Profile.VisualQualitySettings.drawDistance = value;
					SetFarClipPlane();
				}
			}
		}

		public float CockpitFoV
		{
			get
			{
				return Profile.Instance.cockpitCameraFoV;
			}
			set
			{
				Profile.Instance.cockpitCameraFoV = value;
				// The FoV is saved to the profile even with no set loaded. Init applies it to each
				// set it loads.
				if (cameras != null)
				{
					SetCockpitFoV(cameras.transform, Profile.Instance.cockpitCameraFoV);
				}
			}
		}

		public CarLogic Car
		{
			get
			{
				return car;
			}
			set
			{
				// Null always clears the car. A new car is rejected, keeping the old one and
				// skipping SetCockpitMode, if it has no Body part under Root or that body has no
				// camera mounts. Otherwise the active camera's control and the set-level control
				// are pointed at it.
				if (value == null)
				{
					car = null;
				}
				else if (car != value)
				{
					body = (Body)value.Get("Body", "Root");
					if (body == null)
					{
						return;
					}
					if (body.cameraMounts == null)
					{
						return;
					}
					car = value;
					if (activeCamera != null)
					{
						ACameraControl cameraControl = activeCamera.gameObject.GetComponent<ACameraControl>();
						if (cameraControl != null)
						{
							cameraControl.Target = car.transform;
							cameraControl.body = body;
						}
					}
					if (cameras != null)
					{
						ACameraControl cameraSetControl = cameras.gameObject.GetComponent<ACameraControl>();
						if (cameraSetControl != null)
						{
							cameraSetControl.Target = car.transform;
						}
					}
				}
				// Reached for null, an unchanged car or an accepted new one, so cockpit flags and
				// sound dampening follow the change.
				SetCockpitMode();
			}
		}

		private CameraManager()
		{
			index = 0;
			car = null;
			activeCamera = null;
			activeCameraSet = "";
			specialMode = false;
			GM.OnUIEvent += ProcessUIEvent;
		}

		~CameraManager()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}

		public bool SetIsActive(string set)
		{
			return activeCameraSet == set;
		}

		public bool Init(string newSet, CMMode mode, CarLogic newcar = null, string camera = null)
		{
			// Drive mode needs a car: the argument if given, else the current Car.
			if (mode == CMMode.Drive)
			{
				if (newcar == null && Car == null)
				{
					return false;
				}
				newcar = newcar != null ? newcar : Car;
			}
			// Showing the canvases first restores any that a special mode hid, when that mode is
			// left through Init rather than ToggleSpecialMode.
			ToggleUI(true);
			specialMode = false;
			if (newSet.Length > 0 && sceneCameraSets != null)
			{
				// The old set's children and its set-level control are switched off before the new
				// set is looked up. A failed lookup still returns false with them off.
				if (cameras != null && cameras.transform.childCount != 0)
				{
					Transform transform = cameras.transform;
					IEnumerator enumerator = transform.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							Transform child = (Transform)enumerator.Current;
							child.gameObject.SetActive(false);
						}
					}
					finally
					{
						IDisposable disposable;
						if ((disposable = (enumerator as IDisposable)) != null)
						{
							disposable.Dispose();
						}
					}
					ACameraControl cameraSetControl = cameras.gameObject.GetComponent<ACameraControl>();
					if (cameraSetControl != null)
					{
						cameraSetControl.enabled = false;
					}
				}
				GameObject cameraSet = sceneCameraSets.GetCameraSet(newSet);
				if (cameraSet != null && cameraSet.transform.childCount != 0)
				{
					cameras = cameraSet;
					Transform transform = cameras.transform;
					IEnumerator enumerator = transform.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							Transform child = (Transform)enumerator.Current;
							// Each camera starts inactive; SetCamera activates only the chosen
							// one.
							Camera componentInChildren = child.GetComponentInChildren<Camera>();
							if (componentInChildren != null)
							{
								componentInChildren.useOcclusionCulling = true;
								componentInChildren.gameObject.SetActive(false);
							}
						}
					}
					finally
					{
						IDisposable disposable2;
						if ((disposable2 = (enumerator as IDisposable)) != null)
						{
							disposable2.Dispose();
						}
					}
					SetCockpitFoV(cameras.transform, CockpitFoV);
					// The mode is set before SetCamera, which reads it. init true makes SetCamera
					// skip deactivating the previous camera, already done above. ChangeCar then
					// repeats the Drive mount and dash setup for the new car.
					Cmmode = mode;
					SetCamera((camera != null) ? camera : cameras.transform.GetChild(0).name, true);
					if (newcar != null)
					{
						ChangeCar(newcar);
					}
					activeCameraSet = newSet;
					// The set-level control is re-enabled only when a car was passed or, in Drive
					// mode, taken from Car.
					ACameraControl cameraSetControl = cameras.gameObject.GetComponent<ACameraControl>();
					if (cameraSetControl != null && newcar != null)
					{
						cameraSetControl.enabled = true;
						cameraSetControl.Target = newcar.transform;
					}
					return true;
				}
			}
			return false;
		}

		private void SetCockpitFoV(Transform cameras, float fov)
		{
			// Only a direct child named exactly Cockpit is affected; sets without one are left
			// unchanged.
			Transform transform = cameras.Find("Cockpit");
			if (transform != null)
			{
				transform.GetComponent<Camera>().fieldOfView = fov;
			}
		}

		private void ProcessUIEvent(string eventName, string data)
		{
			// SetCamera raises this same event name and data after turning motion blur off, so
			// handling it here switches motion blur back on.
			if (eventName == "Camera" && data == "UpdateProperties")
			{
				UpdatePostProcessingStack();
				PostProcessLayer postProcessLayer = activeCamera.gameObject.GetComponent<PostProcessLayer>();
				if (postProcessLayer != null && postProcessLayer.volumeTrigger != null)
				{
					PostProcessVolume postProcessVolume = postProcessLayer.volumeTrigger.gameObject.GetComponent<PostProcessVolume>();
					if (postProcessVolume != null)
					{
						MotionBlur setting;
						postProcessVolume.profile.TryGetSettings<MotionBlur>( out setting );
						if (setting != null)
						{
							setting.active = true;
						}
					}
				}
			}
		}

		public void ChangeCar(CarLogic newCar)
		{
			// The outgoing car's dash canvas is hidden before the switch.
			if (Car != null && Car.DashCanvas)
			{
				Car.DashCanvas = false;
			}
			Car = newCar;
			if (cmmode == CMMode.Drive && car != null)
			{
				SetCarCameraTransform();
				// The dash canvas is hidden only for a camera whose name contains Cockpit on a car
				// with an interior.
				if (activeCamera.name.Contains("Cockpit") && car.hasInterior)
				{
					car.DashCanvas = false;
				}
				else
				{
					car.DashCanvas = true;
				}
			}
		}

		public bool SetAudio(Camera cam, bool enable)
		{
			// Returns false when the camera has no AudioListener, leaving audio unchanged.
			AudioListener audioListener = cam.GetComponent<AudioListener>();
			if (audioListener != null)
			{
				audioListener.enabled = enable;
				return true;
			}
			return false;
		}

		public void SetCamera(string name = "", bool init = false)
		{
			// Without a set there is nothing to select, so index falls back to 0.
			if (cameras == null)
			{
				index = 0;
				return;
			}
			if (cmmode == CMMode.Drive && car != null)
			{
				if (name.Contains("Cockpit") && car.hasInterior)
				{
					car.DashCanvas = false;
				}
				else
				{
					car.DashCanvas = true;
				}
			}
			// Callers passing init have already deactivated the set's cameras, so the previous
			// camera is left alone.
			if (activeCamera != null && !init)
			{
				activeCamera.gameObject.SetActive(false);
			}
			Camera camera = null;
			int cameraIndex = 0;
			// cameraIndex counts the children passed before the match; a name matching the third
			// child gives 2. An unmatched name leaves camera null, and index is reset to 0 below
			// after the old camera has already been turned off.
			if (name.Length != 0)
			{
				Transform transform = cameras.transform;
				IEnumerator enumerator = transform.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						Transform child = (Transform)enumerator.Current;
						if (child.gameObject.name == name)
						{
							camera = child.gameObject.GetComponent<Camera>();
							break;
						}
						cameraIndex++;
					}
				}
				finally
				{
					IDisposable disposable;
					if ((disposable = (enumerator as IDisposable)) != null)
					{
						disposable.Dispose();
					}
				}
			}
			else if (cameras.transform.GetChild(0) != null)
			{
				// An empty name selects the first child, and index stays 0.
				camera = cameras.transform.GetChild(0).gameObject.GetComponent<Camera>();
			}
			if (camera != null)
			{
				specialMode = false;
				activeCamera = camera;
				// With the Enviro HD sky, focus moves to the new camera only if it is not already
				// there. That camera switches to custom rendering settings with fog, distance blur
				// and volume lighting off, and volume clouds then follow quality.
				if (EnviroSkyMgr.instance.currentEnviroSkyVersion == EnviroSkyMgr.EnviroSkyVersion.HD)
				{
					if (EnviroSky.instance.PlayerCamera != camera)
					{
						EnviroSkyMgr.instance.ChangeFocus(camera.gameObject, camera);
					}
					EnviroSkyRendering skyRendering = camera.GetComponent<EnviroSkyRendering>();
					if (skyRendering != null)
					{
						skyRendering.useGlobalRenderingSettings = false;
						skyRendering.customRenderingSettings.useFog = false;
						skyRendering.customRenderingSettings.useDistanceBlur = false;
						skyRendering.customRenderingSettings.useVolumeLighting = false;
						SetVolumeClouds();
					}
				}
				if (cmmode == CMMode.Drive)
				{
					SetCarCameraTransform();
				}
				activeCamera.gameObject.SetActive(true);
				index = cameraIndex;
				// Every newly selected camera gets the same render setup: HDR, no MSAA, deferred
				// shading and occlusion culling.
				activeCamera.allowHDR = true;
				activeCamera.allowMSAA = false;
				activeCamera.renderingPath = RenderingPath.DeferredShading;
				activeCamera.useOcclusionCulling = true;
				SetFarClipPlane();
				// Ambient occlusion is switched off here, then set by quality level in
				// UpdatePostProcessingStack on the next line.
				DisableAmbientOcclusion();
				UpdatePostProcessingStack();
				PostProcessLayer postProcessLayer = camera.gameObject.GetComponent<PostProcessLayer>();
				if (postProcessLayer != null && postProcessLayer.volumeTrigger != null)
				{
					postProcessLayer.enabled = true;
					PostProcessVolume postProcessVolume = postProcessLayer.volumeTrigger.gameObject.GetComponent<PostProcessVolume>();
					if (postProcessVolume != null)
					{
						// Motion blur starts off on the newly active camera. ProcessUIEvent turns
						// it back on when the Camera/UpdateProperties event raised below is
						// handled.
						MotionBlur setting;
						postProcessVolume.profile.TryGetSettings( out setting );
						if (setting != null)
						{
							setting.active = false;
						}
					}
				}
				SetCockpitMode();
				GM.Instance.Event(GameEventType.UI, "Camera", "UpdateProperties", 0.1f);
				// Only a user-driven change within the race set is stored as the profile's drive
				// camera.
				if (cameras.name == "Set_Race" && !init)
				{
					Profile.driveCamera = name;
				}
				// The new child index is broadcast as the event data.
				GM.Instance.Event(GameEventType.CAR, "camera_changed", index.ToString(), 0f);
			}
			else
			{
				index = 0;
			}
		}

		private void SetCockpitMode()
		{
			bool cockpitCam = false;
			// Cockpit mode needs Drive mode, a car and an active camera whose name contains
			// Cockpit. A convertible body never counts as cockpit.
			if (car != null && cmmode == CMMode.Drive)
			{
				string cameraName = activeCamera.name;
				if (car.body == null || (car.body != null && car.body.bodyVariant != BodyVariant.Convertible))
				{
					cockpitCam = cameraName.Contains("Cockpit");
				}
				car.cockpitCam = cockpitCam;
				car.SetSFXDampening(false);
			}
			else if (car != null)
			{
				car.cockpitCam = false;
			}
			// Every other loaded car, matched by name, gets sound dampening equal to cockpitCam.
			// With no car, all loaded cars are set to false.
			foreach (KeyValuePair<string, CarLogic> loadedCar in GM.Instance.loadedCars)
			{
				if (car == null || (car != null && loadedCar.Key != car.name))
				{
					loadedCar.Value.SetSFXDampening(cockpitCam);
				}
			}
			// The cockpit event is not sent while time scale is zero.
			if (Time.timeScale > 0.0)
			{
				GM.Instance.Event(GameEventType.GAME, "cockpit_cameramode", cockpitCam ? "on" : "off", 0f);
			}
		}

		public void SetVolumeClouds()
		{
			if (activeCamera != null)
			{
				EnviroSkyRendering skyRendering = activeCamera.GetComponent<EnviroSkyRendering>();
				if (skyRendering != null)
				{
					int qualityLevel = QualitySettings.GetQualityLevel();
					// Volume clouds are on only above quality level 1.
					skyRendering.customRenderingSettings.useVolumeClouds = (qualityLevel > 1);
				}
			}
		}

		public void SetCutSceneCameraController(CutSceneCameraController controller)
		{
			// Applies only in CutScene mode, and only to an active camera that carries
			// CutSceneCam.
			if (cmmode != CMMode.CutScene || activeCamera == null)
			{
				return;
			}
			CutSceneCam cutSceneCam = activeCamera.GetComponent<CutSceneCam>();
			if (cutSceneCam == null)
			{
				return;
			}
			cutSceneCam.cutSceneCameraController = controller;
		}

		private void SetFarClipPlane()
		{
			// The garage set keeps its own far clip plane. The set name is trimmed before
			// comparing.
			if (cameras != null && cameras.name != null && cameras.name.Trim() != "Set_Garage")
			{
				activeCamera.farClipPlane = drawDistance;
			}
		}

		public void UpdatePostProcessingStack()
		{
			if (activeCamera == null)
			{
				return;
			}
			PostProcessLayer postProcessLayer = activeCamera.gameObject.GetComponent<PostProcessLayer>();
			if (postProcessLayer != null && postProcessLayer.volumeTrigger != null)
			{
				// FXAA is used for any antialias level above 0, none otherwise.
				postProcessLayer.antialiasingMode = ((Profile.VisualQualitySettings.currentAntialiasLevel <= 0) ? 
					PostProcessLayer.Antialiasing.None : PostProcessLayer.Antialiasing.FastApproximateAntialiasing);
				// Fog is always linear from 500 to 5000 units. It is enabled on both the render
				// settings and the post-process layer only when the atmosphere setting is on.
				RenderSettings.fogMode = FogMode.Linear;
				RenderSettings.fogStartDistance = 500f;
				RenderSettings.fogEndDistance = 5000f;
				postProcessLayer.fog.enabled = Profile.VisualQualitySettings.atmosphere;
				RenderSettings.fog = Profile.VisualQualitySettings.atmosphere;
				PostProcessVolume postProcessVolume = postProcessLayer.volumeTrigger.gameObject.GetComponent<PostProcessVolume>();
				if (postProcessVolume != null)
				{
					AmbientOcclusion setting;
					postProcessVolume.profile.TryGetSettings<AmbientOcclusion>( out setting );
					if (setting != null)
					{
						// FASTEST and FAST turn ambient occlusion off, and SIMPLE through
						// FANTASTIC turn it on. Other levels leave it as it is.
						switch ((QualityType)QualitySettings.GetQualityLevel())
						{
						case QualityType.FASTEST:
						case QualityType.FAST:
							setting.active = false;
							break;
						case QualityType.SIMPLE:
						case QualityType.GOOD:
						case QualityType.BEAUTIFUL:
						case QualityType.FANTASTIC:
							setting.active = true;
							break;
						}
					}
					// Bloom is disabled in the macOS editor and player.
					if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
					{
						Bloom setting2;
						postProcessVolume.profile.TryGetSettings<Bloom>(out setting2);
						if (setting2 != null)
						{
							setting2.active = false;
						}
					}
				}
				return;
			}
		}

		private void DisableAmbientOcclusion()
		{
			if (activeCamera == null)
			{
				return;
			}
			PostProcessLayer postProcessLayer = activeCamera.gameObject.GetComponent<PostProcessLayer>();
			if (postProcessLayer != null && postProcessLayer.volumeTrigger != null)
			{
				PostProcessVolume postProcessVolume = postProcessLayer.volumeTrigger.gameObject.GetComponent<PostProcessVolume>();
				if (postProcessVolume != null)
				{
					AmbientOcclusion setting;
					postProcessVolume.profile.TryGetSettings<AmbientOcclusion>( out setting );
					if (setting != null)
					{
						setting.active = false;
					}
				}
				return;
			}
		}

		private float GetDefaultDrawDistance()
		{
			// Default draw distance by quality level; FAST gives 1500. GOOD and any unlisted level
			// fall through to 2500.
			switch ((QualityType)QualitySettings.GetQualityLevel())
			{
			case QualityType.FASTEST:
				return 1040f;
			case QualityType.FAST:
				return 1500f;
			case QualityType.SIMPLE:
				return 2000f;
			case QualityType.BEAUTIFUL:
				return 4000f;
			case QualityType.FANTASTIC:
				return 5000f;
			default:
				return 2500f;
			}
		}

		public void NextCamButtonPressed()
		{
			// The button only cycles cameras while driving.
			if (cmmode == CMMode.Drive)
			{
				NextCamera(force: true);
			}
		}

		public void NextCamera(bool force)
		{
			if (activeCamera == null)
			{
				return;
			}
			Camera camera = null;
			if (cameras != null)
			{
				// Searches forward from the child after index for one whose ACameraControl is
				// iteratable, then wraps around from 0. With 4 children and index 1, children 2
				// and 3 are tried, then 0. The current camera is never picked, so with no other
				// iterable camera nothing changes.
				for (int i = index + 1; i < cameras.transform.childCount; i++)
				{
					// In Drive mode without force, the forward scan returns before checking any
					// child. When index is the last child this loop does not run, and the
					// wrap-around search below still does.
					if (cmmode == CMMode.Drive && !force)
					{
						return;
					}
					Transform child = cameras.transform.GetChild(i);
					if (IsIterable(child))
					{
						camera = child.gameObject.GetComponent<Camera>();
						index = i;
						break;
					}
				}
				if (camera == null)
				{
					for (int j = 0; j < index; j++)
					{
						Transform child2 = cameras.transform.GetChild(j);
						if (IsIterable(child2))
						{
							camera = child2.gameObject.GetComponent<Camera>();
							index = j;
							break;
						}
					}
				}
				if (camera != null && cameras != null)
				{
					// SetCamera reselects the camera by name and recomputes index itself.
					SetCamera(cameras.transform.GetChild(index).gameObject.name, false);
				}
			}
		}

		private bool IsIterable(Transform tr)
		{
			if (tr != null)
			{
				ACameraControl cameraControl = tr.gameObject.GetComponent<ACameraControl>();
				if (cameraControl != null && cameraControl.iteratable)
				{
					return true;
				}
			}
			return false;
		}

		public void SetCarCameraTransform()
		{
			if (activeCamera == null || body == null)
			{
				return;
			}
			// The mount whose name equals the active camera's name feeds that camera's
			// CameraControlCar with the car, the mount and the body.
			foreach (Transform cameraMount in body.cameraMounts)
			{
				if (cameraMount.gameObject.name == activeCamera.gameObject.name)
				{
					CameraControlCar carCameraControl = activeCamera.gameObject.GetComponent<CameraControlCar>();
					if (carCameraControl != null)
					{
						carCameraControl.car = car;
						carCameraControl.CameraMounts = cameraMount;
						carCameraControl.body = body;
					}
				}
			}
		}

		public void SetCameraDirection(string direction)
		{
			// Only acts in Drive mode with a car, and only on a camera that has CameraControlCar.
			if (cmmode == CMMode.Drive && car != null)
			{
				CameraControlCar carCameraControl = activeCamera.gameObject.GetComponent<CameraControlCar>();
				if (carCameraControl != null)
				{
					carCameraControl.SetDirection(direction);
				}
			}
		}

		public void SetTransform(Vector3 pos, Quaternion rot, Transform target = null)
		{
			if (activeCamera != null)
			{
				activeCamera.gameObject.transform.position = pos;
				activeCamera.gameObject.transform.rotation = rot;
				if (target != null)
				{
					// With a target, the rotation just set is replaced by a look toward it.
					activeCamera.gameObject.transform.LookAt(target);
				}
			}
		}

		public void SetNearClipping(float nearClipping)
		{
			if (activeCamera != null)
			{
				activeCamera.nearClipPlane = nearClipping;
			}
		}

		public void ToggleSpecialMode(CMMode mode)
		{
			// While a special mode is active, only a call with that same mode leaves it; calls
			// with other modes are ignored.
			if (specialMode && mode != cmmode)
			{
				return;
			}
			if (specialMode)
			{
				// Leaving restores the mode, car, set and camera saved on entry. The set is only
				// swapped back when one is currently loaded, and leaving Free resumes the game.
				Cmmode = oldmode;
				oldmode = CMMode.Free;
				if (oldcar != null)
				{
					Car = oldcar;
					oldcar = null;
				}
				if (cameras != null)
				{
					cameras = oldset;
					oldset = null;
				}
				if (oldcameraname.Length != 0)
				{
					SetCamera(oldcameraname);
					oldcameraname = "";
				}
				ToggleUI(true);
				if (mode == CMMode.Free)
				{
					GM.Instance.Play();
				}
				specialMode = false;
				return;
			}
			// Entering looks up the set named Set_ plus the mode name, such as Set_Free. Without
			// one, nothing changes.
			GameObject cameraSet = sceneCameraSets.GetCameraSet(mode.ToString());
			if (cameraSet != null)
			{
				oldmode = cmmode;
				oldset = cameras;
				oldcar = car;
				// Saved before switching, so leaving can reselect the same camera by name.
				oldcameraname = ((activeCamera != null) ? activeCamera.name : "");
				Cmmode = mode;
				cameras = cameraSet;
				// SetCamera with no name picks the set's first child.
				SetCamera();
				// A Free camera targets the saved car, or else the player's car.
				Transform target = null;
				if (oldcar != null)
				{
					target = oldcar.transform;
				}
				else if (GM.Instance.Player != null && GM.Instance.Player.car != null)
				{
					target = GM.Instance.Player.car.transform;
				}
				ACameraControl cameraControl = activeCamera.gameObject.GetComponent<ACameraControl>();
				if (cameraControl != null && mode == CMMode.Free)
				{
					cameraControl.Target = target;
				}
				if (mode == CMMode.Free)
				{
					GM.Instance.Pause();
				}
				ToggleUI(false);
				specialMode = true;
			}
		}

		private void ToggleUI(bool show)
		{
			if (show)
			{
				if (canvases != null)
				{
					foreach (Canvas canvas in canvases)
					{
						if (canvas != null)
						{
							canvas.enabled = true;
						}
					}
				}
				return;
			}
			// Collects all canvases, disables the enabled ones and keeps only those. It walks
			// backward so that RemoveAt skips no entry, and showing the UI re-enables just this
			// list.
			canvases = new List<Canvas>(UnityEngine.Object.FindObjectsOfType(typeof(Canvas)) as Canvas[]);
			for (int canvasIndex = canvases.Count - 1; canvasIndex >= 0; canvasIndex--)
			{
				if (canvases[canvasIndex].enabled)
				{
					canvases[canvasIndex].enabled = false;
				}
				else
				{
					canvases.RemoveAt(canvasIndex);
				}
			}
		}
	}
}

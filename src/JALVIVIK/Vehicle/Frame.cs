/*
 * Sets the car rigidbody's centre of mass and lays out the four suspension mount points from the
 * wheelbase and the front and rear track widths. The layout is reapplied on Init and after each
 * property load.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
	public class Frame : VComp {
		[SerializeField]
		private Vector3 com = Vector3.zero; // Center of mass
		public Vector3 CenterOfMass {
			get { return com; }
		}

		public GameObject suspensionPositionFR;
		public GameObject suspensionPositionFL;
		public GameObject suspensionPositionRR;
		public GameObject suspensionPositionRL;
		private Vector3 cow;
		public Vector3 CenterOfWheelbase {
			get { return cow; }
		}
		public float wheelBase;
		[UnityEngine.Serialization.FormerlySerializedAs("track")]
		public float frontTrack;
		public float rearTrack;

		void Awake() {
			// Evaluated only in Awake. For example, front 1.6 and rear 1.4 give (0, 0, 0.1).
			cow = new Vector3(0, 0, frontTrack - rearTrack) / 2;
		}

		public override void Init ()
		{
			base.Init ();
			if(inited)
				car.RigidBody.centerOfMass = com;
			Reset();
		}

		private void Reset() {
			// Does nothing unless all four mount objects are assigned. Right mounts go to +track/2
			// and front mounts to +wheelBase/2, keeping each mount's current height. For example,
			// wheelBase 2.5 puts the front mounts at z 1.25 and the rear ones at -1.25.
			if(suspensionPositionRL == null || suspensionPositionRR == null ||
				suspensionPositionFL == null || suspensionPositionFR == null)
				return;
			suspensionPositionFR.transform.localPosition =
				new Vector3(frontTrack/2, suspensionPositionFR.transform.localPosition.y, wheelBase/2);
			suspensionPositionFL.transform.localPosition =
				new Vector3(-frontTrack/2, suspensionPositionFL.transform.localPosition.y, wheelBase/2);
			suspensionPositionRR.transform.localPosition =
				new Vector3(rearTrack/2, suspensionPositionRR.transform.localPosition.y, -wheelBase/2);
			suspensionPositionRL.transform.localPosition =
				new Vector3(-rearTrack/2, suspensionPositionRL.transform.localPosition.y, -wheelBase/2);
		}

		public override void SetProp(VProp newProp) {
			try {
				base.SetProp(newProp);
				Reset();
			} catch { }
		}

		public override VProp GetProp () {
			VProp p = base.GetProp ();
			return p;
		}

		public override string GetDetailedInfo(string str) {
			str = str.Replace("[mass]", string.Format("{0:F1}", mass));
			return str;
		}
	}
}

/*
 * Models an exhaust muffler. Init mirrors the "3D" child for left-side mounts and starts a 2000 ms
 * timer. Update then wears the modifier down on each tick while the car's RPM is positive.
 * GetDetailedInfo fills the muffler-type and performance placeholders. Compatibility is only ever
 * decided against an exhaust midpipe, which judges the fit by this muffler's name and brand.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Muffler : VComp
	{
		public float performanceRate = 1f;

		public Transform TipPosition;

		[HideInInspector]
		public bool isLeft;

		public Vector3 mirroringScale = Vector3.one;

		public bool vertical;

		public bool sideSkirt;

		private VTimer timer;

		public override void Init()
		{
			base.Init();
			timer = new VTimer(2000);
			// A null mountPoint counts as right-side; only a mount point whose name ends in "L" is
			// left.
			isLeft = base.mountPoint != null && base.mountPoint.EndsWith("L");
			Transform transform = VFactory.FindChild(base.transform, "3D");
			if (transform != null && base.mountPoint != null)
			{
				// Left mounts take mirroringScale, and right mounts are reset to unit scale.
				transform.localScale = (isLeft ? mirroringScale : Vector3.one);
			}
		}

		private void Update()
		{
			// Wear is applied once per timer tick. For example, at 5000 RPM each tick removes
			// 0.0015.
			if (inited && timer.Tick() && base.car.RPM > 0f && modifier > 0.1f)
			{
				modifier -= base.car.RPM * 3E-07f;
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			return base.GetProp();
		}

		public override string GetDetailedInfo(string str)
		{
			string arg = "rear";
			// A side skirt overrides vertical, which overrides the default "rear".
			arg = (vertical ? "vertical" : arg);
			arg = (sideSkirt ? "skirt" : arg);
			str = str.Replace("[mufflertype]", GetLabelForDetailedInfo(string.Format("mufflertype.{0}", arg)));
			// A rate of 1 shows "-". A rate of 1.15 shows "15%" and 0.9 shows "-10%".
			str = str.Replace("[performance]", (performanceRate == 1f) ? "-" : string.Format("{0:F0}%", (performanceRate - 1f) * 100f));
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.ExhaustMidpipe)
			{
				if (((ExhaustMidpipe)comp).CheckFit(base.name, base.brand.ToString()))
				{
					return Compatibility.Compatible;
				}
				// A midpipe is present but did not accept this muffler's name and brand.
				return Compatibility.Midpipe;
			}
			return Compatibility.Incompatible;
		}

		private void OnDestroy()
		{
			timer = null;
		}
	}
}

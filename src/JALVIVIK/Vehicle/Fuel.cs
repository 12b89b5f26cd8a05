/*
 * Tracks a vehicle's fuel level, clamped from zero to maxAmount, with mass proportional to it.
 * Init finds the motor and stays uninitialized without one; each physics step then resyncs weight,
 * burns fuel from the previous frame's motor data and writes level and performance into the new
 * frame.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
	public class Fuel : VComp
	{
		[SerializeField]
		private float amount = 20;
		public float Amount {
			get { return amount < 0 ? 0 : amount; }
			set {
				amount = value;
				if(amount > maxAmount)
					amount = maxAmount;
				if(amount < 0)
					amount = 0;
				else if(System.Single.IsNaN(amount))
					amount = 5;
				// For example, setting 80 with maxAmount 75 stores 75.
				mass = amount * massFactor;
			}
		}

		public float Reservoir {
			// Five percent of capacity, e.g. 3.75 of 75; IsGood needs more than this.
			get { return maxAmount * 0.05f; }
		}

		public float performance = 1.0f;
		public float maxAmount = 75;
		
		// Weight per litre of fuel
		private float massFactor = 1;
		
		Motor motor;
		
		public override void Init() {
			base.Init();
			if(inited) {
				motor = (Motor)car.Get("Motor", "Root");
				if(motor == null) {
					inited = false;
				}
				UpdateFrame(car.newFrame);
			}
		}
		
		void FixedUpdate() {
			if(!inited)
				return;
			float fMass = amount * massFactor;
			// The 1-unit upper tolerance limits SetWeight calls while fuel drains.
			if(mass > fMass + 1f || mass < fMass) {
				mass = fMass;
				car.SetWeight(true);
			}
			VFrame o = car.oldFrame;
			if(o.stateMotor == MotorState.Idle &&
			    amount > 0 && o.rpmMotorMax > 0) {
				// resolve consumption logic
				float consumption = o.fuelEconomy * Time.deltaTime *
					o.mixtureCarb * (o.rpmMotor / o.rpmMotorMax);
				Amount -= consumption;
			}
			UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame) {
			car.newFrame.fuelAmount = amount;
			car.newFrame.fuelPerformance = performance;
		}
		
		public override void SetProp (VProp newProp)
		{
			try {
				base.SetProp(newProp);
				// Capacity is read first so the amount clamp uses it.
				maxAmount = newProp.GetFloat("maxAmount", maxAmount);
				Amount = newProp.GetFloat("amount", amount);
			} catch { }
		}
		
		public override VProp GetProp() {
			VProp p = base.GetProp ();
			p.SetFloat("amount", amount);
			p.SetFloat("maxAmount", maxAmount);
			return p;
		}

		public override string GetDetailedInfo(string str) {
			str = str.Replace("[capacity]", string.Format("{0:F0}", maxAmount));
			return str;
		}

		public override bool IsGood ()
		{
			return amount > Reservoir;
		}
	}
}

/*
 * Per-car record of owner, plate, model year, mileage, top speed, price factor, race points, dirt,
 * wear, rust and light switch, saved and loaded through VProp. FixedUpdate accrues mileage and
 * dirt from rigidbody speed while the car is neither stopped nor parked. ApplyMaterialFactors
 * broadcasts a command to all components and then zeroes dirt, wear and rust.
 */
using UnityEngine;
using JALVIVIK.SurfaceMapLegacy;

namespace JALVIVIK.Vehicle
{
	public class Stats : VComp
	{
		#region PROPERTIES / FIELDS
	
		[SerializeField]
		private string owner;
		public  string Owner
		{
			get 
			{
				return owner;
			}
			set {
				owner = value;
			}
		}
		[SerializeField]
		private int modelYear;
		public int ModelYear
		{
			get 
			{
				return modelYear;
			}
			set 
			{
				modelYear = value;
			}
		}
		[SerializeField]
		private float mileage;
		public float Mileage
		{
			get
            {
				return mileage;
			}
			set 
			{
				mileage = value;
			}
		}
		[SerializeField]
		private float restoredMileage;
		public float RestoredMileage
		{
			get
            {
				return restoredMileage;
			}
			set 
			{
				restoredMileage = value;
			}
		}
		[SerializeField]
		private bool restoring;
		public bool Restoring
		{
			get
            {
				return restoring;
			}
			set 
			{
				restoring = value;
			}
		}
		public float TotalMileage
		{
			get
            {
				return mileage + restoredMileage;
			}
		}
		[SerializeField]
		private float topSpeed;
		public float TopSpeed
		{
			get
            {
				return topSpeed;
			}
			set
            {
				topSpeed = value;
			}
		}
		[SerializeField]
		private float priceFactor = 1f;
		/// <summary>
		/// While restoring, the factor is never reported below 1; GetProp saves the raw value.
		/// </summary>
		public float PriceFactor
		{
			get
			{
				if(restoring == false)
					return priceFactor;
				
				return Mathf.Max(priceFactor, 1f);
			}
			set 
			{
				priceFactor = value;
			}
		}
		[SerializeField]
		private float racePoints;
		public float RacePoints
		{
			get
            {
				return racePoints;
			}
			set 
			{
				racePoints = value;
			}
		}
		[SerializeField]
		private string numberPlate = "";
		public string NumberPlate
		{
			get 
			{
				return numberPlate;
			}
			set
            {
				numberPlate = value;
			}
		}
		[SerializeField]
		private float dirt;
		public float Dirt
		{
			get 
			{
				return dirt;
			}
			set
            {
				dirt = value;
			}
		}
		[SerializeField]
		private float wear;
		public float Wear
		{
			get
			{
				return wear;
			}
			set
			{
				wear = value;
			}
		}
		[SerializeField]
		private float rust;
		public float Rust
		{
			get
			{
				return rust;
			}
			set
			{
				rust = value;
			}
		}
		[SerializeField]
		private bool lightSwitch;
		public bool LightSwitch
		{
			get 
			{
				return lightSwitch;
			}
			set
            {
				lightSwitch = value;
			}
		}

	#endregion

	#region METHODS // ===================================================================================================

		void FixedUpdate()
		{
			if(inited == false) return;

			// Velocity times step times 0.001; inside FixedUpdate Time.deltaTime returns the fixed
			// step, so 20 m/s at 0.02 s gives 0.0004.
			float movement = car.RigidBody.velocity.magnitude * Time.deltaTime * 0.001f;

				if(car.AiMode != AIMode.Stop && car.AiMode != AIMode.Parking)
				{
					mileage += movement;

					// Gravel adds movement/20; dirt, sand and salt lake add movement/10 plus the
					// movement/50 of the else branch, as they are not gravel; all others add
					// movement/50.
					if(car.Surface == SurfaceType.DIRT || car.Surface == SurfaceType.SAND || car.Surface == SurfaceType.SALTLAKE)
						Dirt += movement / 10f;
					
					if(car.Surface == SurfaceType.GRAVEL)
						Dirt += movement / 10f / 2f;
					else
						Dirt += movement / 10f / 5f;
				}
		}
		
		public void ApplyMaterialFactors()
		{
			// The event goes out before the reset, so components reading Stats while handling it
			// still see the accumulated dirt and wear.
			car.Event(UpdateCommand.InternalCommand, 12f, 0, VComponent.All, SubSystem.None);
			Dirt = 0f;
			Wear = 0f;
			Rust = 0f;
		}

		public override void SetProp(VProp newProp) 
		{
			try
			{
				base.SetProp(newProp);

				// Each key defaults to the current value, so a missing key leaves its field
				// unchanged; an exception partway keeps fields already set and is discarded.
				Owner = newProp.GetString("owner", owner);
				ModelYear = newProp.GetInt("modelYear", modelYear);
				NumberPlate = newProp.GetString("numberPlate", numberPlate);
				Mileage = newProp.GetFloat("mileage", mileage);
				TopSpeed = newProp.GetFloat("topSpeed", topSpeed);
				PriceFactor = newProp.GetFloat("priceFactor", priceFactor);
				RacePoints = newProp.GetFloat("racePoints", racePoints);
				
				Dirt = newProp.GetFloat("dirt", dirt);
				Wear = newProp.GetFloat("wear", wear);
				Rust = newProp.GetFloat("rust", rust);
				LightSwitch = newProp.GetBool("lightSwitch", lightSwitch);
				Restoring = newProp.GetBool("restoring", restoring);
				RestoredMileage = newProp.GetFloat("restoredMileage", restoredMileage);
			}
			catch { }
		}

		public override VProp GetProp() 
		{
			VProp prop = base.GetProp();

			// Keys must match those read in SetProp.
			prop.SetString("owner", owner);
			prop.SetInt("modelYear", modelYear);
			prop.SetString("numberPlate", numberPlate);
			prop.SetFloat("mileage", mileage);
			prop.SetFloat("topSpeed", topSpeed);
			prop.SetFloat("priceFactor", priceFactor);
			prop.SetFloat("racePoints", racePoints);

			prop.SetFloat("dirt", dirt);
			prop.SetFloat("wear", wear);
			prop.SetFloat("rust", rust);
			prop.SetBool("lightSwitch", lightSwitch);
			prop.SetBool("restoring", restoring);
			prop.SetFloat("restoredMileage", restoredMileage);

			return prop;
		}

	#endregion
  }
}

/*
 * A wheel rim that finds its parent Hub's WheelCollider, sets the collider's mass and radius from
 * itself and any child Tire, and shades its paint, dirt and rust. When no Tire is fitted, it wears
 * itself down with hub rpm, samples the surface under it and plays a rolling sound chosen by
 * surface type. Init must run first: without a wheel the rim stays uninited and only paint and
 * texture work runs. Paint state moves between live and saved fields through SavePaintState,
 * ApplyPaintState, the Paint command and VProp keys.
 */
using UnityEngine;
using JALVIVIK.SurfaceMapLegacy;
using JALVIVIK.MaterialGraph;

namespace JALVIVIK.Vehicle
{
    public class Rim : VCompPaintable, IDrivetrain
    {
        #region PROPERTIES // ============================================================================================================

		private float inertia;
		public float Radius
		{
			get
			{
				return radius;
			}
		}			
		/// <summary>
		/// Rim inertia is mass times radius squared, plus the tire's inertia once ResetWheel has
		/// found one; 10 kg at 0.215 m gives about 0.462.
		/// </summary>
		public float Inertia
		{
			get
			{
				float i = mass * radius * radius;

				if(tire != null)
				{
					i += tire.Inertia;
				}

				return i;
			}
		}
		public enum RimMaterial
		{
			steel,
			alloy,
			magnesium,
		}
		public RimMaterial rimMaterial;
		public Texture2D rustMask;
		public float SavedRust
		{
			get
			{
				return initialRust;
			}
		}
		public float SavedDirt
		{
			get
			{
				return savedDirt;
			}
		}
		private float roughness;
		/// <summary>
		/// Clamped to 0..1, and invalidMaterial is flagged only on a real change, so setting 1.4
		/// while already at 1 triggers no refresh; UpdateMaterial uses it as smoothness 1 -
		/// roughness.
		/// </summary>
		public float Roughness
		{
			get
			{
				return roughness;
			}
			set
			{
				value = value < 0f ? 0f : value;
				value = value > 1f ? 1f : value;

				if(value != roughness) invalidMaterial = true;

				roughness = value;
			}
		}
		private float metallic = 0.3f;
		public float Metallic
		{
			get
			{
				return metallic;
			}
			set
			{
				value = value < 0f ? 0f : value;
				value = value > 1f ? 1f : value;

				if(value != metallic) invalidMaterial = true;

				metallic = value;
			}
		}

		public AudioSource tarmacSFX;
		public AudioSource dirtSFX;
		public AudioSource grassSFX;
		private AudioLowPassFilter lowPassFilter;
		public float rimSFXOwnVolume = 1f;
		/// <summary>
		/// Volume multiplier used while the cockpit camera is active.
		/// </summary>
		private float sfxDampeningFactor = 0.33f;

		[HideInInspector]
		public WheelCollider wheel;
		[HideInInspector]
		public Hub hub;
		/// <summary>
		/// R and width are used only as display values in GetDetailedInfo.
		/// </summary>
		public float R = 17f;      
		/// <summary>
		/// Wheel collider radius when no tire is fitted, and the radius used by Inertia.
		/// </summary>
		public float radius = 0.215f; 
		public float width = 200f;

		private float initialRust;
		private float savedMetallic;
		private float savedRoughness;

        /// <summary>
        /// With no hub the rim reports itself grounded.
        /// </summary>
        public bool Grounded
        {
            get
            {
                if(hub != null)
                    return hub.Grounded;

                return true;
            }
        }
    
    #endregion

    #region METHODS // ===============================================================================================================
    
		public override void Init()
		{
			base.Init();

			// Gives the surface sound sources a low-pass filter if they lack one; PlaySound
			// toggles it with the cockpit camera.
			if(dirtSFX != null && dirtSFX.gameObject.GetComponent<AudioLowPassFilter>() == null)
			{
				dirtSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			
			if(tarmacSFX != null && tarmacSFX.gameObject.GetComponent<AudioLowPassFilter>() == null)
			{
				tarmacSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}
			
			if(dirtSFX != null && dirtSFX.gameObject.GetComponent<AudioLowPassFilter>() == null)
			{
				dirtSFX.gameObject.AddComponent<AudioLowPassFilter>();
			}

			timerDamage = new VTimer(500);

			hub = (Hub)VFactory.FindComponentUp("Hub", transform);
			if(hub != null)
				wheel = hub.wheel;
			
			// Without a wheel the rim stays uninited: paint is still initialised below, but the
			// surface timer and surface map are skipped, and FixedUpdate and the sound part of
			// Update do nothing.
			if(wheel == null)
			{
				inited = false;
			}
			else
			{
				ResetWheel();
			}


			InitPaintMaterial();

			if(inited == false) return;

			timer2 = new VTimer(10);

			surfaceMap = (SurfaceMapLegacy.SurfaceMapLegacy)FindObjectOfType(typeof(SurfaceMapLegacy.SurfaceMapLegacy));
		}

		/// <summary>
		/// Re-reads the child Tire and pushes mass and radius into the collider, the tire radius
		/// winning when present; damping scales with mass, so 30 kg gives 0.1.
		/// </summary>
		public void ResetWheel()
		{
			if(wheel != null)
			{
				tire = gameObject.GetComponentInChildren<Tire>();
				if(tire != null)
				{
					wheel.mass = mass + tire.mass;                 
                    wheel.radius = tire.radius;
				}
				else
				{ 
                    wheel.mass = mass;                             
                    wheel.radius = radius;                         
				}
				hub.WheelDampingRate = wheel.mass / 300f;
			}
		}
        
		void FixedUpdate()
		{
            // Wear applies only to a bare rim running without a tire.
            if(inited == false || hub == null || tire != null) return;

			// Scales the step to a 60 Hz baseline: a 0.02 s step gives d = 1.2.
			float d = Time.fixedDeltaTime * 60f;

            // On timerDamage ticks wear grows with |rpm|: 600 rpm, d = 1.2 and both damage factors
            // at 1 take 0.36 off modifier.
            if(timerDamage.Tick() && modifier > 0f && hub.rpm != 0f)
            {
                modifier -= Mathf.Abs(hub.rpm) * 0.0005f * damageFactor  * VFactory.damageFactor * d;
            }
        }

		void Update()
		{
			// Procedural textures update even for an uninited rim.
			UpdateProceduralTextures();
     
			if(inited == false || car == null) return;

			if(tire != null) return;

			// The surface is resampled only on timer2 ticks above 5 speed units and outside
			// Parking and Stop; otherwise the last type is kept.
			if(timer2.Tick())
				if(car.speed > 5f && car.AiMode != AIMode.Parking && car.AiMode != AIMode.Stop)
					if(surfaceMap)
						surfaceType = surfaceMap.GetSurfaceType(transform.position);

			if(hub != null && hub.Grounded)
			{
				UpdateSounds();
				UpdateAudiosources();
			}
			else
			{
				if(sfx != null)
				{
					PlaySound(sfx, false);
				}
			}
        }
		
		protected override void InternalCommand(InternalCommandType command)
		{
			switch(command)
			{
				// Saves the current finish and clears saved dirt, rust and wear, so a later
				// ApplyPaintState restores a freshly painted rim.
				case InternalCommandType.Paint:
					savedColor = PaintColor;
					savedMetallic = Metallic;
					savedRoughness = Roughness;
					savedDirt = 0f;
					initialRust = 0f;
					savedWear = 0f;

					SetColor(PaintColor, Metallic, Roughness);
					break;

				case InternalCommandType.Clean:
					
					Dirt = 0f;
					break;

				case InternalCommandType.UpdateMaterials:

					// Adds the car's Stats dirt and wear, ignoring amounts below 0.001.
					Stats stats = (Stats)car.Get("Stats", "Root");

					if(stats != null)
					{
						if(stats.Dirt >= 0.001f) Dirt += stats.Dirt;
						if(stats.Wear >= 0.001f) Wear += stats.Wear;
					}

					break;
			}
		}

		protected override void UpdateMaterial()
		{
			if(!hasRenderer || meshRenderer.sharedMaterial == null) return;

			// Paintshop mode previews clean paint, forcing rust and dirt to 0.
			if(paintMode == PaintModes.Paintshop)
			{
				for(int i = 0; i < meshRenderers.Length; i++)
				{
					meshRenderers[i].sharedMaterial.SetColor(ShaderParam.color, paintColor);
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.metallic, metallic);
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.smoothness, 1 - roughness);
					
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.rust, 0f);
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.dirt, 0f);
					meshRenderers[i].sharedMaterial.SetColor(ShaderParam.dirtColor, Dirtcolor);
				}
			}
			else
			{
				for(int i = 0; i < meshRenderers.Length; i++)
				{
					meshRenderers[i].sharedMaterial.SetColor(ShaderParam.color, paintColor);
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.metallic, metallic);
					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.smoothness, 1 - roughness);

					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.dirt, Dirt);
					meshRenderers[i].sharedMaterial.SetColor(ShaderParam.dirtColor, Dirtcolor);

					meshRenderers[i].sharedMaterial.SetFloat(ShaderParam.rust, Rust);
				}
			}
 		}

		public void SetColor(Color color, float m, float r)
		{
			PaintColor = color;
			Metallic = m;
			Roughness = r;
		}

		/// <summary>
		/// Pairs with ApplyPaintState over the same saved fields; applying goes through the
		/// setters, so Metallic and Roughness are re-clamped.
		/// </summary>
		public void SavePaintState()
		{
			savedColor = PaintColor;
			savedMetallic = Metallic;
			savedRoughness = Roughness;
			savedDirt = Dirt;
			initialRust = Rust;
		}

		public void ApplyPaintState()
		{
			PaintColor = savedColor;
			Metallic = savedMetallic;
			Roughness = savedRoughness;
			Dirt = savedDirt;
			Rust = initialRust;
		}
		
		public override string GetDetailedInfo(string str)
		{
			// F0 rounds to whole numbers, so a width of 205.4 shows as 205; the label key is built
			// from the enum name, such as material.alloy.
			str = str.Replace("[type]", GetLabelForDetailedInfo(string.Format("material.{0}", rimMaterial.ToString())));
			str = str.Replace("[width]", string.Format("{0:F0}", width));
			str = str.Replace("[r]", string.Format("{0:F0}", R));
			return str;
		}
		
		public void ApplyTorque(float tq, float bq, float ic)
		{}

		private void UpdateSounds()
		{
			if(sfx == null) return;

			if(car.speed > 2f)
			{
				PlaySound(sfx, true);
			}
			else
			{
			 	PlaySound(sfx, false);
			}
		}
		
		private void UpdateAudiosources()
		{
			// Reselects the source when the surface changes, and on every call while none is set;
			// unlisted surface types keep the previous source.
			if(surfaceType != previousAudioSet || sfx == null)
			{
				previousAudioSet = surfaceType;

                if(sfx != null)
				    PlaySound(sfx, false);

				switch(surfaceType)
				{
					case SurfaceType.TARMAC:
					case SurfaceType.RACETARMAC:
						sfx = tarmacSFX;
						break;

					case SurfaceType.GRAVEL:
					case SurfaceType.DIRT:
					case SurfaceType.SAND:
					case SurfaceType.SALTLAKE:
						sfx = dirtSFX;
						break;

					case SurfaceType.GRASS:
						sfx = grassSFX;
						break;
				}

				if(sfx == null) return;

				lowPassFilter = sfx.gameObject.GetComponent<AudioLowPassFilter>();

				sfx.Play();
				sfx.Stop();
			}
		}

		private void PlaySound(AudioSource source, bool flag, float volume = 1f)
		{
			if(source != null)
			{
				if(lowPassFilter != null)
				{
					lowPassFilter.enabled = car.cockpitCam;
				}

				// In the cockpit view the filter is on and volume is cut to 0.33.
				float df = car.cockpitCam ? sfxDampeningFactor : 1f;

				if(flag)
				{
					if(source.isPlaying == false)
						source.Play();

					// At 100 speed units pitch is 1.3 and the speed term is 0.5; volume is full
					// from 200.
					source.pitch = 1f + car.speed * 0.003f;
				    source.volume = VComp.sfxVolume * opponentSFXDampeningVolume * rimSFXOwnVolume * Mathf.Clamp(car.speed * 0.005f, 0f, 1f) * volume * df;
				}
				else
				{
					if(source.isPlaying)
						source.Stop();
				}
			}
		}
		
		/// <summary>
		/// Sets a base volume and mutes at zero; while a source plays, PlaySound overwrites its
		/// volume.
		/// </summary>
		public override void OnSFXVolumeChanged(float volume)
		{
			if(tarmacSFX != null)
			{
				tarmacSFX.volume = volume * rimSFXOwnVolume;
				tarmacSFX.mute = volume == 0f;
			}
			
			if(dirtSFX != null)
			{
				dirtSFX.volume = volume * rimSFXOwnVolume;
				dirtSFX.mute = volume == 0f;
			}
			
			if(grassSFX != null)
			{
				grassSFX.volume = volume * rimSFXOwnVolume;
				grassSFX.mute = volume == 0f;
			}
		}

		/// <summary>
		/// Any missing key keeps the current value; key names must match SetPaintProperties.
		/// </summary>
		protected override void GetPaintProperties(ref VProp prop) 
		{
			PaintColor = prop.GetColor("Rimcolor", PaintColor);
			Metallic = prop.GetFloat("Metallic", Metallic);
			Roughness = prop.GetFloat("Roughness", Roughness);
			Dirtcolor = prop.GetColor("Dirtcolor", Dirtcolor);
			Dirt = prop.GetFloat("Dirt", Dirt);
			Rust = prop.GetFloat("Rust", Rust);
		}
		protected override void SetPaintProperties(ref VProp prop) 
		{
			prop.SetColor("Rimcolor", PaintColor);
			prop.SetFloat("Metallic", Metallic);
			prop.SetFloat("Roughness", Roughness);
			prop.SetColor("Dirtcolor", Dirtcolor);
			prop.SetFloat("Dirt", Dirt);
			prop.SetFloat("Rust", Rust);
		}

		private void OnDestroy()
		{
			tire = null;
			hub = null;
			timer2 = null;
			timerDamage = null;
		}

		private VTimer timerDamage;
		private Tire tire;
		private AudioSource sfx;
		private SurfaceMapLegacy.SurfaceMapLegacy surfaceMap;
		/// <summary>
		/// Last surface type a source was chosen for, compared with surfaceType in
		/// UpdateAudiosources.
		/// </summary>
		private SurfaceMapLegacy.SurfaceType previousAudioSet = SurfaceType.NONE;
		private SurfaceType surfaceType = SurfaceType.NONE;
		private VTimer timer2;

        #endregion
    }
}

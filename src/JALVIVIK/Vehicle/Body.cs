/*
 * Runs a vehicle body component. It adds speed-dependent downforce, plays wind noise and dirt
 * smoke, and holds the cargo list and capacities. It also drives the body's paint and chrome
 * materials through material-graph instances. Init clones the materials and graphs and builds a
 * quick preview once. After that, Update calls UpdateProceduralTextures every frame, and that
 * rebuilds textures whenever a setter or command has raised invalidMaterial or
 * invalidChromeMaterial. SetProp and GetProp round-trip paint, wear, chrome and cargo state
 * through a VProp. The graph and material instances made in InitPaintMaterial are released in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

using JALVIVIK;
using JALVIVIK.MaterialGraph;

namespace JALVIVIK.Vehicle
{
    public class Body : VCompPaintable, IAirIntake, IAirDrag, ICargo
    {
        public const float smoothness = 0.87058824f;
        public const float metallic = 0.16470589f;

        public BodyClass bodyClass = BodyClass.Sedan;

        public bool detailedInterior;
        public BodyVariant bodyVariant;

        public AudioSource bodySFX;
        private AudioLowPassFilter lowPassFilter;
        public float bodySFXOwnVolume = 1f;
        /// <summary>
        /// Sound volume is multiplied by this while car.cockpitCam is set, and the low-pass filter
        /// is switched on in that case.
        /// </summary>
        private float sfxDampeningFactor = 0.5f;

        public float CFM => cfm;
        public bool applyDownForce = true;
        public float downForceFront = 10f;
        public float downForceRear = 10f;
        /// <summary>
        /// Upper clamp on each of the front and rear downforce magnitudes, applied before the
        /// per-step scaling in FixedUpdate.
        /// </summary>
        private float maxDownForce = 2500f;
        public float length = 4f;
        public float height = 1.5f;
        public float width = 2f;
        public float cfm = 1000f;
        public float airDrag;
        public float bottomOffset;
        public ParticleSystem dirtSmoke;
        private ParticleSystem.EmissionModule dirtSmokeEmission;
        public float cargoSpaceUsed;
        public float cargoMassCapacity;
        public float cargoSpaceCapacity;
        public float cargoMass;
        /// <summary>
        /// Each box's model is hidden in Awake, and UpdateCargoVisibility shows at most one of
        /// them, chosen by capacity.
        /// </summary>
        public CargoBox[] cargoBoxes;
        public Transform cameraMounts;
        public Transform lookLeftTransform;
        public Transform lookRightTransform;
        public float maxFrontTireWidth = 245f;
        public float maxRearTireWidth = 600f;

        private Transform driverSeatGroup;
        private Transform driversSeatTransform;
        private Transform passengerSeatGroup;
        private Transform passengerSeatTransform;
        
        public Texture2D rustMask;
        public TextAsset stripe1;
        public TextAsset stripe2;
        public TextAsset stripe3;
        public TextAsset stripe4;
        public TextAsset stripe5;
        public TextAsset stripe6;
        public TextAsset stripe7;
        public TextAsset stripe8;
        public float Drag => airDrag;

        [SerializeField] Color stripecolor = Color.black;
        public Color Stripecolor
        {
            get => stripecolor;
            // A changed colour flags the paint material for rebuild only when a material graph is
            // assigned. The value is stored either way.
            set 
            {
                if (value != stripecolor)
                {
                    if (materialGraph != null) invalidMaterial = true;
                }
                stripecolor = value;
            }
        }

        int stripetype = 1;
        public int Stripetype
        {
            get => stripetype;
            set
            {
                // Unlike Stripecolor, any change flags the material, whether or not a graph
                // exists.
                if (value != stripetype) invalidMaterial = true;
                stripetype = value;
            }
        }
        public static Color dirtColor = new Color(0.569f, 0.439f, 0.369f);

        public Graph chromeMG;
        public MeshRenderer chromeRenderer;
        public Material chromeMaterial;
        public Texture2D chromeRustMask;
        public Texture2D chromeDirtMask;

        float chromeMetallic = 1f;
        public float ChromeMetallic
        {
            get => chromeMetallic;
            // Changes flag only the chrome material, which UpdateProceduralTextures rebuilds.
            set
            {
                if(value != chromeMetallic) invalidChromeMaterial = true;
                chromeMetallic = value;
            }
        }

        float chromeRoughness = 0.15f;
        public float ChromeRoughness
        {
            get => chromeRoughness;
            set
            {
                if(value != chromeRoughness) invalidChromeMaterial = true;
                chromeRoughness = value;
            }
        }

        /// <summary>
        /// True while an asynchronous chrome texture build started in Normal mode is still running.
        /// It blocks a second build from starting until this one is finalized.
        /// </summary>
        bool processingChrome;
        private bool invalidChromeMaterial = false;

        public MeshRenderer interiorRenderer;



        Color savedStripeColor;
        int savedStripeType;

        float savedRust;

		private TriggerCollider[] damageColliders;

        public Transform DriverSeatGroupTransform => driverSeatGroup;
        public Transform DriversSeatTransform => driversSeatTransform;

        public Transform PassengerSeatGroupTransform => passengerSeatGroup;
        public Transform PassengerSeatTransform => passengerSeatTransform;

        List<string> cargoContent = new List<string>();
		
        /// <summary>
        /// Optional anchor points for downforce. When a child is missing, FixedUpdate uses a point
        /// 0.3 car lengths ahead of or behind the body origin.
        /// </summary>
        Transform downforcePositionFront, downforcePositionRear;
		
		private Material chromeMaterialInstance;
	
        void Awake()
        {
            for (int i = 0; i < cargoBoxes.Length; i++) 
            {
                CargoBox cargoBox = cargoBoxes[i];
                if (cargoBox.model != null) cargoBox.model.SetActive(false);
            }
            // Collected once here. GetComponentsInChildren without includeInactive skips objects
            // that are already inactive, so only colliders active at Awake are toggled later.
            damageColliders = gameObject.GetComponentsInChildren<TriggerCollider>();
        }

        public override void Init()
        {
            base.Init();

            // The paint material is built before the inited check, so a body whose base Init did
            // not set inited still gets its materials.
            InitPaintMaterial();
            if (!inited) return;

            if (dirtSmoke != null) 
            {
                dirtSmoke.Stop();
                dirtSmokeEmission = dirtSmoke.emission;
            }

            Transform frameLevel = VFactory.FindChild(transform, "FrameLevel");
            if (frameLevel != null)
            {
                // The frame level's local height plus the parent's local height gives the body's
                // bottom offset in the parent's parent space.
                bottomOffset = frameLevel.localPosition.y + transform.parent.localPosition.y;
            }

            driverSeatGroup = transform.Find("DriversSeat");
            // The driver seat group is used without a null check. The passenger seat below is
            // optional.
            driversSeatTransform = driverSeatGroup.Find("DriversSeat_Target");

            passengerSeatGroup = transform.Find("PassengerSeat");
            if (passengerSeatGroup != null) passengerSeatTransform = passengerSeatGroup.Find("PassengerSeat_Target");

            downforcePositionFront = VFactory.FindChild(transform, "Downforce_F");
            downforcePositionRear = VFactory.FindChild(transform, "Downforce_R");

            // Adds the low-pass filter only once, even if Init runs again.
            if (bodySFX != null && lowPassFilter == null) lowPassFilter = bodySFX.gameObject.AddComponent<AudioLowPassFilter>();

            UpdateCargoVisibility(cargoSpaceUsed);
        }

        void FixedUpdate()
        {
            if (!inited) return;
            // Parked, towed or waiting-for-tow cars get no downforce.
            if (car.AiMode == AIMode.Parking || car.AiMode == AIMode.TowWait || car.AiMode == AIMode.Towed) return;

            if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded && applyDownForce)
            {
                // Scales force to a 60 Hz reference step. At the default 0.02 s fixed step this
                // gives 1.2, so the force per step stays comparable across physics rates.
                float velocity = Time.fixedDeltaTime * 60f;
                // Downforce grows with squared velocity. At 20 m/s, sqrMagnitude is 400. If
                // modifier times VFactory.aerodynamicFactor were 0.5, this gives 200, and with
                // downForceFront at 10 the front force is 2000, below the 2500 cap.
                float aerodynamicFactor = car.RigidBody.velocity.sqrMagnitude * modifier * VFactory.aerodynamicFactor;
                float frontForce = Mathf.Clamp(downForceFront * aerodynamicFactor, 0, maxDownForce);
                float rearForce  = Mathf.Clamp(downForceRear  * aerodynamicFactor, 0, maxDownForce);
                
                Vector3 frontPos = downforcePositionFront != null ? downforcePositionFront.position : transform.position + transform.forward * car.length * 0.3f;
                Vector3 rearPos  = downforcePositionRear  != null ? downforcePositionRear.position  : transform.position - transform.forward * car.length * 0.3f; 

                // Force is applied along the body's down direction at each anchor, so unequal
                // front and rear values also pitch the car.
                car.RigidBody.AddForceAtPosition(-frontForce * velocity * transform.up, frontPos);
                car.RigidBody.AddForceAtPosition(-rearForce  * velocity * transform.up, rearPos);
            }
        }

        void Update()
        {
            // Procedural textures keep updating even before Init or while parked, so pending
            // material rebuilds still complete.
            UpdateProceduralTextures();

            if (!inited || car.AiMode == AIMode.Parking)
            {
                PlaySound(bodySFX, false);
                return;
            }

            if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded)
            {
                UpdateDirt();
                // Wind noise plays only while modifier is below 1. PlaySound scales its volume by
                // (1 - modifier).
                PlaySound(bodySFX, modifier < 1);
            }
            else
            {
                PlaySound(bodySFX, false);
                if (dirtSmoke != null && dirtSmoke.isPlaying) dirtSmoke.Stop();
            }
        }

        void UpdateDirt()
        {
            SurfaceMapLegacy.SurfaceType type = car.Surface;

            // Smoke is emitted only on loose surfaces: dirt, sand and salt lake. On any other
            // surface it is stopped.
            if (dirtSmoke != null && (type == SurfaceMapLegacy.SurfaceType.DIRT || type == SurfaceMapLegacy.SurfaceType.SAND || type == SurfaceMapLegacy.SurfaceType.SALTLAKE))
            {
                if (dirtSmoke.isStopped) dirtSmoke.Play();

                if (dirtSmoke.isPlaying)
                {
                    float absVelocity = car.speed >= 0f ? car.speed : -car.speed;
                    // Sand doubles the emission. At a speed of 10 on sand the value is 20, so
                    // particles per second range from 16 to 30.
                    float velocity = type == SurfaceMapLegacy.SurfaceType.SAND ? absVelocity * 2f : absVelocity;

                    var rate = dirtSmokeEmission.rateOverTime;
                    rate.constantMax = velocity * 1.5f;
                    rate.constantMin = velocity * 0.8f;
                    dirtSmokeEmission.rateOverTime = rate;
                }
            }
            else
            {
                if (dirtSmoke != null && dirtSmoke.isPlaying) dirtSmoke.Stop();
            }
        }

        protected override void InternalCommand(InternalCommandType command)
        {
            if (car == null) return;

            switch (command)
            {
                case InternalCommandType.Clean:
                    // Cleaning only zeroes dirt here. Chrome is flagged so its dirt mask is
                    // rebuilt.
                    Dirt = 0f;
                    invalidChromeMaterial = true;
                    break;
                
                case InternalCommandType.Paint:
                    Repaint();
                    break;
                
                case InternalCommandType.AiModeChanged:
                    // Damage triggers are disabled for parked, stopped or finished cars and
                    // enabled for every other AI mode.
                    if (car.AiMode == AIMode.Parking || car.AiMode == AIMode.Stop || car.AiMode == AIMode.Finish) ActivateDamageColliders(false);
                    else ActivateDamageColliders(true);
                    break;

                case InternalCommandType.MotorNotStart:
                case InternalCommandType.RepositionCar:
                    break;

                case InternalCommandType.UpdateMaterials:
                    Stats statsModule = (Stats)car.Get("Stats", "Root");
                    if (statsModule != null) 
                    {
                        // Stats values below 0.001 are ignored, and the others are added to the
                        // current levels rather than replacing them.
                        if(statsModule.Dirt >= 0.001f) Dirt += statsModule.Dirt;
                        if(statsModule.Wear >= 0.001f) Wear += statsModule.Wear;
                        if(statsModule.Rust >= 0.001f) Rust += statsModule.Rust;
                    }
                    break;
                default:
                    break;
            }
        }

		private void ActivateDamageColliders(bool flag)
		{
            if (damageColliders != null && damageColliders.Length > 0)
            {
                foreach (TriggerCollider t in damageColliders) { if (t != null) t.gameObject.SetActive(flag); }
            }
		}

		/// <summary>
		/// Stores the current paint and stripe as the saved state with zero dirt, rust and wear. A
		/// later ApplySavedProperties then restores a freshly painted, clean body.
		/// </summary>
		private void Repaint() 
        {
            savedColor = PaintColor;
            savedStripeColor = stripecolor;
            savedStripeType = stripetype;

            savedDirt = 0f;
            savedRust = 0f;
            savedWear = 0f;
            invalidChromeMaterial = true;
        }

        /// <summary>
        /// Empties the content list and zeroes mass and used space, then refreshes the visible
        /// cargo models to the empty state.
        /// </summary>
        public void ClearCargo()
        {
            cargoContent.Clear();
            cargoMass = 0f;
            cargoSpaceUsed = 0f;
            UpdateCargoVisibility(cargoSpaceUsed);
        }

        public void AddItem(string item)
        {
            cargoContent.Add(item);
        }

        public string[] GetContent()
        {
            return cargoContent.ToArray();
        }

        public int GetCargoItemsCount()
        {
            return cargoContent.Count;
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                // Each key falls back to the current value when absent. Going through the property
                // setters flags the materials for rebuild on any change.
                PaintColor = newProp.GetColor("Paintcolor", PaintColor);
                Stripecolor = newProp.GetColor("Stripecolor", Stripecolor);
                Dirtcolor = newProp.GetColor("Dirtcolor", Dirtcolor);
                Stripetype = newProp.GetInt("Stripetype", Stripetype);
                ChromeMetallic = newProp.GetFloat("ChromeMetallic", ChromeMetallic);
                ChromeRoughness = newProp.GetFloat("ChromeRoughness", ChromeRoughness);
                Wear = newProp.GetFloat("Wear", Wear);
                Dirt = newProp.GetFloat("Dirt", Dirt);
                Rust = newProp.GetFloat("Rust", Rust);

                string strCargoContent = newProp.GetString("cargoContent", "");

                // GetProp stores the list joined with commas, and this splits it back. An empty
                // string clears the list.
                if (strCargoContent.Length == 0) cargoContent.Clear();
                else cargoContent = new List<string>(strCargoContent.Split(','));

                cargoMass = newProp.GetFloat("cargoMass", cargoMass);
                cargoSpaceUsed = newProp.GetFloat("cargoSpaceUsed", cargoSpaceUsed);

            }
            catch { }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            prop.SetColor("Paintcolor", PaintColor);
            prop.SetColor("Stripecolor", Stripecolor);
            prop.SetColor("Dirtcolor", Dirtcolor);
            prop.SetInt("Stripetype", Stripetype);
            prop.SetFloat("ChromeMetallic", ChromeMetallic);
            prop.SetFloat("ChromeRoughness", ChromeRoughness);

            prop.SetFloat("Wear", Wear);
            prop.SetFloat("Dirt", Dirt);
            prop.SetFloat("Rust", Rust);

            // Items are joined with commas for SetProp to split apart again.
            string strCargoContent = string.Join(",", cargoContent.ToArray());
           
            prop.SetString("cargoContent", strCargoContent);
            prop.SetFloat("cargoMass", cargoMass);
            prop.SetFloat("cargoSpaceUsed", cargoSpaceUsed);

            return prop;
        }


        void PlaySound(AudioSource source, bool flag)
        {

            // In cockpit view the filter is on and the volume is halved by the default dampening
            // factor. Outside it the volume is unchanged.
            if (lowPassFilter != null) lowPassFilter.enabled = car.cockpitCam;
            float speakerOccluded = car.cockpitCam ? sfxDampeningFactor : 1f;

            if (source != null)
            {
                if (flag)
                {
                    if (!source.isPlaying) source.Play();

                    if (source == bodySFX)
                    {
                        // Speed 50 with modifier 0.5 gives 50 × 0.01 × 0.5 = 0.25, so volume is
                        // scaled by 0.25 and pitch becomes 1.125. Negative speed clamps to 0 and
                        // mutes the sound.
                        float mod = Mathf.Clamp01((car.speed * 0.01f) * (1f - modifier));
                        source.volume = VComp.sfxVolume * opponentSFXDampeningVolume * bodySFXOwnVolume * mod * speakerOccluded;
                        source.pitch = 1f + (mod * 0.5f);
                    }
                }
                else
                {
                    if (source.isPlaying) source.Stop();
                }
            }
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            // Sets only the base volume. PlaySound overwrites it on the next frame while the sound
            // plays.
            if (bodySFX != null) bodySFX.volume = volume * bodySFXOwnVolume;
        }

        public override string GetDetailedInfo(string str)
        {
            // Fills the [mass] placeholder with one decimal, for example 1234.56 becomes "1234.6".
            str = str.Replace("[mass]", $"{mass:F1}");
            return str;
        }

        public float GetCargoMassCapacity() { return cargoMassCapacity; }
        public float GetCargoSpaceCapacity() { return cargoSpaceCapacity; }

        /// <summary>
        /// The bed, if fitted, is updated from the cargoSpaceUsed field. The boxes here use the
        /// usedSpace argument.
        /// </summary>
        public void UpdateCargoVisibility(float usedSpace)
        {
            Bed bed = (Bed)car.Get("Bed", "Root");
            if (bed != null) bed.UpdateCargoVisibility(cargoSpaceUsed);

            // With no cargo boxes the bed update above is the only effect.
            if (cargoBoxes.Length == 0) return;

            for (int i = 0; i < cargoBoxes.Length; i++)
            {
                CargoBox cargoBox = cargoBoxes[i];
                if (cargoBox.model != null) cargoBox.model.SetActive(false);
            }
            // Empty cargo leaves every box hidden.
            if (usedSpace == 0f) return;

            Cover cover = (Cover)car.Get("Cover", "ChassisMount");
            // A mounted cover hides the load, so no box is shown.
            if (cover != null) return;

            for (int i = 0; i < cargoBoxes.Length; i++)
            {
                CargoBox cargoBox = cargoBoxes[i];
                // Picks the first box in array order whose capacity exceeds the used space. With
                // capacities 1, 2 and 4 and usedSpace 1.5, the second box is shown.
                if (cargoBox.capacity > usedSpace)
                {
                    cargoBox.model.SetActive(true);
                    return;
                }
            }
            // Used space at or above every box's capacity shows the last box.
            cargoBoxes[cargoBoxes.Length - 1].model.SetActive(true);
        }

		public override void InitPaintMaterial()
		{
			if (paintableType == PaintableType.NONE) return;

            // Each body gets its own material clone, so paint changes do not affect other cars
            // that share the asset.
            paintMaterialInstance = new Material(paintMaterial);
            meshRenderer.sharedMaterial = paintMaterialInstance;

			if (materialGraph != null)
			{
				// The graph asset is replaced by a private instance. OnDestroy destroys this
				// instance.
				materialGraph = Graph.CreateInstance(materialGraph);

				materialGraph.SetColor("MainColor", paintColor);

				if (dirtMask != null) materialGraph.SetTexture("DirtMask", dirtMask);
				if (rustMask != null) materialGraph.SetTexture("RustMask", rustMask);
				if (stripe1 != null)  materialGraph.SetStripe("Stripe1", stripe1);
				if (stripe2 != null)  materialGraph.SetStripe("Stripe2", stripe2);
				if (stripe3 != null)  materialGraph.SetStripe("Stripe3", stripe3);
				if (stripe4 != null)  materialGraph.SetStripe("Stripe4", stripe4);
				if (stripe5 != null)  materialGraph.SetStripe("Stripe5", stripe5);
				if (stripe6 != null)  materialGraph.SetStripe("Stripe6", stripe6);
				if (stripe7 != null)  materialGraph.SetStripe("Stripe7", stripe7);
				if (stripe8 != null)  materialGraph.SetStripe("Stripe8", stripe8);

				// Init runs only after all inputs are set, so it sees the masks and stripe
				// textures.
				materialGraph.Init();
			}

            if (chromeMG != null)
            {
                chromeMG = Graph.CreateInstance(chromeMG);

                chromeMaterialInstance = new Material(chromeMaterial);
                chromeRenderer.sharedMaterial = chromeMaterialInstance;

                chromeMG.SetTexture("DirtMask", chromeDirtMask);
                chromeMG.SetTexture("RustMask", chromeRustMask);
                chromeMG.Init();

                // Flags chrome so that a full texture build follows in Normal mode.
                invalidChromeMaterial = true;
            }

			// Builds the quick synchronous Paintshop preview once, then raises invalidMaterial and
			// returns to Normal. The base UpdateProceduralTextures is then left to produce the
			// full textures.
			paintMode = PaintModes.Paintshop;
			UpdateMaterial();
            UpdateChromeMaterial();
			invalidMaterial = true;
			paintMode = PaintModes.Normal;
		}

		public override void UpdateProceduralTextures()
		{
            base.UpdateProceduralTextures();

            if(chromeMG != null)
            {
                if (paintMode == PaintModes.Paintshop)
                {
                    // In Paintshop mode chrome is refreshed at once with flat values, with no
                    // asynchronous build.
                    if (invalidChromeMaterial)
                    {
                        UpdateMGProperties();
                        UpdateChromeMaterial();
                        invalidChromeMaterial = false;
                        processingChrome = false;
                    }
                }
                else if(paintMode == PaintModes.Normal)
                {
                    // A build starts only when chrome is flagged, the graph reports unfinished,
                    // and no build is already in progress.
                    if (invalidChromeMaterial && !chromeMG.finished && !processingChrome)
                    {
                        UpdateMGProperties();
                        chromeMG.BuildTextures();
                        invalidChromeMaterial = false;
                        processingChrome = true;
                    }                    
                }
                      
                // Finishing is checked every frame, whatever the mode. The finalized textures are
                // applied once, and processingChrome resets for the next rebuild.
                if(chromeMG.finished && processingChrome)
                {
                    processingChrome = false;
                    chromeMG.FinalizeGraph();
                    UpdateChromeMaterial();
                }
            }
		}

		protected override void UpdateMGProperties()
		{
			if (materialGraph != null)
			{
				materialGraph.SetColor("MainColor", PaintColor);
				materialGraph.SetColor("StripeColor", Stripecolor);
                materialGraph.SetColor("DirtColor", dirtColor);
				// The stripe type is passed to the graph as its Flags value.
				materialGraph.SetInt("Flags", Stripetype);

				materialGraph.SetFloat("DirtLevel", Dirt);
				materialGraph.SetFloat("RustLevel", Rust);
					
				// The body's fixed metallic and smoothness constants are fed to the graph as
				// grayscale inputs.
				materialGraph.SetGrayscale("Metallic", metallic);
				materialGraph.SetGrayscale("Smoothness", smoothness);
			}
            if(chromeMG != null)
            {
                // The chrome graph gets the same dirt and rust levels and dirt colour as the
                // paint, so both age together.
                chromeMG.SetFloat("DirtLevel", Dirt);
				chromeMG.SetFloat("RustLevel", Rust);
                chromeMG.SetColor("DirtColor", dirtColor);
            }
		}

        protected override void UpdateMaterial()
		{
			if (!hasRenderer || paintMaterialInstance == null || materialGraph == null) return;

			if (paintMode == PaintModes.Paintshop)
			{
				UpdateMGProperties();

				// Paintshop mode uses a synchronous simple albedo with constant metallic and
				// smoothness, and clears the map and normal textures, so edits show immediately.
				paintMaterialInstance.SetTexture(ShaderTexture.main, materialGraph.GetTextureSync("AlbedoSimple"));
                paintMaterialInstance.DisableKeyword(ShaderKeyword.metallicSmoothness);
                paintMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, null);
                paintMaterialInstance.DisableKeyword(ShaderKeyword.normal);
                paintMaterialInstance.SetTexture(ShaderTexture.normal, null);
                paintMaterialInstance.SetFloat(ShaderParam.metallic, metallic);
				paintMaterialInstance.SetFloat(ShaderParam.smoothness, smoothness);
			}
			else
			{
				// Normal mode binds the graph's generated albedo, metallic-smoothness and normal
				// textures and enables their shader keywords. The colour tint is white so the
				// albedo shows unaltered.
				materialGraph.SetColor("MainColor", PaintColor);
				paintMaterialInstance.SetTexture(ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                paintMaterialInstance.SetColor(ShaderParam.color, Color.white);
                paintMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
				paintMaterialInstance.EnableKeyword(ShaderKeyword.metallicSmoothness);
                paintMaterialInstance.SetTexture(ShaderTexture.normal, materialGraph.GetTexture("Normal"));
				paintMaterialInstance.EnableKeyword(ShaderKeyword.normal);
            }
        }

        protected void UpdateChromeMaterial()
        {
            // Requires the chrome renderer to have a material assigned, which InitPaintMaterial
            // provides with the cloned chrome instance.
            if(chromeRenderer == null || chromeRenderer.sharedMaterial == null || chromeMG == null) return;

            // Pushes properties to both graphs, not only the chrome graph.
            UpdateMGProperties();

            if(paintMode == PaintModes.Paintshop)
            {
                // The Paintshop preview drops the albedo and metallic-smoothness maps and uses
                // fixed metallic and smoothness values.
                chromeMaterialInstance.SetTexture(ShaderTexture.main, null);
                chromeMaterialInstance.SetColor(ShaderParam.color, Color.white);
                chromeMaterialInstance.DisableKeyword(ShaderKeyword.metallicSmoothness);
                chromeMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, null);
                chromeMaterialInstance.SetFloat(ShaderParam.metallic, 0.90f);
                chromeMaterialInstance.SetFloat(ShaderParam.smoothness, 0.92f);
            }
            else
            {
                chromeMaterialInstance.SetTexture(ShaderTexture.main, chromeMG.GetTexture("Albedo"));
                chromeMaterialInstance.SetColor(ShaderParam.color, Color.white);
                chromeMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, chromeMG.GetTexture("MetallicSmoothness"));
				chromeMaterialInstance.EnableKeyword(ShaderKeyword.metallicSmoothness);
            }

        }


		protected override void SavePaintProperties()
		{
			// Current values are recorded as the restore point, and the material is rebuilt.
			savedColor = paintColor;
			savedStripeColor = stripecolor;
			savedStripeType = stripetype;
			savedDirt = Dirt;
			savedRust = Rust;
			savedWear = Wear;

			invalidMaterial = true;
			UpdateMaterial();
		}

		protected override void ApplySavedProperties()
		{
			// Backing fields are written directly, which bypasses the setters' change checks. The
			// material is therefore flagged and updated explicitly.
			paintColor = savedColor;
			stripecolor = savedStripeColor;
			stripetype = savedStripeType;
			Dirt = savedDirt;
			Rust = savedRust;
			Wear = savedWear;
			
			invalidMaterial = true;
			UpdateMaterial();			
		}

        void OnDestroy()
        {
            // Releases the graph and material instances made in InitPaintMaterial, since Unity
            // does not free runtime-created materials with the object.
            if (materialGraph != null) Graph.DestroyInstance(materialGraph);
            if(chromeMG != null) Graph.DestroyInstance(chromeMG);
            if(chromeMaterialInstance != null)
            {
                Destroy(chromeMaterialInstance);
                chromeMaterialInstance = null;
            }
            if (paintMaterialInstance != null)
            {
                Destroy(paintMaterialInstance);
                paintMaterialInstance = null;
            }
        }
    }
}

/*
 * Drives a headlight's Light and emissive glass from the car's electrical supply, and reports
 * airflow and drag as an air intake. FixedUpdate sets consumption from the generator's consumption
 * ratio, or the battery's when there is no generator, and derives a brightness from condition with
 * random flicker when damaged. Update turns that brightness into light intensity and glass
 * emission and plays a crack sound once when the light becomes damaged. For non-player cars with
 * the headlight optimization on, SetLight merges the pair: the left light moves to the centre with
 * shorter range, the right light is deactivated, and condition is averaged over both lamps. Init
 * finds the generator, fusebox, battery and opposite headlight through car.Get, and disables
 * itself if car, glass, light or both power sources are missing.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class HeadLight : VComp, IAirIntake
    {
        public Light lightsource;

        public LightColor lightColor;
        public MeshRenderer glass;
        public float lightIntensity = 1f;
        public float cfm;
        public float airDrag;
        /// <summary>
        /// -1 means no x position has been saved yet by SetLight.
        /// </summary>
        float originalLightSourcePosition = -1;

        private float currentIntensity;
        private bool isLeft;

        [SerializeField]
        private float damageSfxOwnVolume = 0.8f;
        private float sfxDampeningFactor = 0.4f;
        [SerializeField]
        private float maxEmissionValue = 4.0f;
        private Color emissionColor = Color.white;
        private Color glassColor;

        private Generator generator;
        private Fusebox fusebox;
        private Battery battery;

        private float brightness;
        /// <summary>
        /// Random flicker multiplier from 0.75 to 1, redrawn while condition is below
        /// damageFlashFactor.
        /// </summary>
        private float damageFlashing;
        /// <summary>
        /// Condition threshold for flicker.
        /// </summary>
        private float damageFlashFactor;
        private float averagedModifier;

        private bool isSet;
        private bool cracked;
        private bool castShadow;
        private bool headlightOptim;
        /// <summary>
        /// Light range captured once, so repeated Init calls do not compound lightRangeFactor.
        /// </summary>
        private float defRange;

        private AudioLowPassFilter lowPassFilter;
        private HeadLight otherHeadlight;

        // Light color emission
        public static Color whiteEmission = new Color(0.3137255f, 0.3137255f, 0.3137255f);
        public static Color yellowEmission = new Color(0.5882353f, 0.39215687f, 0f);

        public float CFM
        {
            get { return cfm; }
        }
        public float Drag
        {
            get { return airDrag; }
        }

        public override void Init()
        {
            base.Init();

            //Setting default light emission color
            switch (lightColor)
            {
                case LightColor.WHITE:
                    emissionColor = whiteEmission;
                    break;
                case LightColor.YELLOW:
                    emissionColor = yellowEmission;
                    break;
                default:
                    break;
            }

            if (lightsource != null)
            {
                lightsource.color = emissionColor;
            }

            isSet = false;
            castShadow = VFactory.Instance.headLightShadows;

            SetCastShadow();

            headlightOptim = VFactory.Instance.headLightOptim;

            // Only the exact "HeadLightMountL" mount counts as left, and the opposite lamp is
            // fetched from the other mount.
            isLeft = (mountPoint == "HeadLightMountL");

            if (inited)
            {
                if (damageSFX != null && lowPassFilter == null)
                {
                    lowPassFilter = damageSFX.gameObject.AddComponent<AudioLowPassFilter>();
                }

                generator = (Generator)car.Get("Generator", "Root");
                fusebox = (Fusebox)car.Get("Fusebox", "Root");
                battery = (Battery)car.Get("Battery", "Root");

                if (isLeft)
                    otherHeadlight = (HeadLight)car.Get("HeadLight", "HeadLightMountR");
                else
                    otherHeadlight = (HeadLight)car.Get("HeadLight", "HeadLightMountL");
            }

            if (glass != null)
            {
                if (Application.isPlaying)
                {
                    glass.material.SetColor("_EmissionColor", emissionColor);
                }
            }

            if (lightsource != null)
            {
                if (defRange == 0)
                    defRange = lightsource.range;

                // The light starts dark; FixedUpdate and Update raise it once current flows.
                lightsource.range = defRange * VFactory.lightRangeFactor;
                lightsource.intensity = 0;
            }

            damageFlashing = 1f;
            // Halfway between maxRepairDamage and 1, for example maxRepairDamage 0.2 gives 1 - 0.8
            // / 2 = 0.6.
            damageFlashFactor = 1 - (1 - maxRepairDamage) / 2;
            // Starts from the present state, so the crack sound plays only on a later transition
            // to damaged.
            cracked = modifier < maxDamage;
            currentIntensity = 0f;

            if (car == null || glass == null || lightsource == null || (battery == null && generator == null))
            {
                inited = false;
            }
        }

        /// <summary>
        /// Set low beam behavior only for other cars.
        /// </summary>
        private void SetLight()
        {
            // Setting the flag first makes this run once per optimization change, player or not.
            isSet = true;

            if (car.Driver.isPlayer)
                return;

            if (headlightOptim)
            {
                if (otherHeadlight != null)
                    averagedModifier = (modifier + otherHeadlight.modifier) / 2;

                if (isLeft)
                {
                    // Saves the left light's x so turning the optimization off can restore it.
                    originalLightSourcePosition = lightsource.transform.localPosition.x;
                    lightsource.transform.localPosition = new Vector3(0, lightsource.transform.localPosition.y, lightsource.transform.localPosition.z);
                    lightsource.range = defRange * 0.6f;
                }
                else
                {
                    lightsource.gameObject.SetActive(false);
                }
            }
            else
            {
                // Restores the left light's saved x and full range; any other case reactivates the
                // light.
                if (isLeft && originalLightSourcePosition != -1)
                {
                    lightsource.transform.localPosition = new Vector3(originalLightSourcePosition, lightsource.transform.localPosition.y, lightsource.transform.localPosition.z);
                    lightsource.range = defRange;
                }
                else
                {
                    lightsource.gameObject.SetActive(true);
                }
            }
        }

        private void FixedUpdate()
        {
            // consumption is cleared so the electrical system stops counting this lamp while it is
            // inactive.
            if (!inited || car.Driver == null)
            {
                consumption = 0;
                return;
            }

            brightness = 0f;
            consumption = 0f;

            // Averaging lets the single merged light of an optimized pair reflect both lamps.
            averagedModifier = otherHeadlight != null ? (modifier + otherHeadlight.modifier) / 2 : modifier;
            float damage = !car.Driver.isPlayer && headlightOptim ? averagedModifier : modifier;

            // Condition must exceed maxRepairDamage by 0.1, for example above 0.3 when it is 0.2.
            if (car.lightSwitch && fusebox != null && fusebox.HeadLightFuse && damage > maxRepairDamage + 0.1f)
            {
                if (generator != null)
                    consumption = requiredAmper * generator.ActualConsumptionRatio;
                else if (battery != null)
                    consumption = requiredAmper * battery.ActualConsumptionRatio;

                if (damage < damageFlashFactor)
                {
                    damageFlashing = UnityEngine.Random.Range(0.75f, 1f);
                }

                // Current ratio × condition × flicker, rounded to two decimals; for example 1 ×
                // 0.5 × 0.8 = 0.4.
                brightness = Mathf.Round(consumption / requiredAmper * damage * damageFlashing * 100) / 100;
            }
        }

        /// <summary>
        /// Monitor consumption to turn on/off lightsource.
        /// </summary>
        private void Update()
        {
            if (!inited || car.Driver == null || Time.fixedDeltaTime == 0)
            {
                if (damageSFX != null && damageSFX.clip != null && damageSFX.isPlaying)
                    damageSFX.Stop();
                return;
            }

            if (!isSet)
                SetLight();

            // Switches the light off at once when current stops.
            if (lightsource != null && lightsource.intensity > 0 && consumption == 0f)
            {
                lightsource.intensity = 0f;
            }

            // Once cracked, this block is skipped until Init recomputes the flag, so the sound
            // plays once per break.
            if (!cracked)
            {
                cracked = modifier < maxDamage;
                if (damageSFX != null && damageSFX.clip != null && cracked)
                {
                    if (!damageSFX.isPlaying)
                    {
                        if (lowPassFilter != null)
                            lowPassFilter.enabled = car.cockpitCam;

                        float muteVolume = car.cockpitCam ? sfxDampeningFactor : 1.0f;

                        // Randomized pitch between 1.2 and 1.7 varies repeated breaks.
                        damageSFX.pitch = 1.2f + UnityEngine.Random.Range(0, 0.5f);
                        damageSFX.volume = VComp.sfxVolume * opponentSFXDampeningVolume * damageSfxOwnVolume * muteVolume;
                        damageSFX.PlayOneShot(damageSFX.clip);
                    }
                }
            }

            float newIntensity = lightIntensity * 1.8f * brightness;

            // Scales by time of day: solarTime 0.2 gives factor 1 and 0.6 gives 1 - 0.4 × 1.25 =
            // 0.5.
            if (EnviroSky.instance != null && EnviroSky.instance.GameTime != null)
                newIntensity *= 1 - ((EnviroSky.instance.GameTime.solarTime - 0.2f) * 1.25f);

            // Glass and light are touched only when the computed intensity differs from the last
            // one applied.
            if (newIntensity != currentIntensity)
            {
                float emissionFactor = brightness * maxEmissionValue;

                Color emissionDefColor = Color.clear;

                switch (lightColor)
                {
                    case LightColor.WHITE:
                        emissionDefColor = whiteEmission;
                        break;

                    case LightColor.YELLOW:
                        emissionDefColor = yellowEmission;
                        break;

                }

                // With zero brightness the glass falls back to the dim default emission; otherwise
                // emissionColor is scaled, for example 0.5 × 4 = 2.
                glass.material.SetColor("_EmissionColor", emissionFactor == 0 ? emissionDefColor : emissionFactor * emissionColor);

                // A deactivated light does not record currentIntensity, so the glass keeps being
                // refreshed each frame; other cars get 80%.
                if (lightsource.gameObject.activeSelf)
                {
                    currentIntensity = newIntensity;
                    lightsource.intensity = car.Driver.isPlayer ? newIntensity : newIntensity * 0.8f;
                }
            }
        }

        private void SetCastShadow()
        {
            if (lightsource != null)
                lightsource.shadows = castShadow ? LightShadows.Hard : LightShadows.None;
        }


        public override void OnHeadLightShadowChanged()
        {
            // Toggles the local flag instead of reading the global setting.
            castShadow = !castShadow;
            SetCastShadow();
        }

        public override void OnHeadLightOptimChanged()
        {
            headlightOptim = !headlightOptim;
            // Clearing isSet makes Update call SetLight again with the new mode.
            isSet = false;
        }

        public override string GetDetailedInfo(String str)
        {
            string keyResult = str;
            // Names containing "_HD" use the protector label instead of the given one; airflow and
            // a colour note are appended after it.
            if (this.name.Contains("_HD"))
            {
                keyResult = GetLabelForDetailedInfo("info.HeadLight_protector");
            }

            if (cfm > 0)
            {
                keyResult += ", ";
                String infoStr2 = GetLabelForDetailedInfo("intake.airflow");
                infoStr2 = infoStr2.Replace("[cfm]", $"{cfm:F1}");
                keyResult += infoStr2;
            }
            if (this.lightColor != LightColor.WHITE)
            {
                keyResult += ", ";
                String infoStr3 = GetLabelForDetailedInfo("light.color");
                // Any colour other than white is labelled as yellow.
                infoStr3 = infoStr3.Replace("[color]", GetLabelForDetailedInfo("color.yellow"));
                keyResult += infoStr3;
            }
            return keyResult;
        }
    }
}

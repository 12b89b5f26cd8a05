/*
 * Sounds the horn while it draws current from the car's electrical system. FixedUpdate sets
 * consumption when the horn switch is on, the horn fuse is intact and modifier exceeds 0.3, using
 * the generator's ratio, or the battery's when there is no generator. Update starts or stops the
 * sound from that consumption and scales the volume by current and condition. Init disables the
 * horn if the fusebox or both power sources are missing.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Horn : VComp
    {
        public AudioSource hornSFX;

        public float hornSfxOwnVolume = 0.7f;

        float sfxDampeningFactor = 0.27f;
        AudioLowPassFilter lowPassFilter;

        Generator generator;
        Fusebox fusebox;
        Battery battery;

        public override void Init()
        {
            base.Init();

            if (!inited)
                return;

            if (hornSFX != null && lowPassFilter == null)
            {
                lowPassFilter = hornSFX.gameObject.AddComponent<AudioLowPassFilter>();
                // The 3000 Hz filter muffles the horn and is enabled only in the cockpit camera,
                // where volume also drops to 0.27.
                lowPassFilter.cutoffFrequency = 3000f;
            }

            hornSFX.pitch = 1f;

            generator = (Generator)car.Get("Generator", "Root");
            battery = (Battery)car.Get("Battery", "Root");
            fusebox = (Fusebox)car.Get("Fusebox", "Root");

            if ((battery == null && generator == null) || fusebox == null)
            {
                inited = false;
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
                return;

            if (car.hornSwitch && fusebox.HornFuse && modifier > 0.3f)
            {
                if (generator != null)
                    consumption = requiredAmper * generator.ActualConsumptionRatio;
                else if (battery != null)
                    consumption = requiredAmper * battery.ActualConsumptionRatio;
            }
            else
            {
                consumption = 0f;
            }

        }

        private void Update()
        {
            if (!inited || hornSFX == null)
                return;
            if (lowPassFilter != null)
                lowPassFilter.enabled = car.cockpitCam;

            float muteVolume = car.cockpitCam ? sfxDampeningFactor : 1.0f;

            // Stops when current drops to zero and starts when it becomes positive.
            if (!inited || Time.fixedDeltaTime == 0 || (consumption == 0f && hornSFX.isPlaying))
                hornSFX.Stop();
            else if (consumption > 0f && !hornSFX.isPlaying)
                hornSFX.Play();

            if (hornSFX.isPlaying)
                hornSFX.volume = sfxVolume * opponentSFXDampeningVolume * (consumption / requiredAmper) * modifier * hornSfxOwnVolume * muteVolume;
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            // Applies only the global volume and own factor; while playing, the next Update
            // replaces it with the full product.
            if (hornSFX != null)
                hornSFX.volume = volume * hornSfxOwnVolume;
        }
    }
}

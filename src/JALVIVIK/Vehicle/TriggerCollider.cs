/*
 * When a solid collider enters this trigger, it reports a collision for its subsystem, component
 * and modifier to the CarLogic found up the hierarchy, and marks a sound as pending. The next
 * Update in which the car's CollisionVelocity is positive plays the clip once. Pitch and volume
 * rise with that velocity. In cockpit view the sound is quieter and low-pass filtered.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class TriggerCollider : MonoBehaviour
	{
		public float modifier;
		public VComponent component;
		public SubSystem subsystem;

		public AudioSource collisionSFX;
		private AudioLowPassFilter lowPassFilter;
		private AudioClip sfx;

		private CarLogic car;
		private bool sfxTrigger;
		private float sfxDampeningFactor = 0.27f;

		private void Start()
		{
			this.car = VFactory.FindComponentUp("CarLogic", transform, false) as CarLogic;

			if (this.collisionSFX != null) {
				this.sfx = this.collisionSFX.clip;
				this.collisionSFX.spatialBlend = 1.0f;
				this.collisionSFX.maxDistance = 80.0f;
				this.collisionSFX.rolloffMode = UnityEngine.AudioRolloffMode.Linear;

				// init lowpass filter component
				if (this.lowPassFilter == null) {
					// An existing filter is reused, and only a newly added one gets the 4000 Hz
					// cutoff.
					this.lowPassFilter = this.collisionSFX.gameObject.GetComponent<AudioLowPassFilter>();
				}
				if (this.lowPassFilter == null) {
					this.lowPassFilter = this.collisionSFX.gameObject.AddComponent<AudioLowPassFilter>();
					this.lowPassFilter.cutoffFrequency = 4000.0f;
				}
			}
		}

		private void Update()
		{
			if (this.lowPassFilter != null) {
				this.lowPassFilter.enabled = this.car.cockpitCam;
			}

			// The sound stays pending until the car reports a positive CollisionVelocity.
			if (this.sfxTrigger && this.car.CollisionVelocity > 0.0f) {
				// In cockpit view the volume is scaled by 0.27.
				float amplitudeScale = this.car.cockpitCam ? this.sfxDampeningFactor : 1.0f;
				this.sfxTrigger = false;
				// Example: velocity 10 gives 0.5, so pitch is 1.5 and volume is halved. At 20 or
				// more the value clamps to 1 and pitch reaches 2.
				float sound = Mathf.Clamp(this.car.CollisionVelocity * 0.05f, 0.01f, 1.0f);
				this.collisionSFX.pitch = 1.0f + sound;
				this.collisionSFX.PlayOneShot(this.sfx, VComp.SFXVolume * sound * this.collisionSFX.volume * amplitudeScale);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			// The lookup is retried here in case Start found no car.
			if (this.car == null) {
				this.car = VFactory.FindComponentUp("CarLogic", transform, false) as CarLogic;
			}
			// Other trigger colliders are ignored. Only solid contacts count as collisions.
			if (this.car != null && !other.isTrigger) {
				this.car.AddCollision(this.subsystem, this.component, this.modifier);
				if (this.sfx != null) {
					this.sfxTrigger = true;
				}
			}
		}
	}
}

using UnityEngine;

namespace JALVIVIK.Vehicle
{
    // Engine sound set of a motor: the loaded prefab holds the two engine sound sources and the levels Motor applies to them.
    public class EngineSFX : MonoBehaviour
    {
        public EngineSfxQuality engineSfxQuality;
        public SkrilStudio.RealisticEngineSound externalSound;
        public SkrilStudio.RealisticEngineSound internalSound;
        /// <summary>
        /// Level, pitch and speed fields default to 1; hiFreq and medFreq default to 0.
        /// </summary>
        public float externalSoundLevel = 1f;
        public float internalSoundLevel = 1f;
        public float valvesSoundLevel = 1f;
        public float externalWindLevel = 1f;
        public float internalWindLevel = 1f;
        public float valvesPitch = 1f;
        public float valveSpeed = 1f;
        public float soundPitchMultiplier = 1f;
        public float soundAgressionLevel = 1f;
        public float hiFreq;
        public float medFreq;
    }
}

// Stand-in for SkrilStudio's Realistic Engine Sound asset: the component holds the settings and engine state Motor gives it; nothing plays.
using UnityEngine;

namespace SkrilStudio
{
    public static class DynamicSoundController
    {
        public enum OptimiseAudioSources { Off }
        public enum WindNoiseEnum { On }
        public enum EngineValve { Off, On }
        public enum EngineShake { Off }
    }

    public class RealisticEngineSound : MonoBehaviour
    {
        public enum GasPedalValue { NotSimulated }
        public enum AggressivnessEnum { On }
        public enum PrefabType { PoliceAudio, CheckpointPolice }

        public PrefabType prefabType;
        public AudioListener audioListener;
        public float masterVolume = 1f;
        public float pitchMultiplier = 1f;
        public float minDistance;
        public float maxDistance;
        public float highFreqMin;
        public float eqMedBoost;
        public DynamicSoundController.OptimiseAudioSources optimiseAudioSources;
        public DynamicSoundController.EngineShake engineShakeSetting;

        // Engine state, set each frame.
        public float maxRPMLimit;
        public float engineCurrentRPM;
        public float engineLoad;
        public float carMaxSpeed;
        public float carCurrentSpeed;
        public GasPedalValue gasPedalValueSetting;
        public bool gasPedalPressing;
        public bool isShifting;
        public bool isReversing;
        public bool enableReverseGear;
        public bool enableReverseBeep;

        public AggressivnessEnum enableAggressivness;
        public float aggressivnessMaster;

        public DynamicSoundController.WindNoiseEnum windNoiseEnabled;
        public float windMasterVolume;
        public float windMinDistance;

        public DynamicSoundController.EngineValve enableValves;
        public GameObject valvePosition;
        public AnimationCurve valvesRPMVolume;
        public float valvesPitch;
        public float valveSpeed;
        public float allValvesVolume;
        public float valvesMinDistance;
        public float valvesMaxDistance;
    }
}

/*
 * Drives a two-part lift fork between a lowered and a raised position, moving both forks together
 * along local Z on an ease-in-out curve over liftDuration seconds. Requests come in as UI events
 * or through Up, Down and Switch, and all of them go through SetState, which accepts only DOWN to
 * UP or UP to DOWN, starts the motor sound and enters a MOVING state. FixedUpdate then advances
 * the shared startTime timer and raises carlift_position_changed once it reaches liftDuration. The
 * state settles to UP or DOWN only when ProcessUIEvent handles that event, which also stops the
 * motor and, when raised, plays the lock sound. Both sounds follow the global SFX volume, each
 * scaled by its own factor.
 */
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class CarLift : MonoBehaviour
    {
        /// <summary>
        /// SetState moves DOWN to MOVING_UP, and UP to MOVING_DOWN; ProcessUIEvent then sets UP or
        /// DOWN. NONE is not assigned anywhere in this class.
        /// </summary>
        public enum LiftState
        {
            NONE,
            DOWN,
            MOVING_UP,
            UP,
            MOVING_DOWN
        }

        public AudioSource carliftSFX;
        public float carliftSFXOwnVolume = 0.5f;
        public AudioSource carliftLockSFX;
        public float carliftLockSFXOwnVolume = 0.5f;
        // Own volumes are needed because otherwise original volume of SFX can get
        // lost when start/stop is too quick.

        public float liftHeight = 40f;
        /// <summary>
        /// liftHeight and liftDuration form the end key of both curves; with the defaults, half way
        /// (startTime 0.725) puts the forks at 20.
        /// </summary>
        public float liftDuration = 1.45f;

        LiftState state = LiftState.DOWN;
        Transform forkOuter;
        Transform forkInner;
        /// <summary>
        /// Seconds elapsed since the current movement began, not a timestamp: SetState resets it to
        /// 0, and FixedUpdate adds to it on every step.
        /// </summary>
        float startTime;

        void Awake()
        {
            // The forks are found by child path; if either is missing, FixedUpdate does nothing
            // and SetState refuses every change.
            forkInner = transform.Find("CarLiftInner/ForkInner");
            forkOuter = transform.Find("CarLiftOuter/ForkOuter");

            // Awake applies the plain SFX volume; Start later multiplies in each sound's own
            // factor.
            float volume = AudioManager.Instance.SFXVolume;
            if (carliftSFX != null)
            {
                carliftSFX.loop = true;
                carliftSFX.volume = volume;
            }
            if (carliftLockSFX != null)
            {
                carliftLockSFX.loop = false;
                carliftLockSFX.volume = volume;
            }
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;

            if (forkInner != null && forkOuter != null)
            {
                // Enabling always returns the forks to rest and the state to DOWN, whatever they
                // were when the object was disabled.
                forkInner.localPosition = Vector3.zero;
                forkOuter.localPosition = Vector3.zero;
            }
            state = LiftState.DOWN;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvent;
        }

        void Start()
        {
            float volume = AudioManager.Instance.SFXVolume;
            if (carliftSFX != null)
            {
                carliftSFX.loop = true;
                carliftSFX.volume = (volume * carliftSFXOwnVolume);
            }
            else
            {
                GM.Error("error_lift_init", "no_animator");
                return;
            }

            if (carliftLockSFX != null)
            {
                // A lock sound still playing from before is stopped so the lift starts silent.
                if (carliftLockSFX.isPlaying)
                    carliftLockSFX.Stop();

                carliftLockSFX.loop = false;
                carliftLockSFX.volume = (volume * carliftLockSFXOwnVolume);
            }
            else
            {
                GM.Error("error_lift_init", "no_animator");
                return;
            }

            // Each missing part reports an error and returns early, so the checks after it are
            // skipped.
            if (forkInner == null || forkOuter == null)
            {
                GM.Error("error_lift_init", "no_animator");
                return;
            }
        }

        void FixedUpdate()
        {
            // With a zero fixed step the timer could not advance, so the step is skipped.
            if (forkInner == null || forkOuter == null || Time.fixedDeltaTime == 0f)
                return;

            // The timer also grows while resting; this is harmless because SetState zeroes it
            // before any movement.
            startTime += Time.fixedDeltaTime;

            if (state == LiftState.MOVING_UP)
            {
                AnimationCurve up = AnimationCurve.EaseInOut(0f, 0f,
                                                             liftDuration, liftHeight);

                Vector3 position = new Vector3(0f, 0f, up.Evaluate(startTime));
                forkInner.localPosition = position;
                forkOuter.localPosition = position;

                // After the duration is reached, this event is raised on every fixed step until
                // ProcessUIEvent handles it and moves the state out of MOVING_UP.
                if (startTime >= liftDuration)
                    GM.Instance.Event(GameEventType.UI, "carlift_position_changed", "up");
            }
            else if (state == LiftState.MOVING_DOWN)
            {
                AnimationCurve down = AnimationCurve.EaseInOut(0f, liftHeight,
                                                               liftDuration, 0f);

                Vector3 position = new Vector3(0f, 0f, down.Evaluate(startTime));
                forkInner.localPosition = position;
                forkOuter.localPosition = position;

                if (startTime >= liftDuration)
                    GM.Instance.Event(GameEventType.UI, "carlift_position_changed", "down");
            }
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "carlift_switch")
            {
                if (!Switch())
                {
                    // Switch doesn't change moving up or down
                    GM.Error("carlift_warning_moving", "");
                }
            }
            else if (eventName == "carlift_up")
            {
                // carlift_up acts only from DOWN. From UP or while moving it is ignored silently,
                // unlike carlift_switch, which warns.
                if (state == LiftState.DOWN && !Up())
                    GM.Error("carlift_warning_moving", "");
            }
            else if (eventName == "carlift_down")
            {
                if (state == LiftState.UP && !Down())
                    GM.Error("carlift_warning_moving", "");
            }
            else if (eventName == "carlift_position_changed")
            {
                if (data == "up")
                {
                    state = LiftState.UP;
                    // Reaching the top stops the looping motor and plays the one-shot lock sound;
                    // reaching the bottom only stops the motor.
                    PlaySound(carliftSFX, false);
                    PlaySound(carliftLockSFX, true);

                    GM.Instance.Event(GameEventType.UI, "carlift_position_up", "", 0f);
                }
                else if (data == "down")
                {
                    state = LiftState.DOWN;
                    PlaySound(carliftSFX, false);

                    GM.Instance.Event(GameEventType.UI, "carlift_position_down", "", 0f);
                }
            }
        }

        void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "SFXVolume")
            {
                // For example, data "0.8" with an own volume of 0.5 gives 0.4. The invariant
                // culture means the decimal separator is '.', and float.Parse throws if the text
                // is not a number.
                if (carliftSFX != null)
                    carliftSFX.volume = (carliftSFXOwnVolume *
                                         float.Parse(data, CultureInfo.InvariantCulture));

                if (carliftLockSFX != null)
                    carliftLockSFX.volume = (carliftLockSFXOwnVolume *
                                             float.Parse(data, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Returns true when already at the target, with no sound or event, and false without
        /// forks. It also returns false for a reversal while moving: Up() during MOVING_DOWN fails
        /// because case UP requires DOWN.
        /// </summary>
        bool SetState(LiftState newState)
        {
            if (state == newState)
                return true; // Nothing has changed

            if (forkInner == null || forkOuter == null)
                return false; // no forks

            bool flag = false;
            switch (newState)
            {
                case LiftState.DOWN:
                    if (state == LiftState.UP)
                    {
                        state = LiftState.MOVING_DOWN;
                        startTime = 0f;
                        PlaySound(carliftSFX, true);
                        flag = true;

                        GM.Instance.Event(GameEventType.UI, "carlift_moving_down", "", 0f);
                    }
                    break;

                case LiftState.UP:
                    if (state == LiftState.DOWN)
                    {
                        state = LiftState.MOVING_UP;
                        startTime = 0f;
                        PlaySound(carliftSFX, true);
                        flag = true;

                        GM.Instance.Event(GameEventType.UI, "carlift_moving_up", "", 0f);
                    }
                    break;

                case LiftState.MOVING_UP:
                case LiftState.MOVING_DOWN:
                    flag = false;
                    break;
            }
            return flag;
        }

        public bool Up()
        {
            return SetState(LiftState.UP);
        }

        public bool Down()
        {
            return SetState(LiftState.DOWN);
        }

        /// <summary>
        /// While moving, Switch returns false without calling SetState, and ProcessUIEvent turns
        /// that into a warning.
        /// </summary>
        public bool Switch()
        {
            if (state == LiftState.UP)
                return SetState(LiftState.DOWN);

            if (state == LiftState.DOWN)
                return SetState(LiftState.UP);

            return false;
        }

        /// <summary>
        /// When flag is true the source plays, otherwise it stops; a null source is ignored.
        /// </summary>
        void PlaySound(AudioSource source, bool flag)
        {
            if (source != null)
            {
                if (flag)
                    source.Play();
                else
                    source.Stop();
            }
        }
    }
}

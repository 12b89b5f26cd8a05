using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Waypoint used by the AI. It's a little hackish. Depending on the waypoint,
    /// the AI will use the brake or it will use the values recorded by hand during racing
    /// at this point. The advantage is to achieve close to human driving behaviour.
    /// </summary>
    public class AIWaypoint : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs loads values saved under the old name "steering". Keep the old name
        /// when renaming.
        /// </summary>
        [FormerlySerializedAs("steering")]
        public float recordedSteering;

        /// <summary>
        /// Keeps values saved as "brakeValue".
        /// </summary>
        [FormerlySerializedAs("brakeValue")]
        public float recordedBrake;

        /// <summary>
        /// Keeps values saved as "accelerator".
        /// </summary>
        [FormerlySerializedAs("accelerator")]
        public float recordedAccelerator;

        /// <summary>
        /// Keeps values saved as "suggestedSpeed".
        /// </summary>
        [FormerlySerializedAs("suggestedSpeed")]
        public float recordedSpeed;

        /// <summary>
        /// Debug brake value 0..1
        /// </summary>
        public float brake;

        /// <summary>
        /// Suggested speed at this point on the track. Overrides AISpeed in the vehicle.
        /// Recommended for curves, since the AI is using a PID controller to brake, and not
        /// predictive pure pursuit approach (which isn't as responsive).
        /// </summary>
        public float speed = -1;

        /// <summary>
        /// Distance for the AI to look ahead before this waypoint. Overrides AILookAhead in the AI vehicle.
        /// </summary>
        public float lookAhead = -1;

        /// <summary>
        /// Optional hints to the AI of direction of the next curve. Will apply additional steering at the beginning of the
        /// curve.
        /// </summary>
        public bool rightCurve;
        /// <summary>
        /// Optional hints to the AI of direction of the next curve. Will apply additional steering at the beginning of the
        /// curve.
        /// </summary>
        public bool leftCurve;

        /// <summary>
        /// Avoid overtaking on this segment.
        /// </summary>
        public bool noOvertake;

        /// <summary>
        /// Hidden in the Inspector but still serialized.
        /// </summary>
        [HideInInspector]
        public int index;

        /// <summary>
        /// Hidden in the Inspector and serialized as a reference to another waypoint.
        /// </summary>
        [HideInInspector]
        public AIWaypoint nextBrakepoint;

        /// <summary>
        /// The following fields are updated at startup when target track is specified.
        /// </summary>
        [System.NonSerialized]
        public float positionOnTrack;

        /// <summary>
        /// Current distance from track midline. A value between -1 and 1 (-1 = right end, 1 = left end)
        /// </summary>
        [System.NonSerialized]
        public float distanceFromMidline;
    }
}

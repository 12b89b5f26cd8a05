/*
 * Relays Unity's OnAnimatorIK callback, which reaches only scripts on the Animator's object, to
 * any subscribers along with the layer index.
 */
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    public class IKAnimationEventSender : MonoBehaviour
    {
        public event AnimatorIKMessage OnAnimatorIKMessage;

        void OnAnimatorIK(int layerIndex)
        {
            if (OnAnimatorIKMessage != null)
                OnAnimatorIKMessage(layerIndex);
        }

        public delegate void AnimatorIKMessage(int layerIndex);
    }
}

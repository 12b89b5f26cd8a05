/*
 * Shows the avatar that matches Profile.gender while enabled and hides both when disabled. Awake
 * first clears isProcessInput on the LocoAvatar found among each avatar's children. Either avatar
 * reference may be unset, and every use checks it.
 */
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class SelectAvatar : MonoBehaviour
    {
        public GameObject maleAvatar;
        public GameObject femaleAvatar;

        /// <summary>
        /// Awake runs before the first OnEnable, so the flags are cleared before either avatar is
        /// first shown.
        /// </summary>
        void Awake()
        {
            if(maleAvatar) {
                LocoAvatar localMaleAvatar = maleAvatar.GetComponentInChildren<LocoAvatar>();
                if(localMaleAvatar) {
                    localMaleAvatar.isProcessInput = false;
                }
            }

            if(femaleAvatar) {
                LocoAvatar localFemaleAvatar = femaleAvatar.GetComponentInChildren<LocoAvatar>();
                if(localFemaleAvatar) {
                    localFemaleAvatar.isProcessInput = false;
                }
            }
        }

        void OnEnable()
        {
            // Any gender other than Male selects the female avatar.
            if(Profile.gender == Gender.Male) {
                if(maleAvatar != null) maleAvatar.gameObject.SetActive(true);
                if(femaleAvatar != null) femaleAvatar.gameObject.SetActive(false);
            }
            else {
                if(maleAvatar != null) maleAvatar.gameObject.SetActive(false);
                if(femaleAvatar != null) femaleAvatar.gameObject.SetActive(true);
            }
        }

        void OnDisable()
        {
            if(maleAvatar != null) maleAvatar.gameObject.SetActive(false);
            if(femaleAvatar != null) femaleAvatar.gameObject.SetActive(false);
        }
    } //class
} //namespace

/*
 * Picks what to focus when an options page opens: defaultFocus if it is assigned and active,
 * otherwise secondaryFocus if active. It returns false when neither qualifies, so the caller must
 * choose another target.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class OptionsPage : MonoBehaviour {
        [HideInInspector]
        public CanvasGroup canvasGroup;

        public GameObject defaultFocus;
        public GameObject secondaryFocus;

        public bool FindFocus() {
            if (defaultFocus != null && defaultFocus.activeSelf) {
                FocusManager.Instance.SetFocus(defaultFocus);
                return true;
            }
            else if (secondaryFocus != null && secondaryFocus.activeSelf) {
                FocusManager.Instance.SetFocus(secondaryFocus);
                return true;
            }
            return false;
        }
    }
}

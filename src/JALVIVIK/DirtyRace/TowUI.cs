/*
 * Shows a tow hint while the player's car can detach or attach a tow, and removes itself
 * otherwise. Start and Update destroy this object when the player, car or tow is missing. Update
 * also destroys it when the car is not towing and no attachable other car is present. The hint is
 * rebuilt only when the status changes, and the status picks the vcomp.misc key. OnClick asks the
 * car to operate its tow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class TowUI : MonoBehaviour
    {
        public Button button;
        public LocalizedText label;
        public LocalizedText key;
        private string prevStatus;

        private void Start()
        {
            if (GM.Instance.Player == null || GM.Instance.Player.car == null || GM.Instance.Player.car.tow == null)
            {
                button.gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (GM.Instance.Player == null || GM.Instance.Player.car == null || GM.Instance.Player.car.tow == null)
            {
                button.gameObject.SetActive(false);
                FocusManager.Instance.RemoveHints();
                Destroy(gameObject);
                return;
            }

            Vehicle.CarLogic car = GM.Instance.Player.car;
            string status = null;
            // Towing takes priority. Attaching needs both hookCanBeAttached and a non-null
            // othercar.
            if (car.towing)
                status = "detach";
            else if (car.tow.hookCanBeAttached && car.tow.othercar != null)
                status = "attach";

            if (string.IsNullOrEmpty(status))
            {
                button.gameObject.SetActive(false);
                FocusManager.Instance.RemoveHints();
                Destroy(gameObject);
                return;
            }

            // prevStatus starts as null, so the first valid status always shows a hint. After
            // that, hints are replaced only when the status changes.
            if (status == prevStatus)
                return;

            prevStatus = status;
            FocusManager.Instance.RemoveHints();
            FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Horizontal, HintID.Tow,
                                new Hint(string.Format("vcomp.misc.{0}", status), "Tow"));
        }
        public void OnClick()
        {
            if (GM.Instance.Player != null && GM.Instance.Player.car != null)
            {
                GM.Instance.Player.car.OperateTow();
            }
        }
    }
}

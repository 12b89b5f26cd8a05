/*
 * Records five toggles (hull, power, drive, electric, cooling) and, on confirmation, sends the
 * ticked ones as a single comma-joined car "Check" event before closing itself. Each toggle
 * callback stores its flag and plays a click sound when an audio manager is present.
 * OnCheck(false) only closes. OnCheck(true) builds the list in that fixed order and sends it only
 * if something is ticked, so ticking power and cooling sends "power,cooling".
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class NotepadChecklist : MonoBehaviour
    {
        private bool hull;

        private bool power;

        private bool drive;

        private bool electric;

        private bool cooling;

        private AudioManager audiomanager;

        void Awake()
        {
            // Awake runs once per object, so disabling and re-enabling the checklist keeps the
            // flags from earlier use.
            hull = false;
            power = false;
            drive = false;
            electric = false;
            cooling = false;
            // Cached once; the null checks in the callbacks let toggles work without sound when no
            // manager exists.
            audiomanager = AudioManager.Instance;
        }

        public void OnCheck(bool flag)
        {
            if (!flag)
            {
                gameObject.SetActive(false);
                return;
            }

            string value = "";
            if (hull)
            {
                value = "hull";
            }

            if (power)
            {
                // A comma is added only when an earlier part is already in the string, so no
                // leading comma appears.
                value += value.Length == 0 ? "power" : ",power";
            }

            if (drive)
            {
                value += value.Length == 0 ? "drive" : ",drive";
            }

            if (electric)
            {
                value += value.Length == 0 ? "electric" : ",electric";
            }

            if (cooling)
            {
                value += value.Length == 0 ? "cooling" : ",cooling";
            }

            // With nothing ticked no event is sent, but the checklist still closes.
            if (value.Length > 0)
            {
                GM.Instance.Event(GameEventType.CAR, "Check", value);
            }
            gameObject.SetActive(false);
        }

        public void OnHullValueChanged(bool isOn)
        {
            hull = isOn;
            if (audiomanager != null)
            {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }

        public void OnPowerValueChanged(bool isOn)
        {
            power = isOn;
            if (audiomanager != null)
            {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }

        public void OnDriveValueChanged(bool isOn)
        {
            drive = isOn;
            if (audiomanager != null)
            {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }

        public void OnElectricValueChanged(bool isOn)
        {
            electric = isOn;
            if (audiomanager != null)
            {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }

        public void OnCollingValueChanged(bool isOn)
        {
            cooling = isOn;
            if (audiomanager != null)
            {
                audiomanager.PlaySound("sfx.ui.whiteClick");
            }
        }
    }
}

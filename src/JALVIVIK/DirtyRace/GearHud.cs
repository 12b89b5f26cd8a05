/*
 * Shows the current gear of RaceManager's active car in a UI Text and/or a 3D TextMesh, rewriting
 * them only when the gear value changes. A car without a gearbox shows a blank indicator.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class GearHud : MonoBehaviour
    {
        private void OnEnable()
        {
            // Starts blank on each enable, so a stale gear is not shown.
            this.UpdateGearIndicator(-1);
        }

        private void Update()
        {
            if (this.gear == null && this.gear3d == null)
            {
                return;
            }
            CarLogic activeCar = RaceManager.Instance.ActiveCar;
            if (activeCar == null)
            {
                return;
            }
            int gear = activeCar.Gear;
            if (activeCar.gearBox != null)
            {
                // Text is rewritten only when the gear differs from the last one shown.
                if (this.lastGear != gear)
                {
                    this.UpdateGearIndicator(gear);
                    return;
                }
            }
            else if (this.lastGear != -1)
            {
                this.UpdateGearIndicator(-1);
            }
        }

        private void UpdateGearIndicator(int newGear)
        {
            if (this.gear != null)
            {
                // The gear is offset by one into the table: -1 gives "", 0 gives "R", 1 gives "N"
                // and 2 gives "1". The table covers gears -1 through 10.
                this.gear.text = GearHud.digits[newGear + 1];
            }
            if (this.gear3d != null)
            {
                this.gear3d.text = GearHud.digits[newGear + 1];
            }
            this.lastGear = newGear;
        }

        public Text gear;

        public TextMesh gear3d;

        /// <summary>
        /// -1 marks the blank state.
        /// </summary>
        private int lastGear = -1;

        private static readonly string[] digits = new string[]
        {
        "",
        "R",
        "N",
        "1",
        "2",
        "3",
        "4",
        "5",
        "6",
        "7",
        "8",
        "9"
        };
    }
}

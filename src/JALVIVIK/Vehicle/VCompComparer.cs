/*
 * Sorts vehicle components into the fixed order of a static table, so a list sorted with this
 * comparer comes out in that order, or in the exact reverse when it is built with reverseOrder.
 * Each comparison looks up both components' Id in initOrder and subtracts the two positions. Equal
 * Ids compare as 0, and an Id missing from the table gets -1 from Array.IndexOf and so sorts ahead
 * of Frame.
 */
using System;
using System.Collections.Generic;

namespace JALVIVIK.Vehicle
{
    public class VCompComparer : IComparer<VComp>
    {
        /// <summary>
        /// Set once at construction; when true, every comparison swaps its operands, which negates
        /// the result.
        /// </summary>
        private bool reverse;

        public VCompComparer(bool reverseOrder = false, bool forSave = false)
        {
            reverse = reverseOrder;
        }

        public int Compare(VComp a, VComp b)
        {
            // Worked example: Frame sits at index 0 and Body at 2, so comparing a Frame part with
            // a Body part returns 0 - 2 = -2 and Frame sorts first. With reverse set, the same
            // call returns 2 and Body sorts first.
            if (reverse)
            {
                return Array.IndexOf(initOrder, b.Id) - Array.IndexOf(initOrder, a.Id); //reverse compare...
            }
            else
            {
                return Array.IndexOf(initOrder, a.Id) - Array.IndexOf(initOrder, b.Id);
            }
        }
        /// <summary>
        /// The position in this array is the sort key, so inserting or moving an entry changes the
        /// order of every component after it. As a public static field it is shared by every
        /// comparer instance.
        /// </summary>
        public static VComponent[] initOrder = new VComponent[] { //create in static layout oder
        VComponent.Frame,
        VComponent.Stats,
        VComponent.Body,
        VComponent.Bumper,
        VComponent.Window,
        VComponent.Mirror,
        VComponent.Numberplate,
        VComponent.Cover,
        VComponent.ExhaustMidpipe,
        VComponent.Muffler,
        VComponent.Wing,
        VComponent.Motor,
        VComponent.ExhaustManifold,
        VComponent.StagePipe,
        VComponent.Oil,
        VComponent.OilFilter,
        VComponent.AirIntake,
        VComponent.Carburetor,
        VComponent.AirFilter,
        VComponent.Supercharger,
        VComponent.Turbo,
        VComponent.Intercooler,
        VComponent.Starter, 
        VComponent.Fuel,
        VComponent.Steering,
        VComponent.SteeringWheel,
        VComponent.Clutch,
        VComponent.GearBox,
        VComponent.DriveShaft,
        VComponent.DifferentialBox,
        VComponent.AntiRollBar,
        VComponent.Suspension,
        VComponent.HalfAxle,
        VComponent.Hub,
        VComponent.SwayBar,
        VComponent.Brake,
        VComponent.Rim,
        VComponent.Tire,
        VComponent.Battery,
        VComponent.Generator,
        VComponent.Ignition,
        VComponent.Sparks,
        VComponent.Fusebox,
        VComponent.Horn,
        VComponent.DriveBelt,
        VComponent.HeadLight,
        VComponent.TailLight,
        VComponent.RaceLight,
        VComponent.Dashboard,
        VComponent.Speedometer,
        VComponent.RpmGauge,
        VComponent.WaterTempGauge,
        VComponent.TireTempGauge,
        VComponent.MultiGauge,
        VComponent.OilTempGauge,
        VComponent.FuelLevelGauge,
        VComponent.BatteryChargeGauge,
        VComponent.BatteryLevelGauge,
        VComponent.ClockGauge,
        VComponent.BoostGauge,
        VComponent.Radiator,
        VComponent.Fan,
        VComponent.Thermostat,
        VComponent.Water,
        VComponent.WaterPump,
        VComponent.Cargo,
        VComponent.Bed,
        VComponent.Tow,
        VComponent.None,
        VComponent.All
    };

    }
}

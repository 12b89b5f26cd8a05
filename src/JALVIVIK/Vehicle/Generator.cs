/*
 * Models an alternator. Each physics step reads the previous frame's motor rpm and battery current
 * and produces current that rises with rpm up to 2000 and is scaled by its own condition and the
 * drive belt's. It then subtracts the demand of the electric components gathered in Init and
 * derives what fraction of that demand can actually be supplied. The current and that fraction go
 * to car.newFrame. Voltage is refreshed on timer ticks while the motor turns, and each refresh
 * wears modifier down very slowly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Generator : VComp
    {
        Battery battery;
        Starter starter;
        DriveBelt belt;
        [SerializeField]
        float chargeRate;
        float actualConsumptionRatio;
        float volt;
        [SerializeField]
        float amper;
        [SerializeField]
        float maxAmper = 100.0f;
        [SerializeField]
        float totalConsumption;
        /// <summary>
        /// Electric consumers on the same circuit, collected once in Init and summed each step.
        /// </summary>
        List<VComp> list = new List<VComp>();
        /// <summary>
        /// Created in Init; its Tick gates the voltage and wear update.
        /// </summary>
        VTimer timer;

        public float ChargeRate
        {
            get { return chargeRate; }
            set { chargeRate = value; }
        }

        public float ActualConsumptionRatio { get { return actualConsumptionRatio; } }
        public float Volt { get { return volt; } set { volt = value; } }
        public float Amper { get { return amper; } set { amper = value; } }
        public float MaxAmper { get { return maxAmper; } set { maxAmper = value; } }

        public override void Init()
        {
            base.Init();
            if (inited == true)
            {
                timer = new VTimer(100);
                // Get a list of electric-consumers that are operating on the same circuit.
                list = car.GetComponentsByType("Electric");

                battery = (Battery)car.Get("Battery", "Root");

                starter = (Starter)car.Get("Starter", "Root");

                belt = (DriveBelt)car.Get("DriveBelt", "Root");

                UpdateFrame(car.newFrame);
            }
        }

        void FixedUpdate()
        {
            if (!inited)
            {
                amper = 0f;
                return;
            }

            // Inputs come from the previous frame, so the generator responds one step behind the
            // motor and battery.
            VFrame frame = car.oldFrame;

            if (timer.Tick() && frame.rpmMotor > 0 )
            {
                if (this.modifier> 0.1f)
                {
                    // Wear per tick is tiny and stops once modifier reaches 0.1; the voltage is 14
                    // times the condition, so 0.9 gives 12.6 V.
                    this.modifier -= 0.000000001f * Time.fixedDeltaTime * 60f;
                }
                this.volt = 14 * this.modifier;
            }

            // Output rises linearly until 2000 rpm: at 1000 rpm, with full condition, a full belt
            // and a 100 A maximum, it gives 50 A. Without a belt it gives 0.
            float itemp = frame.rpmMotor > 2000 ? 2000 : frame.rpmMotor;

            this.amper = this.belt == null ? 0f : modifier * maxAmper * (itemp / 2000.0f) * belt.Modifier;

            totalConsumption = 0.0f;

            // Foreach VComp in list (operating on same circuit) sum up their consumtion
            foreach (VComp elem in list)
            {
                // Only components with positive consumption count; the starter adds its
                // consumption value instead of requiredAmper.
                if (elem.consumption > 0.0f)
                {
                    if (elem != this.starter)
                    {
                        totalConsumption += elem.requiredAmper;
                    }
                    else if (this.starter != null)
                    {
                        totalConsumption += this.starter.consumption;
                    }
                }
            }

            // Negative whenever demand exceeds generator output.
            chargeRate = amper - totalConsumption;

            actualConsumptionRatio = 1.0f;
            if (battery != null)
            {
                // The battery covers the shortfall. With 50 A output, 80 A demand and 40 A from
                // the battery, 50 - 80 + 40 = 10 < 80, so the ratio is 10/80 = 0.125.
                if (chargeRate + frame.amperBattery < totalConsumption)
                    actualConsumptionRatio = (chargeRate + frame.amperBattery) / totalConsumption;
            }
            else
            {
                // have to check for 0 because of div by 0!
                actualConsumptionRatio = (amper == 0.0f || totalConsumption == 0.0f) ? 0.0f : amper / totalConsumption;
            }

            UpdateFrame(car.newFrame);
        }

        void UpdateFrame(VFrame frame)
        {
            frame.actualConsumptionGenerator = actualConsumptionRatio;
            frame.amperGenerator = amper;
        }

        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only a motor is checked. If the generator carries a drive belt, the belt's
            // distribution must match the motor's.
            if (comp.Id == VComponent.Motor)
            {
                Motor motor = (Motor)comp;
                DriveBelt belt = base.GetComponentInChildren<DriveBelt>();
                if (belt != null)
                {
                    if (motor.distribution != belt.distribution)
                        return Compatibility.Distribution;
                    return Compatibility.Compatible;
                }
                else
                {
                    return Compatibility.Compatible;
                }
            }
            return Compatibility.Incompatible;
        }
        
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            str = str.Replace("[maxcharge]", string.Format("{0:F0}", maxAmper));
            return str;
        }

        void OnDestroy()
        {
            // Drops references and empties the consumer list when the component is destroyed.
            belt = null;
            battery = null;
            starter = null;
            if (list != null)
            {
                list.Clear();
                list = null;
            }
            timer = null;
        }
    }
}

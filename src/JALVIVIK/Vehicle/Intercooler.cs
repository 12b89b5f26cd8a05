/*
 * Intercooler that each FixedUpdate pulls car.newFrame's intake-air temperature toward ambient,
 * more strongly at speed and in better condition, and that wears on a timer while its own
 * Temperature is above 200.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Intercooler : VComp
    {
        float temperature = 0;
        public float Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                temperature = value;
                // Temperature never goes below ambient air.
                if (temperature < VFactory.envAirTemperature)
                {
                    temperature = VFactory.envAirTemperature;
                }
            }
        }

        public float coolingFactor = 1f;
        private VTimer damageTimer;
        private static float damageHeat = 200f;

        public override void Init()
        {
            base.Init();
            damageTimer = new VTimer(100);
            temperature = VFactory.envAirTemperature;
        }

        void FixedUpdate()
        {
            if (!inited || modifier < maxDamage)
            {
                return;
            }

            var frame = car.newFrame;
            // Rises from 0 at speed -60 to 1 at speed 90; a stopped car gets 0.4.
            var coolingByCarSpeed = Mathf.Clamp01((car.speed + 60f) / 150f);

            var cooling = coolingFactor * coolingByCarSpeed * modifier;
            // Weighted average of intake and ambient: intake 80, ambient 20 and cooling 1 give 50.
            var currentTemp = (frame.tempAirMotorIntake + VFactory.envAirTemperature * cooling) / (cooling + 1);

            frame.tempAirMotorIntake = currentTemp;

            if(damageTimer.Tick())
            {
                if(temperature > damageHeat)
                {
                    // Wear per tick is Temperature*0.000001, so 250 costs 0.00025.
                    modifier -= temperature * 0.000001f;
                }
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", String.Format("{0:F1}", mass));
            str = str.Replace("[coolingeffect]", String.Format("{0:F1}", coolingFactor));
            return str;
        }
    }
}

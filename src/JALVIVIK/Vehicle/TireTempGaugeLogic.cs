/*
 * Lights columns of LEDs, one column per wheel corner, according to each tire's temperature range.
 * Every authored LED carries a range, and on each update it is on when its range does not exceed
 * the range its tire reports. Two sets are driven: the authored LEDs on the 3D instrument, through
 * set3DLed, and HUD copies through setLed. DashboardVisibilityChanged rebuilds the HUD copies by
 * finding the matching objects under the dashboard HUD by hierarchy path. Init must succeed first,
 * because Update walks the tire array that Init fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    [Serializable]
    public class TireTempGaugeLogic : IInstrumentPart
    {
        /// <summary>
        /// Base and emission colors for each range, handed to each LED by InitLeds according to its
        /// range. By default, cold and normal share a base color and differ only in emission.
        /// </summary>
        public Color coldColor = new Color(0.0f, 0.4f, 0.0f);
        public Color normalColor = new Color(0.0f, 0.4f, 0.0f);
        public Color warmColor = new Color(0.4f, 0.4f, 0.0f);
        public Color hotColor = new Color(0.4f, 0.0f, 0.0f);
        public Color coldEmissionColor = new Color(0.0f, 0.4f, 0.0f, 0.0f);
        public Color normalEmissionColor = new Color(0.0f, 1.0f, 0.0f, 0.0f);
        public Color warmEmissionColor = new Color(1.0f, 1.0f, 0.0f, 0.0f);
        public Color hotEmissionColor = new Color(1.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Authored LEDs for each corner, named front or rear first, then left or right; each
        /// entry's tempRange decides when it lights.
        /// </summary>
        public TemperatureLed[] ledsFR;
        public TemperatureLed[] ledsFL;
        public TemperatureLed[] ledsRR;
        public TemperatureLed[] ledsRL;
        /// <summary>
        /// HUD copies of the authored LEDs; they stay empty until the first dashboard visibility
        /// change and are replaced on every later one.
        /// </summary>
        private List<TemperatureLed> visibleLedsFR = new List<TemperatureLed>();
        private List<TemperatureLed> visibleLedsFL = new List<TemperatureLed>();
        private List<TemperatureLed> visibleLedsRR = new List<TemperatureLed>();
        private List<TemperatureLed> visibleLedsRL = new List<TemperatureLed>();

        private Tire[] tires;
        private Instrument instrument;
        public bool CanFunction { get; set; }

        public bool Init(Instrument instr)
        {
            instrument = instr;

            // Setup happens only in play mode on an initialized instrument; otherwise Init returns
            // false and no LEDs are prepared.
            if (instrument.Inited && Application.isPlaying)
            {
                tires = instrument.Car.tires.ToArray();

                // A car with no tires fails Init and leaves the LEDs uninitialized.
                if (0 == tires.Length)
                {
                    return false;
                }

                InitLeds(ledsFR);
                InitLeds(ledsFL);
                InitLeds(ledsRR);
                InitLeds(ledsRL);

                return true;
            }
            return false;
        }

        private void InitLeds(TemperatureLed[] leds)
        {
            // Each LED gets the color pair for its own range; an LED whose range matches no case
            // is left uninitialized.
            foreach (var led in leds)
            {
                switch (led.tempRange)
                {
                    case Tire.TempRange.COLD:
                        led.Init(coldColor, coldEmissionColor);
                        break;

                    case Tire.TempRange.NORMAL:
                        led.Init(normalColor, normalEmissionColor);
                        break;

                    case Tire.TempRange.WARM:
                        led.Init(warmColor, warmEmissionColor);
                        break;

                    case Tire.TempRange.HOT:
                        led.Init(hotColor, hotEmissionColor);
                        break;
                }
            }
        }

        public void Update(float deltaTime)
        {
            foreach (var tire in tires)
            {
                // The corner key is built from front or rear, then left or right: a front-left
                // tire yields "FL" and a rear-right one "RR".
                string position = tire.IsFront ? "F" : "R";
                position += tire.IsLeft ? "L" : "R";
                var temp = tire.GetTempRange();
                SetLeds(position, temp);
            }
        }

        /// <summary>
        /// Backlight changes have no effect on these LEDs.
        /// </summary>
        public void UpdateBacklight(bool lightSwitch)
        {
        }

        /// <summary>
        /// An LED is on when its range compares less than or equal to the tire's current range, so
        /// the LED tagged with that exact range is always on.
        /// </summary>
        private void SetLeds(string position, Tire.TempRange temp)
        {
            switch (position)
            {
                case "FL":
                    // HUD copies use setLed and the authored LEDs use set3DLed, both with the same
                    // on/off decision.
                    foreach (var led in visibleLedsFL)
                    {
                        led.setLed(led.tempRange <= temp);
                    }
                    foreach (var led in ledsFL)
                    {
                        led.set3DLed(led.tempRange <= temp);
                    }
                    break;

                case "FR":
                    foreach (var led in visibleLedsFR)
                    {
                        led.setLed(led.tempRange <= temp);
                    }
                    foreach (var led in ledsFR)
                    {
                        led.set3DLed(led.tempRange <= temp);
                    }
                    break;

                case "RL":
                    foreach (var led in visibleLedsRL)
                    {
                        led.setLed(led.tempRange <= temp);
                    }
                    foreach (var led in ledsRL)
                    {
                        led.set3DLed(led.tempRange <= temp);
                    }
                    break;

                case "RR":
                    foreach (var led in visibleLedsRR)
                    {
                        led.setLed(led.tempRange <= temp);
                    }
                    foreach (var led in ledsRR)
                    {
                        led.set3DLed(led.tempRange <= temp);
                    }
                    break;

                default:
                    // Update only builds the four keys above, so an unknown key changes nothing.
                    return;
            }
        }

        /// <summary>
        /// Returns a transform's hierarchy path relative to the ancestor named gfx2dName, leaving
        /// that ancestor out. For LedOn under Leds under Gfx2D, with gfx2dName "Gfx2D", the result
        /// is "Leds/LedOn". The loop climbs parents until it meets that name, so such an ancestor
        /// has to exist above the transform.
        /// </summary>
        public string GetGameObjectPath(Transform transform, string gfx2dName)
        {
            string path = transform.name;
            while (transform.parent.gameObject.name != gfx2dName)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        public void DashboardVisibilityChanged(Dashboard dashboard)
        {
            // Lookups expect the HUD to hold an object named after the instrument, containing the
            // same hierarchy as the instrument's gfx2d root.
            string instrumentName = instrument.gameObject.name;
            string gfx2dName = instrument.gfx2d.transform.name;
            // New lists replace the previous HUD copies on every call, so copies made for an
            // earlier dashboard stop being updated.
            visibleLedsFL = new List<TemperatureLed>();
            visibleLedsFR = new List<TemperatureLed>();
            visibleLedsRL = new List<TemperatureLed>();
            visibleLedsRR = new List<TemperatureLed>();

            foreach (var led in ledsFL)
            {
                // Each HUD copy keeps the authored LED's range and 3D mesh, while its on and off
                // states point at the HUD objects found by path.
                var visibleLed = new TemperatureLed();
                visibleLed.tempRange = led.tempRange;
                visibleLed.mesh3d = led.mesh3d;
                string path = instrumentName + "/" + GetGameObjectPath(led.onState.transform, gfx2dName);
                var hudLedOn = dashboard.hud.transform.Find(path);
                // A missing HUD object leaves that state unset on the copy instead of failing.
                if (null != hudLedOn)
                {
                    visibleLed.onState = hudLedOn.gameObject;
                }

                path = instrumentName + "/" + GetGameObjectPath(led.offState.transform, gfx2dName);
                var hudLedoff = dashboard.hud.transform.Find(path);
                if (null != hudLedoff)
                {
                    visibleLed.offState = hudLedoff.gameObject;
                }

                // The copy is added even when neither HUD object was found.
                visibleLedsFL.Add(visibleLed);
            }

            // Same mapping for the front-right column.
            foreach (var led in ledsFR)
            {
                var visibleLed = new TemperatureLed();
                visibleLed.tempRange = led.tempRange;
                visibleLed.mesh3d = led.mesh3d;
                string path = instrumentName + "/" + GetGameObjectPath(led.onState.transform, gfx2dName);
                var hudLedOn = dashboard.hud.transform.Find(path);
                if (null != hudLedOn)
                {
                    visibleLed.onState = hudLedOn.gameObject;
                }

                path = instrumentName + "/" + GetGameObjectPath(led.offState.transform, gfx2dName);
                var hudLedoff = dashboard.hud.transform.Find(path);
                if (null != hudLedoff)
                {
                    visibleLed.offState = hudLedoff.gameObject;
                }

                visibleLedsFR.Add(visibleLed);
            }

            // Same mapping for the rear-left column.
            foreach (var led in ledsRL)
            {
                var visibleLed = new TemperatureLed();
                visibleLed.tempRange = led.tempRange;
                visibleLed.mesh3d = led.mesh3d;
                string path = instrumentName + "/" + GetGameObjectPath(led.onState.transform, gfx2dName);
                var hudLedOn = dashboard.hud.transform.Find(path);
                if (null != hudLedOn)
                {
                    visibleLed.onState = hudLedOn.gameObject;
                }

                path = instrumentName + "/" + GetGameObjectPath(led.offState.transform, gfx2dName);
                var hudLedoff = dashboard.hud.transform.Find(path);
                if (null != hudLedoff)
                {
                    visibleLed.offState = hudLedoff.gameObject;
                }

                visibleLedsRL.Add(visibleLed);
            }

            // Same mapping for the rear-right column.
            foreach (var led in ledsRR)
            {
                var visibleLed = new TemperatureLed();
                visibleLed.tempRange = led.tempRange;
                visibleLed.mesh3d = led.mesh3d;
                string path = instrumentName + "/" + GetGameObjectPath(led.onState.transform, gfx2dName);
                var hudLedOn = dashboard.hud.transform.Find(path);
                if (null != hudLedOn)
                {
                    visibleLed.onState = hudLedOn.gameObject;
                }

                path = instrumentName + "/" + GetGameObjectPath(led.offState.transform, gfx2dName);
                var hudLedoff = dashboard.hud.transform.Find(path);
                if (null != hudLedoff)
                {
                    visibleLed.offState = hudLedoff.gameObject;
                }

                visibleLedsRR.Add(visibleLed);
            }
        }

        public string GetInfo(string param)
        {
            switch (param)
            {
                case "leds":
                    // Total authored LEDs across the four corners, as text; four per corner gives
                    // "16". RpmGauge puts this into its "[leds]" placeholder. Any other key
                    // returns null rather than an empty string.
                    return (ledsFL.Length + ledsFR.Length + ledsRR.Length + ledsRL.Length).ToString();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Init does not subscribe this part to the instrument's connection event.
        /// </summary>
        public void HandleConnectionStateChanged(bool connected)
        {
        }

        public void Destroy()
        {
            // Destroys the authored LEDs, then the HUD copies, and drops every array, list, tire
            // and instrument reference, so no other member works afterwards.
            foreach (var led in ledsFR)
            {
                led.Destroy();
            }
            ledsFR = null;

            foreach (var led in ledsFL)
            {
                led.Destroy();
            }
            ledsFL = null;

            foreach (var led in ledsRR)
            {
                led.Destroy();
            }
            ledsRR = null;

            foreach (var led in ledsRL)
            {
                led.Destroy();
            }
            ledsRL = null;

            foreach (var led in visibleLedsFR)
            {
                led.Destroy();
            }
            visibleLedsFR = null;

            foreach (var led in visibleLedsFL)
            {
                led.Destroy();
            }
            visibleLedsFL = null;

            foreach (var led in visibleLedsRR)
            {
                led.Destroy();
            }
            visibleLedsRR = null;

            foreach (var led in visibleLedsRL)
            {
                led.Destroy();
            }
            visibleLedsRL = null;

            tires = null;
            instrument = null;
        }
    }
}

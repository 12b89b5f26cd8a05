/*
 * Drives a set of start lamps by changing the emission colour of assigned materials in response to
 * race events. It listens to GM.OnRaceEvent only while enabled. ProcessRaceEvent lights amber
 * pre-stage, stage and countdown lamps, green at the start, and red on one side for a jump start.
 * Lamps stay lit as events arrive and are reset only on "Ready" or when the component is disabled.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class XmasTree : MonoBehaviour
    {
        /// <summary>
        /// One material per lamp and side; any left unassigned is skipped. Colours are set on the
        /// Material object itself, so every renderer sharing that material changes with it.
        /// </summary>
        public Material preStageL;
        public Material preStageR;
        public Material stageL;
        public Material stageR;
        public Material threeL;
        public Material threeR;
        public Material twoL;
        public Material twoR;
        public Material oneL;
        public Material oneR;
        public Material greenL;
        public Material greenR;
        public Material redL;
        public Material redR;

        /// <summary>
        /// Emission colours, filled in Awake before OnEnable subscribes; noEmission is a dim grey
        /// rather than pure black.
        /// </summary>
        Color amberEmission;
        Color greenEmission;
        Color redEmission;
        Color noEmission;

        void Awake()
        {
            amberEmission = new Color(1.0f, 0.65f, 0.0f, 1.0f);
            greenEmission = new Color(0.0f, 0.5f, 0.05f, 1.0f);
            redEmission = new Color(0.7f, 0.0f, 0.0f, 1.0f);
            noEmission = new Color(0.01f, 0.01f, 0.01f, 1.0f);
        }

        void OnEnable()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        void OnDisable()
        {
            // Unsubscribing pairs with OnEnable so a disabled tree stops reacting, and the lamps
            // are dimmed so none stays lit.
            GM.OnRaceEvent -= ProcessRaceEvent;
            TurnOffTheLights();
        }

        /// <summary>
        /// Sets every assigned lamp to noEmission, on both sides.
        /// </summary>
        void TurnOffTheLights()
        {
            if (preStageL != null)
                preStageL.SetColor("_EmissionColor", noEmission);
            if (preStageR != null)
                preStageR.SetColor("_EmissionColor", noEmission);
            if (stageL != null)
                stageL.SetColor("_EmissionColor", noEmission);
            if (stageR != null)
                stageR.SetColor("_EmissionColor", noEmission);
            if (threeL != null)
                threeL.SetColor("_EmissionColor", noEmission);
            if (threeR != null)
                threeR.SetColor("_EmissionColor", noEmission);
            if (twoL != null)
                twoL.SetColor("_EmissionColor", noEmission);
            if (twoR != null)
                twoR.SetColor("_EmissionColor", noEmission);
            if (oneL != null)
                oneL.SetColor("_EmissionColor", noEmission);
            if (oneR != null)
                oneR.SetColor("_EmissionColor", noEmission);
            if (greenL != null)
                greenL.SetColor("_EmissionColor", noEmission);
            if (greenR != null)
                greenR.SetColor("_EmissionColor", noEmission);
            if (redL != null)
                redL.SetColor("_EmissionColor", noEmission);
            if (redR != null)
                redR.SetColor("_EmissionColor", noEmission);
        }

        /// <summary>
        /// Handles events by name; unknown names do nothing. Earlier lamps are never cleared here,
        /// so the tree builds up. After "Ready", "Accepted", "Countdown" 3, 2, 1 and "Start", every
        /// lamp except red is lit on both sides.
        /// </summary>
        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Ready":
                    // Ready is the only event that clears the tree before lighting the pre-stage
                    // lamps.
                    TurnOffTheLights();
                    if (preStageL != null)
                        preStageL.SetColor("_EmissionColor", amberEmission);
                    if (preStageR != null)
                        preStageR.SetColor("_EmissionColor", amberEmission);
                    return;
                case "Accepted":
                    if (stageL != null)
                        stageL.SetColor("_EmissionColor", amberEmission);
                    if (stageR != null)
                        stageR.SetColor("_EmissionColor", amberEmission);
                    return;
                case "Countdown":
                    // Countdown carries the lamp number as text; values other than "3", "2" and
                    // "1" are ignored.
                    switch (data)
                    {
                        case "3":
                            if (threeR != null)
                                threeR.SetColor("_EmissionColor", amberEmission);
                            if (threeL != null)
                                threeL.SetColor("_EmissionColor", amberEmission);
                            return;
                        case "2":
                            if (twoR != null)
                                twoR.SetColor("_EmissionColor", amberEmission);
                            if (twoL != null)
                                twoL.SetColor("_EmissionColor", amberEmission);
                            return;
                        case "1":
                            if (oneR != null)
                                oneR.SetColor("_EmissionColor", amberEmission);
                            if (oneL != null)
                                oneL.SetColor("_EmissionColor", amberEmission);
                            return;
                    }
                    return;
                case "Start":
                    if (greenR != null)
                        greenR.SetColor("_EmissionColor", greenEmission);
                    if (greenL != null)
                        greenL.SetColor("_EmissionColor", greenEmission);
                    return;
                // A jump start affects only its own side: that side's green goes dark and its red
                // lights, leaving the other side as it was.
                case "JumpStartL":
                    if (greenL != null)
                        greenL.SetColor("_EmissionColor", noEmission);
                    if (redL != null)
                        redL.SetColor("_EmissionColor", redEmission);
                    return;
                case "JumpStartR":
                    if (greenR != null)
                        greenR.SetColor("_EmissionColor", noEmission);
                    if (redR != null)
                        redR.SetColor("_EmissionColor", redEmission);
                    return;
            }
        }
    }
}

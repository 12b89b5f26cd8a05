/*
 * Holds one snapshot of a vehicle simulation's state in public fields: driver inputs and switches,
 * fuel, air and carburetor values, ignition and electrical readings, and rpm, torque and braking
 * figures from the motor through gearbox and differential to each wheel. Nothing here validates
 * values. Its only behavior is Clear, which the constructor calls to set the reset values, and
 * ToString, which formats most fields into a sectioned debug text.
 */
using System;
using JALVIVIK.SurfaceMapLegacy;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class VFrame
    {

        /// <summary>
        /// Read only by ToString's header line; Clear does not touch them, so a cleared frame keeps
        /// its names.
        /// </summary>
        public string carName;
        public string driverName;

        /// <summary>
        /// Clear sets this back to MotorState.Stop; ToString prints it in both the CAR and MOTOR
        /// sections.
        /// </summary>
        public MotorState stateMotor;
        public bool isGrounded;
        public bool isUpside;
        public bool isAutoclutchOn;
        /// <summary>
        /// The constructor calls Clear, which assigns DIRT again, so the reset default is decided
        /// in Clear; changing only this initializer has no effect on new frames.
        /// </summary>
        public SurfaceType surfaceType = SurfaceType.DIRT;
        public bool isRunningMotor;
        public bool switchIgnition;
        public bool switchStarter;

        /// <summary>
        /// All five modifiers reset to 0; ToString prints each in its own section, with
        /// modifierEngine shown under MOTOR simply as modifier.
        /// </summary>
        public float modifierEngine;
        public float modifierCarb;
        public float modifierIgnition;
        public float modifierClutch;
        public float modifierStarter;

        public float steering;
        public float acceleration;
        public float clutch;
        /// <summary>
        /// Resets to 1, not 0. ToString casts it to GearBox.Gears, so it prints as that enum's
        /// member name when one has this value, and as the plain number otherwise.
        /// </summary>
        public int gear;
        public float ratioGear; //only debug info
        public float ratioDiff; //only debug
        public float brake;
        public float handbrake;

        /// <summary>
        /// Clear resets neither speed, so after a reset they keep the last written values; both
        /// appear in the CAR section.
        /// </summary>
        public float speed;
        public float wheelSpeed;

        public float fuelAmount;
        public float fuelEconomy;
        /// <summary>
        /// Not reset by Clear and not printed by ToString.
        /// </summary>
        public float fuelPerformance;
        public float cfmTurbo;
        public float loadMotor;
        public float loadTurbo;
        public float loadSupercharger;


        /// <summary>
        /// ToString prints airFlow in both the AIR and the CARB section.
        /// </summary>
        public float throttleCarb;
        public float mixtureCarb;
        public float airFlow;
        public float airCarb;
        public float airFlowMotor;
        public float airOutFlowMotor;
        public float airBrakeMotor;
        public float airBoost;
        public float airIntakeFlow;
        public float airReqFlow;


        public float rpmStarter;
        public float rpmMotor;
        /// <summary>
        /// rpmMotorLimited and rpmMotorMax reset to 1, while every other rpm field resets to 0;
        /// ToString shows them in MOTOR as rpmLimited and rpmMax.
        /// </summary>
        public float rpmMotorLimited;
        public float rpmMotorMax;
        public float rpmMotorBest;
        public float rpmMotorStep;
        public float rpmFlywheelStep;
        public float rpmClutch;
        public float rpmClutchFree;
        public float rpmGBox;
        public float rpmDBox;
        public float rpmDShaft;
        public float rpmHubFR;
        public float rpmHubFL;
        public float rpmHubRR;
        public float rpmHubRL;
        public float rpmSuspensionFR;
        public float rpmSuspensionFL;
        public float rpmSuspensionRR;
        public float rpmSuspensionRL;
        public float rpmDiffReference;
        /// <summary>
        /// Printed together in the DBOX section as the slow/fast wheel pair.
        /// </summary>
        public float rpmSlowWheel;
        public float rpmFastWheel;


        public bool rpmLimited; //true, if limiter hits

        /// <summary>
        /// powerMotor and powerFreeMotor appear in MOTOR as power and freePower; powerStarter
        /// appears in STARTER.
        /// </summary>
        public float powerFreeMotor;
        public float powerMotor;
        public float powerStarter;

        public float torqueMotor;
        public float torqueNet;
        public float torqueFlywheel;
        public float torqueClutch;
        public float torqueReflected;
        public float torqueGBox;
        public float torqueDBox;
        public float torqueDShaft;
        public float torqueHubFR;
        public float torqueHubFL;
        public float torqueHubRR;
        public float torqueHubRL;
        public float torqueSuspensionFR;
        public float torqueSuspensionFL;
        public float torqueSuspensionRR;
        public float torqueSuspensionRL;

        public float frictionMotor;


        /// <summary>
        /// Each BRAKES line of ToString prints one of these next to the single shared brakeTorque,
        /// so all four lines show the same figure after the slash.
        /// </summary>
        public float brakeFL;
        public float brakeFR;
        public float brakeRL;
        public float brakeRR;
        public float tempBrakeFL;
        public float tempBrakeFR;
        public float tempBrakeRL;
        public float tempBrakeRR;

        public float brakeTorque;

        public float brakeTorqueMotor;
        public float brakeTorqueClutch;
        public float brakeTorqueGBox;
        public float brakeTorqueDBox;
        public float brakeTorqueDShaft;
        public float brakeTorqueHubFR;
        public float brakeTorqueHubFL;
        public float brakeTorqueHubRR;
        public float brakeTorqueHubRL;

        public float brakeHubFR;
        public float brakeHubFL;
        public float brakeHubRR;
        public float brakeHubRL;

        public float brakeTorqueSuspensionFR;
        public float brakeTorqueSuspensionFL;
        public float brakeTorqueSuspensionRR;
        public float brakeTorqueSuspensionRL;


        public float currentIgnition;
        public float timingIgnition;


        public float actualConsumptionGenerator;
        public float actualConsumptionBattery;
        public float actualConsumptionIgnition;
        public float actualConsumptionStarter;

        public float amperGenerator;
        public float amperIgnition;
        public float amperBattery;
        public float amperStarter;


        public float spinClutch;

        public float levelBattery;
        /// <summary>
        /// Clear resets it to 0. ToString puts it in the header inside a Unity rich-text orange
        /// color tag, which renders as colored text only where rich text is enabled.
        /// </summary>
        public uint frameCounter;

        /// <summary>
        /// tempMotor and tempWater are reset by Clear but left out of ToString, unlike tempAir and
        /// tempAirMotorIntake in the AIR section.
        /// </summary>
        public float tempMotor;
        public float tempWater;
        public float tempAir;
        public float tempAirMotorIntake;


        public float shiftClutch;
        /// <summary>
        /// Not reset by Clear, so a true value survives a reset; ToString shows it in the GBOX
        /// section.
        /// </summary>
        public bool needsShift; //shift gear!!


        /// <summary>
        /// Calling Clear here gives a new frame the same values as a cleared one, including the
        /// gear and rpm limits at 1 instead of the plain zero defaults of C# fields.
        /// </summary>
        public VFrame()
        {
            Clear();
        }

        /// <summary>
        /// Assigns every field except carName, driverName, speed, wheelSpeed, fuelPerformance and
        /// needsShift. Numbers go to 0, apart from gear, rpmMotorMax and rpmMotorLimited at 1.
        /// Flags go to false, stateMotor to Stop and surfaceType to DIRT.
        /// </summary>
        public void Clear()
        {
            frameCounter = 0;
            stateMotor = MotorState.Stop;
            isGrounded = false;
            isUpside = false;
            surfaceType = SurfaceType.DIRT;

            modifierCarb = 0;
            modifierEngine = 0;
            modifierIgnition = 0;
            modifierClutch = 0;
            modifierStarter = 0;

            isRunningMotor = false;
            switchIgnition = false;
            switchStarter = false;
            isAutoclutchOn = false;

            steering = 0;
            acceleration = 0;
            clutch = 0;
            gear = 1;
            ratioGear = 0;
            ratioDiff = 0;
            brake = 0;
            handbrake = 0;


            fuelAmount = 0;
            fuelEconomy = 0;

            powerMotor = 0;
            powerFreeMotor = 0;
            powerStarter = 0;

            loadMotor = 0;
            loadTurbo = 0;
            loadSupercharger = 0;

            airBoost = 0;

            airFlowMotor = 0;
            airOutFlowMotor = 0;

            airIntakeFlow = 0;
            airReqFlow = 0;

            tempMotor = 0;
            tempWater = 0;
            tempAir = 0;
            tempAirMotorIntake = 0;

            spinClutch = 0;
            timingIgnition = 0;
            currentIgnition = 0;

            actualConsumptionGenerator = 0;
            actualConsumptionBattery = 0;
            actualConsumptionIgnition = 0;
            actualConsumptionStarter = 0;

            amperGenerator = 0;
            amperIgnition = 0;
            amperBattery = 0;
            amperStarter = 0;

            levelBattery = 0;


            airFlow = 0;
            cfmTurbo = 0;

            throttleCarb = 0;
            mixtureCarb = 0;
            airCarb = 0;

            airBrakeMotor = 0;

            rpmStarter = 0;
            rpmMotorMax = 1;
            rpmMotorLimited = 1;
            rpmMotor = 0;
            rpmMotorBest = 0;
            rpmMotorStep = 0;
            rpmFlywheelStep = 0;
            rpmClutch = 0;
            rpmClutchFree = 0;
            rpmGBox = 0;
            rpmDBox = 0;
            rpmDShaft = 0;
            rpmHubFR = 0;
            rpmHubFL = 0;
            rpmHubRR = 0;
            rpmHubRL = 0;
            rpmSuspensionFR = 0;
            rpmSuspensionFL = 0;
            rpmSuspensionRR = 0;
            rpmSuspensionRL = 0;
            rpmDiffReference = 0;
            rpmSlowWheel = 0;
            rpmFastWheel = 0;
            rpmLimited = false;

            torqueMotor = 0;
            torqueNet = 0;
            torqueFlywheel = 0;
            torqueClutch = 0;
            torqueReflected = 0;
            torqueGBox = 0;
            torqueDBox = 0;
            torqueDShaft = 0;
            torqueHubFR = 0;
            torqueHubFL = 0;
            torqueHubRR = 0;
            torqueHubRL = 0;
            torqueSuspensionFR = 0;
            torqueSuspensionFL = 0;
            torqueSuspensionRR = 0;
            torqueSuspensionRL = 0;

            frictionMotor = 0;
            brakeFL = 0;
            brakeFR = 0;
            brakeRL = 0;
            brakeRR = 0;
            tempBrakeFL = 0;
            tempBrakeFR = 0;
            tempBrakeRL = 0;
            tempBrakeRR = 0;
            brakeTorque = 0;

            brakeTorqueMotor = 0;
            brakeTorqueClutch = 0;
            brakeTorqueGBox = 0;
            brakeTorqueDBox = 0;
            brakeTorqueDShaft = 0;
            brakeTorqueHubFR = 0;
            brakeTorqueHubFL = 0;
            brakeTorqueHubRR = 0;
            brakeTorqueHubRL = 0;

            brakeHubFR = 0;
            brakeHubFL = 0;
            brakeHubRR = 0;
            brakeHubRL = 0;

            brakeTorqueSuspensionFR = 0;
            brakeTorqueSuspensionFL = 0;
            brakeTorqueSuspensionRR = 0;
            brakeTorqueSuspensionRL = 0;

            brakeTorqueSuspensionFR = 0;
            brakeTorqueSuspensionFL = 0;
            brakeTorqueSuspensionRR = 0;
            brakeTorqueSuspensionRL = 0;

            tempMotor = 0;
            tempWater = 0;
            shiftClutch = 0;
        }

        /// <summary>
        /// Concatenates one String.Format result per section, from the header through CAR, FUEL,
        /// AIR, CARB, IGNITION, STARTER, MOTOR, CLUTCH, GBOX, DBOX, BRAKES, HUBS and SUSPENSIONS.
        /// No format provider is passed, so numbers use the current culture's decimal separator.
        /// </summary>
        public override string ToString()
        {
            // Not every field is printed: steering, levelBattery, amperGenerator, amperBattery,
            // rpmDShaft and torqueDShaft are among those left out, and FUEL shows only fuelAmount.
            // Adding a value means extending a format string and its argument list with matching
            // placeholder indices.
            return
                String.Format("FRAME <color=orange>{0}</color>  DATA\n", frameCounter) +
                String.Format("\n=== {0}  {1} ===\n", carName, driverName) +
                String.Format(
                    "\n=== CAR ===\n speed:{0} wheelSpeed:{1}  gear:{2} stateMotor:{3} isGrounded:{4} isUpside:{5} surfaceType:{6} acc:{7} brake:{8} hbrake:{9}",
                    speed, wheelSpeed, gear, stateMotor, isGrounded, isUpside, surfaceType,
                    acceleration, brake, handbrake
                    ) +
                String.Format(
                    "\n=== FUEL ===\n amount:{0}", fuelAmount
                    ) +
                String.Format(
                    "\n=== AIR ===\n airIntakeCFM:{0} reqCFM:{1} airFlow:{2}  motor actualFlow:{3} motor actualOutFlow{4} boost:{5} tempAir:{6} tempAirMotorIntake:{7} ",
                    airIntakeFlow, airReqFlow, airFlow, airFlowMotor, airOutFlowMotor, airBoost, tempAir, tempAirMotorIntake
                    ) +
                String.Format(
                    "\n=== CARB ===\n mixture:{0} throttle:{1} air:{2} airFlow:{3} modifier:{4}", mixtureCarb, throttleCarb, airCarb, airFlow, modifierCarb
                    ) +
                String.Format(
                    "\n=== IGNITION ===\n switchIgnition:{0} timingIgnition:{1}  amper:{2} current:{3}  consuption:{4}  modifier:{5}",
                    switchIgnition, timingIgnition, amperIgnition, currentIgnition, actualConsumptionIgnition, modifierIgnition
                    ) +
                String.Format(
                    "\n=== STARTER ===\n switchStarter:{0} rpm:{1} amper:{2} consuption:{3} power:{4} modifierStarter:{5}",
                    switchStarter, rpmStarter, amperStarter, actualConsumptionStarter, powerStarter, modifierStarter
                    ) +
                String.Format(
                    "\n=== MOTOR ===\n state:{0} rpm:{1}, rpmMax:{2} rpmLimited:{3} rpmStep:{4}\n netTorque:{5} torque:{6} flywheelTq:{7} brakeTq:{8}  power:{9}  freePower:{10}\n fuelEco:{11} isRunning:{12} load:{13} actualFlow:{14} actualOutFlow:{15} limiterON:{16} modifier:{17}",
                    stateMotor, rpmMotor, rpmMotorMax, rpmMotorLimited, rpmMotorStep, torqueNet, torqueMotor, torqueFlywheel, brakeTorqueMotor,
                    powerMotor, powerFreeMotor, fuelEconomy, isRunningMotor, loadMotor, airFlowMotor, airOutFlowMotor, rpmLimited, modifierEngine
                    ) +
                String.Format(
                    "\n=== CLUTCH ===\n rpm:{0}, reflectedTorque:{1} torque:{2}, motorBrake:{3} shift:{4} rpmFree:{5}  spin:{6} autoClutch:{7} useClutch:{8} modifier:{9}",
                    rpmClutch, torqueReflected, torqueClutch, brakeTorqueClutch, shiftClutch, rpmClutchFree, spinClutch, isAutoclutchOn, clutch, modifierClutch
                    ) +
                String.Format("\n=== GBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2}, gear:{3} ratio:{4}, needsSHift:{5}",
                    rpmGBox, torqueGBox, brakeTorqueGBox, (GearBox.Gears)gear, ratioGear, needsShift
                    ) +
                String.Format("\n=== DBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2} ratio:{3} rpmReference:{4} wheel's rpm (slow/fast): {5}/{6} ",
                    rpmDBox, torqueDBox, brakeTorqueDBox, ratioDiff, rpmDiffReference, rpmSlowWheel, rpmFastWheel
                    ) +
                String.Format("\n=== BRAKES ===\n") +
                String.Format("BRAKE_FR brake:{0} / {1} temp:{2}C\n", brakeFR, brakeTorque, tempBrakeFR) +
                String.Format("BRAKE_FL brake:{0} / {1} temp:{2}C\n", brakeFL, brakeTorque, tempBrakeFL) +
                String.Format("BRAKE_RR brake:{0} / {1} temp:{2}C\n", brakeRR, brakeTorque, tempBrakeRR) +
                String.Format("BRAKE_RL brake:{0} / {1} temp:{2}C", brakeRL, brakeTorque, tempBrakeRL) +
                String.Format("\n=== HUBS ===\n") +
                String.Format("HUB_FR rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubFR, torqueHubFR, brakeTorqueHubFR, brakeHubFR) +
                String.Format("HUB_FL rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubFL, torqueHubFL, brakeTorqueHubFL, brakeHubFL) +
                String.Format("HUB_RR rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubRR, torqueHubRR, brakeTorqueHubRR, brakeHubRR) +
                String.Format("HUB_RL rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}", rpmHubRL, torqueHubRL, brakeTorqueHubRL, brakeHubRL) +
                String.Format("\n=== SUSPENSIONS ===\n") +
                String.Format("SUSPENSION_FR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFR, torqueSuspensionFR, brakeTorqueSuspensionFR) +
                String.Format("SUSPENSION_FL rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFL, torqueSuspensionFL, brakeTorqueSuspensionFL) +
                String.Format("SUSPENSION_RR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionRR, torqueSuspensionRR, brakeTorqueSuspensionRR) +
                String.Format("SUSPENSION_RL rpm:{0}, torque:{1}, motorBrake:{2}", rpmSuspensionRL, torqueSuspensionRL, brakeTorqueSuspensionRL) +
                String.Format("\n-------------------  FRAME END -------------------\n")
            ;
        }
    }
}

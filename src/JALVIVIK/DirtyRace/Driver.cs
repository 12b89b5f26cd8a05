/*
 * Exposes a driver's state as properties. For the player, most values read and write the shared
 * Profile.Instance; other drivers use their own fields or localized config looked up by id. The
 * point setters clamp at zero and add each change into SkillPoints, so race, mechanic and dealer
 * gains all feed one pool. Race-time values such as lap time, overtaking state and speed come from
 * the car and its AI, which SetActiveCar assigns. They fall back to zero, false or null when
 * either is missing.
 */
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public partial class Driver
    {
        public int maxNumberOfCars
        {
            get { return ParkingManager.Instance.MaxNumberOfCars; }
        }
        public string Name
        {
            // The player's name is read from the shared profile. Other drivers use the private
            // field, which the constructor fills from localized config.
            get   {
                    if (isPlayer)
                    {
                        return Profile.Instance.Name;
                    }
                    return name;
            }
            set   {
                    if (isPlayer)
                    {
                        Profile.Instance.Name = value;
                    }
                    else
                    {
                        name = value;
                    }
            }
        }

        public string Id
        {
            get { return id; }
        }

        public enum Skills
        {
            NONE, NOVICE, AMATEUR, PRO, REVHEAD
        }

        public Skills Skill
        {
            get
            {
                    // A non-player's skill is re-read from the localized config string on every
                    // access and mapped by GetSkill, so an unknown string yields NONE. The setter
                    // below only affects the player; for others it does nothing.
                    if (isPlayer)
                    {
                        return Profile.Instance.skill;
                    }
                    else
                    {
                        return GetSkill(I18nExtension.i18n("drivers." + id + ".skill"));
                    }
            }
            set
            {
                    if (isPlayer)
                    {
                        Profile.Instance.skill = value;
                    }
            }
        }

        public int SkillPoints
        {
            get { return Profile.Instance.skillpoints; }
            set { Profile.Instance.skillpoints = value; }
        }
        public int RacePoints
        {
            get { return Profile.Instance.racepoints; }
            set
            {
                // The change is measured after clamping. For example, with 5 stored, setting 8
                // adds 3 to SkillPoints and 3 to the car. Setting -2 stores 0 and takes 5 from
                // SkillPoints, but the car only ever gains points.
                int rp = value < 0 ? 0 : value;
                int improvement = rp - Profile.Instance.racepoints;
                SkillPoints  += improvement;
                if(car!=null && improvement>0)
                {
                    car.RacePoints += improvement;
                }
                Profile.Instance.racepoints = rp;
            }
        }

        public int MechanicPoints
        {
            get { return Profile.Instance.mechanicpoints; }
            set 
            {
                     // This follows the same pattern as RacePoints, but without the car share.
                     // With 4 stored, setting 7 adds 3 skill points; setting -1 stores 0 and
                     // removes 4.
                     int mp = value < 0 ? 0: value;
                     SkillPoints += mp - Profile.Instance.mechanicpoints;
                     Profile.Instance.mechanicpoints = mp;
            }
        }
        public int DealerPoints
        {
            get { return Profile.Instance.dealerpoints; }
            set 
            {
                     int dp = value < 0 ? 0 : value;
                     SkillPoints += dp - Profile.Instance.dealerpoints;
                     Profile.Instance.dealerpoints = dp;
            }
        }

        public double Balance
        {
            get { return Profile.balance; }
            set {
                            
                            // The sound follows the direction of change. An unchanged value plays
                            // nothing but is still stored and broadcast as a GAME event.
                            // SetBalance does the same without any sound.
                            if (value > Profile.balance)
                            {
                                AudioManager.Instance.PlaySound("sfx.ui.income");
                            }
                            else if( value < Profile.balance )
                            {
                                AudioManager.Instance.PlaySound("sfx.ui.pay");
                               
                            }
                            Profile.balance = value;
                            GM.Instance.Event(GameEventType.GAME, "Balance", Profile.balance.ToString());
                }
        }

        public bool VisibleAvatar 
        {
            get 
            {
                return avatarObject != null && avatarObject.activeSelf;
            }
            set
            {
                // A missing player avatar is built lazily first. For a non-player without an
                // avatar, the call changes nothing. The getter reads avatarObject, while this
                // setter goes through avatar.Show and Hide.
                if(avatarObject == null)
                {
                    if(isPlayer)
                    {
                        InitPlayerAvatar();
                    }
                }

                if (avatar != null)
                {
                    if (value)
                    {
                        avatar.Show();
                    }
                    else
                    {
                        avatar.Hide();
                    }
                }
            }
        }
        public DriverAvatar Avatar 
        {
            get
            {
                   // Reading this may create the player's avatar, and with it the player's cargo,
                   // through InitPlayerAvatar. Non-players only get an avatar through AddAvatar.
                   if (avatar == null)
                    {
                        if (isPlayer)
                        {
                            InitPlayerAvatar();
                        }
                    }

            return avatar;
            } 
        }

        public SitPosition SitPositionInCar { get; set; }

        public GameObject AvatarCollider
        {
            get { return avatarCollider; }
        }

        public bool Busy
        {
            // Busy stays true while a job is assigned, whatever the flag holds, so setting it to
            // false does not clear it.
            get { return busy || job != null; }
            set { busy = value; }
        }

        public string DefaultCar
        {
            get { 
                // For the player this returns the current car's name, so car must be set. Other
                // drivers return the car name the constructor read from config.
                if(isPlayer)
                {
                    return car.name;
                }
                return this.configCar;
            }
        }

        public int NumberOfCars
        {
            get
            {
                return (CarList == null) ? 0 : CarList.Count;
            }
        }

        public List<string> CarList
        {
            get { return Profile.Instance.CarList; }
        }

        public bool AutoShifter
        {
            get { return Profile.Instance.autoShifter; }
            set { Profile.Instance.autoShifter = value; }
        }

        public int dnfPosition
        {
            get
            {
                // This packs the checkpoint count above the track position so that sorting by one
                // integer orders drivers by progress. For example, 3 checkpoints at
                // positionOnTrack 0.5 give 3 * 4194304 + 50 = 12582962.
                const int multiplier = 1 << 22;
                int numberOfLaps = checkpointCount;
                return numberOfLaps * multiplier + (int) Mathf.Round(positionOnTrack*100);
            }
        }

        public int StartPosition
        {
            get
            {
                return startPosition;
            }
            set
            {
                // Setting the start position clears the result's position. ResetResult later
                // copies startPosition back into it.
                startPosition = value;
                result.position = 0;
            }
        }

        public float Laptime
        {
            get
            {
                // The elapsed time is measured against laptimeStart, which the race code sets when
                // a lap begins.
                return GM.Instance.Time - laptimeStart;
            }
        }

        public CarLogic car;
        public CarLogic taxi;

        public AIMode AI
        {
            get
            {
                // With a car, the mode is stored on the car. Without one, it is kept in ownAI.
                if (car != null)
                    return car.AiMode;
                else
                    return ownAI;
            }
            set
            {
                if (car != null)
                    car.AiMode = value;
                else
                    ownAI = value;
            }
        }

        public bool IsOvertaking
        {
            get
            {
                // ai is cached by SetActiveCar from the car. Until then these properties read as
                // not overtaking, with no target and zero speed.
                if (ai == null)
                {
                    return false;
                }

                return ai.IsOvertaking;
            }
        }

        public Driver opponentToOvertake
        {
            get
            {
                if (ai == null)
                {
                    return null;
                }

                return ai.opponentToOvertake;
            }
        }

        public float DesiredSpeed
        {
            get
            {
                if (ai == null)
                {
                    return 0;
                }

                return ai.desiredSpeed;
            }
        }

        public float Speed
        {
            get
            {
                if (car == null)
                {
                    return 0;
                }

                return car.speed;
            }
        }
    }
}

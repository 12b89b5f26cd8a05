/*
 * Keeps one driver's record of a race run and converts it to and from a VProp key/value set for
 * storage. While racing, lap times are appended with AddLap and checkpoint times go into the
 * checkpoints list; the derived properties only read those lists. Reset clears the fields of a
 * single run before another run. GetProp writes every field, storing the two time lists as
 * semicolon-joined invariant-culture text and null opponents as empty strings. SetProp reads them
 * back and keeps each current value when its key is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A driver's result of one race run: who drove what where, the lap and checkpoint times, the place and the money.
    /// The player's best results are kept in Profile.bestResults under Key and saved with GetProp.
    /// </summary>
    public class RaceResult
    {
        public string trackID = "";
        public string race = "";
        public Race.Mode mode;
        public string driver = "";
        public string carName = "";
        public string otherDriver;
        public string otherCar;
        public float date;
        public float time;
        public int position;
        public float money;
        public float bet;
        public int numberOfLaps;
        public float topSpeed;
        public bool finished;
        public bool disqualified;
        public bool restarted;
        public List<float> laps = new List<float>();
        public List<float> checkpoints = new List<float>();

        public RaceResult()
        {
        }

        /// <summary>
        /// The two time lists are copied into new lists, so adding laps to the copy leaves the
        /// original unchanged; every other field is a plain assignment.
        /// </summary>
        public RaceResult(RaceResult other)
        {
            trackID = other.trackID;
            race = other.race;
            mode = other.mode;
            driver = other.driver;
            carName = other.carName;
            otherDriver = other.otherDriver;
            otherCar = other.otherCar;
            date = other.date;
            time = other.time;
            position = other.position;
            money = other.money;
            bet = other.bet;
            numberOfLaps = other.numberOfLaps;
            topSpeed = other.topSpeed;
            finished = other.finished;
            disqualified = other.disqualified;
            restarted = other.restarted;
            laps = new List<float>(other.laps);
            checkpoints = new List<float>(other.checkpoints);
        }

        // "<driver>.<trackID>.<race>", the key of the best result of this race.
        public string Key
        {
            // Example: driver "P1", trackID "t1" and race "r2" give "P1.t1.r2". Empty parts still
            // produce their dots, for example "P1..r2".
            get { return string.Format("{0}.{1}.{2}", driver, trackID, race); }
        }

        public float LastLaptime
        {
            // Laps are appended in the order they are driven, so the last entry is the latest lap.
            // An empty list gives 0 instead of throwing.
            get { return laps.Count > 0 ? laps[laps.Count - 1] : 0f; }
        }

        public float LastCPTime
        {
            get { return checkpoints.Count > 0 ? checkpoints[checkpoints.Count - 1] : 0f; }
        }

        // Index of the fastest lap, -1 before the first lap.
        public int BestLap
        {
            get
            {
                int best = -1;
                for (int i = 0; i < laps.Count; i++)
                {
                    // The first lap always becomes the best, and a later lap replaces it only when
                    // strictly faster, so on a tie the earlier index stays. Example: laps [62.1,
                    // 60.4, 60.4] give 1.
                    if (best == -1 || laps[i] < laps[best])
                    {
                        best = i;
                    }
                }
                return best;
            }
        }

        // Time of the fastest lap, 0 before the first lap.
        public float BestLaptime
        {
            get
            {
                int best = BestLap;
                return best >= 0 ? laps[best] : 0f;
            }
        }

        public void AddLap(float laptime)
        {
            laps.Add(laptime);
        }

        // Starts a run of the named race: the run's times, place and money are cleared; who, where and the bet stay,
        // and the opponent stays too when the same race is run again.
        public void Reset(string raceName, Race.Mode raceMode)
        {
            // The old race name is compared before it is overwritten. Only a change of race
            // forgets the opponent, so a rerun of the same race keeps it.
            if (raceName != race)
            {
                otherDriver = null;
                otherCar = null;
            }
            race = raceName;
            mode = raceMode;
            time = 0f;
            position = 0;
            money = 0f;
            topSpeed = 0f;
            finished = false;
            disqualified = false;
            restarted = false;
            // Clear empties the existing list objects instead of replacing them.
            laps.Clear();
            checkpoints.Clear();
        }

        public VProp GetProp()
        {
            VProp prop = new VProp();
            prop.SetString("trackID", trackID);
            prop.SetString("race", race);
            // The mode is stored by its enum name, which SetProp parses back with Enum.TryParse.
            prop.SetString("mode", mode.ToString());
            prop.SetString("driver", driver);
            prop.SetString("carName", carName);
            // A null opponent is stored as "", and SetProp turns "" back into null through
            // NullIfEmpty.
            prop.SetString("otherDriver", otherDriver ?? "");
            prop.SetString("otherCar", otherCar ?? "");
            prop.SetFloat("date", date);
            prop.SetFloat("time", time);
            prop.SetInt("position", position);
            prop.SetFloat("money", money);
            prop.SetFloat("bet", bet);
            prop.SetInt("numberOfLaps", numberOfLaps);
            prop.SetFloat("topSpeed", topSpeed);
            prop.SetBool("finished", finished);
            prop.SetBool("disqualified", disqualified);
            prop.SetBool("restarted", restarted);
            prop.SetString("laps", JoinTimes(laps));
            prop.SetString("checkpoints", JoinTimes(checkpoints));
            return prop;
        }

        public void SetProp(VProp prop)
        {
            trackID = prop.GetString("trackID", trackID);
            race = prop.GetString("race", race);
            Race.Mode newMode;
            // If the key is missing, the default "" fails to parse. A missing or unknown name
            // therefore leaves the current mode.
            if (Enum.TryParse(prop.GetString("mode", ""), out newMode))
            {
                mode = newMode;
            }
            driver = prop.GetString("driver", driver);
            carName = prop.GetString("carName", carName);
            // The current opponent, with null mapped to "", serves as the default, so a missing
            // key keeps it.
            otherDriver = NullIfEmpty(prop.GetString("otherDriver", otherDriver ?? ""));
            otherCar = NullIfEmpty(prop.GetString("otherCar", otherCar ?? ""));
            date = prop.GetFloat("date", date);
            time = prop.GetFloat("time", time);
            position = prop.GetInt("position", position);
            money = prop.GetFloat("money", money);
            bet = prop.GetFloat("bet", bet);
            numberOfLaps = prop.GetInt("numberOfLaps", numberOfLaps);
            topSpeed = prop.GetFloat("topSpeed", topSpeed);
            finished = prop.GetBool("finished", finished);
            disqualified = prop.GetBool("disqualified", disqualified);
            restarted = prop.GetBool("restarted", restarted);
            // Unlike the other fields, the lists are always replaced. A missing key gives an empty
            // list, not the current times.
            laps = SplitTimes(prop.GetString("laps", ""));
            checkpoints = SplitTimes(prop.GetString("checkpoints", ""));
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string JoinTimes(List<float> times)
        {
            // "R" keeps enough digits to parse back to the same float, and the invariant culture
            // always writes '.' as the decimal point, so the ';' separator never clashes with it.
            // Example: [61.5, 60.25] becomes "61.5;60.25".
            return string.Join(";", times.Select(t => t.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static List<float> SplitTimes(string data)
        {
            List<float> times = new List<float>();
            // RemoveEmptyEntries turns "" or ";;" into an empty list. A part that fails to parse
            // is dropped, so the result can be shorter than the stored list.
            foreach (string part in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                float value;
                if (float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    times.Add(value);
                }
            }
            return times;
        }
    }
}

/*
 * Fills one main-menu event card from localization entries keyed under "events.<eventID>", and
 * checks a driver's car against an event's limitation list. Assigning eventID runs UpdateCard at
 * once, so the practice, mission, contest, dlc and blocked flags must be set before it. UpdateCard
 * picks background sprites, reads the title, mode, badge, laps, bet and reward entries, and works
 * out the locked state from RaceManager's available race results, DLC purchase and the blocked
 * flag. It then shows either the data sheet (cup, best lap, limitation slots) or the locked group
 * with an explanatory text. The static IsValidRace parses the same "kind:value,kind:value"
 * limitation format that SetLimitationInfos displays.
 */
namespace JALVIVIK.DirtyRace {
    using JALVIVIK.Vehicle;
    using System;
    using System.Globalization;
    using System.Text;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Container for event information in the main menu.
    /// </summary>
    public class EventCard : MonoBehaviour {
        /// <summary>
        /// Event ID that gets a fixed title and the mission background. UpdateCard returns early
        /// for it, and order returns -1 for it.
        /// </summary>
        public const string multiplayerEventID = "multiplayer";
        /// <summary>
        /// Event ID of the DLC teaser card. UpdateCard always leaves this card locked and shows a
        /// store text naming the dlc key.
        /// </summary>
        public const string dlcEventID = "dlc_event";

        /// <summary>
        /// Backing field for eventID. Writes go through the property so the card is redrawn.
        /// </summary>
        private string m_eventID;
        public bool practice = false;
        public bool mission = false;
        public bool contest = false;
        /// <summary>
        /// DLC key. When it is non-empty and purchased, a normal event is unlocked whatever the
        /// race results say. It also builds the "common.&lt;dlc&gt;.name" key in the DLC card's
        /// locked text.
        /// </summary>
        public string dlc;
        /// <summary>
        /// Forces the card locked after every other unlock rule has run, and selects the blocked
        /// text.
        /// </summary>
        public bool blocked;

        public Button backgroundButton;
        public RectTransform dataSheet;
        public RectTransform lockedGroup;
        public Text lockedText;
        public Text missionTitle;
        public Text title;
        public Text bestResults;
        public Image timetrialIcon;
        public Image raceIcon;
        public Image challengeIcon;
        public Image practiceIcon;
        public RectTransform lineLaps;
        public RectTransform lineBet;
        public RectTransform lineOnlineContest;
        public LocalizedText rewardsLabel;
        public Text laps;
        public Text bet, rewards;
        public Image cup;
        public Text bestResultLabel;
        public Image reverseIcon;
        public Image raceBadge;
        /// <summary>
        /// Parallel to limitationTexts: slot i of both arrays shows limitation entry i, so
        /// limitationTexts must be at least as long as this array.
        /// </summary>
        public Image[] limitationIcons;
        public Text[] limitationTexts;

        public Sprite defaultBackground;
        public Sprite defaultBackgroundOver;
        public Sprite missionBackground;
        public Sprite missionBackgroundOver;
        public Sprite contestBackground;
        public Sprite contestBackgroundOver;

        public Sprite nolimitIcon;
        public Sprite carIcon;
        public Sprite tireIcon;
        public Sprite powerIcon;
        public Sprite weightIcon;
        public Sprite skillIcon;
        public Sprite chassisIcon;
        public Sprite nightIcon;
        public Sprite dayIcon;

        // Regional track badge icons
        public Sprite waleaIcon;
        public Sprite wanjaIcon;
        public Sprite buthanbangIcon;
        public Sprite jinguIcon;
        public Sprite maguraIcon;
        public Sprite pananiaIcon;
        public Sprite narnooIcon;

        // Race type badge icons
        public Sprite dragBadge;
        public Sprite amateurBadge;
        public Sprite proBadge;
        public Sprite revheadBadge;
        public Sprite projectBadge;
        public Sprite nightBadge;

        // The track lock overlay icons
        public Image unlockTrackBackground;
        public Image unlockTrackImalona;
        public Image unlockTrackGutta;
        public Image unlockTrackYanaginForest;
        public Image unlockTrackMountYanagin;
        public Image unlockTrackDoogaMine;
        public Image unlockTrackBoodjaLake400;
        public Image unlockTrackBoodjaLake800;
        public Image unlockTrackBoodjaLake1600;
        public Image unlockTrackBulletRun;

        public Sprite goldCup;
        public Sprite silverCup;
        public Sprite bronzeCup;

        /// <summary>
        /// Finishing position copied from the matching RaceResult. Values 1 to 3 select a cup, and
        /// 0 hides it.
        /// </summary>
        private int m_position;
        /// <summary>
        /// Best lap time in seconds, read only for contests and shown with hundredths.
        /// </summary>
        private float bestLap;

        /// <summary>
        /// UpdateCard only ever clears this, when the event's usebets entry is "0".
        /// </summary>
        public bool usebets = true;
        public string prize = "";

        public string eventID {
            get {
                return this.m_eventID;
            }

            // Stores the ID, then redraws immediately, so every flag the redraw reads must already
            // be in place.
            set {
                this.m_eventID = value;
                this.UpdateCard();
            }
        }

        /// <summary>
        /// Part of the eventID after the first underscore, being RaceName for normal races,
        /// and MissionName for missions.
        /// </summary>
        public string race {
            get {
                // The text after the first underscore is compared against RaceResult.race. For
                // example, "a_b_c" gives "b_c", and an ID with no underscore gives "".
                int underscorePosition = this.eventID.IndexOf('_');
                if (underscorePosition == -1) {
                    return "";
                }
                else {
                    return this.eventID.Substring(underscorePosition + 1);
                }
            }
        }

        public int order {
            get {
                // Sort key for EventCardComparer. Special, mission and contest cards return -1, so
                // they sort ahead of any event with a larger order.
                if (this.eventID == multiplayerEventID || this.eventID == dlcEventID || this.mission || this.contest) {
                    return -1;
                }

                // int.Parse throws if the localized order text is not an integer.
                return int.Parse(string.Format("events.{0}.order", this.eventID).i18n());
            }
        }

        /// <summary>
        /// Raw comma-separated limitation text last loaded by SetLimitationInfos, or "" when the
        /// event defines none. This is the form IsValidRace accepts.
        /// </summary>
        public string limitations;

        /// <summary>
        /// Cards start locked until UpdateCard finds a reason to unlock them.
        /// </summary>
        private bool m_locked = true;

        public bool locked {
            get {
                return this.m_locked;
            }

            set {
                this.m_locked = value;
            }
        }

        public int position {
            get {
                return this.m_position;
            }
        }

        /// <summary>
        /// Reused for the contest best-lap text so each update does not allocate a new builder.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder(16);

        private void Awake() {
        }

        /// <summary>
        /// Redraws every widget from the current eventID and flags. The steps run in a fixed order:
        /// backgrounds, localized header, unlock decision, overrides, and finally either the data
        /// sheet or the locked text.
        /// </summary>
        public void UpdateCard() {
            // The multiplayer card skips every lookup, the lock logic and the data sheet, and
            // keeps whatever locked state it already had.
            if (this.eventID == multiplayerEventID) {
                this.title.text = multiplayerEventID;
                this.gameObject.name = this.title.text;
                this.backgroundButton.image.sprite = this.missionBackground;
                SpriteState spriteState = new SpriteState();
                spriteState.highlightedSprite = this.missionBackgroundOver;
                spriteState.pressedSprite = this.missionBackgroundOver;
                this.backgroundButton.spriteState = spriteState;
                this.cup.enabled = false;
                this.reverseIcon.enabled = false;
                return;
            } else if (this.eventID == dlcEventID) {
                this.title.text = "";
                this.cup.enabled = false;
                this.reverseIcon.enabled = false;
            }

            // The mission and contest checks are independent. If both flags are set, the contest
            // sprites win because they are applied second.
            if (this.mission) {
                this.backgroundButton.image.sprite = this.missionBackground;
                SpriteState spriteState = new SpriteState();
                spriteState.highlightedSprite = this.missionBackgroundOver;
                spriteState.pressedSprite = this.missionBackgroundOver;
                spriteState.selectedSprite = this.missionBackgroundOver;
                this.backgroundButton.spriteState = spriteState;
            }
            if (this.contest) {
                this.backgroundButton.image.sprite = this.contestBackground;
                SpriteState spriteState = new SpriteState();
                spriteState.highlightedSprite = this.contestBackgroundOver;
                spriteState.pressedSprite = this.contestBackgroundOver;
                spriteState.selectedSprite = this.contestBackgroundOver;
                this.backgroundButton.spriteState = spriteState;
                this.cup.enabled = false;
                this.bestResultLabel.enabled = true;
                this.rewardsLabel.suffix = "";
                this.rewardsLabel.Key = "common.racelobby.info";
                lineOnlineContest.gameObject.SetActive(true);
                lineBet.gameObject.SetActive(false);
                // With the bet line hidden, the laps line moves into its slot.
                lineLaps.anchoredPosition = lineBet.anchoredPosition;
            }

            // These stay null for the DLC card. That card is always locked and takes the dlc-text
            // branch, so they are never read for it.
            string mode = null;
            string badge = null;
            string prefix = null;

            if (this.eventID != dlcEventID) {
                prefix = string.Format("events.{0}", this.eventID);
                if (!this.mission && !this.contest) {
                    bool hasOrder = I18n.Instance.ContainsKey(prefix + ".order");
                }
                if (this.practice && !this.mission) {
                    this.title.text = (prefix + ".practice_title").i18n();
                    this.gameObject.name = string.Format("{0}Practice", this.eventID);
                }
                else {
                    this.title.text = (prefix + ".title").i18n();
                    this.gameObject.name = this.eventID;
                }
                mode = (prefix + ".mode").i18n();
                // "TIME" shows the time-trial icon, "RACE" or "SPEED" the race icon, and
                // "CHALLENGE" the challenge icon. A practice card hides all three and shows only
                // the practice icon.
                this.timetrialIcon.enabled = mode == "TIME" && !this.practice;
                this.raceIcon.enabled = (mode == "RACE" || mode == "SPEED") && !this.practice ;
                this.challengeIcon.enabled = mode == "CHALLENGE" && !this.practice;
                this.practiceIcon.enabled = this.practice;
                this.SetReverseIcon(prefix + ".reverse");
                // The returned badge name is kept for the reward formula, where drag races are
                // excluded from the race multiplier.
                badge = this.SetBadgeIcon(prefix + ".badge");
            }

            // Unlock precedence: practice and mission cards are always open. Contests are open and
            // take position and best lap from a matching result. A purchased DLC event is open and
            // takes its position. Any other event opens only if GetAvailableRaces(true) lists a
            // result for this race.
            if (this.practice || this.mission) {
                this.locked = false;
            }
            else if (this.contest) {
                this.locked = false;
                foreach (RaceResult result in RaceManager.Instance.GetAvailableRaces(true)) {
                    if (result.race == this.race) {
                        this.locked = false;
                        this.m_position = result.position;
                        this.bestLap = result.BestLaptime;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(this.dlc) && DLCManager.Instance.IsPurchased(this.dlc)) {
                this.locked = false;
                foreach (RaceResult result in RaceManager.Instance.GetAvailableRaces(true)) {
                    if (result.race == this.race) {
                        this.m_position = result.position;
                    }
                }
            }
            else {
                foreach (RaceResult result in RaceManager.Instance.GetAvailableRaces(true)) {
                    if (result.race == this.race) {
                        this.locked = false;
                        this.m_position = result.position;
                    }
                }
            }

            // These overrides run after every unlock rule, so a blocked card or the DLC card stays
            // locked even with a matching result.
            if (this.blocked) {
                this.locked = true;
            }

            if (this.eventID == dlcEventID) {
                this.locked = true;
            }

            this.dataSheet.gameObject.SetActive(!this.locked);
            this.lockedGroup.gameObject.SetActive(this.locked);

            if (!this.locked) {
                // Automatic navigation lets gamepad focus land on an open card. Locked cards get
                // Mode.None below, so navigation skips them.
                Navigation unlockedNavigation = new Navigation();
                unlockedNavigation.mode = Navigation.Mode.Automatic;
                this.backgroundButton.navigation = unlockedNavigation;

                if (!this.practice) {
                    // Shows overlay icons for the tracks named in the ".unlock" entry that
                    // RaceManager still reports as locked.
                    this.SetTrackBadge(prefix + ".unlock");
                    this.laps.text = (prefix + ".laps").i18n();

                    // Special cases for missions and contests
                    bool useBets = true;
                    // Bets stay on when the key is absent. Any value other than "0" also keeps
                    // them.
                    if (I18n.Instance.ContainsKey(prefix + ".usebets")) {
                        useBets = (prefix + ".usebets").i18n() != "0";
                    }
                    if (!useBets) {
                        this.usebets = false;

                        if (this.contest) {
                            this.rewards.text = "common.about.website".i18n();
                        }
                        else {
                            this.rewards.text = "race.lobby.reward_mission".i18n();
                        }
                        this.bet.text = "--";
                    }
                    else {
                        // The default format shows the minimum then the maximum. An event's ".bet"
                        // entry can replace it with its own {0}/{1} pattern.
                        string betFormat = "{0} - {1}";
                        if (I18n.Instance.ContainsKey(prefix + ".bet")) {
                            betFormat = (prefix + ".bet").i18n();
                        }
                        // The invariant culture makes "." the decimal separator whatever the
                        // player's locale is. A missing or non-numeric entry makes float.Parse
                        // throw.
                        float maxBet = float.Parse((prefix + ".bet_high").i18n(), CultureInfo.InvariantCulture);
                        float minBet = float.Parse((prefix + ".bet_low").i18n(), CultureInfo.InvariantCulture);
                        this.bet.text = string.Format(betFormat, I18n.Currency(minBet), I18n.Currency(maxBet));
                        string rewardFormat = "{0} - {1}";
                        if (I18n.Instance.ContainsKey(prefix + ".rewards")) {
                            rewardFormat = (prefix + ".rewards").i18n();
                        }
                        
                        // Rewards default to twice the bet. RACE mode that is not a drag uses 4 ×
                        // 0.625 = 2.5 × the bet. For example, bets of 100 to 400 give 200 to 800
                        // by default, or 250 to 1000 for such races.
                        float rewardsLow = minBet * 2f;
                        float rewardsHigh = maxBet * 2f;
                        if (mode == "RACE" && badge != "drag") {
                            rewardsLow = minBet * 4 * 0.625f;
                            rewardsHigh = maxBet * 4 * 0.625f;
                        }
                        this.rewards.text = string.Format(rewardFormat, I18n.Currency(rewardsLow), I18n.Currency(rewardsHigh));
                    }

                    // The best lap is printed as AppendTime's text, then ".", then two-digit
                    // hundredths. For example, 83.476 s gives frac 0.476 × 100 = 47.6, floored to
                    // 47.
                    if (this.contest && this.bestLap != 0) {
                        this.stringBuilder.Clear();
                        this.stringBuilder.AppendTime(this.bestLap, false);
                        this.stringBuilder.Append(".");
                        float digits = Mathf.Floor((this.bestLap - Mathf.Floor(this.bestLap)) * 100);
                        this.stringBuilder.Concat((int)digits, 2);
                        this.bestResultLabel.text = this.stringBuilder.ToString();
                    }

                    // The cup is hidden for contests and when no position is recorded (0).
                    // Positions 1, 2 and 3 select gold, silver and bronze, and any higher position
                    // hides it.
                    if (this.m_position == 0 || this.contest) {
                        this.cup.enabled = false;
                    }
                    else {
                        this.cup.enabled = true;

                        if (this.m_position == 1) {
                            this.cup.sprite = this.goldCup;
                        }
                        else if (m_position == 2) {
                            this.cup.sprite = this.silverCup;
                        }
                        else if (this.m_position == 3) {
                            this.cup.sprite = this.bronzeCup;
                        }
                        else {
                            this.cup.sprite = null;
                            this.cup.enabled = false;
                        }
                    }
                }
                else {
                    // Practice cards show dashes for laps, rewards and bet, and hide results.
                    this.laps.text = "-";
                    this.rewards.text = "-";
                    this.bet.text = "-";
                    this.bestResults.enabled = false;
                    this.cup.sprite = null;
                    this.cup.enabled = false;
                }

                // Limitations are refreshed for every open card, practice included.
                this.SetLimitationInfos();
            }
            else {
                Navigation lockedNavigation = new Navigation();
                lockedNavigation.mode = Navigation.Mode.None;
                this.backgroundButton.navigation = lockedNavigation;

                // Locked text priority: blocked first, then the DLC card, then the event's
                // requirement.
                if (this.blocked) {
                    this.lockedText.text = "race.lobby.blocked".i18n();
                }
                else if (this.eventID == dlcEventID) {
                    this.lockedText.text = "common.store.dlcrequired".i18n().Replace("[dlcname]", ("common." + dlc + ".name").i18n());
                }
                else {
                    // The requirement value is another event's ID. Its part before the first
                    // underscore forms "race.<track>.name", and that event's position and title
                    // entries fill unlock_text's {0} and {2}. Without the key, lockedText keeps
                    // whatever it showed before.
                    string requirement = prefix + ".requirement";
                    if (I18n.Instance.ContainsKey(requirement)) {
                        string trackName = requirement.i18n();
                        string regionName = ("race." + GetTrackName(trackName) + ".name").i18n();
                        string position = "events." + trackName + ".position";
                        string nextRegion = "events." + trackName + ".title";
                        this.lockedText.text = string.Format("race.lobby.unlock_text".i18n(), position.i18n(), regionName, nextRegion.i18n());
                    }
                }
            }
        }

        /// <summary>
        /// Resets scale to one and places the card in local space (z becomes 0). Does nothing when
        /// there is no RectTransform.
        /// </summary>
        public void SetPosition(float x, float y) {
            RectTransform rt = base.GetComponent<RectTransform>();
            if (rt == null) {
                return;
            }

            rt.localScale = Vector3.one;
            rt.localPosition = new Vector2(x, y);
        }

        private void SetReverseIcon(string id) {
            // The reverse icon shows only when the entry exists and its value is exactly "1".
            if (I18n.Instance.ContainsKey(id) && id.i18n() == "1") {
                this.reverseIcon.enabled = true;
            }
            else {
                this.reverseIcon.enabled = false;
            }
        }

        /// <summary>
        /// Returns the badge name for the reward formula. Missions always get the project badge
        /// without reading the key. An absent key hides the badge and returns null. An unknown
        /// value enables the badge but leaves its previous sprite.
        /// </summary>
        private string SetBadgeIcon(string id) {
            if (this.mission) {
                this.raceBadge.sprite = this.projectBadge;
                this.raceBadge.enabled = true;
                return "project";
            }
            else if (I18n.Instance.ContainsKey(id)) {
                string badge = id.i18n();
                switch (badge) {
                    case "walea":
                        this.raceBadge.sprite = this.waleaIcon;
                        break;
                    case "wanja":
                        this.raceBadge.sprite = this.wanjaIcon;
                        break;
                    case "buthanbang":
                        this.raceBadge.sprite = this.buthanbangIcon;
                        break;
                    case "magura":
                        this.raceBadge.sprite = this.maguraIcon;
                        break;
                    case "jingu":
                        this.raceBadge.sprite = this.jinguIcon;
                        break;
                    case "panania":
                        this.raceBadge.sprite = this.pananiaIcon;
                        break;
                    case "narnoo":
                        this.raceBadge.sprite = this.narnooIcon;
                        break;
                    case "drag":
                        this.raceBadge.sprite = this.dragBadge;
                        break;
                    case "amateur":
                        this.raceBadge.sprite = this.amateurBadge;
                        break;
                    case "pro":
                        this.raceBadge.sprite = this.proBadge;
                        break;
                    case "revhead":
                        this.raceBadge.sprite = this.revheadBadge;
                        break;
                    case "night":
                        this.raceBadge.sprite = this.nightBadge;
                        break;
                }
                this.raceBadge.enabled = true;
                return badge;
            }
            else {
                this.raceBadge.enabled = false;
                return null;
            }
        }

        private void SetLimitationInfos() {
            string limitations = string.Format("events.{0}.limitations", this.eventID);

            // If any limitations icon are enabled before the current event is set, we disable them
            for (int i = 0; i < this.limitationIcons.Length; ++i) {
                this.limitationIcons[i].enabled = false;
                this.limitationTexts[i].enabled = false;
            }

            // If there are no limitations defined in the localization pack, the event is shown without limitation
            if (I18n.Instance.ContainsKey(limitations)) {
                this.limitations = limitations.i18n();
                string[] parsedLimitation = this.limitations.Split(',');
                // Entry i fills slot i, so an event may list at most limitationIcons.Length
                // entries. Each kind other than nolimit needs a ":value" part.
                for (int i = 0; i < parsedLimitation.Length; ++i) {
                    // The limitation set will a bit have to resemble: nolimit:nolimit,maxpower:max_power,maxvalue:max_value,tire:tire_type,car:car_brand,skill:skill
                    this.SetLimitation(i, parsedLimitation[i]);
                }
            }
            else {
                // With no limitations entry, the stored text is "" and slot 0 shows the no-limit
                // entry.
                this.limitations = "";
                this.SetLimitation(0, "nolimit:nolimit");
            }
        }

        private void SetTrackBadge(string id) {
            if (I18n.Instance.ContainsKey(id)) {
                // Each comma-separated value is an event ID whose track is the part before its
                // first underscore. Tracks RaceManager no longer reports as locked are skipped.
                string[] parsedBadges = id.i18n().Split(',');

                for (int i = 0; i < parsedBadges.Length; ++i) {
                    string track = GetTrackName(parsedBadges[i]);

                    if (!RaceManager.Instance.IsLocked(track)) {
                        continue;
                    }

                    // Any still-locked track turns the background on, except "Redland", which
                    // turns it off. AirStrip and BulletRun share one overlay.
                    this.unlockTrackBackground.enabled = true;
                    switch (track) {
                        case "Redland":
                            this.unlockTrackBackground.enabled = false;
                            break;
                        case "Imalona":
                            this.unlockTrackImalona.enabled = true;
                            break;
                        case "Gutta":
                            this.unlockTrackGutta.enabled = true;
                            break;
                        case "Yanagin":
                            this.unlockTrackYanaginForest.enabled = true;
                            break;
                        case "MountYanagin":
                            this.unlockTrackMountYanagin.enabled = true;
                            break;
                        case "DoogaMine":
                            this.unlockTrackDoogaMine.enabled = true;
                            break;
                        case "BoodjaLake400":
                            this.unlockTrackBoodjaLake400.enabled = true;
                            break;
                        case "BoodjaLake800":
                            this.unlockTrackBoodjaLake800.enabled = true;
                            break;
                        case "BoodjaLake1600":
                            this.unlockTrackBoodjaLake1600.enabled = true;
                            break;
                        case "AirStrip":
                        case "BulletRun":
                            this.unlockTrackBulletRun.enabled = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows one "kind:value" entry in slot index. For example, "maxpower:200" fills the
        /// "race.limits.maxpower" text with "200" and uses the power icon. An unrecognized kind
        /// enables the slot with an empty text.
        /// </summary>
        private void SetLimitation(int index, string limitation) {
            string[] parts = limitation.Split(':');

            if (parts.Length == 0) {
                return;
            }

            string text = "";

            this.limitationIcons[index].enabled = true;
                
            switch (parts[0]) {
                case "nolimit":
                    // For missions, "nolimit" is presented as the project-car requirement with the
                    // car icon.
                    if (this.mission) {
                        text = "race.limits.projectcar".i18n();
                        this.limitationIcons[index].sprite = this.carIcon;
                    }
                    else {
                        text = string.Format("race.limits.{0}", parts[0]).i18n();
                        this.limitationIcons[index].sprite = this.nolimitIcon;
                    }
                    break;
                case "maxpower":
                    text = string.Format("race.limits.{0}", parts[0]).i18n<string>(parts[1]);
                    this.limitationIcons[index].sprite = this.powerIcon;
                    break;
                case "minweight":
                    text = string.Format("race.limits.{0}", parts[0]).i18n<string>(parts[1]);
                    this.limitationIcons[index].sprite = this.weightIcon;
                    break;
                case "tire":
                    // Tire entries are keyed by the value, not the kind, e.g. "race.limits.<tire
                    // type>".
                    text = string.Format("race.limits.{0}", parts[1]).i18n();
                    this.limitationIcons[index].sprite = this.tireIcon;
                    break;
                case "car":
                    // "projectcar" is localized; any other brand value is shown as written.
                    if (parts[1] == "projectcar") {
                        text = "race.limits.projectcar".i18n();
                    }
                    else {
                        text = parts[1];
                    }
                    this.limitationIcons[index].sprite = this.carIcon;
                    break;
                case "skill":
                    // The skill value is lowercased with the invariant culture to build its
                    // "common.playerinfo.<skill>" key.
                    text = string.Format("common.playerinfo.{0}", parts[1].ToLower(CultureInfo.InvariantCulture)).i18n();
                    this.limitationIcons[index].sprite = this.skillIcon;
                    break;
                case "chassis":
                    text = string.Format("vcomp.bodyvariant.{0}", parts[1]).i18n();
                    this.limitationIcons[index].sprite = this.chassisIcon;
                    break;
                case "timeofday":
                    switch (parts[1]) {
                        case "night":
                            text = "race.limits.night".i18n();
                            this.limitationIcons[index].sprite = this.nightIcon;
                            break;
                        case "day":
                            text = "race.limits.day".i18n();
                            this.limitationIcons[index].sprite = this.dayIcon;
                            break;
                    }
                    break;
                case "maxvalue":
                    // Parsed with the current culture, unlike the bet entries, then formatted as
                    // currency.
                    float maxWorth = float.Parse(parts[1]);
                    text = string.Format("race.limits.{0}", parts[0]).i18n<string>(I18n.Currency((float)maxWorth));
                    this.limitationIcons[index].sprite = this.carIcon;
                    break;
            }

            this.limitationTexts[index].enabled = true;
            this.limitationTexts[index].text = text;
        }

        /// <summary>
        /// Returns the text before the first underscore. For example, "abc_def" gives "abc". Null,
        /// empty, or no underscore gives null.
        /// </summary>
        public static string GetTrackName(string eventName) {
            if (!string.IsNullOrEmpty(eventName)) {
                int separator = eventName.IndexOf('_');
                if (separator != -1) {
                    return eventName.Substring(0, separator);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns "" when the car meets every entry. Otherwise each failed entry appends a "\n-
        /// label: value" line. A "nolimit" entry returns at once with whatever was collected before
        /// it, so later entries are ignored.
        /// </summary>
        public static string IsValidRace(Driver driver, string limitations, bool mission) {
            string output = "";

            // empty string means valid race
            if (limitations.Length == 0) {
                return output;
            }

            string[] parsedLimitation = limitations.Split(',');
            for (int i = 0; i < parsedLimitation.Length; ++i) {
                string[] parts = parsedLimitation[i].Split(':');
                if (parts.Length == 0) {
                    continue;
                }

                switch (parts[0]) {
                    case "nolimit":
                        return output;
                    case "maxpower":
                        // Power is rounded before the strict comparison. With a limit of 200,
                        // 200.4 rounds to 200 and passes, while 200.6 rounds to 201 and fails.
                        if (Mathf.Round(driver.car.Power) > int.Parse(parts[1])) {
                            string limit = "race.limits.power".i18n();
                            string power = string.Format("race.limits.{0}", parts[0]).i18n<string>(parts[1]);
                            output += string.Format("\n- {0}: {1}", limit, power);
                        }
                        break;
                    case "minweight":
                        if (Mathf.Round(driver.car.Mass) < int.Parse(parts[1])) {
                            string weight = string.Format("race.limits.{0}", parts[0]).i18n<string>(parts[1]);
                            output += string.Format("\n- {0}: {1}", "race.limits.weight".i18n(), weight);
                        }
                        break;
                    case "tire":
                        // All four wheel mounts must carry the required type. A mount with no tire
                        // does not count as a mismatch.
                        string[] wheels = { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
                        bool valid = true;
                        foreach (string wheel in wheels) {
                            Tire tire = (Tire)driver.car.Get("Tire", wheel);
                            if (tire != null) {
                                if (tire.Type.ToString() != parts[1]) {
                                    valid = false;
                                }
                            }
                        }

                        if (!valid) {
                            output += string.Format("\n- {0}: {1}", "race.limits.tire".i18n(), string.Format("race.limits.{0}", parts[1]).i18n());
                        }
                        break;
                    case "car":
                        // Car brand restrictions are not enforced for missions.
                        if (driver.car.carBrand.ToString() != parts[1] && !mission) {
                            output += string.Format("\n- {0}: {1}", "race.limits.car".i18n(), parts[1]);
                        }
                        break;
                    case "timeofday":
                        // Only "night" is checked. It fails while the clock is strictly between 3
                        // and 21, so exactly 21 or 3 passes. Other timeofday values never fail
                        // here.
                        if (parts[1] == "night" && GM.Instance.Clock < 21 && GM.Instance.Clock > 3) {
                            output += string.Format("\n- {0}: {1}", "race.limits.start_time_interval".i18n(), "race.limits.night".i18n());
                        }
                        break;
                    case "skill":
                        // Uppercased to match the enum names. An empty or unparsable value leaves
                        // the requirement at NONE.
                        string skill = parts[1].ToUpper();
                        Driver.Skills skillLevel = Driver.Skills.NONE;
                        try {
                            if (!string.IsNullOrEmpty(skill)) {
                                skillLevel = (Driver.Skills)Enum.Parse(typeof(Driver.Skills), skill);
                            }
                        }
                        catch (Exception) { }

                        if (driver.Skill < skillLevel) {
                            output += string.Format("\n- {0} {1}", "common.playerinfo.skill".i18n(), string.Format("common.playerinfo.{0}", skill.ToLower(CultureInfo.InvariantCulture)).i18n());
                        }
                        break;
                    case "chassis":
                        // Enum.Parse throws if the value is not a BodyVariant name.
                        if (driver.car.body.bodyVariant != (BodyVariant)Enum.Parse(typeof(BodyVariant), parts[1])) {
                            output += string.Format("\n- {0}: {1}", "race.limits.chassis".i18n(), parts[1]);
                        }
                        break;
                    case "maxvalue":
                        // SellPrice is rounded before the comparison. The message shows "$" with
                        // the raw number instead of the currency formatting used on the card.
                        float maxWorth = float.Parse(parts[1]);
                        if (Mathf.Round(driver.car.SellPrice) > maxWorth) {
                            string car = "race.limits.value".i18n();
                            string value = string.Format("${0}", maxWorth);
                            string worth = string.Format("race.limits.{0}", parts[0]).i18n<string>(value);
                            output += string.Format("\n- {0}: {1}", car, worth);
                        }
                        break;
                }
            }

            return output;
        }
    }
}

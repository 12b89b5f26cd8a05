/*
 * Shows a player profile card: name, skill, gender, difficulty, cars, money, rewards and points.
 * With loginMode and NameInputMode both on, it switches to an editing layout: a name field and
 * gender and difficulty selectors replace the read-only texts, and the car and money previews
 * follow the selectors. OnEnable hooks name validation and UI events, draws the card, and either
 * registers its own focus layer (garage or home mode) or joins the active one. On Steam Deck,
 * Update opens the floating keyboard over the focused name field.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

namespace JALVIVIK.DirtyRace
{
	public class CardPlayer : MonoBehaviour, IFocusHandler
	{
        public InputField nameInput;
        public Text nameValue;
        public bool NameEditing {
            get {
                if (nameInput.isActiveAndEnabled && nameInput.isFocused) return true;
                return false;
            }
        }

		public Text skillValue;
		public Text genderValue;

        private bool nameInputMode;

        public bool NameInputMode {
            get {
                return nameInputMode;
            }
            set {
                nameInputMode = value;
                // Turning input mode on clears the name field before redrawing; turning it off
                // keeps the field's text.
                if (value && nameInput != null) nameInput.text = "";
                UpdateCard();
            }
        }

		public Text carsValue;
		public Text moneyValue;
		public Text rewardsValue;
		public Text mechanicValue;
		public Text racerValue;
		public Text dealerValue;
	    public Text difficultyValue;
	    public Image playerImage;

        public SelectorButton genderButton;
        public SelectorButton difficultyButton;

		public Image signature;

		public bool loginMode;

		[Header("Avatar sprites")]
		public Sprite malePicture;
		public Sprite femalePicture;
		public Sprite maleSignature;
		public Sprite femaleSignature;

		private bool standaloneLayer;

        private bool needsSoftwareKeyboard;

        private CanvasGroup canvasGroup;
        private GameObject panel;

		void OnEnable () 
		{
			GM.OnUIEvent += this.ProcessUIEvent;
			canvasGroup = transform.GetComponent<CanvasGroup>();

			// Selector ranges are 0..1 for gender and 0..2 for difficulty, seeded from the saved
			// profile values through enum casts.
			genderButton.Max = 1;
			genderButton.Value = (int)Profile.gender;
			difficultyButton.Max = 2;
			difficultyButton.Value = (int)Profile.Instance.GameMode;

            if (nameInput != null)
                nameInput.onValidateInput += delegate(string input, int charIndex, char addedChar)
                {
                    return ValidateName(addedChar);
                };

            // The parent's Image serves as the background that UpdateCard hides in loginMode.
            panel = transform.parent.gameObject;
			UpdateCard();
			// In garage or home mode, the card becomes its own focus layer with a Cancel hint at
			// the bottom right. Elsewhere, its CanvasGroup joins the active layer. OnDisable
			// unregisters only in the standalone case.
			standaloneLayer = (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE ||  GM.Instance.gameController.ActiveMode == GameController.Mode.HOME);
			if (standaloneLayer)
            {
			    FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Cancel);
			}
            else
            {
                FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, this.gameObject);
            }
        }

		void OnDisable()
        {
			if (standaloneLayer) {
				FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, this.gameObject);
			}
            GM.OnUIEvent -= this.ProcessUIEvent;
		}

        void Update()
        {
            if (!NameInputMode) return;

            // needsSoftwareKeyboard works as a one-shot latch. It is set again whenever the field
            // is unfocused or the device is not a Steam Deck, so the keyboard is requested once
            // per focus gain rather than every frame.
            if (SteamUtils.IsSteamRunningOnSteamDeck() && nameInput.isFocused)
            {
                if (needsSoftwareKeyboard)
                {
                    var rt = nameInput.gameObject.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        var corners = new Vector3[4];
                        rt.GetWorldCorners(corners);

                        // World corners are ordered bottom-left, top-left, top-right. For example,
                        // corners at x 100..500 and y 40..90 give x 100, width 400 and height 50;
                        // y is fixed at 0.
                        var xpos = Mathf.RoundToInt(corners[1].x);
                        var ypos = 0;

                        var width = Mathf.RoundToInt(Mathf.Abs(corners[2].x - corners[1].x));
                        var height = Mathf.RoundToInt(Mathf.Abs(corners[0].y - corners[1].y));
                        SteamUtils.ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, xpos, ypos, width, height);
                    }

                    needsSoftwareKeyboard = false;
                }
            }
            else
            {
                needsSoftwareKeyboard = true;
            }
        }

        void ProcessUIEvent (string eventName, string data)
		{
			// "close_playerinfo" closes the card only when it owns its focus layer, whereas gender
			// and difficulty changes redraw it in either case.
			if (standaloneLayer)
            {
				if (eventName == "close_playerinfo")
                {
                    ClickedOutside();
                }
			}
			if (eventName == "genderNext" || eventName == "genderPrev" || eventName == "difficultyNext" || eventName == "difficultyPrev")
			{
				UpdateCard();
			}
		}

        public void UpdateCard()
        {
            // panel is assigned in OnEnable, so UpdateCard, including the call from
            // NameInputMode's setter, must not run before the first enable.
            Image backgroundImage = panel.GetComponent<Image>();
            if (backgroundImage != null) backgroundImage.enabled = !loginMode;

            // Edit widgets show only when loginMode and nameInputMode are both on. The read-only
            // texts show in every other case, so exactly one widget of each pair is visible.
            if (nameInput != null) nameInput.gameObject.SetActive(loginMode && nameInputMode);
            if (genderButton != null) genderButton.gameObject.SetActive(loginMode && nameInputMode);
            if (genderValue != null) genderValue.gameObject.SetActive(!loginMode || !nameInputMode);

            if (difficultyButton != null) difficultyButton.gameObject.SetActive(loginMode && nameInputMode);
            if (difficultyValue != null) difficultyValue.gameObject.SetActive(!loginMode || !nameInputMode);

            if (nameValue != null)
            {
                // The name text shows whenever the input field is not active in the hierarchy.
                nameValue.gameObject.SetActive(!nameInput.gameObject.activeInHierarchy);
                nameValue.text = Profile.Instance.Name;
            }

            if (skillValue != null)
            {
                switch (Profile.Instance.skill)
				{
					case Driver.Skills.NOVICE: skillValue.text = "common.playerinfo.beginner".i18n().ToUpper(); break;
					case Driver.Skills.AMATEUR: skillValue.text = "common.playerinfo.amateur".i18n().ToUpper(); break;
					case Driver.Skills.PRO: skillValue.text = "common.playerinfo.pro".i18n().ToUpper(); break;
					case Driver.Skills.REVHEAD: skillValue.text = "common.playerinfo.revhead".i18n().ToUpper(); break;
				}
            }

            // In the edit layout, gender and difficulty come from the selector values, so the
            // preview follows unsaved choices. Otherwise they come from the saved profile.
            Gender playerGender = (loginMode && nameInputMode) ? (Gender) genderButton.Value : Profile.gender;

            // The uppercased enum name builds the key; for example, Gender.Male gives
            // "common.playerinfo.MALE".
            if (genderValue != null) genderValue.text = string.Format("common.playerinfo.{0}", playerGender.ToString().ToUpper()).i18n().ToUpper();
            if (genderButton != null) genderButton.DisplayedValue = string.Format("common.playerinfo.{0}", playerGender.ToString().ToUpper()).i18n().ToUpper();

            GameModes playerDifficulty = (loginMode && nameInputMode) ? (GameModes) difficultyButton.Value : Profile.Instance.GameMode;

            if (signature != null) signature.sprite = (playerGender == Gender.Male) ? maleSignature : femaleSignature;
            if (playerImage != null) playerImage.sprite = (playerGender == Gender.Male) ? malePicture : femalePicture;

            string difficultyString = "";
            
            switch (playerDifficulty)
			{
				case GameModes.EASY:
					difficultyString = "common.gamemode.easy".i18n();
					break;
				case GameModes.MEDIUM:
					difficultyString = "common.gamemode.medium".i18n();
					break;
				case GameModes.HARD:
					difficultyString = "common.gamemode.hard".i18n();
					break;
			}

            if (difficultyButton != null) difficultyButton.DisplayedValue = difficultyString;
            if (difficultyValue != null) difficultyValue.text = difficultyString;

            // The edit layout shows zero cars and a fixed money amount by difficulty: 100000 on
            // EASY, 10000 on MEDIUM and 100 on HARD. Otherwise it shows the real car count and
            // balance.
            if (carsValue != null) carsValue.text = (loginMode && nameInputMode) ? "0" : GM.Instance.Player.NumberOfCars.ToString();
            if (moneyValue != null)
            {
                if (loginMode && nameInputMode)
                {
                    if (playerDifficulty == GameModes.EASY)
                    {
                        moneyValue.text = I18n.Currency(100000f, true);
                    }
                    else if (playerDifficulty == GameModes.MEDIUM)
                    {
                        moneyValue.text = I18n.Currency(10000f, true);
                    }
                    else if (playerDifficulty == GameModes.HARD)
                    {
                        moneyValue.text = I18n.Currency(100f, true);
                    }
                }
                else
				{
					moneyValue.text = I18n.Currency(Profile.balance, true);
				}
			}

			// The localized text is a format string filled with the gold, silver and bronze
			// counts, in that order.
			if (rewardsValue != null) rewardsValue.text = string.Format("common.playerinfo.rewardsvalue".i18n(), Profile.gold, Profile.silver, Profile.bronze);
			if (mechanicValue != null) mechanicValue.text = "" + Profile.Instance.mechanicpoints;
			if (racerValue != null) racerValue.text = "" + Profile.Instance.racepoints;
			if (dealerValue != null) dealerValue.text = "" + Profile.Instance.dealerpoints;
		}

		public void ClickedOutside()
		{
			// In loginMode this does nothing. Otherwise it removes the hints and calls DestroyUI
			// with "Playerinfo".
			if (!this.loginMode)
			{
				FocusManager.Instance.RemoveHints();
				GM.Instance.DestroyUI("Playerinfo");
			}
		}

        /// <summary>
        /// Filtering applies only once the field already holds text. Enter is swallowed and sends
        /// the Profile "AnswerB" UI event, while double quotes and tabs are dropped. On an empty
        /// field every character passes unchanged.
        /// </summary>
        private char ValidateName(char charToValidate)
        {
            if (nameInput != null && nameInput.text.Length > 0 )
            {
                if (charToValidate == '\n')
                {
                    charToValidate = '\0';
                    GM.Instance.Event(GameEventType.UI, "Profile", "AnswerB", 0f);
                }
                else if (charToValidate == '"' || charToValidate == '\t')
                {
                    charToValidate = '\0';
                }
            }

            return charToValidate;
        }
        
        #region IFocusHandler implementation

		public FindFocusResult FindFocus(bool force)
		{
			return FindFocusResult.UNIMPLEMENTED;
		}

        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }

        /// <summary>
        /// An item belongs to this card when the nearest CanvasGroup on it or its parents is the
        /// card's own group.
        /// </summary>
        public bool HasButton(UnityEngine.UI.Button button) {
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup> ();
            if (cg != null && HasCanvasGroup (cg)) {
                return true;
            }
            return false;
        }

        public bool HasObject(GameObject obj) {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup> ();
            if (cg != null && HasCanvasGroup (cg)) {
                return true;
            }
            return false;
        }

        public bool HasCanvasGroup (CanvasGroup cg) {
            return (this.canvasGroup == cg);
        }

        public Transform GetTransform(){
            return transform;
        }
        #endregion
	}
}

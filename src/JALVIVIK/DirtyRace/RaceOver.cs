/*
 * Shows the end-of-race results panel: one row per ranked driver, or per best lap in a time trial,
 * plus a prize or bet message and, in some modes, a win or loss text. OnEnable hooks UI events and
 * the menu button, registers a focus layer, picks up the Continue button for challenge, street and
 * speed modes, and grants a one-time gift for a first-place finish. RefreshData runs on enable and
 * every frame. It dispatches on the player's result mode to a per-mode refresh, which first calls
 * RefreshUILayout and then fills each row's named Text and Image children. Restart, next,
 * leave-track and menu input release the focus layer and forward a race event to GM.
 */
using JALVIVIK;
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class RaceOver : MonoBehaviour, IFocusHandler
	{
		public Text moneyLabel;

		public Text textLabel;

		public RectTransform background;

		/// <summary>
		/// Background height for a single row; RefreshUILayout adds one row height for each extra
		/// row. OnEnable shrinks it by the money label's height for time trials with no bet and no
		/// disqualification, where the label is left blank.
		/// </summary>
		public float backgroundHeight;

		public Transform results;

		/// <summary>
		/// Row prefab kept under results and cloned for each row. RefreshUILayout never destroys
		/// it, and its height sets the row spacing.
		/// </summary>
		public RectTransform lineTemplate;

		public Material fontSilverMaterial;

		public Material fontGoldMaterial;

		/// <summary>
		/// Rows currently shown, in display order, so row i matches racer or lap rank i. Its Count
		/// is compared with the requested row count to decide whether to rebuild.
		/// </summary>
		private List<RectTransform> lines = new List<RectTransform>();

		/// <summary>
		/// Rank labels indexed by row, so row 0 shows "1ST".
		/// </summary>
		private string[] orders = new string[20]
		{
			"1ST",
			"2ND",
			"3RD",
			"4TH",
			"5TH",
			"6TH",
			"7TH",
			"8TH",
			"9TH",
			"10TH",
			"11TH",
			"12TH",
			"13TH",
			"14TH",
			"15TH",
			"16TH",
			"17TH",
			"18TH",
			"19TH",
			"20TH"
		};

		private CanvasGroup canvasGroup;

		/// <summary>
		/// Assigned only in OnEnable for challenge, street and speed modes. RefreshSpeedRace
		/// toggles it while opponents are still driving.
		/// </summary>
		private Button continueButton;

		private string logoPath = "UI/CarLogos/";

		private string raceoverPath = "UI/RaceOver/";

		/// <summary>
		/// Shared buffer handed to the GetTimeString extension, so per-frame time formatting reuses
		/// one builder.
		/// </summary>
		private StringBuilder stringBuilder = new StringBuilder(16);

		private void Awake()
		{
			// Cached once here. EnableInteraction, DisableInteraction and HasCanvasGroup all
			// depend on it.
			canvasGroup = base.transform.GetComponent<CanvasGroup>();
		}

		private void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			FocusManager.Instance.RegisterCanvasGroupLayer(this, base.gameObject);
			FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.SubmitCancel);
			FocusManager.Instance.FindFocus(null);
			// Forgetting the old rows makes the first RefreshUILayout destroy any leftover row
			// objects and rebuild, unless the new row count is zero.
			lines.Clear();
			if (RaceManager.Instance.Race != null && GM.Instance.Player != null)
			{
				RaceResult result = GM.Instance.Player.result;
				if (result != null)
				{
					if (result.mode == Race.Mode.CHALLENGE || result.mode == Race.Mode.STREETRACE || result.mode == Race.Mode.SPEED)
					{
						// Passing true includes inactive buttons, so Continue is found even while
						// hidden. If several buttons are named Continue, the last one found is
						// kept.
						Button[] buttons = GetComponentsInChildren<Button>(true);
						foreach (Button button in buttons)
						{
							if (button.name == "Continue")
							{
								continueButton = button;
							}
						}
					}
					// For example, track 4 and race 2 give "4_2", which is then looked up as
					// "events.4_2.gifts".
					string giftKey = $"{result.trackID}_{result.race}";
					if (result.finished && result.position == 1 && !Profile.Instance.gifts.Contains(giftKey))
					{
						string giftsKey = $"events.{giftKey}.gifts";
						if (I18n.Instance.ContainsKey(giftsKey))
						{
							// The key is recorded before the gift text is checked. A win on an
							// event whose gift text is blank is therefore still marked as received
							// and is not checked again.
							Profile.Instance.gifts.Add(giftKey);
							string giftList = giftsKey.i18n().Trim();
							if (!string.IsNullOrEmpty(giftList))
							{
								GameObject gameObject = GM.Instance.CreateUI("Gift", 400, visible: true);
								if (gameObject != null)
								{
									Gift gift = gameObject.GetComponent<Gift>();
									if (gift != null)
									{
										gift.SetTitle("common.gift.you_got");
										// The localized gift entry is a comma-separated list of
										// items, passed on as separate strings.
										gift.SetItems(giftList.Split(','), null);
									}
								}
							}
						}
					}
				}
			}
			// Matches the blank-label case of RefreshTimeTrial, so the background does not reserve
			// space for an empty message.
			if (moneyLabel != null && GM.Instance.Player != null && GM.Instance.Player.result != null && GM.Instance.Player.result.mode == Race.Mode.TIME && GM.Instance.Player.result.bet == 0f && !GM.Instance.Player.result.disqualified)
			{
				backgroundHeight -= moneyLabel.rectTransform.sizeDelta.y;
			}
			RefreshData();
		}

		private void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
		}

		private void Update()
		{
			// Texts are rewritten every frame so results update as other drivers finish. Rows are
			// rebuilt only when their count changes.
			RefreshData();
		}

		/// <summary>
		/// Unknown event names are ignored. Each handled event removes hints and releases this
		/// focus layer before forwarding, so focus does not stay on the panel. Unlike
		/// OnMenuButtonDown, it does not destroy the panel.
		/// </summary>
		public void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
			case "restart":
				FocusManager.Instance.RemoveHints();
				FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, base.gameObject);
				GM.Instance.Event(GameEventType.RACE, "Restart", "", 0f);
				break;
			case "next":
				FocusManager.Instance.RemoveHints();
				FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, base.gameObject);
				GM.Instance.Event(GameEventType.RACE, "Next", "", 0f);
				break;
			case "leave_track":
				FocusManager.Instance.RemoveHints();
				FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, base.gameObject);
				GM.Instance.Event(GameEventType.RACE, "LeaveTrack", "", 0f);
				break;
			}
		}

		/// <summary>
		/// Returns early when no race is active. Modes not listed here leave the panel untouched.
		/// </summary>
		private void RefreshData()
		{
			if (RaceManager.Instance.Race == null)
			{
				return;
			}
			switch (GM.Instance.Player.result.mode)
			{
			case Race.Mode.TIME:
				RefreshTimeTrial();
				break;
			case Race.Mode.RACE:
				RefreshRace();
				break;
			case Race.Mode.CHALLENGE:
				RefreshChallenge();
				break;
			case Race.Mode.STREETRACE:
				RefreshStreetRace();
				break;
			case Race.Mode.SPEED:
				RefreshSpeedRace();
				break;
			}
		}

		/// <summary>
		/// Rows list the player's laps in the order set by TimeLapComparer, at most three. Cup and
		/// car images always refer to the player.
		/// </summary>
		private void RefreshTimeTrial()
		{
			Driver player = GM.Instance.Player;
			// Caps the rows at three. For example, 5 laps give 3 rows, 2 laps give 2 rows, and 0
			// laps fall to the single-row case below.
			int rowCount = ((player.result.laps.Count < 3) ? player.result.laps.Count : 3);
			if (player.result.laps.Count == 0)
			{
				// With no laps there is still one row, which shows "1ST" and a DNF time.
				rowCount = 1;
			}
			RefreshUILayout(rowCount);
			// Holds lap indices rather than times, so after sorting, row j can show the lap's
			// 1-based number. Index 1, for example, shows "LAP 2".
			List<int> sortedLaps = new List<int>();
			for (int i = 0; i < player.result.laps.Count; i++)
			{
				sortedLaps.Add(i);
			}
			sortedLaps.Sort(new TimeLapComparer(ref player.result.laps));
			// Checked in order: disqualification, then no bet (blank), then a nonzero win amount,
			// and otherwise a lost bet.
			if (moneyLabel != null)
			{
				if (player.result.disqualified)
				{
					moneyLabel.text = "message.race_disqualified".i18n();
				}
				else if (player.result.bet <= 0f)
				{
					moneyLabel.text = "";
				}
				else if (player.result.money != 0f)
				{
					moneyLabel.text = "message.you_win_a_bet".i18n(player.result.money);
				}
				else
				{
					moneyLabel.text = "message.you_lost_your_bet".i18n();
				}
			}
			for (int j = 0; j < lines.Count; j++)
			{
				Text[] labels = lines[j].gameObject.GetComponentsInChildren<Text>();
				foreach (Text label in labels)
				{
					if (label.name == "Order")
					{
						label.text = orders[j];
					}
					else if (label.name == "Text")
					{
						if (sortedLaps.Count > j)
						{
							label.text = "LAP " + (sortedLaps[j] + 1);
						}
						else
						{
							label.text = "";
						}
					}
					else if (label.name == "Time")
					{
						if (sortedLaps.Count > j)
						{
							label.text = stringBuilder.GetTimeString(player.result.laps[sortedLaps[j]], true);
						}
						else
						{
							label.text = "race.results.dnf".i18n();
						}
					}
				}
				// Always the player's car, so every row shows the same logo.
				Body body = null;
				if (player.car != null)
				{
					body = (Body)player.car.Get("Body", "Root");
				}
				Image[] images = lines[j].gameObject.GetComponentsInChildren<Image>();
				foreach (Image image in images)
				{
					if (image.name == "Cup")
					{
						// Only the first row gets a cup, chosen by the player's final position
						// from 1 to 3. That row's background also switches to the green sprite.
						if (j == 0 && player.result.position >= 1 && player.result.position <= 3)
						{
							string cupSprite = GetCupSprite(player.result.position);
							if (cupSprite == null)
							{
								image.color = Color.clear;
							}
							else if (image.sprite.name != cupSprite)
							{
								image.sprite = Resources.Load<Sprite>(raceoverPath + cupSprite);
								image.color = ((image.sprite != null) ? Color.white : Color.clear);
							}
							Image lineBackground = lines[j].gameObject.GetComponent<Image>();
							if (lineBackground != null && lineBackground.sprite.name != "raceresult_textbg_green")
							{
								lineBackground.sprite = Resources.Load<Sprite>(raceoverPath + "raceresult_textbg_green");
								lineBackground.color = ((lineBackground.sprite != null) ? Color.white : Color.clear);
							}
						}
						else
						{
							image.color = Color.clear;
						}
					}
					else if (body != null && image.name == "Car")
					{
						UpdateCarImage(image, body);
					}
				}
			}
		}

		/// <summary>
		/// One row per driver, in the order GetRaceResult returns. The player's row uses the gold
		/// font material and the others silver.
		/// </summary>
		private void RefreshRace()
		{
			Driver driverWithName = GM.Instance.Player;
			Driver[] raceResult = RaceManager.Instance.Race.GetRaceResult();
			RefreshUILayout(raceResult.Length);
			if (moneyLabel != null)
			{
				if (driverWithName.result.disqualified)
				{
					moneyLabel.text = "message.race_disqualified".i18n();
				}
				else if (RaceManager.Instance.Race.missionRace)
				{
					moneyLabel.text = "message.project_event_over".i18n();
				}
				else if (driverWithName.result.money != 0f)
				{
					moneyLabel.text = "message.you_win_a_bet".i18n(driverWithName.result.money);
				}
				else
				{
					moneyLabel.text = "message.you_lost_your_bet".i18n();
				}
			}
			for (int i = 0; i < lines.Count; i++)
			{
				Text[] labels = lines[i].gameObject.GetComponentsInChildren<Text>();
				foreach (Text label in labels)
				{
					if (label.name == "Order")
					{
						label.text = orders[i];
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Text")
					{
						label.text = raceResult[i].Name;
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Time")
					{
						// A driver gets a time only when its AI is in Finish mode and its result
						// is marked finished. Otherwise the row shows DNF.
						if ((raceResult[i].AI != AIMode.Finish && raceResult[i].AI != AIMode.Finish) || !raceResult[i].result.finished)
						{
							label.text = "race.results.dnf".i18n();
						}
						else
						{
							label.text = stringBuilder.GetTimeString(raceResult[i].result.time, true);
						}
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
				}
				Body body = null;
				if (raceResult[i].car != null)
				{
					body = (Body)raceResult[i].car.Get("Body", "Root");
				}
				Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
				foreach (Image image in images)
				{
					if (image.name == "Cup")
					{
						// Cups follow the row index, so the top three rows get gold, silver and
						// bronze whatever position value is stored.
						if (i < 3)
						{
							string cupSprite = GetCupSprite(i + 1);
							if (cupSprite == null)
							{
								image.color = Color.clear;
							}
							else if (image.sprite.name != cupSprite)
							{
								image.sprite = Resources.Load<Sprite>(raceoverPath + cupSprite);
								image.color = ((image.sprite != null) ? Color.white : Color.clear);
							}
						}
						else
						{
							image.color = Color.clear;
						}
					}
					else if (!(body == null))
					{
						if (image.name == "Car")
						{
							UpdateCarImage(image, body);
						}
						else if (image.name == "CarColor")
						{
							UpdateCarColorImage(image, body);
						}
						else if (image.name == "StripeColor")
						{
							UpdateStripeColorImage(image, body);
						}
					}
				}
			}
		}

		/// <summary>
		/// Outside duel mode only the player's row is shown. In a duel, every racer from
		/// GetRaceResult is listed, and allFinished stays false while any racer's AI is not in
		/// Finish mode.
		/// </summary>
		private void RefreshSpeedRace()
		{
			SpeedLap speedLap = (SpeedLap)RaceManager.Instance.Race;
			Driver driverWithName = GM.Instance.Player;
			bool allFinished = true;
			Driver[] racers = new Driver[1] { driverWithName };
			if (speedLap.speedTrialMode == SpeedLap.SpeedMode.DUEL)
			{
				racers = speedLap.GetRaceResult();
				Driver[] duelRacers = racers;
				foreach (Driver driver in duelRacers)
				{
					if (driver.AI != AIMode.Finish)
					{
						allFinished = false;
					}
				}
			}
			if (allFinished)
			{
				// Medal speed trials report only the bet outcome and compute no prize here.
				if (speedLap.speedTrialMode == SpeedLap.SpeedMode.GOLD || speedLap.speedTrialMode == SpeedLap.SpeedMode.SILVER || speedLap.speedTrialMode == SpeedLap.SpeedMode.BRONZE)
				{
					if (driverWithName.result.disqualified)
					{
						moneyLabel.text = "message.race_disqualified".i18n();
					}
					else if (moneyLabel != null)
					{
						if (driverWithName.result.bet == 0f)
						{
							moneyLabel.text = "";
						}
						else if (driverWithName.result.money != 0f)
						{
							moneyLabel.text = "message.you_win_a_bet".i18n(driverWithName.result.money);
						}
						else
						{
							moneyLabel.text = "message.you_lost_your_bet".i18n();
						}
					}
				}
				else
				{
					// The prize splits a pot of bet times racers. With 5 racers and a bet of 100,
					// the pot is 500: first gets 400 × 0.625 = 250, second 150, and third their
					// 100 back. With 2 racers, first takes 200. Other counts give zero prizes.
					// Outside duels racers holds only the player, so the count is 1.
					int racerCount = racers.Length;
					float bet = driverWithName.result.bet;
					float pot = bet * (float)racerCount;
					float firstPrize = 0f;
					float secondPrize = 0f;
					float thirdPrize = 0f;
					switch (racerCount)
					{
					case 5:
						firstPrize = (pot - bet) * 0.625f;
						secondPrize = (pot - bet) * 0.375f;
						thirdPrize = bet;
						break;
					case 2:
						firstPrize = pot;
						break;
					}
					// Writes into the player's result each frame. Positions outside 1 to 3 leave
					// the stored money unchanged.
					if (driverWithName.result.position == 1)
					{
						driverWithName.result.money = firstPrize;
					}
					else if (driverWithName.result.position == 2)
					{
						driverWithName.result.money = secondPrize;
					}
					else if (driverWithName.result.position == 3)
					{
						driverWithName.result.money = thirdPrize;
					}
					if (moneyLabel != null)
					{
						if (driverWithName.result.disqualified)
						{
							moneyLabel.text = "message.race_disqualified".i18n();
						}
						else if (speedLap.speedTrialMode == SpeedLap.SpeedMode.PRACTICE)
						{
							moneyLabel.text = "message.speedtrial_over".i18n();
						}
						else if (driverWithName.result.money != 0f)
						{
							moneyLabel.text = "message.you_win_a_bet".i18n(driverWithName.result.money);
						}
						else
						{
							moneyLabel.text = "message.you_lost_your_bet".i18n();
						}
					}
				}
			}
			else if (moneyLabel != null)
			{
				if (driverWithName.result.disqualified)
				{
					moneyLabel.text = "message.race_disqualified".i18n();
				}
				else
				{
					moneyLabel.text = "message.waiting_for_opponent".i18n();
				}
			}
			if (continueButton != null)
			{
				// Continue can be pressed only once all duel racers have finished, or at once if
				// the player is disqualified.
				continueButton.interactable = allFinished || driverWithName.result.disqualified;
			}
			// The layout is sized after the money text is set. The row count is the number of
			// racers shown.
			RefreshUILayout(racers.Length);
			for (int i = 0; i < lines.Count; i++)
			{
				Text[] labels = lines[i].gameObject.GetComponentsInChildren<Text>();
				foreach (Text label in labels)
				{
					if (label.name == "Order")
					{
						label.text = orders[i];
						label.material = ((racers[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Text")
					{
						label.text = racers[i].Name;
						label.material = ((racers[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Speed")
					{
						// Shows "--" until the racer has finished and passed at least one
						// checkpoint. After that it shows the top speed with two decimals in the
						// localized km/h format.
						if (racers[i].result.checkpoints.Count == 0 || !racers[i].result.finished)
						{
							label.text = "--";
						}
						else
						{
							label.text = string.Format("common.carinfo.kmh".i18n<string>(racers[i].result.topSpeed.ToString("F2")));
						}
						label.material = ((racers[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
				}
				Body body = null;
				if (racers[i].car != null)
				{
					body = (Body)racers[i].car.Get("Body", "Root");
				}
				Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
				foreach (Image image in images)
				{
					if (image.name == "Cup")
					{
						if (i < 3)
						{
							// Duels rank cups by row. Solo trials use the player's stored
							// position, and position 0 hides the cup.
							string cupSprite = ((speedLap.speedTrialMode == SpeedLap.SpeedMode.DUEL) ? GetCupSprite(i + 1) : GetCupSprite(racers[i].result.position));
							if (cupSprite == null || racers[i].result.position == 0)
							{
								image.color = Color.clear;
							}
							else if (image.sprite.name != cupSprite)
							{
								image.sprite = Resources.Load<Sprite>(raceoverPath + cupSprite);
								image.color = ((image.sprite != null) ? Color.white : Color.clear);
							}
						}
						else
						{
							image.color = Color.clear;
						}
					}
					else if (!(body == null))
					{
						if (image.name == "Car")
						{
							UpdateCarImage(image, body);
						}
						else if (image.name == "CarColor")
						{
							UpdateCarColorImage(image, body);
						}
						else if (image.name == "StripeColor")
						{
							UpdateStripeColorImage(image, body);
						}
					}
				}
			}
		}

		/// <summary>
		/// Lists challenge participants in result order. Cups are always hidden.
		/// </summary>
		private void RefreshChallenge()
		{
			Driver player = GM.Instance.Player;
			Challenge challenge = (Challenge)RaceManager.Instance.Race;
			if (challenge == null)
			{
				return;
			}
			Driver[] raceResult = challenge.GetRaceResult();
			RefreshUILayout(raceResult.Length);
			if (moneyLabel != null)
			{
				// Cash challenges show the absolute bet as whole dollars, so a bet of -250.4 shows
				// "$250". Car-stake challenges show the opponent's car to a winner and the
				// player's own car otherwise.
				if (challenge.missionRace && challenge.GetChallengeMode() != Challenge.ChallengeMode.CAR)
				{
					moneyLabel.text = "message.project_event_over".i18n();
				}
				else if (challenge.GetChallengeMode() == Challenge.ChallengeMode.CASH)
				{
					moneyLabel.text = "$" + Mathf.Abs(player.result.bet).ToString("0");
				}
				else if (player.result.position == 1 && player.result.otherCar != null)
				{
					moneyLabel.text = ("vcomp.car." + player.result.otherCar).i18n();
				}
				else if (player.car != null)
				{
					moneyLabel.text = ("vcomp.car." + player.car.Name).i18n();
				}
			}
			if (textLabel != null)
			{
				// A win needs both first position and a finished result.
				textLabel.text = ((player.result.position == 1 && player.result.finished) ? "message.you_win".i18n() : "message.you_lost".i18n());
			}
			for (int i = 0; i < lines.Count; i++)
			{
				Text[] labels = lines[i].gameObject.GetComponentsInChildren<Text>();
				foreach (Text label in labels)
				{
					if (label.name == "Order")
					{
						label.text = orders[i];
						label.material = ((raceResult[i] == player) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Text")
					{
						label.text = raceResult[i].Name;
						label.material = ((raceResult[i] == player) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Time")
					{
						if ((raceResult[i].AI != AIMode.Finish && raceResult[i].AI != AIMode.Finish) || !raceResult[i].result.finished)
						{
							label.text = (label.text = "race.results.dnf".i18n());
						}
						else
						{
							label.text = stringBuilder.GetTimeString(raceResult[i].result.time, true);
						}
						label.material = ((raceResult[i] == player) ? fontGoldMaterial : fontSilverMaterial);
					}
				}
				Body body = null;
				if (raceResult[i].car != null)
				{
					body = (Body)raceResult[i].car.Get("Body", "Root");
				}
				Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
				foreach (Image image in images)
				{
					if (image.name == "Cup")
					{
						image.color = Color.clear;
					}
					else if (!(body == null))
					{
						if (image.name == "Car")
						{
							UpdateCarImage(image, body);
						}
						else if (image.name == "CarColor")
						{
							UpdateCarColorImage(image, body);
						}
						else if (image.name == "StripeColor")
						{
							UpdateStripeColorImage(image, body);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same row layout as RefreshRace. The money text only separates a win amount from a lost
		/// bet, and the win text checks position alone.
		/// </summary>
		private void RefreshStreetRace()
		{
			Driver driverWithName = GM.Instance.Player;
			Driver[] raceResult = RaceManager.Instance.Race.GetRaceResult();
			RefreshUILayout(raceResult.Length);
			if (moneyLabel != null)
			{
				if (driverWithName.result.money != 0f)
				{
					moneyLabel.text = "message.you_win_a_bet".i18n(driverWithName.result.money);
				}
				else
				{
					moneyLabel.text = "message.you_lost_your_bet".i18n();
				}
			}
			if (textLabel != null)
			{
				textLabel.text = ((driverWithName.result.position == 1) ? "message.you_win".i18n() : "message.you_lost".i18n());
			}
			for (int i = 0; i < lines.Count; i++)
			{
				Text[] labels = lines[i].gameObject.GetComponentsInChildren<Text>();
				foreach (Text label in labels)
				{
					if (label.name == "Order")
					{
						label.text = orders[i];
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Text")
					{
						label.text = raceResult[i].Name;
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
					else if (label.name == "Time")
					{
						// A time is shown when the driver's AI is in Finish or Stop mode and at
						// least one lap is recorded. Otherwise DNF.
						if ((raceResult[i].AI != AIMode.Finish && raceResult[i].AI != AIMode.Stop) || raceResult[i].result.laps.Count == 0)
						{
							label.text = "race.results.dnf".i18n();
						}
						else
						{
							label.text = stringBuilder.GetTimeString(raceResult[i].result.time, true);
						}
						label.material = ((raceResult[i] == driverWithName) ? fontGoldMaterial : fontSilverMaterial);
					}
				}
				Body body = null;
				if (raceResult[i].car != null)
				{
					body = (Body)raceResult[i].car.Get("Body", "Root");
				}
				Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
				foreach (Image image in images)
				{
					if (image.name == "Cup")
					{
						image.color = Color.clear;
					}
					else if (!(body == null))
					{
						if (image.name == "Car")
						{
							UpdateCarImage(image, body);
						}
						else if (image.name == "CarColor")
						{
							UpdateCarColorImage(image, body);
						}
						else if (image.name == "StripeColor")
						{
							UpdateStripeColorImage(image, body);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the brand logo from logoPath, or hides the image for brands without a logo. The
		/// sprite is reloaded and resized to its native size only when its name changes.
		/// </summary>
		private void UpdateCarImage(Image image, Body body)
		{
			string carSprite = GetCarSprite(body.Brand);
			if (carSprite == null)
			{
				image.color = Color.clear;
			}
			else if (image.sprite.name != carSprite)
			{
				image.sprite = Resources.Load<Sprite>(logoPath + carSprite);
				image.color = ((image.sprite != null) ? Color.white : Color.clear);
				image.SetNativeSize();
			}
		}

		private void UpdateCarColorImage(Image image, Body body)
		{
			image.color = body.PaintColor;
		}

		/// <summary>
		/// When Stripetype is 0, the stripe image takes the paint colour, so it matches the body.
		/// </summary>
		private void UpdateStripeColorImage(Image image, Body body)
		{
			if (body.Stripetype != 0)
			{
				image.color = body.Stripecolor;
			}
			else
			{
				image.color = body.PaintColor;
			}
		}

		/// <summary>
		/// Rebuilds rows only when the requested count differs from the current one. Otherwise it
		/// does nothing, which keeps the per-frame refresh cheap.
		/// </summary>
		private void RefreshUILayout(int rows)
		{
			if (lines.Count != rows)
			{
				// Walks children backwards while destroying them. SetActive(false) hides each one
				// immediately, because Destroy takes effect only at the end of the frame.
				for (int childIndex = results.childCount - 1; childIndex >= 0; childIndex--)
				{
					Transform child = results.GetChild(childIndex);
					if (child != lineTemplate)
					{
						child.gameObject.SetActive(value: false);
						UnityEngine.Object.Destroy(child.gameObject);
					}
				}
				lines.Clear();
				for (int i = 0; i < rows; i++)
				{
					RectTransform rectTransform = UnityEngine.Object.Instantiate(lineTemplate);
					if (rectTransform != null)
					{
						rectTransform.transform.SetParent(results, worldPositionStays: false);
						rectTransform.name = "Line" + i;
						// Stacks rows downward by the template height. With a height of 40, row 2
						// sits at y = -80.
						rectTransform.anchoredPosition = new Vector2(0f, (float)i * (0f - lineTemplate.sizeDelta.y));
						rectTransform.gameObject.SetActive(value: true);
						lines.Add(rectTransform);
					}
				}
				// For example, 3 rows of height 40 with a backgroundHeight of 200 give 2 × 40 +
				// 200 = 280.
				background.sizeDelta = new Vector2(background.sizeDelta.x, (float)(rows - 1) * lineTemplate.sizeDelta.y + backgroundHeight);
			}
		}

		/// <summary>
		/// Returns null for brands without a logo, which callers treat as "hide the image".
		/// </summary>
		private string GetCarSprite(Brand brand)
		{
			switch (brand)
			{
			case Brand.Magura:
				return "ico_carlogos_color_magura";
			case Brand.Buthanbang:
				return "ico_carlogos_color_buthanbang";
			case Brand.Jingu:
				return "ico_carlogos_color_jingu";
			case Brand.Narnoo:
				return "ico_carlogos_color_narnoo";
			case Brand.Walea:
				return "ico_carlogos_color_walea";
			case Brand.Wanja:
				return "ico_carlogos_color_wanja";
			case Brand.Panania:
				return "ico_carlogos_color_panania";
			case Brand.Camira:
				return "ico_carlogos_color_camira";
			case Brand.Kanji:
				return "ico_carlogos_color_kanji";
			default:
				return null;
			}
		}

		/// <summary>
		/// Only positions 1 to 3 have a cup. Any other value returns null, and callers then hide
		/// the cup.
		/// </summary>
		private string GetCupSprite(int position)
		{
			switch (position)
			{
			case 1:
				return "ico_cups_gold";
			case 2:
				return "ico_cups_silver";
			case 3:
				return "ico_cups_bronze";
			default:
				return null;
			}
		}

		/// <summary>
		/// Street races leave the track and every other mode moves on to the next event. The panel
		/// is then destroyed by its object name.
		/// </summary>
		private void OnMenuButtonDown()
		{
			FocusManager.Instance.RemoveHints();
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, base.gameObject);
			if (GM.Instance.Player.result.mode == Race.Mode.STREETRACE)
			{
				GM.Instance.Event(GameEventType.RACE, "LeaveTrack", "", 0f);
			}
			else
			{
				GM.Instance.Event(GameEventType.RACE, "Next", "", 0f);
			}
			GM.Instance.DestroyUI(base.name);
		}

		/// <summary>
		/// Focuses the first active button named Continue. Inactive buttons are skipped because
		/// includeInactive is not set, and the force flag is not used.
		/// </summary>
		public FindFocusResult FindFocus(bool force)
		{
			Button[] buttons = base.transform.GetComponentsInChildren<Button>();
			if (buttons.Length != 0)
			{
				Button[] candidates = buttons;
				foreach (Button button in candidates)
				{
					if (button.name == "Continue")
					{
						FocusManager.Instance.SetFocus(button.gameObject);
						return FindFocusResult.SUCCESS;
					}
				}
			}
			return FindFocusResult.FAIL;
		}

		/// <summary>
		/// Toggles the CanvasGroup cached in Awake, so either call before Awake would fail.
		/// </summary>
		public void EnableInteraction()
		{
			canvasGroup.interactable = true;
		}

		public void DisableInteraction()
		{
			canvasGroup.interactable = false;
		}

		/// <summary>
		/// A button belongs to this panel only if its nearest CanvasGroup ancestor is this panel's
		/// own. A button under a nested CanvasGroup does not count.
		/// </summary>
		public bool HasButton(Button button)
		{
			CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
			return componentInParent != null && HasCanvasGroup(componentInParent);
		}

		/// <summary>
		/// Uses the same nearest-CanvasGroup rule as HasButton, applied to any object.
		/// </summary>
		public bool HasObject(GameObject obj)
		{
			CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
			return componentInParent != null && HasCanvasGroup(componentInParent);
		}

		public bool HasCanvasGroup(CanvasGroup cg)
		{
			return canvasGroup == cg;
		}

		public Transform GetTransform()
		{
			return base.transform;
		}
	}
}

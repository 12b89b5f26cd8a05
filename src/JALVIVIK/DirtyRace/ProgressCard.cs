/*
 * Builds a player progress card each time it is enabled. The card shows current point totals, the
 * point requirements for the next rank, a grid of boss cards marked beaten or not, and beaten and
 * total counts. The grid cell size is taken from the template's rect before UpdateCard lays out
 * the cards. While enabled, the card is a focus layer with a cancel hint. A close_progress UI
 * event removes the hints and asks GM.Instance to destroy the UI named "ProgressCard".
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
    public class ProgressCard : MonoBehaviour, IFocusHandler {
        public RectTransform template;
        public RectTransform place;

        public Text currentRacePoints;
        public Text currentMechanicPoints;
        public Text nextRankValue;
        public Text requiredRacePoints;
        public Text requiredMechanicPoints;
        public Text requirements;
        public Text numberOfBeatenBosses;
        public Text numberOfBosses;
        public Text currentDealerPoints;

        /// <summary>
        /// Number of cards per column in the boss grid. It must be above zero, because each card's
        /// index is divided by it.
        /// </summary>
        public int numberOfRows;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Grid step per card: the template's width to the right and its negative height downward.
        /// </summary>
        private float offsetX;
        private float offsetY;

        private void OnEnable() {
            GM.OnUIEvent += ProcessUIEvent;
            canvasGroup = transform.GetComponent<CanvasGroup>();
            if (template != null) {
                offsetX = template.rect.width;
                offsetY = -template.rect.height;
            }

            UpdateCard();

            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Cancel);
        }

        private void OnDisable() {
            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void ProcessUIEvent(string eventName, string data) {
            if (eventName == "close_progress") {
                ClickedOutside();
            }
        }

        private void UpdateCard() {
            // currentDealerPoints is tested through Unity's implicit object-to-bool conversion
            // instead of a null comparison.
            if (currentMechanicPoints != null && currentRacePoints != null && currentDealerPoints) {
                currentRacePoints.text = I18n.Number(Profile.Instance.racepoints, false);
                currentMechanicPoints.text = I18n.Number(Profile.Instance.mechanicpoints, false);
                currentDealerPoints.text = I18n.Number(Profile.Instance.dealerpoints, false);
            }

            int numberOfBeatenBossesCounted = 0;
            // Without template or place, the requirements and the boss grid are skipped and the
            // beaten count stays 0.
            if (template != null && place != null) {
                /* Criteria tab */
                if (requiredMechanicPoints != null && requiredRacePoints != null && requirements != null &&
                    nextRankValue != null) {
                    // Each rank shows the thresholds of the next rank, scaled by GM.skillFactor
                    // and rounded; for example, a threshold of 1000 with a factor of 1.5 shows
                    // 1500. REVHEAD has no next rank, so dashes replace the numbers. Any other
                    // skill value leaves the texts unchanged.
                    switch (Profile.Instance.skill) {
                    case Driver.Skills.NOVICE:
                        requiredMechanicPoints.text =
                            I18n.Number(Mathf.Round(GM.Instance.mechanicPointsAmateur * GM.skillFactor), false);
                        requiredRacePoints.text =
                            I18n.Number(Mathf.Round(GM.Instance.racingPointsAmateur * GM.skillFactor), false);
                        requirements.text = I18n.Instance.Get("common.rank_requirements.amateur");
                        nextRankValue.text = I18n.Instance.Get("common.playerinfo.amateur");
                        break;
                    case Driver.Skills.AMATEUR:
                        requiredMechanicPoints.text =
                            I18n.Number(Mathf.Round(GM.Instance.mechanicPointsPro * GM.skillFactor), false);
                        requiredRacePoints.text = I18n.Number(Mathf.Round(GM.Instance.racingPointsPro * GM.skillFactor), false);
                        requirements.text = I18n.Instance.Get("common.rank_requirements.pro");
                        nextRankValue.text = I18n.Instance.Get("common.playerinfo.pro");
                        break;
                    case Driver.Skills.PRO:
                        requiredMechanicPoints.text =
                            I18n.Number(Mathf.Round(GM.Instance.mechanicPointsRevhead * GM.skillFactor), false);
                        requiredRacePoints.text =
                            I18n.Number(Mathf.Round(GM.Instance.racingPointsRevhead * GM.skillFactor), false);
                        requirements.text = I18n.Instance.Get("common.rank_requirements.revhead");
                        nextRankValue.text = I18n.Instance.Get("common.playerinfo.revhead");
                        break;
                    case Driver.Skills.REVHEAD:
                        requiredMechanicPoints.text = "--";
                        requiredRacePoints.text = "--";
                        requirements.text = I18n.Instance.Get("common.rank_requirements.already_revhead");
                        nextRankValue.text = "--";
                        break;
                    }
                }


                /* Revhead tab */
                int offsetX_int = 0;
                foreach (string driverID in GM.Instance.bosses) {
                    // Instance the card
                    RectTransform rect = Instantiate(template);
                    // The copy is activated explicitly, so it shows even if the template object is
                    // inactive.
                    rect.gameObject.SetActive(true);

                    // Set text and images
                    string bossName = I18n.Instance.Get(string.Format("drivers.{0}.name", driverID));
                    Sprite bossPhoto = Resources.Load<Sprite>("RevheadPhotos/photo_revhead_" + driverID);
                    // With worldPositionStays false, the copy keeps the template's local layout
                    // values, so the anchoredPosition set below is relative to place.
                    rect.SetParent(place, false);

                    // Set the position
                    int column = (offsetX_int / numberOfRows);
                    bool beaten = GM.Instance.Player.IsBeatenUp(driverID);
                    numberOfBeatenBossesCounted += beaten ? 1 : 0;

                    float posX = column * offsetX;
                    float posY = (offsetX_int - (numberOfRows * column)) * offsetY;
                    rect.anchoredPosition = new Vector2(posX, posY);

                    /* Set information in the card */
                    foreach (Text text in rect.GetComponentsInChildren<Text>()) {
                        if (text.name == "Name") {
                            text.text = bossName;
                            text.color = new Color(text.color.r, text.color.g, text.color.b, beaten ? 1.0f : 0.5f);
                        }
                    }

                    foreach (Image image in rect.GetComponentsInChildren<Image>()) {
                        if (image.name == "Photo") {
                            image.sprite = bossPhoto;
                            image.color = beaten ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
                        }
                        else if (image.name == "Checkmark") {
                            image.gameObject.SetActive(beaten);
                        }
                    }

                    offsetX_int++;
                }
            }

            // The totals are written only when both labels are assigned. The total counts every ID
            // in GM.Instance.bosses.
            if (numberOfBeatenBosses != null && numberOfBosses != null) {
                numberOfBeatenBosses.text = I18n.Number(numberOfBeatenBossesCounted, false);
                numberOfBosses.text = I18n.Number(GM.Instance.bosses.Length, false);
            }
        }

        /// <summary>
        /// Also handles close_progress. It removes the hints before the destroy request.
        /// </summary>
        public void ClickedOutside() {
            FocusManager.Instance.RemoveHints();
            GM.Instance.DestroyUI("ProgressCard");
        }

        /// <summary>
        /// Always reports UNIMPLEMENTED, so callers get no focus target from this card.
        /// </summary>
        public FindFocusResult FindFocus(bool force) {
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction() {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction() {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button) {
            // The search starts at the button itself and goes upward. A button under a nested
            // CanvasGroup does not count as part of this card.
            CanvasGroup containingCanvasGroup = button.gameObject.GetComponentInParent<CanvasGroup>();
            return containingCanvasGroup != null && HasCanvasGroup(containingCanvasGroup);
        }

        public bool HasObject(GameObject obj) {
            CanvasGroup containingCanvasGroup = obj.GetComponentInParent<CanvasGroup>();
            return containingCanvasGroup != null && HasCanvasGroup(containingCanvasGroup);
        }

        public bool HasCanvasGroup(CanvasGroup cg) {
            return canvasGroup == cg;
        }

        public Transform GetTransform() {
            return transform;
        }
    }
}

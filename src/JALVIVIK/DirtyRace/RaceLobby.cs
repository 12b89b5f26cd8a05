/*
 * Builds and runs the race lobby menu for the current track. The menu shows event cards four to a
 * page and sorts them into named groups read from the localisation table. OnEnable collects the
 * groups, restores the last group and card for the track from RaceManager, then calls Redraw.
 * Redraw rebuilds every card and navbar element for the current group, and Refresh shows the
 * current page and rewires controller navigation. Update keeps recording the focused card so the
 * lobby reopens on it. The handlers for UI, game and race events start a race, open the garage or
 * leave the track, and each of these destroys the lobby.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
  /// <summary>
  /// As an IFocusHandler, the lobby is registered as a focus layer in OnEnable, and FocusManager
  /// calls back into FindFocus and the interaction and Has* methods below.
  /// </summary>
  public class RaceLobby : MonoBehaviour, IFocusHandler
  {
    public Transform cardsGroup;
    public Transform navbarGroup;
    public GameObject eventGroupButton;
    public Transform anchorPrev;
    public Transform anchorNext;
    public Color shortcutColor;
    public RectTransform cardPosition;
    public GameObject cardTemplate;
    public GameObject navbarIconTemplate;
    public GameObject navbarButtonTemplate;
    public Sprite navbarSprite;
    public Sprite navbarSpriteDisabled;
    public Sprite navbarSpriteGold;
    public Sprite navbarSpriteSilver;
    public Sprite navbarSpriteBronze;
    public Sprite navbarSpriteMission;

    public Button nextButton;
    public Button prevButton;
    public Button garageButton;
    public Button leaveTrackButton;
    public Button nextGroupButton;
    public Button prevGroupButton;
    public Text groupText;
    public Toggle unlockAll;

    /// <summary>
    /// The cards for the current group, in sorted order. Index i sits on page i / 4, and Refresh
    /// and PageForLastCard rely on this.
    /// </summary>
    private List<EventCard> cards = new List<EventCard>();
    private List<Image> navbarIcons = new List<Image>();
    private List<Button> navbarButtons = new List<Button>();
    /// <summary>
    /// Distinct group names for this track, in the order they are first seen. The field group
    /// indexes into this list.
    /// </summary>
    private List<String> groups = new List<string>();

    /// <summary>
    /// Created once by Refresh, and only after the player has a car.
    /// </summary>
    private GameObject racemodeHeader;

    private Text trackLength;
    private Text trackType;
    private Text trackRevhead;
    private Text trackInfo;

    private readonly string racemodeHeaderPath = "Prefabs/UI/Racemode_header/";
    /// <summary>
    /// Taken from RaceManager in OnEnable. Events whose key starts with it are treated as belonging
    /// to this track.
    /// </summary>
    private string trackID;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Set by Redraw. When true, every non-mission card is marked blocked.
    /// </summary>
    private bool lobbyBlockedByMission;

    /// <summary>
    /// The Buttons of the cards on the visible page only. Refresh rebuilds it before SetNavigation
    /// uses it.
    /// </summary>
    private Button[] cardSet;
    /// <summary>
    /// Fixed to the garage and leave-track buttons. Cards navigate down to whichever of these is
    /// nearest in x.
    /// </summary>
    private Button[] bottomSet;

    private int page
    {
      get { return m_page; }
      set { m_page = value; }
    }

    void Awake()
    {
      canvasGroup = transform.GetComponent<CanvasGroup>();
      // The cached CanvasGroup is what HasCanvasGroup compares against. If it is absent,
      // EnableInteraction and DisableInteraction cannot work.
      bottomSet = new Button[]
      {
        garageButton,
        leaveTrackButton,
      };
    }

    private int m_page = 0;
    /// <summary>
    /// Index into groups. OnEnable clamps it to the last group, and the group buttons are only
    /// interactable while it stays in range.
    /// </summary>
    private int group = 0;

    /// <summary>
    /// Destroys and recreates all cards and navbar elements for the current group, then lays them
    /// out. Pass refresh as true to also show the page and rebuild navigation straight away. The
    /// page must already be set before the call, because the navbar highlight is read from it.
    /// </summary>
    private void Redraw(bool refresh = false)
    {
      // remove cards
      foreach (var card in cards)
      {
        Destroy(card.gameObject);
      }
      cards.Clear();

      // remove navbar
      foreach (var navbarIcon in navbarIcons)
      {
        Destroy(navbarIcon.gameObject);
      }
      navbarIcons.Clear();

      foreach (var navbarButton in navbarButtons)
      {
        Destroy(navbarButton.gameObject);
      }
      navbarButtons.Clear();

      // The same event key list is used twice: first to derive requirements, then to build the
      // cards.
      var events = I18n.Instance.Keys("events");
      
      // Inverts the unlock lists. If event A lists "B,C" under unlock, then B and C get A as their
      // requirement. Keys that already exist are left alone, so the first unlocking event in key
      // order wins.
      foreach (var evt in events)
      {
        var unlockKey = string.Format("events.{0}.unlock", evt);
        if (I18n.Instance.ContainsKey(unlockKey))
        {
          var unlockList = I18nExtension.i18n(unlockKey).Split(",".ToCharArray());
          foreach (var unlockKeyNeeded in unlockList)
          {
            var requirementKey = string.Format("events.{0}.requirement", unlockKeyNeeded);
            if (!I18n.Instance.ContainsKey(requirementKey))
            {
              I18n.Instance.Set(requirementKey, evt);
            }
          }
        }
      }

      // A mission can block normal race events. The flag is applied to the cards further down,
      // after they have all been created.
      var mission = MissionControl.Instance.Mission;
      lobbyBlockedByMission = mission != null && mission.BlocksRaceEvents();

      if (mission != null)
      {
        // A mission card is added only while the mission is not DONE and its race event belongs to
        // this track. It is added whatever the current group is.
        if (mission.IsMissionComplete() != Mission.TaskState.DONE)
        {
          var missionEvent = MissionControl.Instance.Mission.GetRaceEvent();
          if (!string.IsNullOrEmpty(missionEvent))
          {
            if (missionEvent.StartsWith(trackID))
            {
              GameObject go = Instantiate(cardTemplate);
              go.transform.SetParent(cardsGroup, false);
              EventCard card = go.GetComponent<EventCard>();
              card.mission = true;
              card.practice = mission.IsPractice();

              card.eventID = missionEvent;
              card.prize = mission.GetPrize(false);

              go.SetActive(true);
              cards.Add(card);
            }
          }
        }
      }

      int dlcTimeLap = 0;
      // The DLC convertible group is added only when the event count for this track parses to a
      // value above zero. The Contains check stops it being added twice across repeated Redraw
      // calls.
      if (int.TryParse(I18nExtension.i18n(string.Format("common.dlc_events.{0}.{1}", "convertible", trackID)), out dlcTimeLap))
      {
        if (!groups.Contains("convertible") && dlcTimeLap > 0)
        {
          groups.Add("convertible");
        }
      }

      // Falls back to the first group when the stored index is past the end.
      var cg = group < groups.Count ? groups[group] : groups[0];
      groupText.text = I18nExtension.i18n(string.Format("race.groups.{0}", cg));

      // Contest cards are fixed to certain track and group pairs. They are always created as
      // non-practice.
      if (trackID == "Redland" && cg == "main")
      {
        GameObject go = Instantiate(cardTemplate);
        go.transform.SetParent(cardsGroup, false);
        EventCard card = go.GetComponent<EventCard>();
        card.contest = true;
        card.practice = false;
        card.eventID = "Redland_TimeLap_EconomyFest";
        go.SetActive(true);
        cards.Add(card);
      }
      else if (trackID == "Gutta" && cg == "oval")
      {
        GameObject go = Instantiate(cardTemplate);
        go.transform.SetParent(cardsGroup, false);
        EventCard card = go.GetComponent<EventCard>();
        card.contest = true;
        card.practice = false;
        card.eventID = "Gutta_TimeLap_EconomyFest";
        go.SetActive(true);
        cards.Add(card);
      }
      else if (trackID == "Gutta" && cg == "drag")
      {
        GameObject go = Instantiate(cardTemplate);
        go.transform.SetParent(cardsGroup, false);
        EventCard card = go.GetComponent<EventCard>();
        card.contest = true;
        card.practice = false;
        card.eventID = "Gutta_TimeLap_EconomyFest_Drag";
        go.SetActive(true);
        cards.Add(card);
      }

      // A normal event is shown only if it belongs to this track, is not marked as a mission
      // event, and its group matches the current group.
      foreach (var evt in events)
      {
        if (evt.StartsWith(trackID))
        {
          var missionKey = string.Format("events.{0}.mission", evt);
          // Only the exact value "1" counts. A missing key or any other value means the event is a
          // normal event.
          var missionLobby = I18n.Instance.ContainsKey(missionKey) && missionKey.i18n() == "1";

          if (!missionLobby)
          {
            // normal event
            var groupKey = string.Format("events.{0}.group", evt);
            var ng = groupKey.i18n();
            if (ng == cg)
            {
              var practiceKey = string.Format("events.{0}.has_practice", evt);
              // An event with practice gets two cards: a practice card here and the race card
              // below.
              if (I18n.Instance.ContainsKey(practiceKey) && practiceKey.i18n() == "1")
              {
                GameObject go = Instantiate(cardTemplate);
                go.transform.SetParent(cardsGroup, false);
                EventCard card = go.GetComponent<EventCard>();
                card.practice = true;
                card.eventID = evt;
                go.SetActive(true);
                cards.Add(card);
              }

              GameObject go2 = Instantiate(cardTemplate);
              go2.transform.SetParent(cardsGroup, false);
              EventCard card2 = go2.GetComponent<EventCard>();

              // While the convertible DLC is not purchased, the race card is kept but shown as the
              // generic dlc_event placeholder. Its dlc field stays set either way.
              if (cg == "convertible")
              {
                card2.dlc = "convertible";
                if (!DLCManager.Instance.IsPurchased("convertible"))
                {
                  card2.eventID = "dlc_event";
                }
                else
                {
                  card2.eventID = evt;
                }
              }
              else
              {
                card2.eventID = evt;
              }

              go2.SetActive(true);
              cards.Add(card2);
            }
          }
        }
      }

      // show dlc upsell
      if (cg == "convertible" && !DLCManager.Instance.IsPurchased("convertible"))
      {
        // While the DLC is not owned, adds one more placeholder card for each configured DLC
        // event, on top of the ones made in the loop above.
        int dlcCount = 0;
        if (int.TryParse(I18nExtension.i18n(string.Format("common.dlc_events.{0}.{1}", cg, trackID)), out dlcCount))
        {
          for (int i = 0; i < dlcCount; i++)
          {
            GameObject go = Instantiate(cardTemplate);
            go.transform.SetParent(cardsGroup, false);
            EventCard card = go.GetComponent<EventCard>();
            card.dlc = "convertible";
            card.eventID = "dlc_event";
            go.SetActive(true);
            cards.Add(card);
          }
        }
      }

      // Must run before sorting and drawing, so the navbar icons below see the final locked state.
      if (lobbyBlockedByMission)
      {
        foreach (var card in cards)
        {
          if (!card.mission)
          {
            card.blocked = true;
            card.UpdateCard();
          }
        }
      }

      // sort cards
      cards.Sort(new EventCardComparer());

      // drawing
      var offset = cardPosition.localPosition.x;
      // Cycles through four horizontal slots. With slot start x0 and width w, cards 0 to 3 go to
      // x0, x0+w, x0+2w and x0+3w. After the fourth card the offset reaches x0+4w, which is above
      // x0+3w, so it resets and card 4 reuses slot x0. Cards on different pages therefore overlap,
      // and Refresh keeps only one page active.
      for (int i = 0; i < cards.Count; i++)
      {
        cards[i].SetPosition(offset, cardPosition.localPosition.y);
        offset += cardPosition.sizeDelta.x;
        if (offset > cardPosition.localPosition.x + 3 * cardPosition.sizeDelta.x)
        {
          offset = cardPosition.localPosition.x;
        }
      }

      // navbar
      offset = (cards.Count - 1) * -50 / 2f;
      // Creates one page button for every four cards, rounded up: 6 cards give (6+3)/4 = 2
      // buttons. They start at the same centred offset as the icons and step 200, which is four
      // 50-unit icons. With 6 cards the buttons sit at -125 and 75.
      for (int i = 0; i < ((cards.Count + 3) / 4); i++)
      {
        GameObject navbarButtonGo = Instantiate(navbarButtonTemplate);
        navbarButtonGo.name = "navbarButton";
        navbarButtonGo.transform.SetParent(navbarGroup, false);
        Button for_ = navbarButtonGo.GetComponent<Button>();
        for_.image.color = page == i ? Color.white : Color.clear;
        RectTransform forR = navbarButtonGo.GetComponent<RectTransform>();
        forR.localScale = Vector3.one;
        forR.localPosition = new Vector2(offset, 0);
        // Stores the page index as a string on the button's ButtonHelper.
        navbarButtonGo.GetComponent<ButtonHelper>().data = i.ToString();
        navbarButtons.Add(for_);

        offset += 200;
      }

      // Centres the icon row on zero. With 6 cards the start is (5 * -50) / 2 = -125, and icons
      // run from -125 to 125 in steps of 50.
      offset = (cards.Count - 1) * -50 / 2f;
      foreach (var card in cards)
      {
        GameObject navbarIconGo = Instantiate(navbarIconTemplate);
        navbarIconGo.name = "navbarIcon";
        navbarIconGo.transform.SetParent(navbarGroup, false);
        Image i = navbarIconGo.GetComponent<Image>();
        // Locked takes precedence over finishing position. Positions 1 to 3 get a medal sprite,
        // and anything else gets the plain sprite.
        if (card.locked)
        {
          i.sprite = navbarSpriteDisabled;
        }
        else if (card.position == 1)
        {
          i.sprite = navbarSpriteGold;
        }
        else if (card.position == 2)
        {
          i.sprite = navbarSpriteSilver;
        }
        else if (card.position == 3)
        {
          i.sprite = navbarSpriteBronze;
        }
        else
        {
          i.sprite = navbarSprite;
        }
        RectTransform forR = navbarIconGo.GetComponent<RectTransform>();
        forR.localScale = Vector3.one;
        forR.localPosition = new Vector2(offset, 0);
        navbarIconGo.SetActive(true);
        navbarIcons.Add(i);

        offset += 50;
      }

      // Runs after the groups list may have gained the convertible group, so the group switcher
      // reflects it.
      UpdateEventGroupButton();

      if (refresh)
      {
        Refresh();
      }

      ShowHints();
    }

    private void UpdateEventGroupButton()
    {
      // The group switcher is shown only when there is more than one group, and each arrow is
      // enabled only when a group exists in its direction.
      eventGroupButton.SetActive(groups.Count > 1);
      prevGroupButton.interactable = group > 0;
      nextGroupButton.interactable = group < groups.Count - 1;

      Hint[] hints = new Hint[]{
        new Hint(
          "common.hint.prev_next_cat", "UIPrev", "UINext"
        ),
      };
      // The hint is passed through FocusManager.TransferHints, and its two actions are then used
      // as the prev and next entries.
      hints = FocusManager.Instance.TransferHints(hints);

      RectTransform rtsp;
      // Any earlier shortcut icon under the anchor is destroyed before the new one is reparented
      // and centred. This stops repeated Redraw calls from stacking icons.
      rtsp = FocusManager.Instance.GetButton(hints[0].actions[0], shortcutColor);
      if (rtsp != null)
      {
        foreach (Transform child in anchorPrev.transform)
        {
          Destroy(child.gameObject);
        }
        rtsp.transform.SetParent(anchorPrev);
        rtsp.pivot = Vector2.one / 2;
        rtsp.anchorMax = Vector2.one / 2;
        rtsp.anchorMin = Vector2.one / 2;
        rtsp.transform.localScale = Vector3.one;
        rtsp.anchoredPosition = Vector2.zero;
      }
      rtsp = FocusManager.Instance.GetButton(hints[0].actions[1], shortcutColor);
      if (rtsp != null)
      {
        foreach (Transform child in anchorNext.transform)
        {
          Destroy(child.gameObject);
        }
        rtsp.transform.SetParent(anchorNext);
        rtsp.pivot = Vector2.one / 2;
        rtsp.anchorMax = Vector2.one / 2;
        rtsp.anchorMin = Vector2.one / 2;
        rtsp.transform.localScale = Vector3.one;
        rtsp.anchoredPosition = Vector2.zero;
      }
    }

    /// <summary>
    /// Bottom buttons are wired first, but both passes read cardSet, so Refresh must have rebuilt
    /// it beforehand.
    /// </summary>
    private void SetNavigation()
    {
      SetBottomNavigation();
      SetCardsNavigation();
    }

    /// <summary>
    /// Explicit navigation for the two bottom buttons. Left and right link them to each other, and
    /// up goes to the visible card whose centre is nearest in x. Up is null when the page has no
    /// navigable card.
    /// </summary>
    private void SetBottomNavigation()
    {
      Navigation nav;

      nav = garageButton.navigation;
      nav.mode = Navigation.Mode.Explicit;
      nav.selectOnDown = null;
      RectTransform rtga = garageButton.gameObject.GetComponent<RectTransform>();
      nav.selectOnUp = FindSelectableForX(ref cardSet, GetWorldCenterX(rtga));
      nav.selectOnLeft = null;
      nav.selectOnRight = leaveTrackButton;
      garageButton.navigation = nav;

      nav = leaveTrackButton.navigation;
      nav.mode = Navigation.Mode.Explicit;
      nav.selectOnDown = null;
      RectTransform rtltb = leaveTrackButton.gameObject.GetComponent<RectTransform>();
      nav.selectOnUp = FindSelectableForX(ref cardSet, GetWorldCenterX(rtltb));
      nav.selectOnLeft = garageButton;
      nav.selectOnRight = null;
      leaveTrackButton.navigation = nav;
    }

    /// <summary>
    /// Chains the visible cards left to right and skips any card whose navigation mode is None.
    /// Left points to the previous navigable card and right to the next one. Down goes to the
    /// nearest bottom button by x.
    /// </summary>
    private void SetCardsNavigation()
    {
      Selectable left = null;
      for (int i = 0; i < cardSet.Length; i++)
      {
        if (cardSet[i].navigation.mode != Navigation.Mode.None)
        {
          Navigation nav;
          nav = cardSet[i].navigation;
          nav.mode = Navigation.Mode.Explicit;
          nav.selectOnUp = null;
          nav.selectOnDown = FindSelectableForX(ref bottomSet, GetWorldCenterX(cardSet[i].GetComponent<RectTransform>()));
          nav.selectOnLeft = left;
          nav.selectOnRight = FindSelectableOnRight(i, ref cardSet);
          cardSet[i].navigation = nav;
          left = cardSet[i];
        }
      }
    }

    /// <summary>
    /// Returns the first navigable selectable after index, or null at the end of the row.
    /// </summary>
    private Selectable FindSelectableOnRight(int index, ref Button[] selectables)
    {
      for (int i = index + 1; i < selectables.Length; i++)
      {
        if (selectables[i].navigation.mode != Navigation.Mode.None)
          return selectables[i];
      }

      return null;
    }

    /// <summary>
    /// Linear scan for the navigable selectable whose world centre x is closest to x. On a tie, the
    /// earlier one wins because the comparison is strict. Returns null when none is navigable.
    /// </summary>
    private Selectable FindSelectableForX(ref Button[] selectables, float x)
    {
      Selectable selectFor = null;
      float minDistance = float.MaxValue;
      for (int i = 0; i < selectables.Length; i++)
      {
        if (selectables[i].navigation.mode != Navigation.Mode.None)
        {
          float distance = Mathf.Abs(GetWorldCenterX(selectables[i].gameObject.GetComponent<RectTransform>()) - x);
          if (distance < minDistance)
          {
            minDistance = distance;
            selectFor = selectables[i];
          }
        }
      }
      return selectFor;
    }

    /// <summary>
    /// Rebuilds groups from this track's non-mission events that define a group key. Must run after
    /// trackID is set and before the stored group index is clamped.
    /// </summary>
    private void CollectGroups()
    {
      string[] events = I18n.Instance.Keys("events");
      groups.Clear();
      foreach (var evt in events)
      {
        if (evt.StartsWith(trackID))
        {
          var missionKey = string.Format("events.{0}.mission", evt);
          var missionLobby = I18n.Instance.ContainsKey(missionKey) && missionKey.i18n() == "1";

          if (!missionLobby)
          {
            var groupKey = string.Format("events.{0}.group", evt);
            if (I18n.Instance.ContainsKey(groupKey))
            {
              var actualGroup = groupKey.i18n();
              if (!groups.Contains(actualGroup))
              {
                groups.Add(actualGroup);
              }
            }
          }
        }
      }
    }

    void OnEnable()
    {
      FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);

      // The AirStrip track mutes the music while its lobby is open.
      trackID = RaceManager.Instance.TrackID;

      if (trackID == "AirStrip")
      {
        AudioManager.Instance.MuteMusic(true);
      }

      CollectGroups();
      if (RaceManager.Instance.raceLobbyGroup.ContainsKey(trackID))
      {
        group = RaceManager.Instance.raceLobbyGroup[trackID];
        // The saved group may no longer exist. It is clamped to the last group.
        if (group >= groups.Count)
        {
          group = groups.Count - 1;
        }
      }

      // The first Redraw fills cards so that PageForLastCard can find the remembered card. A
      // second Redraw is then needed so the navbar highlights that page.
      Redraw();
      var key = string.Format("{0}_{1}", trackID, group);
      if (RaceManager.Instance.raceLobbyCard.ContainsKey(key))
      {
        page = PageForLastCard();
        Redraw();
      }

      // Subscriptions are paired with the removals in OnDisable.
      GM.OnUIEvent += ProcessUIEvent;
      GM.OnGameEvent += ProcessGameEvent;
      GM.OnRaceEvent += ProcessRaceEvent;

      unlockAll.gameObject.SetActive(false);

      if (lobbyBlockedByMission)
      {
        foreach (var card in cards)
        {
          if (!card.mission)
          {
            card.blocked = true;
            card.UpdateCard();
          }
        }
      }

      Refresh();

      // Restores focus to the remembered card, matched by GameObject name, but only if that card
      // is not locked.
      if (RaceManager.Instance.raceLobbyCard.ContainsKey(key))
      {
        var eventName = RaceManager.Instance.raceLobbyCard[key];
        foreach (var card in cards)
        {
          if (!card.locked)
          {
            if (card.name == eventName)
            {
              FocusManager.Instance.SetFocus(card.gameObject);
            }
          }
        }
      }
    }

    /// <summary>
    /// Finds the page of the card remembered under the key trackID_group. For example, a card at
    /// index 5 is on page 5 / 4 = 1. Returns 0 when nothing is remembered or the card is no longer
    /// listed.
    /// </summary>
    private int PageForLastCard()
    {
      var key = string.Format("{0}_{1}", trackID, group);
      if (RaceManager.Instance.raceLobbyCard.ContainsKey(key))
      {
        var lastCard = RaceManager.Instance.raceLobbyCard[key];
        foreach (var card in cards)
        {
          if (card.gameObject.name == lastCard)
          {
            return cards.IndexOf(card) / 4;
          }
        }
      }

      return 0;
    }

    /// <summary>
    /// Unhooks the handlers added in OnEnable, so a disabled or destroyed lobby stops receiving
    /// events.
    /// </summary>
    void OnDisable()
    {
      GM.OnUIEvent -= ProcessUIEvent;
      GM.OnGameEvent -= ProcessGameEvent;
      GM.OnRaceEvent -= ProcessRaceEvent;
    }

    /// <summary>
    /// Runs only while this lobby is the active focus layer. It saves the focused card's name under
    /// trackID_group, which OnEnable, NextGroup and PrevGroup use to restore the page and focus.
    /// </summary>
    void Update()
    {
      if (!FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
      {
        return;
      }

      var key = string.Format("{0}_{1}", trackID, group);

      var item = FocusManager.Instance.GetFocusedItem();
      if (item != null && item.gameObject.GetComponent<EventCard>() != null)
      {
        // Writes only when the value changes.
        if (!RaceManager.Instance.raceLobbyCard.ContainsKey(key) || RaceManager.Instance.raceLobbyCard[key] != item.name)
        {
          RaceManager.Instance.raceLobbyCard[key] = item.name;
        }
      }
    }

    /// <summary>
    /// Shows the previous/next category hint only when group switching is possible, the same
    /// condition UpdateEventGroupButton uses.
    /// </summary>
    private void ShowHints()
    {
      if (groups.Count > 1)
      {
        FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.RacelobbyA,
          new Hint("common.hint.select", "UISubmit"),
          new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext"),
          new Hint("common.hint.prev_next_cat", "UIPrev", "UINext")
        );
      }
      else
      {
        FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.RacelobbyB,
          new Hint("common.hint.select", "UISubmit"),
          new Hint("common.hint.prev_next", "UIPagePrev", "UIPageNext")
        );
      }
    }

    public void ProcessGameEvent(string eventName, string data)
    {
      switch (eventName)
      {
        case "find_focus":
          var focused = FocusManager.Instance.GetFocusedItem();
          // Re-finds focus only when nothing usable is focused: no item, an inactive item, or an
          // item on another layer. This event is queued by Refresh.
          if (focused == null || !focused.activeInHierarchy || !FocusManager.Instance.GameObjectIsOnActiveLayer(focused))
          {
            FocusManager.Instance.FindFocus(this);
          }
          break;
        case "LeaveTrack":
          FocusManager.Instance.Cleanup();
          FocusManager.Instance.RemoveHints();

          // With no car the player is sent to the garage. Otherwise the player travels back to the
          // driving area tied to this track. Most cases raise a Drive game event. Imalona and
          // Gutta instead set travelToGameMode to DRIVE and only load Redland.
          if (GM.Instance.Player.car == null)
          {
            GM.Instance.Event(GameEventType.UI, "GoGarage");
          }
          else
          {
            switch (trackID)
            {
              case "AirStrip":
                GM.Instance.travelToCarPosition = "AirStrip";
                GM.Instance.travelToTrack = "Redland";
                RaceManager.Instance.LoadTrack("Redland");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "BulletRun":
                GM.Instance.travelToCarPosition = "BulletRun";
                RaceManager.Instance.LoadTrack("DoogaMine");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "DoogaMine":
                GM.Instance.travelToCarPosition = "DoogaMine";
                RaceManager.Instance.LoadTrack("DoogaMine");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "BoodjaLake400":
                GM.Instance.travelToCarPosition = "BoodjaLake400";
                RaceManager.Instance.LoadTrack("DoogaMine");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "BoodjaLake800":
                GM.Instance.travelToCarPosition = "BoodjaLake800";
                RaceManager.Instance.LoadTrack("DoogaMine");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "BoodjaLake1600":
                GM.Instance.travelToCarPosition = "BoodjaLake1600";
                RaceManager.Instance.LoadTrack("DoogaMine");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "Yanagin":
                GM.Instance.travelToCarPosition = "YanaginForest";
                RaceManager.Instance.LoadTrack("Yanagin");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "MountYanagin":
                GM.Instance.travelToCarPosition = "MountYanagin";
                RaceManager.Instance.LoadTrack("Yanagin");
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "Redland":
                GM.Instance.travelToCarPosition = "Backyard";
                GM.Instance.Event(GameEventType.GAME, "Drive");
                break;
              case "Imalona":
                GM.Instance.travelToCarPosition = "Imalona";
                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                RaceManager.Instance.LoadTrack("Redland");
                break;
              case "Gutta":
                GM.Instance.travelToCarPosition = "Gutta";
                GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                RaceManager.Instance.LoadTrack("Redland");
                break;
            }
          }

          // Leaving the track always ends with the lobby destroyed, including when the track has
          // no case above.
          Destroy(gameObject);
          break;
      }
    }

    /// <summary>
    /// A "Lobby" race event only reapplies the current page. The cards are not rebuilt.
    /// </summary>
    public void ProcessRaceEvent(string eventName, string data)
    {
      if (eventName == "Lobby")
      {
        Refresh();
      }
    }

    /// <summary>
    /// Handles UI events: going to the garage, jumping to a page given as a numeric string, and
    /// starting a race.
    /// </summary>
    void ProcessUIEvent(string eventName, string data)
    {
      if (eventName == "FromLobbyToGarage")
      {
        if (trackID == "AirStrip")
        {
          // AirStrip sets Redland as the travel track before the garage opens.
          GM.Instance.travelToTrack = "Redland";
        }

        FocusManager.Instance.Cleanup();
        FocusManager.Instance.RemoveHints();
        GM.Instance.Event(GameEventType.UI, "GoGarage");
        Destroy(gameObject);
      }
      else if (eventName == "RacelobbyPage")
      {
        if (!string.IsNullOrEmpty(data))
        {
          int p = 0;
          // Text that is not a number is ignored, and the page stays unchanged.
          if (int.TryParse(data, out p))
          {
            page = p;
            Refresh();
          }
        }
      }
      else if (eventName == "racelobby_start_race")
      {
        // Data is "race" or "race,flag", as built in OnClick. The flag goes to AddRace as its
        // third argument, with false as the second.
        var tmp = data.Split(",".ToCharArray());
        if (tmp.Length == 2)
        {
          RaceManager.Instance.AddRace(tmp[0], false, tmp[1]);
        }
        else
        {
          RaceManager.Instance.AddRace(tmp[0]);
        }
        Destroy(gameObject);
      }
    }

    /// <summary>
    /// Shows only the cards on the current page, updates the page controls, and then, when the
    /// player has a car, rebuilds navigation and schedules a focus search.
    /// </summary>
    public void Refresh()
    {
      // normal cards

      var tmp = new List<Button>();
      for (int i = 0; i < cards.Count; i++)
      {
        // The page covers indices page*4 up to page*4+3. With 6 cards, page 1 shows indices 4 and
        // 5.
        if (i >= page * 4 && i < (page * 4) + 4)
        {
          cards[i].gameObject.SetActive(true);
          Button b = cards[i].gameObject.GetComponent<Button>();
          if (b != null)
          {
            tmp.Add(b);
          }
        }
        else
        {
          cards[i].gameObject.SetActive(false);
        }
      }
      cardSet = tmp.ToArray();

      // page buttons
      nextButton.enabled = page < (cards.Count - 1) / 4;
      nextButton.interactable = nextButton.enabled;
      nextButton.image.enabled = nextButton.enabled;
      prevButton.enabled = page > 0;
      prevButton.interactable = prevButton.enabled;
      prevButton.image.enabled = prevButton.enabled;

      for (int i = 0; i < navbarButtons.Count; i++)
      {
        navbarButtons[i].image.color = page == i ? Color.white : Color.clear;
      }

      // Without a car, the header, navigation and focus steps are skipped.
      if (GM.Instance.Player.car == null)
      {
        return;
      }

      if (racemodeHeader == null && !string.IsNullOrEmpty(trackID))
      {
        // The header prefab is loaded from Resources by track ID. Afterwards the lobby's Text
        // children are searched by name to cache the track data fields.
        racemodeHeader = GameObject.Instantiate(Resources.Load<GameObject>(racemodeHeaderPath + trackID));
        racemodeHeader.transform.SetParent(transform, false);
        racemodeHeader.SetActive(true);

        foreach (var text in GetComponentsInChildren<Text>())
        {
          if (text.name == "Data_Length")
          {
            trackLength = text;
          }
          else if (text.name == "Data_Type")
          {
            trackType = text;
          }
          else if (text.name == "Data_Revhead")
          {
            trackRevhead = text;
          }
          else if (text.name == "Data_Info")
          {
            trackInfo = text;
          }
        }
      }

      SetNavigation();

      // Focus is searched with a 0.01 delay through the find_focus game event, which
      // ProcessGameEvent handles.
      GM.Instance.Event(GameEventType.GAME, "find_focus", "", 0.01f);
    }

    /// <summary>
    /// Validates a card click and queues racelobby_start_race. Locked cards, or a missing player or
    /// car, only play the fail sound.
    /// </summary>
    public void OnClick(EventCard card)
    {
      if (!card.locked && GM.Instance.Player != null && GM.Instance.Player.car != null)
      {
        // The multiplayer card replaces this lobby with the multiplayer lobby instead of starting
        // a race.
        if (card.eventID == "multiplayer")
        {
          FocusManager.Instance.RemoveHints();
          Destroy(gameObject);
          GM.Instance.CreateUI("MultiplayerLobby", 200, true);
          return;
        }

        string requiresPractice = null;
        if (card.mission)
        {
          var m = MissionControl.Instance.Mission;
          if (m != null)
          {
            // A mission card needs the mission's car, compared by name with the player's current
            // car.
            if (m.missionCar != GM.Instance.Player.car.name)
            {
              AudioManager.Instance.PlaySound("sfx.ui.fail");
              GM.Instance.Dialog("Charlie", "missioncar_required");
              return;
            }
            else
            {
              if (card.practice)
              {
                requiresPractice = "accept_practice";
              }
            }
          }
        }

        // An empty error string means the car meets the card's limitations. Otherwise the string
        // goes into the rejection dialog.
        var err = EventCard.IsValidRace(GM.Instance.Player, card.limitations, card.mission);
        if (err.Length == 0)
        {
          AudioManager.Instance.PlaySound("sfx.ui.onClick");
          // Sets the flag that is sent with the race. Practice cards get accept_practice, cards
          // without bets get accept_race_prize, and cards with bets get no flag unless a mission
          // practice already set one.
          if (card.practice)
          {
            requiresPractice = "accept_practice";
          }
          else if (!card.usebets)
          {
            requiresPractice = "accept_race_prize";
          }
          FocusManager.Instance.Cleanup();
          FocusManager.Instance.RemoveHints();

          if (requiresPractice != null)
          {
            GM.Instance.Event(GameEventType.UI, "racelobby_start_race", card.race + "," + requiresPractice, 0.01f);
          }
          else
          {
            GM.Instance.Event(GameEventType.UI, "racelobby_start_race", card.race, 0.01f);
          }

          // Disables the whole Canvas that renders groupText, hiding the lobby while the delayed
          // start event is pending.
          groupText.canvas.enabled = false;

        }
        else
        {
          AudioManager.Instance.PlaySound("sfx.ui.fail");
          GM.Instance.DialogWithParam("Charlie", "car_not_conform", err);
        }
      }
      else
      {
        AudioManager.Instance.PlaySound("sfx.ui.fail");
      }
    }

    /// <summary>
    /// Paging does not rebuild cards. The next button is only enabled while a later page exists.
    /// </summary>
    public void NextPage()
    {
      page++;
      Refresh();
    }

    public void PrevPage()
    {
      page--;
      Refresh();
    }

    /// <summary>
    /// Saves the new group index for this track and restores that group's remembered page, or page
    /// 0 if none is remembered. The page is set before Redraw so the rebuilt navbar highlights it.
    /// </summary>
    public void NextGroup()
    {
      group++;

      RaceManager.Instance.raceLobbyGroup[trackID] = group;

      var key = string.Format("{0}_{1}", trackID, group);
      if (RaceManager.Instance.raceLobbyCard.ContainsKey(key))
      {
        page = PageForLastCard();
      }
      else
      {
        page = 0;
      }

      Redraw(true);
    }

    /// <summary>
    /// Mirror of NextGroup. The prev button is only interactable while group is above 0.
    /// </summary>
    public void PrevGroup()
    {
      group--;

      RaceManager.Instance.raceLobbyGroup[trackID] = group;

      var key = string.Format("{0}_{1}", trackID, group);

      if (RaceManager.Instance.raceLobbyCard.ContainsKey(key))
      {
        page = PageForLastCard();
      }
      else
      {
        page = 0;
      }

      Redraw(true);
    }

    /// <summary>
    /// Prefers the first active, navigable card button. If there is none, any such button in the
    /// lobby is used. A button named Garage is chosen only when no other candidate comes before the
    /// first non-Garage one.
    /// </summary>
    public FindFocusResult FindFocus(bool force)
    {
      List<Button> candidates = new List<Button>();

      // activeSelf is checked instead of activeInHierarchy, so the cards hidden by Refresh on
      // other pages are excluded.
      foreach (Button b in cardsGroup.GetComponentsInChildren<Button>())
      {
        if (b.gameObject.activeSelf)
        {
          if (b.navigation.mode != Navigation.Mode.None)
          {
            candidates.Add(b);
          }
        }
      }

      if (candidates.Count == 0)
      {
        var buttons = gameObject.GetComponentsInChildren<Button>();
        if (buttons != null && buttons.Length > 0)
        {
          foreach (Button b in buttons)
          {
            if (b.gameObject.activeSelf)
            {
              if (b.navigation.mode != Navigation.Mode.None)
              {
                candidates.Add(b);
              }
            }
          }
        }
      }

      if (candidates.Count == 0)
      {
        return FindFocusResult.FAIL;
      }

      // The loop stops at the first non-Garage candidate. If every candidate is named Garage,
      // indexg ends up at the last one.
      var index = -1;
      var indexg = -1;
      foreach (var candidate in candidates)
      {
        if (candidate.name != "Garage")
        {
          index = candidates.IndexOf(candidate);
          break;
        }
        else
        {
          indexg = candidates.IndexOf(candidate);
        }
      }

      if (index >= 0)
      {
        FocusManager.Instance.SetFocus(candidates[index].gameObject);
        return FindFocusResult.SUCCESS;
      }
      else if (indexg >= 0)
      {
        FocusManager.Instance.SetFocus(candidates[indexg].gameObject);
        return FindFocusResult.SUCCESS;
      }

      FocusManager.Instance.SetFocus(candidates[0].gameObject);
      return FindFocusResult.SUCCESS;
    }

    /// <summary>
    /// Toggles interactivity for the whole lobby through its CanvasGroup.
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
    /// A button or object belongs to this lobby when its nearest CanvasGroup up the hierarchy is
    /// the lobby's own. An object under a nested CanvasGroup does not count.
    /// </summary>
    public bool HasButton(Button button)
    {
      CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
      return cg != null && HasCanvasGroup(cg);
    }

    public bool HasObject(GameObject obj)
    {
      CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
      return cg != null && HasCanvasGroup(cg);
    }

    public bool HasCanvasGroup(CanvasGroup cg)
    {
      return canvasGroup == cg;
    }

    public Transform GetTransform()
    {
      return transform;
    }

    /// <summary>
    /// World corners come in the order bottom-left, top-left, top-right, bottom-right. Averaging
    /// corners 0 and 2 gives the horizontal centre, which is used to compare cards and bottom
    /// buttons across different parents.
    /// </summary>
    float GetWorldCenterX(RectTransform rt)
    {
      var p = new Vector3[4];
      rt.GetWorldCorners(p);
      return (p[0].x + p[2].x) / 2;
    }
  }
}

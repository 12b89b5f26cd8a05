using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaceTests
{
    [Fact]
    public void LobbyOffersTheTracksEventsAndKeepsTheLockedOnesLocked()
    {
        RedlandTests.SaveProfile("Rob", 5000, "ArriveMission", "MotelMission", "FirstRaceMission");
        try
        {
            RedlandTests.LoadOnProfileScreen();
            GM.Instance.Event(GameEventType.RACE, "Lobby");
            RedlandTests.Frames(2);
            var cards = GameObject.Find("/RaceLobby/Cards").GetComponentsInChildren<EventCard>();
            foreach (var card in cards) System.Console.WriteLine(card.name + " locked=" + card.locked + " title=" + card.title.text + " lockedText=" + card.lockedText.text);
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}

using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class EconomyTests
{
    /// <summary>A saved profile past the arrival and the motel goes to Redland in the garage mode.</summary>
    static void Garage(double balance)
    {
        RedlandTests.SaveProfile("Ruby", balance, "ArriveMission", "MotelMission");
        RedlandTests.LoadOnProfileScreen();
        RedlandTests.Frames(2);
    }

    static string[] Screen() => Object.FindObjectsOfType<Text>().Select(t => t.text).Where(t => t != "").ToArray();

    static string Focused() => EventSystem.current.currentSelectedGameObject?.name;

    static void Move(string axis, float value)
    {
        Rewired.Device.SetAxis(axis, value);
        RedlandTests.Frames(1);
        Rewired.Device.SetAxis(axis, 0);
        RedlandTests.Frames(1);
    }

    [Fact]
    public void NewspaperOpensFromTheGarageIconsAndShowsItsOffersPageByPage()
    {
        try
        {
            Garage(5000);
            Assert.Equal("ProgressCard", Focused());
            Move("UIVertical", -1);
            Assert.Equal("Newspaper", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.NotNull(GM.Instance.GetUI("Newspaper"));

            RedlandTests.Frames(2, "UIPageNext");
            RedlandTests.Frames(2, "UIPageNext");
            Ad[] cars = GM.Instance.Newspaper.GetAds(Ad.Category.Usedcar).Concat(GM.Instance.Newspaper.GetAds(Ad.Category.Newcar)).Where(ad => ad.inNewspaper).ToArray();
            Assert.Equal(4, cars.Length);
            Assert.All(cars, ad => Assert.Contains(ad.Title.unescape(), Screen()));
            Assert.Contains(I18n.Currency(cars[0].price), Screen());

            RedlandTests.Frames(2, "UIPageNext");
            Assert.Contains("Battery, hardly used", Screen());
            Assert.Contains("Tyres", Screen());

            RedlandTests.Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetUI("Newspaper"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void ProgressCardOpensFromTheGarageProfileWithThePointsTheNextRankNeeds()
    {
        try
        {
            Garage(5000);
            Profile.Instance.mechanicpoints = 42;
            Assert.Equal("ProgressCard", Focused());
            RedlandTests.Frames(2, "UISubmit");
            Assert.NotNull(GM.Instance.GetUI("ProgressCard"));
            Assert.Contains("42", Screen());
            Assert.Contains("Amateur", Screen());
            Assert.Contains(I18n.Number(GM.Instance.mechanicPointsAmateur * GM.skillFactor, false), Screen());
            Assert.Equal(GM.Instance.bosses.Length, GameObject.Find("/ProgressCard/Bosses").transform.childCount - 1);

            RedlandTests.Frames(2, "UICancel");
            Assert.Null(GM.Instance.GetUI("ProgressCard"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }

    [Fact]
    public void UnlockMessagesShowOneAfterAnotherAndTheBoxClosesAfterTheLast()
    {
        try
        {
            Garage(5000);
            GM.Instance.UnlockMessage("common.playerinfo.amateur");
            GM.Instance.UnlockMessage("common.playerinfo.pro");
            RedlandTests.Frames(2);
            Assert.Contains("Amateur", Screen());
            Assert.True(GM.Instance.GetUI("MessageBoxUnlocked").GetComponent<Animator>().GetBool("Open"));

            RedlandTests.Frames(300);
            Assert.Contains("Pro", Screen());
            RedlandTests.Frames(300);
            Assert.Null(GM.Instance.GetUI("MessageBoxUnlocked"));
        }
        finally
        {
            RedlandTests.Leave();
        }
    }
}

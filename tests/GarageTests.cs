/*
 * Drives the garage scene through its menus and checks what the Garage component saves to
 * PlayerPrefs, shows in its dialogs and pays. Each test inherits FreshStart, so PlayerPrefs, the
 * shown-ad list and the random seed are reset before it runs. The assembly attribute runs the
 * tests one at a time because they share that global state. LoadGarage is the common entry point:
 * it loads level 0, runs it briefly and returns the Garage component. Calling LoadGarage again
 * reloads the scene while PlayerPrefs persist, which lets the tests check that awards are not paid
 * twice.
 */
using System.IO;
using AppodealAds.Unity.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from cleared PlayerPrefs and loads the example's scenes afresh.
public abstract class FreshStart
{
	/// <summary>
	/// xUnit creates a new test-class instance for each test, so this reset runs before every test;
	/// seeding Random with 1 makes any random choices in the scenes repeat from run to run.
	/// </summary>
	protected FreshStart()
	{
		Scenes.Build();
		PlayerPrefs.DeleteAll();
		// Shown is cleared because the ad assertions compare the whole list, e.g. exactly { 8 }
		// after the first load.
		Appodeal.Shown.Clear();
		UnityEngine.Random.InitState(1);
	}
}

public class GarageTests : FreshStart
{
	internal static Garage LoadGarage()
	{
		// The short run lets the scene's start-up code write PlayerPrefs before the caller reads
		// them.
		Application.LoadLevel(0);
		Engine.Run(0.1f);
		return GameObject.Find("Garage").GetComponent<Garage>();
	}

	/// <summary>
	/// Reads the label of the named child, "Text" by default, so dialog contents can be compared as
	/// plain strings.
	/// </summary>
	static string Text(GameObject g, string child = "Text") { return g.transform.Find(child).GetComponent<Text>().text; }

	[Fact]
	public void FirstOpeningShowsCareerAndPaysEachProgressAwardOnce()
	{
		// With Race1 done and Race2 not, one of the two races is finished, hence the expected 50%
		// and the 10000 award.
		PlayerPrefs.SetInt("Race1", 1);
		var garage = LoadGarage();
		Assert.Equal(1, PlayerPrefs.GetInt("NewGame"));
		Assert.Equal(1, PlayerPrefs.GetInt("Escort"));
		Assert.True(garage.Races[0].transform.Find("done").gameObject.activeSelf);
		Assert.False(garage.Races[1].transform.Find("done").gameObject.activeSelf);
		Assert.Equal("50%", garage.ProgressText.text);
		Assert.Equal(10000, PlayerPrefs.GetInt("Money"));
		Assert.Contains("50% of Career", Text(garage.WinDialog));
		Assert.Equal("10000$", garage.Bank.text);
		// Reloading with the same PlayerPrefs must leave Money at 10000, which is how the single
		// payment is checked.
		garage = LoadGarage();
		Assert.Equal(10000, PlayerPrefs.GetInt("Money"));
	}

	[Fact]
	public void LastRaceResultOpensItsDialogAndHoldsTheAwardsUntilOk()
	{
		// With RaceState set, the matching dialog shows the text stored under that state's own
		// key, here "Lose".
		PlayerPrefs.SetString("RaceState", "Lose");
		PlayerPrefs.SetString("Lose", "lost");
		Assert.Equal("lost", Text(LoadGarage().LoseDialog));

		PlayerPrefs.SetInt("Race1", 1);
		PlayerPrefs.SetString("RaceState", "Win");
		PlayerPrefs.SetString("Win", "won");
		var garage = LoadGarage();
		Assert.Equal("won", Text(garage.WinDialog));
		// Money stays 0 while the win dialog is open; only Ok clears RaceState and pays the 10000.
		Assert.Equal(0, PlayerPrefs.GetInt("Money"));
		garage.Ok();
		Assert.Equal("", PlayerPrefs.GetString("RaceState"));
		Assert.False(garage.LoseDialog.activeSelf);
		Assert.Equal(10000, PlayerPrefs.GetInt("Money"));
	}

	[Fact]
	public void RateDialogAndAdComeOnlyWhenTheGarageLoadsAfterTenSeconds()
	{
		var garage = LoadGarage();
		Assert.False(garage.RateDialog.activeSelf);
		// The ad lists are compared as whole sequences, so order matters: the load after
		// Engine.Run(10) appends 8 then 2.
		Assert.Equal(new[] { 8 }, Appodeal.Shown);
		Engine.Run(10);
		garage = LoadGarage();
		Assert.True(garage.RateDialog.activeSelf);
		Assert.Equal(new[] { 8, 8, 2 }, Appodeal.Shown);
		// Rated set to 1 keeps the rate dialog hidden even after the ten-second mark.
		PlayerPrefs.SetInt("Rated", 1);
		Assert.False(LoadGarage().RateDialog.activeSelf);
	}

	[Fact]
	public void ConnectivityCheckPrintsItsResult()
	{
		var output = new StringWriter();
		// The previous writer is kept and restored so later output returns to the console;
		// carriage returns are stripped so either line ending compares equal.
		var console = System.Console.Out;
		System.Console.SetOut(output);
		LoadGarage();
		// The first load runs with no network and the second with NetworkUp, giving the two lines
		// in that order.
		Engine.NetworkUp = true;
		LoadGarage();
		System.Console.SetOut(console);
		Assert.Equal("NoConnection!\nConnected!\n", output.ToString().Replace("\r", ""));
	}

	[Fact]
	public void ShopPreviewsTheNextCarAndBuysItWithEnoughMoneyOnly()
	{
		var garage = LoadGarage();
		garage.GoCarShop();
		Engine.Frame();
		Assert.True(garage.CarShopMenu.activeSelf);
		Assert.Equal("Escort\n150 HP \n1100 KG", garage.CarSpec.text);
		Assert.Equal("DRIVE!", garage.BuyCarBtn.text);
		garage.NextCar();
		Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
		Assert.Equal("Coupe", GameObject.FindGameObjectWithTag("Player").name);
		Assert.Equal("8000$", garage.CarPrice.text);
		Assert.True(garage.CarPrice.transform.parent.gameObject.activeSelf);
		Assert.Equal("BUY!", garage.BuyCarBtn.text);

		// With 0 money the purchase fails, so the shop stays open and neither Car nor Coupe is
		// written.
		garage.BuyCar();
		Assert.True(garage.CarShop);
		Assert.Equal(0, PlayerPrefs.GetInt("Car"));
		Assert.Equal(0, PlayerPrefs.GetInt("Coupe"));
		garage.PrevCar();
		Assert.Equal("Escort", GameObject.FindGameObjectWithTag("Player").name);
		garage.NextCar();

		// With 9000 the 8000 price is taken, leaving 1000, and Coupe becomes owned and selected.
		PlayerPrefs.SetInt("Money", 9000);
		garage.BuyCar();
		Assert.False(garage.CarShop);
		Assert.Equal(1000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("Car"));
		Assert.Equal(1, PlayerPrefs.GetInt("Coupe"));
	}

	[Fact]
	public void BackReturnsThePreviewToTheChosenCarAndAnOwnedCarIsFree()
	{
		var garage = LoadGarage();
		garage.GoCarShop();
		garage.NextCar();
		// Back restores the preview to the saved car, index 0, even after NextCar moved it.
		garage.Back();
		Assert.Equal("Escort", GameObject.FindGameObjectWithTag("Player").name);
		Assert.Equal(0, garage.car);

		// Once Coupe is owned its button reads DRIVE! and choosing it leaves Money at 0.
		PlayerPrefs.SetInt("Coupe", 1);
		garage.GoCarShop();
		garage.NextCar();
		Assert.Equal("DRIVE!", garage.BuyCarBtn.text);
		garage.BuyCar();
		Assert.Equal(1, PlayerPrefs.GetInt("Car"));
		Assert.Equal(0, PlayerPrefs.GetInt("Money"));
	}

	[Fact]
	public void StartRaceStoresTheButtonsLabelsAndLoadsTheMapAndRetryReloadsIt()
	{
		var garage = LoadGarage();
		garage.GoCareer();
		Engine.Frame();
		Assert.True(garage.RacesMenu.activeSelf);
		Assert.False(garage.CarShopMenu.activeSelf);
		garage.Back();
		Engine.Frame();
		Assert.False(garage.RacesMenu.activeSelf);
		// StartRace takes the race button object; the expected 5000, 2 and 3 come from that
		// button's labels, and the map loads on the next frame.
		garage.StartRace(garage.Races[1]);
		Assert.Equal(5000, PlayerPrefs.GetInt("Prize"));
		Assert.Equal(2, PlayerPrefs.GetInt("Laps"));
		Assert.Equal(3, PlayerPrefs.GetInt("Difficult"));
		Assert.Equal("Race2", PlayerPrefs.GetString("CurrentRace"));
		Assert.Equal("Track", PlayerPrefs.GetString("CurrentMap"));
		Engine.Frame();
		Assert.Equal("Track", Application.loadedLevelName);

		PlayerPrefs.SetString("RaceState", "Lose");
		garage = LoadGarage();
		// RetryRace clears RaceState and reloads the Track scene.
		garage.RetryRace();
		Engine.Frame();
		Assert.Equal("", PlayerPrefs.GetString("RaceState"));
		Assert.Equal("Track", Application.loadedLevelName);
	}

	[Fact]
	public void FreeCashPaysHidesAndShowsOneAdAndItsButtonWobbles()
	{
		var garage = LoadGarage();
		garage.FreeCash.SetActive(true);
		Engine.Run(0.1f);
		// A nonzero z angle after a short run is how the wobble is detected.
		Assert.NotEqual(0f, garage.FreeCash.transform.localEulerAngles.z);
		// Clearing the list here means only GetFreeCash's ad is counted.
		Appodeal.Shown.Clear();
		garage.GetFreeCash();
		Engine.Run(0.1f);
		Assert.Equal(150, PlayerPrefs.GetInt("Money"));
		Assert.False(garage.FreeCash.activeSelf);
		Assert.Equal(new[] { 2 }, Appodeal.Shown);
	}

	[Fact]
	public void RateMoreGamesLaterNeverAndExit()
	{
		var garage = LoadGarage();
		garage.RateDialog.SetActive(true);
		garage.LaterRate();
		Assert.False(garage.RateDialog.activeSelf);
		Assert.Equal(0, PlayerPrefs.GetInt("Rated"));
		garage.MoreGames();
		Assert.Contains("developer", Engine.OpenedURL);
		garage.RateDialog.SetActive(true);
		garage.RateGame();
		Assert.Contains("details?id=", Engine.OpenedURL);
		Assert.Equal(1, PlayerPrefs.GetInt("Rated"));
		Assert.False(garage.RateDialog.activeSelf);
		// DeleteAll resets Rated to 0, so the 1 read afterwards comes from NeverRate alone.
		PlayerPrefs.DeleteAll();
		garage.NeverRate();
		Assert.Equal(1, PlayerPrefs.GetInt("Rated"));
		garage.Exit();
		Assert.True(Engine.Quitted);
	}
}

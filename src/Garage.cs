/*
 * Garage scene controller for the main menu, the career race list and the car shop. Money, the
 * chosen car, owned cars, finished races and the last race result all live in PlayerPrefs, which
 * carries state between this scene and the race scenes. Menu buttons only flip the Career and
 * CarShop flags, and FixedUpdate applies them to the panels on each step. ChangeCar swaps the
 * preview car and sets Price, which BuyCar then charges.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
 
[System.Serializable]
public class Garage : MonoBehaviour
{
    public string appKey;
    public bool Ready;
	public Transform Spawn;
	public int car;
    public Transform CamCentre;
	public float RotSpeed;
    public GameObject[] Races;
    public int RacesDone;
	public int Progress;
	public Text Bank;
	public Text ProgressText;
	public bool Career;
	public GameObject RacesMenu;
	public bool CarShop;
	public GameObject CarShopMenu;
	public Text CarSpec;
	public Text CarPrice;
	public Text BuyCarBtn;
	public GameObject WinDialog;
	public GameObject LoseDialog;
	public int Price;
	public GameObject FreeCash;
	public bool  rotate;
	public float timer;
	public GameObject RateDialog;

	public void  RateGame()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.CYDEVIO.ProjectGYMKHANA");
		// Setting Rated to 1 stops Start from opening the rate dialog again; NeverRate sets the
		// same key.
		PlayerPrefs.SetInt("Rated", 1);
		RateDialog.SetActive(false);
	}
	public void  MoreGames() {Application.OpenURL("https://play.google.com/store/apps/developer?id=CYDEVIO");}
	public void  LaterRate()	{RateDialog.SetActive(false);}
	public void  NeverRate()
	{
		PlayerPrefs.SetInt("Rated", 1);
		RateDialog.SetActive(false);
	}

	public void GoCarShop()
	{
		Career = false;
		CarShop = true;
		ChangeCar(PlayerPrefs.GetInt("Car"));
	}
	public void NextCar()
	{
		if (car < Spawn.GetComponent<SPAWN>().Cars.Length-1)
		{
			car++;
			ChangeCar(car);
		}
	}
	public void PrevCar()
	{
		if (car > 0)
		{
			car--;
			ChangeCar(car);
		}
	}
	public void BuyCar()
	{
		// A car counts as owned when the PlayerPrefs int under its prefab name is 1. An owned car
		// is only selected. An unowned car is bought when Money covers Price; with too little
		// money nothing happens and the shop stays open.
		if (PlayerPrefs.GetInt(Spawn.GetComponent<SPAWN>().Cars[car].name) != 1)
		{
			if (PlayerPrefs.GetInt("Money") >= Price)
			{
				PlayerPrefs.SetInt("Money", PlayerPrefs.GetInt("Money")-Price);
				PlayerPrefs.SetInt("Car", car);
				PlayerPrefs.SetInt(Spawn.GetComponent<SPAWN>().Cars[car].name, 1);
				Back();
			}
			}
		else
		{
			PlayerPrefs.SetInt("Car", car);
			Back();
		}
	}
	public void ChangeCar ( int i  )
	{
		// The previous preview is found by its Player tag and destroyed before the new car is
		// spawned. The clone is renamed to the prefab name so its PlayerPrefs ownership key
		// matches the lookup in BuyCar.
		Destroy(GameObject.FindGameObjectWithTag("Player"));
		var Veh = Instantiate(Spawn.GetComponent<SPAWN>().Cars[i], Spawn.transform.position, Spawn.transform.rotation);
		Veh.name = Spawn.GetComponent<SPAWN>().Cars[i].name;
		if (Application.platform == RuntimePlatform.Android)
			Veh.GetComponent<Car>().Android = true;
		CarSpec.text = Veh.name + "\n" + Veh.GetComponent<Car>().MaxEngineTorque.ToString() + " HP \n" + Veh.GetComponent<Rigidbody>().mass + " KG";
		CarPrice.text = Veh.GetComponent<Car>().Price.ToString() + "$";
		CarPrice.transform.parent.gameObject.SetActive( PlayerPrefs.GetInt(Veh.name) != 1); 
		Price = Veh.GetComponent<Car>().Price;
		if (PlayerPrefs.GetInt(Veh.name) != 1)
			BuyCarBtn.text = "BUY!";
		else 
			BuyCarBtn.text = "DRIVE!";
	}
	public void Ok()
	{
		WinDialog.SetActive(false);
		LoseDialog.SetActive(false);
		// Clearing RaceState keeps the win or lose dialog from coming back the next time the
		// garage loads. Progress awards that Start skipped after a race result are checked here
		// once the dialog is closed.
		PlayerPrefs.SetString("RaceState", string.Empty);
		if (Progress >= 25 && PlayerPrefs.GetInt("ProgressAwarded25") != 1)
			ProgressAward(4000, 25);
		if (Progress >= 50 && PlayerPrefs.GetInt("ProgressAwarded50") != 1)
			ProgressAward(6000, 50);
		if (Progress >= 100 && PlayerPrefs.GetInt("ProgressAwarded100") != 1)
			ProgressAward(10000, 100);
	}
	public void RetryRace()
	{
		PlayerPrefs.SetString("RaceState", string.Empty);
		Application.LoadLevel(PlayerPrefs.GetString("CurrentMap"));
	}
	public void ProgressAward (int prize, int prog  )
	{
		// Each threshold pays only once, because its key is set to 1 after crediting. When several
		// thresholds are reached together, for example Progress 50 with neither paid, both are
		// credited and WinDialog ends up showing the 50% text.
		if (PlayerPrefs.GetInt("ProgressAwarded" + prog) != 1)
		{
			WinDialog.SetActive(true);
			WinDialog.transform.Find("Text").GetComponent<Text>().text = "Congratulations! You passed " + prog + "% of Career! \n +" + prize + "$!";
			PlayerPrefs.SetInt("Money", PlayerPrefs.GetInt("Money") + prize );
			PlayerPrefs.SetInt("ProgressAwarded" + prog, 1);
		}
	}
	public void GetFreeCash()
	{
		PlayerPrefs.SetInt("Money", PlayerPrefs.GetInt("Money") + 150);
		FreeCash.SetActive( false);
		ShowAd();
	}
	public void ShowAd()
	{
		AppodealAds.Unity.Api.Appodeal.initialize(appKey);
		Ready = true;
	}
	public IEnumerator Start()
	{
		if (PlayerPrefs.GetInt("NewGame") != 1)
		{
			PlayerPrefs.SetInt("Escort", 1);
			PlayerPrefs.SetInt("NewGame", 1);
		}
		AppodealAds.Unity.Api.Appodeal.initialize(appKey);
        AppodealAds.Unity.Api.Appodeal.show(8);
		// Time.time counts seconds since the app started, so the ad and the rate prompt appear
		// only when the garage is entered after the first ten seconds, such as on the return from
		// a race.
		if (Time.time > 10)
		{
            ShowAd();
            if (PlayerPrefs.GetInt("Rated") != 1)
                RateDialog.SetActive(true);
        }
		car = PlayerPrefs.GetInt("Car");
        for (int r=0; r < Races.Length;r++)
			if (PlayerPrefs.GetInt(Races[r].name) == 1)
            {
                Races[r].transform.Find("done").gameObject.SetActive (true);
				RacesDone++;
			}
		// The 1f makes the division floating point. With 7 of 20 races done this gives 0.35 × 100
		// = 35, where integer division would give 0. The cast truncates, so 2 of 3 gives 66.
		Progress =(int)(1f* RacesDone / Races.Length * 100);
		ProgressText.text = Progress.ToString() + "%";
		if (PlayerPrefs.GetString("RaceState") == "Win")
		{
			WinDialog.SetActive(true);
			WinDialog.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("Win");
		}
		else 
		if (PlayerPrefs.GetString("RaceState") != "Lose")
			{
			if (Progress >= 25 && PlayerPrefs.GetInt("ProgressAwarded25") != 1)
				ProgressAward(4000, 25);
			if (Progress >= 50 && PlayerPrefs.GetInt("ProgressAwarded50") != 1)
				ProgressAward(6000, 50);
			if (Progress >= 100 && PlayerPrefs.GetInt("ProgressAwarded100") != 1)
				ProgressAward(10000, 100);
		}
		if (PlayerPrefs.GetString("RaceState") == "Lose")
		{
			LoseDialog.SetActive(true);
			LoseDialog.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetString("Lose");
		}
		WWW www = new WWW("http://google.com");
		yield return www;
		if (www.error != null)
		{
			print("NoConnection!");
		}
		else
		{
			print("Connected!");
			if (Random.Range(0, 3) == 1)
				FreeCash.SetActive(true);
		}
	}
	public void  FixedUpdate()
	{
		if (FreeCash.activeSelf)
		{
			if (timer>=0.3f)
			{
				timer = 0;
				rotate = !rotate;
			}
			else
				timer += Time.deltaTime;
			if (rotate) FreeCash.GetComponent<RectTransform>().Rotate(0,0,2);
			else FreeCash.GetComponent<RectTransform>().Rotate(0,0,-2);
		}
        // Two ad types are checked in order, and the first one that is loaded is shown once for
        // each Ready request.
        if (AppodealAds.Unity.Api.Appodeal.isLoaded(2))
        {
            if (Ready)
            {
                AppodealAds.Unity.Api.Appodeal.show(2);
                Ready = false;
            }
        }
        else
            if (AppodealAds.Unity.Api.Appodeal.isLoaded(1))
            if (Ready)
            {
                AppodealAds.Unity.Api.Appodeal.show(1);
                Ready = false;
            }
        Bank.text = PlayerPrefs.GetInt("Money") + "$";
		CamCentre.Rotate(0, -RotSpeed/5, 0);
		RacesMenu.SetActive(Career);
		CarShopMenu.SetActive(CarShop);
	}
	public void StartRace (GameObject Obj)
	{
		// Race settings come from the child Text labels of the clicked race entry, and
		// Convert.ToInt32 throws if a label is not a whole number. CurrentMap is the scene name
		// that RetryRace reloads.
		PlayerPrefs.SetInt("Prize", System.Convert.ToInt32(Obj.transform.Find("Prize").GetComponent<Text>().text));
		PlayerPrefs.SetInt("Laps", System.Convert.ToInt32(Obj.transform.Find("Laps").GetComponent<Text>().text));
		PlayerPrefs.SetInt("Difficult", System.Convert.ToInt32(Obj.transform.Find("Difficult").GetComponent<Text>().text));
		PlayerPrefs.SetString("CurrentRace",Obj.name);
		PlayerPrefs.SetString("CurrentMap",Obj.transform.Find("Map").GetComponent<Text>().text);
		AppodealAds.Unity.Api.Appodeal.show(8);
		Application.LoadLevel(Obj.transform.Find("Map").GetComponent<Text>().text);
	}
	public void Back()
	{
		if (Career)
			Career = false;
		// Leaving the shop puts the saved car back into the preview and the index, so browsing
		// without buying leaves the choice unchanged.
		if (CarShop){
			CarShop = false;
			ChangeCar(PlayerPrefs.GetInt("Car"));
			car = PlayerPrefs.GetInt("Car");
		}
	}
	public void GoCareer()
	{
		CarShop = false;
		Career = true;
	}
	public void Exit()
	{
		Application.Quit();
	}
}

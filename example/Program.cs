// The example: does the host's part. It builds the scenes, loads scene 0 and plays as a player would,
// printing what the screens show: the garage, the shop, the career, one race and its result.
using System;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Looked up again after the race, since loading level 0 builds a new garage scene with new
	/// objects.
	/// </summary>
	static Garage garage;

	static void Main()
	{
		Scenes.Build();
		// This only queues the load; the first frame that Run performs builds the scene and starts
		// its behaviours.
		Application.LoadLevel(0);
		// At 0.02 s a frame, 0.1 s is five frames, enough for the garage's Start and first updates
		// to fill its labels.
		Engine.Run(0.1f);
		garage = GameObject.Find("Garage").GetComponent<Garage>();
		Console.WriteLine("== Garage: bank " + garage.Bank.text + ", career " + garage.ProgressText.text);

		garage.GoCarShop();
		Shop("Car shop");
		garage.NextCar();
		Shop("NextCar");
		garage.BuyCar();
		Shop("BuyCar with too little money");
		garage.Back();
		Shop("Back");

		garage.GoCareer();
		Engine.Run(0.1f);
		Console.WriteLine("== Career (menu shown: " + garage.RacesMenu.activeSelf + ")");
		foreach (var race in garage.Races)
			Console.WriteLine(race.name + ": prize " + Label(race, "Prize") + "$, laps " + Label(race, "Laps") + ", difficulty " + Label(race, "Difficult") + ", map " + Label(race, "Map"));
		Console.WriteLine("StartRace " + garage.Races[0].name);
		garage.StartRace(garage.Races[0]);
		// One frame, so that a level load queued by StartRace takes effect before the track
		// objects are looked up.
		Engine.Run(0.02f);

		Console.WriteLine("== " + Application.loadedLevelName);
		var hud = GameObject.Find("RaceHud").GetComponent<RaceHud>();
		var car = GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
		float start = Time.time;
		// Each pass runs one second, which is 50 frames, and prints which start lights are on.
		for (int s = 1; s <= 3; s++)
		{
			Engine.Run(1);
			Console.WriteLine("countdown " + s + " s: lights " + Lights(hud) + ", gear " + hud.Gear.text);
		}
		// The cap of 15000 frames is 300 s of game time, so the loop ends even if the car never
		// finishes.
		for (int frame = 0; !car.finish && frame < 15000; frame++)
		{
			Drive(car);
			Engine.Frame();
			if (frame % 200 == 0)
				Console.WriteLine((Time.time - start).ToString("F0") + " s: " + hud.Laps.text + ", " + hud.Checks.text + ", gear " + hud.Gear.text + ", " + hud.Speed.text + ", RPM " + hud.RPMText.text);
		}
		// Letting go of every control before one more frame leaves the car coasting, and W counts
		// as released during that frame only.
		Input.SetAxis("Vertical", 0);
		Input.SetAxis("Horizontal", 0);
		Input.SetKey(KeyCode.W, false);
		Engine.Frame();
		Console.WriteLine((Time.time - start).ToString("F0") + " s: " + hud.Finish.text + " (" + hud.Laps.text + ", position " + (car.pos + 1) + ")");

		// Waits at most 5 s, which is 250 frames, for the return to the garage scene.
		Engine.RunUntil(() => Application.loadedLevel == 0, 5);
		Engine.Run(0.1f);
		garage = GameObject.Find("Garage").GetComponent<Garage>();
		// Only one of the two dialogs is expected to be shown after a race, so the other one is
		// the fallback.
		var dialog = garage.WinDialog.activeSelf ? garage.WinDialog : garage.LoseDialog;
		Console.WriteLine("== Garage: " + Label(dialog, "Text") + " Bank " + garage.Bank.text + ", career " + garage.ProgressText.text);
		garage.Ok();
		Engine.Run(0.1f);
		Console.WriteLine("Ok: " + (garage.WinDialog.activeSelf ? Label(garage.WinDialog, "Text") + " " : "") + "Bank " + garage.Bank.text);
	}

	/// <summary>
	/// Newlines are removed so that each printed report stays on one line.
	/// </summary>
	static string Label(GameObject g, string child) { return g.transform.Find(child).GetComponent<UnityEngine.UI.Text>().text.Replace("\n", ""); }

	static string Lights(RaceHud hud)
	{
		string lights = "";
		foreach (var light in hud.StartLights)
			lights += light.activeSelf ? "O" : ".";
		return lights;
	}

	static void Shop(string what)
	{
		Engine.Run(0.1f);
		// Spec lines are joined with spaces, and double spaces are then collapsed.
		Console.WriteLine(what + ": " + garage.CarSpec.text.Replace("\n", " ").Replace("  ", " ") + ", " + garage.CarPrice.text + ", " + garage.BuyCarBtn.text + ", bank " + garage.Bank.text);
	}

	// The player's keys: steer toward the next checkpoint, hold the speed near 120.
	static void Drive(Car car)
	{
		// Checkpoints are named 1 to 8, so the count wraps: with check 0 the target is
		// Checkpoint1, with 7 it is Checkpoint8, and with 8 (a lap done) it is Checkpoint1 again.
		var target = GameObject.Find("Checkpoint" + (car.check % 8 + 1)).transform.position;
		var ahead = car.transform.InverseTransformDirection(target - car.transform.position);
		// Gives the angle in the car's own frame: 0 is straight ahead and positive is to the
		// right, so a target 45° to the right gives 45.
		float angle = (float)(Math.Atan2(ahead.x, ahead.z) * 180 / Math.PI);
		// Full lock from 10° on, so 45° gives 4.5, which is clamped to 1, and 5° gives 0.5.
		Input.SetAxis("Horizontal", Mathf.Clamp(angle / 10, -1, 1));
		// Throttle is given both as the axis and as the W key, and both stop at 120.
		Input.SetAxis("Vertical", car.Speed < 120 ? 1 : 0);
		Input.SetKey(KeyCode.W, car.Speed < 120);
	}
}

// The host's part: builds in code the prefabs and the two scenes that the engine would load from its
// files, with blank placeholders for the art. The example and the tests load these scenes.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// The player car prefabs in shop order: the Escort costs 0 and the Coupe costs 8000.
	/// </summary>
	public static GameObject[] Cars;
	public static GameObject BotCar;
	/// <summary>
	/// The radius of the round track in metres; the checkpoints, the waypoints and both spawns are
	/// placed on circles of this size.
	/// </summary>
	public const float Radius = 100;

	public static void Build()
	{
		// Clearing the engine first makes Build repeatable, so each caller starts from the same
		// empty state and the same scene list.
		Engine.Reset();
		Cars = new[] { PlayerCar("Escort", 0, 150, 1100), PlayerCar("Coupe", 8000, 220, 1300) };
		// The rival uses the same body as the player cars but carries the Bot tag and a Bot script
		// instead of Car.
		BotCar = Body("Rival", "Bot", 1100);
		var bot = BotCar.AddComponent<Bot>();
		bot.Gears = new[] { 40, 70, 100, 130, 160, 190 };
		bot.MaxAngle = 30;
		// Bot wheels are built without smoke emitters.
		Wheels(BotCar, false);
		// The bot is kept out of the scenes, so it is never updated and is only copied in when a
		// spawn instantiates it.
		Engine.Prefab(BotCar);
		// The order of registration sets the build indexes: Garage is level 0, which Program loads
		// first, and Track is level 1.
		Engine.AddScene("Garage", Garage);
		Engine.AddScene("Track", Track);
	}

	// A point of the round track, at the angle in degrees, counterclockwise from the start.
	public static Vector3 OnTrack(float degrees, float radius = Radius)
	{
		// A height of 0.6 keeps the points above the ground's top face at y = 0; for example,
		// OnTrack(90) gives about (0, 0.6, 100).
		return new Vector3(radius * (float)Math.Cos(degrees * Mathf.Deg2Rad), 0.6f, radius * (float)Math.Sin(degrees * Mathf.Deg2Rad));
	}

	/// <summary>
	/// The position is relative to the parent, and with a null parent it is the world position.
	/// </summary>
	static GameObject Make(string name, Transform parent, Vector3 position = new Vector3())
	{
		var g = new GameObject(name);
		g.transform.parent = parent;
		// Set after parenting: SetParent keeps the world pose of the new object, which is still at
		// the origin.
		g.transform.localPosition = position;
		return g;
	}

	static GameObject UI(string name, Transform parent, bool active = true)
	{
		// Asking for a RectTransform makes it the object's transform, which is why the HUD code
		// can cast it.
		var g = new GameObject(name, typeof(RectTransform));
		g.transform.parent = parent;
		// Inactive objects and their children are not found by name or tag, and their behaviours
		// are not run.
		g.SetActive(active);
		return g;
	}

	static Text Label(string name, Transform parent, string text = "")
	{
		var t = UI(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static GameObject Body(string name, string tag, float mass)
	{
		var g = new GameObject(name);
		g.tag = tag;
		g.AddComponent<Rigidbody>().mass = mass;
		g.AddComponent<AudioSource>();
		var shell = g.AddComponent<SphereCollider>();
		// The collision sphere sits half a metre above the body's origin and has a radius of 1 m.
		shell.center = new Vector3(0, 0.5f, 0);
		shell.radius = 1;
		return g;
	}

	static void Wheels(GameObject car, bool smoke)
	{
		foreach (var name in new[] { "FL", "FR", "RL", "RR" })
		{
			// The letters choose the corner: the second letter gives the side (L is x −0.8, R is x
			// 0.8) and the first gives the axle (F is z 1.3, R is z −1.3), so RR is at (0.8,
			// −0.25, −1.3), 2.6 m from front to back.
			var wheel = Make(name, car.transform, new Vector3(name[1] == 'L' ? -0.8f : 0.8f, -0.25f, name[0] == 'F' ? 1.3f : -1.3f));
			// The WheelCollider lives on a child named Collider, which the next line finds by that
			// name to add its sound.
			Make("Collider", wheel.transform).AddComponent<WheelCollider>().radius = 0.35f;
			wheel.transform.Find("Collider").gameObject.AddComponent<AudioSource>();
			Make("Wheel", wheel.transform);
			// Only the player cars ask for smoke emitters.
			if (smoke)
				Make("Smoke", wheel.transform).AddComponent<ParticleSystem>();
		}
	}

	static GameObject PlayerCar(string name, int price, int torque, float mass)
	{
		var g = Body(name, "Player", mass);
		var car = g.AddComponent<Car>();
		Wheels(g, true);
		car.Price = price;
		car.MaxEngineTorque = torque;
		car.Gears = new[] { 40, 70, 100, 130, 160, 190 };
		car.MaxAngle = 30;
		car.BrakeTorque = 300;
		car.TurboBar = 1;
		car.Damage = true;
		UI("LeftUI", g.transform);
		UI("RightUI", g.transform);
		car.GasUI = UI("Gas", g.transform);
		car.BrakeUI = UI("Brake", g.transform);
		car.EBrakeUI = UI("EBrake", g.transform).AddComponent<Image>();
		car.EBrakeDown = new Sprite { name = "EBrakeDown" };
		car.EBrakeUp = new Sprite { name = "EBrakeUp" };
		car.SteerWheel = Make("SteerWheel", g.transform);
		// The steering wheel starts rolled 180° about its z axis.
		car.SteerWheel.transform.localEulerAngles = new Vector3(0, 0, 180);
		car.Boost = Make("Boost", g.transform);
		car.Boost.AddComponent<AudioSource>();
		car.BOV = Make("BOV", g.transform);
		car.BOV.AddComponent<AudioSource>();
		car.BackFire = Make("BackFire", g.transform);
		car.Cameras = new[] { Make("Camera1", g.transform), Make("Camera2", g.transform) };
		var shape = Make("Body", g.transform).AddComponent<MeshFilter>();
		// A mesh with eight vertices, named after the car.
		shape.sharedMesh = new Mesh { name = name, vertices = new Vector3[8] };
		car.Meshes = new[] { shape.gameObject };
		// Taking the finished car out of the scene leaves it as a prefab for the spawns to copy.
		return Engine.Prefab(g);
	}

	static GameObject Race(string name, Transform menu, string prize, string laps, string difficult)
	{
		var race = UI(name, menu);
		// The done marker starts hidden.
		UI("done", race.transform, false);
		Label("Prize", race.transform, prize);
		Label("Laps", race.transform, laps);
		Label("Difficult", race.transform, difficult);
		// Every race names the Track scene registered in Build.
		Label("Map", race.transform, "Track");
		return race;
	}

	static GameObject Dialog(string name, Transform canvas)
	{
		// Dialogs start hidden, and only their Text child holds content.
		var dialog = UI(name, canvas, false);
		Label("Text", dialog.transform);
		return dialog;
	}

	/// <summary>
	/// This runs on every load of level 0, so each visit to the garage gets fresh objects.
	/// </summary>
	static void Garage()
	{
		var spawn = Make("Spawn", null).AddComponent<SPAWN>();
		spawn.Cars = Cars;
		var garage = new GameObject("Garage").AddComponent<Garage>();
		var canvas = UI("Canvas", null).transform;
		garage.appKey = "example-app-key";
		garage.Spawn = spawn.transform;
		garage.CamCentre = Make("CamCentre", null).transform;
		garage.RotSpeed = 10;
		garage.RacesMenu = UI("RacesMenu", canvas);
		// Race1 pays 3000 for 1 lap at difficulty 2, and Race2 pays 5000 for 2 laps at difficulty
		// 3; the values are stored as label text.
		garage.Races = new[] { Race("Race1", garage.RacesMenu.transform, "3000", "1", "2"), Race("Race2", garage.RacesMenu.transform, "5000", "2", "3") };
		garage.Bank = Label("Bank", canvas);
		garage.ProgressText = Label("Progress", canvas);
		garage.CarShopMenu = UI("CarShopMenu", canvas);
		garage.CarSpec = Label("CarSpec", garage.CarShopMenu.transform);
		garage.CarPrice = Label("CarPrice", UI("PriceTag", garage.CarShopMenu.transform).transform);
		garage.BuyCarBtn = Label("BuyCarBtn", garage.CarShopMenu.transform);
		garage.WinDialog = Dialog("WinDialog", canvas);
		garage.LoseDialog = Dialog("LoseDialog", canvas);
		garage.FreeCash = UI("FreeCash", canvas, false);
		garage.RateDialog = UI("RateDialog", canvas, false);
	}

	static void Track()
	{
		var canvas = UI("Canvas", null).transform;
		var hud = new GameObject("RaceHud").AddComponent<RaceHud>();
		// The cast holds because UI always gives the object a RectTransform.
		hud.RPMbar = (RectTransform)UI("RPMbar", canvas).transform;
		hud.RPMText = Label("RPMText", canvas);
		hud.Gear = Label("Gear", canvas);
		hud.Speed = Label("Speed", canvas);
		// The lap label is a child of the panel that carries the beep's AudioSource.
		var beeper = UI("LapPanel", canvas);
		beeper.AddComponent<AudioSource>();
		hud.Laps = Label("Laps", beeper.transform);
		hud.Finish = Label("Finish", canvas);
		hud.Finish.gameObject.SetActive(false);
		hud.Checks = Label("Checks", canvas);
		// The three start lights begin off.
		hud.StartLights = new[] { UI("Light1", canvas, false), UI("Light2", canvas, false), UI("Light3", canvas, false) };

		// Placed 8° along the circle and turned −8° in yaw, the spawn faces along the track toward
		// increasing angle, that is toward Checkpoint1 at 45°.
		var spawn = Make("Spawn", null, OnTrack(8)).AddComponent<SPAWN>();
		spawn.transform.rotation = Quaternion.Euler(0, -8, 0);
		spawn.Cars = Cars;
		// Bots start 7 m inside the player, on a circle of radius 93, with the same heading.
		var bots = Make("BotSpawn", null, OnTrack(8, Radius - 7)).AddComponent<BotSpawn>();
		bots.transform.rotation = Quaternion.Euler(0, -8, 0);
		bots.Cars = new[] { BotCar };

		var road = Make("Road", null);
		road.tag = "Road";
		var ground = road.AddComponent<BoxCollider>();
		ground.center = new Vector3(0, -0.5f, 0);
		// A 400 by 400 m slab whose top face is at y = 0, wide enough for the whole circle of
		// radius 100.
		ground.size = new Vector3(4 * Radius, 1, 4 * Radius);

		var path = Make("Waypoints", null);
		path.tag = "Path";
		// Eight checkpoints, one every 45°: k = 2 sits at 90°, and Checkpoint8 at 360° lies just
		// behind the start and is the finish.
		for (int k = 1; k <= 8; k++)
		{
			var check = Make("Checkpoint" + k, null, OnTrack(45 * k));
			check.tag = "Checkpoint";
			var trigger = check.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 12;
			check.AddComponent<Checkpoint>().Finish = k == 8;
			// Each waypoint shares its checkpoint's position and sits under the Waypoints object
			// tagged Path.
			Make("Waypoint" + k, path.transform, OnTrack(45 * k));
		}
		var line = Make("RacingLine", null);
		line.AddComponent<MeshRenderer>();
		line.AddComponent<Path>();

		// The HUD object gets the same car prefabs and the track spawn.
		var free = new GameObject("HUD").AddComponent<HUD>();
		free.Cars = Cars;
		free.Spawn = spawn.gameObject;
		free.MainCam = Make("MainCamera", null);
		free.RPM = (RectTransform)UI("RPM", canvas).transform;
		free.RPM.gameObject.AddComponent<Image>();
		free.CarMenu = UI("CarMenu", canvas);
		free.ChangeCarUI = UI("ChangeCarUI", canvas);
	}
}

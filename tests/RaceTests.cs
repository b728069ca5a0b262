/*
 * Loads the Track scene with one lap at difficulty 2, then checks the player car, the bot, the
 * race HUD, the free-drive HUD and the racing line. The tests set inputs, positions and velocities
 * and step the scene with Engine.Frame or Engine.Run so the components react before the
 * assertions. Input goes through Input.SetAxis and Input.SetKey. Pass moves a body into a
 * checkpoint trigger and back out, and the lap, checkpoint and finishing-position tests use it to
 * advance the race. Like GarageTests, each test starts from cleared PlayerPrefs through
 * FreshStart.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaceTests : FreshStart
{
	static Car LoadTrack()
	{
		// Laps and Difficult are written before the load so the scene finds them when it starts.
		PlayerPrefs.SetInt("Laps", 1);
		PlayerPrefs.SetInt("Difficult", 2);
		Application.LoadLevel("Track");
		Engine.Run(0.1f);
		return GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
	}

	static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

	// Puts the body into checkpoint k's trigger for a step, then parks it away from every checkpoint.
	static void Pass(GameObject body, int k)
	{
		// Scenes.OnTrack(45 * k) gives checkpoint k's position, so k runs from 1 to 8 to match the
		// 8 checkpoints the HUD reports.
		body.transform.position = Scenes.OnTrack(45 * k);
		Engine.Frame();
		// Bots are parked at z 30 and other bodies at z 0, which keeps the two apart.
		body.transform.position = new Vector3(0, 0.6f, body.tag == "Bot" ? 30 : 0);
		Engine.Frame();
	}

	static void Keys(float vertical, float horizontal = 0)
	{
		Input.SetAxis("Vertical", vertical);
		Input.SetAxis("Horizontal", horizontal);
		// W is held only for positive throttle, so Keys(-1) and Keys(0) also release it.
		Input.SetKey(KeyCode.W, vertical > 0);
	}

	[Fact]
	public void SpawnsTheChosenCarInTouchModeOnAndroidAndABotAtItsSpawn()
	{
		Application.platform = RuntimePlatform.Android;
		var car = LoadTrack();
		Assert.Equal("Escort", car.gameObject.name);
		Assert.True(car.Android);
		Assert.True(Vector3.Distance(Find<SPAWN>("Spawn").transform.position, car.transform.position) < 0.01f);
		var bot = GameObject.FindGameObjectWithTag("Bot");
		Assert.Equal("Rival(Clone)", bot.name);
		Assert.True(Vector3.Distance(Find<BotSpawn>("BotSpawn").transform.position, bot.transform.position) < 0.01f);
	}

	[Fact]
	public void KeyboardThrottleWaitsForTheCountdownThenAcceleratesAndShiftsUp()
	{
		var car = LoadTrack();
		Keys(1);
		// At 2.8 the countdown is still running, so the clutch is in and there is no torque or
		// speed; the further 4 bring the speed past 40.
		Engine.Run(2.8f);
		Assert.True(car.Clutch);
		Assert.Equal(0f, car.RL.motorTorque);
		Assert.Equal(0, car.Speed);
		Engine.Run(4);
		Assert.True(car.Speed > 40);
		Assert.True(car.CurrentGear >= 1);
		Assert.NotEqual(1f, car.GetComponent<AudioSource>().pitch);
		// Releasing W at speed is expected to play the blow-off sound.
		Input.SetKey(KeyCode.W, false);
		Engine.Frame();
		Assert.True(car.BOV.GetComponent<AudioSource>().isPlaying);
		// Once finish is set, the car is expected to brake on its own.
		car.finish = true;
		Engine.Frame();
		Assert.True(car.Brake);
	}

	[Fact]
	public void BrakeStopsFirstShiftsDownAndReversesOnlyFromAStandstill()
	{
		var car = LoadTrack();
		Keys(1);
		Engine.Run(7);
		int gear = car.CurrentGear;
		// A brake press at speed applies 3000 front brake torque without reverse; only after a
		// release and a fresh hold does reverse engage within 5, by which time the gear has
		// dropped.
		Keys(-1);
		Engine.Frame();
		Assert.False(car.InReverse);
		Assert.Equal(3000f, car.FL.brakeTorque);
		Keys(0);
		Engine.Frame();
		Assert.Equal(0f, car.RL.brakeTorque);
		Keys(-1);
		Assert.True(Engine.RunUntil(() => car.InReverse, 5));
		Assert.True(car.CurrentGear < gear);
		Engine.Run(1);
		Assert.True(car.EngineTorque < 0);
		// A negative local forward velocity means the car is moving backwards.
		Assert.True(car.transform.InverseTransformDirection(car.GetComponent<Rigidbody>().velocity).z < -0.5f);
	}

	[Fact]
	public void RevLimiterHoldsThePitchAndCutsTheTorque()
	{
		var car = LoadTrack();
		Engine.Run(3);
		Keys(1);
		// Top gear with pitch forced to 1.5 is past the limiter, which is expected to pin the
		// pitch at 0.97 and cut the rear torque to 0.
		car.CurrentGear = car.Gears.Length - 1;
		car.GetComponent<AudioSource>().pitch = 1.5f;
		Engine.Frame();
		Assert.Equal(0.97f, car.GetComponent<AudioSource>().pitch);
		Assert.Equal(0f, car.RL.motorTorque);
	}

	[Fact]
	public void SteeringEasesWithSpeedTurnsTheWheelAndSpaceSetsTheHandbrake()
	{
		var car = LoadTrack();
		Engine.Run(3);
		Keys(0, 1);
		Engine.Frame();
		// Full right input at rest gives 30 degrees; at 20 units of forward speed the same input
		// gives under 15.
		Assert.Equal(30f, car.Angle);
		Engine.Frame();
		// Euler angles wrap to 0 to 360, so a z under 180 shows the wheel turned one way.
		Assert.True(car.SteerWheel.transform.localEulerAngles.z < 180);
		car.GetComponent<Rigidbody>().velocity = car.transform.forward * 20;
		Engine.Frame();
		Assert.True(car.Angle < 15);

		// Space sets the handbrake sprite and 60000 rear brake torque, and releasing it clears
		// both.
		Input.SetKey(KeyCode.Space, true);
		Engine.Run(0.04f);
		Assert.Same(car.EBrakeUp, car.EBrakeUI.sprite);
		Assert.Equal(60000f, car.RL.brakeTorque);
		Input.SetKey(KeyCode.Space, false);
		Engine.Run(0.04f);
		Assert.Same(car.EBrakeDown, car.EBrakeUI.sprite);
		Assert.Equal(0f, car.RL.brakeTorque);
	}

	[Fact]
	public void TouchInputDrivesBrakesReversesLocksTheRearAndIsIgnoredAfterTheFinish()
	{
		Application.platform = RuntimePlatform.Android;
		var car = LoadTrack();
		Engine.Run(3);
		car.SetGas(true);
		car.SetAngle(1);
		Engine.Run(2);
		Assert.True(car.Speed > 20);
		Assert.True(car.Angle > 0);
		Assert.Equal(1f, car.GetComponent<AudioSource>().volume);
		car.SetGas(false);
		car.SetBrake(true);
		Engine.Frame();
		Assert.Equal(3000f, car.FL.brakeTorque);
		Assert.True(Engine.RunUntil(() => car.EngineTorque < 0, 5));
		car.SetBrake(false);
		car.SetEBrake(true);
		Engine.Frame();
		Assert.False(car.InReverse);
		Assert.Equal(60000f, car.RL.brakeTorque);

		// After the finish, touch input is ignored: Gas stays false, EBrake stays true and reverse
		// never engages.
		car.finish = true;
		car.SetGas(true);
		car.SetEBrake(false);
		Engine.Frame();
		Assert.False(car.Gas);
		Assert.True(car.EBrake);
		Engine.Run(1);
		Assert.False(car.InReverse);
		Assert.True(car.EngineTorque >= 0);
	}

	[Fact]
	public void SpinningWheelsLoseGripSmokeAndSkidOnTheRoadAndFadeOffTheGround()
	{
		var car = LoadTrack();
		Keys(1);
		// RunUntil waits up to 8 for rear forward slip above 0.55, at which point the sideways
		// stiffness, smoke and skid volume are checked.
		Assert.True(Engine.RunUntil(() => car.RLhit.forwardSlip > 0.55f, 8));
		Assert.True(car.RL.sidewaysFriction.stiffness < 2);
		Assert.True(car.RLSmoke.particleCount > 0);
		var skid = car.RL.GetComponent<AudioSource>();
		Assert.True(skid.volume > 0.1f);
		// Moving the car to x 1000 takes it off the ground, and within 1 the skid sound fades out.
		car.transform.position = new Vector3(1000, 0.6f, 0);
		Engine.Run(1);
		Assert.True(skid.volume < 0.01f);
	}

	[Fact]
	public void CollisionDentsTheCarsOwnMeshOnly()
	{
		var car = LoadTrack();
		// One unit to the right of the bot, the two collide on the next frame.
		car.transform.position = GameObject.FindGameObjectWithTag("Bot").transform.position + Vector3.right;
		Engine.Frame();
		// The instance's mesh vertices are dented to y between 0.03 and 0.04 while the prefab's
		// shared mesh stays at 0.
		foreach (var v in car.Meshes[0].GetComponent<MeshFilter>().mesh.vertices)
			Assert.InRange(v.y, 0.03f, 0.04f);
		foreach (var v in Scenes.Cars[0].transform.Find("Body").GetComponent<MeshFilter>().sharedMesh.vertices)
			Assert.Equal(0f, v.y);
	}

	[Fact]
	public void CamerasCycleMainThenEachThenMain()
	{
		var car = LoadTrack();
		var hud = Find<HUD>("HUD");
		var main = hud.MainCam;
		// CamNow 0 is the main camera and n selects Cameras[n - 1], so the cycle 1, 2, 0 visits
		// each camera and returns to main.
		foreach (var now in new[] { 1, 2, 0 })
		{
			hud.CameraChange();
			Engine.Frame();
			Assert.Equal(now, car.CamNow);
			Assert.Equal(now == 0, main.activeSelf);
			for (int i = 0; i < car.Cameras.Length; i++)
				Assert.Equal(i == now - 1, car.Cameras[i].activeSelf);
		}
	}

	[Fact]
	public void CheckpointsCountInOrderAndTheFinishEndsTheRaceAfterTheLastLap()
	{
		var car = LoadTrack();
		// Passing checkpoint 2 first leaves check at 0, because checkpoints only count in order.
		Pass(car.gameObject, 2);
		Assert.Equal(0, car.check);
		for (int k = 1; k <= 8; k++)
			Pass(car.gameObject, k);
		Assert.Equal(1, car.lap);
		Assert.False(car.finish);
		// Only passes 2 to 8 follow for the second lap, after which finish is set with position 0.
		for (int k = 2; k <= 8; k++)
			Pass(car.gameObject, k);
		Assert.True(car.finish);
		Assert.Equal(0, car.pos);
		// The garage loads between 2.9 and 3.1 after the finish.
		Engine.Run(2.9f);
		Assert.Equal("Track", Application.loadedLevelName);
		Engine.Run(0.2f);
		Assert.Equal("Garage", Application.loadedLevelName);
	}

	[Fact]
	public void FinishingPositionCountsTheBotsThatFinishedFirst()
	{
		var car = LoadTrack();
		var bot = GameObject.FindGameObjectWithTag("Bot");
		Engine.Run(3);
		// Two passes of checkpoint 8 are enough to finish the bot before the player.
		Pass(bot, 8);
		Pass(bot, 8);
		Assert.True(bot.GetComponent<Bot>().finish);
		for (int i = 0; i < 2; i++)
			for (int k = 1; k <= 8; k++)
				Pass(car.gameObject, k);
		// One bot finished first, so the position is 1 and the race is a loss.
		Assert.Equal(1, car.pos);
		Assert.Equal("YOU LOSE!", Find<RaceHud>("RaceHud").Finish.text);
		Assert.Equal("Lose", PlayerPrefs.GetString("RaceState"));
	}

	[Fact]
	public void BotTakesThePlayersCarWaitsForTheStartThenDrivesThePath()
	{
		var car = LoadTrack();
		var bot = GameObject.FindGameObjectWithTag("Bot").GetComponent<Bot>();
		Engine.Run(1);
		Assert.True(bot.finish);
		Assert.Equal(4000f, bot.RL.brakeTorque);
		// The bot uses the Escort's 150 HP and 1100 KG with a random spread: HP from 119 to 128,
		// mass from 1000 to 1199. At 1 it is still held with 4000 rear brake torque.
		Assert.InRange(bot.HP, 150 - 26 - 5, 150 - 26 + 4);
		Assert.InRange(bot.GetComponent<Rigidbody>().mass, 1000, 1199);
		Engine.Run(10);
		Assert.False(bot.finish);
		Assert.True(bot.TargetIndex >= 2);
		Assert.True(bot.Gear >= 1);
		Assert.True(bot.GetComponent<AudioSource>().pitch > 0.1f);
	}

	[Fact]
	public void BotReversesWhenItsTargetIsBehind()
	{
		LoadTrack();
		var bot = GameObject.FindGameObjectWithTag("Bot").GetComponent<Bot>();
		Engine.Run(3);
		// Turning the bot 180 degrees puts its target behind, so its torque becomes the negative
		// of its HP.
		bot.transform.rotation = bot.transform.rotation * Quaternion.Euler(0, 180, 0);
		Engine.Frame();
		Assert.Equal(-bot.HP, bot.Torque);
	}

	[Fact]
	public void RaceHudCountsDownShowsTheCarAndPaysThePrizeOnce()
	{
		// Prize and CurrentRace are set before the load so the HUD can pay and mark Race1 on a
		// win.
		PlayerPrefs.SetInt("Prize", 3000);
		PlayerPrefs.SetString("CurrentRace", "Race1");
		var car = LoadTrack();
		var hud = Find<RaceHud>("RaceHud");
		Engine.Run(1);
		Assert.True(hud.StartLights[0].activeSelf && !hud.StartLights[1].activeSelf);
		Assert.True(hud.Laps.transform.parent.GetComponent<AudioSource>().isPlaying);
		Assert.Equal("N", hud.Gear.text);
		Assert.Equal("LAP 0/1", hud.Laps.text);
		Assert.Equal("0 KM/H", hud.Speed.text);
		Assert.Equal("checkpoint: 0/8", hud.Checks.text);
		// The RPM bar is 184 wide per unit of rpm.
		Assert.Equal(hud.rpm * 184, hud.RPMbar.sizeDelta.x);
		Engine.Run(2);
		Assert.True(hud.StartLights[2].activeSelf);
		Assert.Equal(1.5f, hud.Laps.transform.parent.GetComponent<AudioSource>().pitch);
		Assert.Equal("1", hud.Gear.text);
		Engine.Run(2);
		Assert.False(hud.StartLights[0].activeSelf || hud.StartLights[2].activeSelf);

		car.finish = true;
		Engine.Run(0.1f);
		Assert.Equal("YOU WIN!", hud.Finish.text);
		Assert.True(hud.Finish.gameObject.activeSelf);
		Assert.Equal(3000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("Race1"));
		Assert.Equal("Win", PlayerPrefs.GetString("RaceState"));

		hud.Restart();
		Engine.Frame();
		// Unity's overloaded equality reports a destroyed component as null, which shows the
		// restart reloaded the scene.
		Assert.True(hud == null);
		Assert.Equal("Track", Application.loadedLevelName);
		Find<RaceHud>("RaceHud").loadlevel("Garage");
		Engine.Frame();
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void RacingLineFadesToRedYellowOrGreenBySpeedAndDistance()
	{
		var car = LoadTrack();
		var line = Find<MeshRenderer>("RacingLine").material;
		// Each case holds the car at a distance off the track radius and at a speed: 5 at rest
		// gives green, 10 at 43 gives red and 45 at 43 gives yellow.
		foreach (var (distance, speed, colour) in new[] { (5f, 0f, Color.green), (10f, 43f, Color.red), (45f, 43f, Color.yellow) })
		{
			// Sixty frames let the fading colour settle before it is checked against a 0.01
			// tolerance on red and green.
			for (int i = 0; i < 60; i++)
			{
				car.transform.position = Scenes.OnTrack(45, Scenes.Radius + distance);
				car.GetComponent<Rigidbody>().velocity = car.transform.forward * speed;
				Engine.Frame();
			}
			Assert.InRange(line.color.r, colour.r - 0.01f, colour.r + 0.01f);
			Assert.InRange(line.color.g, colour.g - 0.01f, colour.g + 0.01f);
		}
	}

	[Fact]
	public void FreeDriveHudChangesAndSpawnsCarsAndFollowsTheEngine()
	{
		LoadTrack();
		var hud = Find<HUD>("HUD");
		// ChangeCar removes the player car and the Gas control and switches back to the main
		// camera.
		hud.ChangeCar();
		Engine.Frame();
		Assert.Null(GameObject.Find("Gas"));
		Assert.Null(GameObject.FindGameObjectWithTag("Player"));
		Assert.True(hud.MainCam.activeSelf);
		hud.SpawnCar(1);
		Engine.Run(0.1f);
		Assert.Equal("Coupe(Clone)", hud.Car.name);
		Assert.Same(hud.Car, Find<Path>("RacingLine").Car);
		float pitch = hud.Car.GetComponent<AudioSource>().pitch;
		Engine.Frame();
		// The RPM bar follows the engine pitch: width is pitch × 334, red is pitch − 0.2 and green
		// is 1 − (pitch − 0.6), all to 3 places. For example, pitch 1.0 gives width 334, red 0.8
		// and green 0.6.
		Assert.Equal(pitch * 334, hud.RPM.sizeDelta.x, 3);
		Assert.Equal(pitch - 0.2f, hud.RPM.GetComponent<Image>().color.r, 3);
		Assert.Equal(1 - (pitch - 0.6f), hud.RPM.GetComponent<Image>().color.g, 3);
	}
}

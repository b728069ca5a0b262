/*
 * Drives a wheel-collider car. Keyboard axes or, when Android is set, the
 * SetGas/SetBrake/SetEBrake/SetAngle calls feed the same throttle, brake, reverse and steering
 * logic. Start finds the child wheels, smoke emitters and UI, then holds the clutch for three
 * seconds before the car can drive. FixedUpdate uses the engine AudioSource pitch as the rev
 * counter: it drives automatic shifts through the GearUp/GearDown coroutines, the rev limiter and
 * the boost sound. It also applies torque, brakes, steering, tyre friction, smoke and skid volume.
 * NewLap reads the checkpoint flags to count laps and end the race, and once finish is set Update
 * holds the brake on.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
[System.Serializable]
public class Car : MonoBehaviour
{
	public int Price;

	/// <summary>
	/// When set, each collision lifts vertices of every mesh in Meshes upward.
	/// </summary>
	public bool Damage;
	public GameObject[] Meshes;
	private Vector3[] vertices;

	/// <summary>
	/// One flag per object tagged Checkpoint, sized in Start; NewLap counts a lap only when the
	/// last flag is set.
	/// </summary>
	public bool[] checks;
	public int check;
	public bool allchecked = false;
	/// <summary>
	/// Lap target read from PlayerPrefs "Laps" in Start.
	/// </summary>
	public int laps = 0;
	public int lap = 0;
	public bool finish = false;
	/// <summary>
	/// Finishing position, copied from the argument of the NewLap call that sets finish.
	/// </summary>
	public int pos;
	/// <summary>
	/// When set, steering comes from Xaxis and pedals from Gas/Brake instead of the Vertical and
	/// Horizontal axes, and Space is not polled for the handbrake.
	/// </summary>
	public bool Android;
	/// <summary>
	/// One-based index into Cameras; 0 or any value past the array leaves every camera inactive.
	/// </summary>
	public int CamNow;
	public GameObject[] Cameras;

	public int MaxEngineTorque;
	public int EngineTorque;
	public int BrakeTorque;
	/// <summary>
	/// Share of drive torque sent to the rear wheels: 1 is rear-wheel drive, 0 front-wheel drive,
	/// 0.5 splits evenly.
	/// </summary>
	public float DriveWheelsFR = 1;
	/// <summary>
	/// Rigidbody speed times 3.5, rounded; 20 m/s gives 70. Gear thresholds and smoke counts use
	/// this unit.
	/// </summary>
	public int Speed;

	public WheelCollider FL;
	public WheelCollider RL;
	public WheelCollider FR;
	public WheelCollider RR;
	public Transform FLWheel;
	public Transform RLWheel;
	public Transform FRWheel;
	public Transform RRWheel;
	public ParticleSystem FLSmoke;
	public ParticleSystem RLSmoke;
	public ParticleSystem FRSmoke;
	public ParticleSystem RRSmoke;

	public float Angle;
	public float MaxAngle;
	/// <summary>
	/// Per-gear Speed thresholds for upshifts, downshifts and the limiter, also used as the rpm
	/// divisor in the pitch model, so entries must be nonzero.
	/// </summary>
	public int[] Gears;
	public int CurrentGear;
	public float ShiftTime = 0.3f;
	/// <summary>
	/// While true, motor torque is zero and automatic shifting is skipped; it is set for the first
	/// three seconds and during each shift.
	/// </summary>
	public bool Clutch;
	public bool InReverse;
	public Vector3 localVel;
	/// <summary>
	/// Touch steering input set by SetAngle, clamped to -1..1 where it weights the countersteer
	/// term.
	/// </summary>
	public float Xaxis;
	public bool EBrake;
	/// <summary>
	/// Scale for the engine pitch; most rev checks compare pitch / EnginePitch against fixed ratios
	/// such as 0.97.
	/// </summary>
	public float EnginePitch = 1;
	public WheelHit FLhit;
	public WheelHit FRhit;
	public WheelHit RLhit;
	public WheelHit RRhit;

	public float TurboBar;
	/// <summary>
	/// Divided by 10000 to give the pitch ratio where boost sound starts; 4500 gives 0.45.
	/// </summary>
	public float BoostStart = 4500;
	public GameObject BOV;
	public GameObject BackFire;
	public GameObject Boost;

	public GameObject SteerWheel;
	public bool Gas;
	public bool Brake;

	public GameObject GasUI;
	public GameObject BrakeUI;
	public GameObject LeftUI;
	public GameObject RightUI;
	public Image EBrakeUI;
	public Sprite EBrakeDown;
	public Sprite EBrakeUp;


	/// <summary>
	/// Called with the race position when the car crosses the line; ignored unless the last
	/// checkpoint flag is set.
	/// </summary>
	public virtual void NewLap(int posi)
	{
		if(checks[checks.Length - 1])
		{
			// Finish is tested before the increment, so with laps = 3 the crossings move lap 0 to
			// 1, 1 to 2, 2 to 3, and the fourth sets finish.
			if(lap == laps)
			{
				finish = true;
				pos = posi;
			}

			if(lap < laps)
			{
				lap++;
				for(int i = 0; i < checks.Length; i++)
					checks[i] = false;
				// Checkpoint 0 stays set after the reset, so the next lap needs only the remaining
				// checkpoints.
				checks[0] = true;
			}
		}
	}
	public virtual void SetGas(bool  pressed)
	{
		if(!finish)
			Gas = pressed;
	}
	public virtual void SetBrake(bool  pressed)
	{
		if(!finish)
		{
			Brake = pressed;
			// Releasing the brake pedal always leaves reverse, so a new press starting from rest
			// is needed to reverse again.
			if(!pressed)
				InReverse = false;
		}
	}
	public virtual void SetEBrake(bool pressed)
	{
		if(!finish)
			EBrake = pressed;
	}


	/// <summary>
	/// Runs as a coroutine, so the clutch release waits for the three-second hold while the scene
	/// is already running.
	/// </summary>
	public virtual IEnumerator Start()
	{
		LeftUI = transform.Find("LeftUI").gameObject;
		RightUI = transform.Find("RightUI").gameObject;

		laps = PlayerPrefs.GetInt("Laps");
		Clutch = true;
		if(GameObject.FindGameObjectsWithTag("Checkpoint") != null)
			checks = new bool[GameObject.FindGameObjectsWithTag("Checkpoint").Length];
		// Outside the Garage scene the pedal, handbrake and steering controls are moved under the
		// scene Canvas at fixed anchored positions.
		if(Application.loadedLevelName != "Garage")
		{
			GasUI.transform.SetParent(GameObject.Find("Canvas").transform);
			GasUI.transform.localScale = new Vector3(1, 1, 1);
			GasUI.transform.rotation = Quaternion.Euler(0, 0, 0);
			GasUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(-111, 130);

			BrakeUI.transform.SetParent(GameObject.Find("Canvas").transform);
			BrakeUI.transform.localScale = new Vector3(1, 1, 1);
			BrakeUI.transform.rotation = Quaternion.Euler(0, 0, 0);
			BrakeUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(-323, 81);

			EBrakeUI.transform.SetParent(GameObject.Find("Canvas").transform);
			EBrakeUI.transform.localScale = new Vector3(1, 1, 1);
			EBrakeUI.transform.rotation = Quaternion.Euler(0, 0, 0);
			EBrakeUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(5, 200);

			LeftUI.transform.SetParent(GameObject.Find("Canvas").transform);
			LeftUI.transform.localScale = new Vector3(1, 1, 1);
			LeftUI.transform.rotation = Quaternion.Euler(0, 0, 0);
			LeftUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

			RightUI.transform.SetParent(GameObject.Find("Canvas").transform);
			// Negative x scale mirrors the right steering control from the same graphic as the
			// left one.
			RightUI.transform.localScale = new Vector3(-1, 1, 1);
			RightUI.transform.rotation = Quaternion.Euler(0, 0, 0);
			RightUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(400, 0);
		}

		FL = transform.Find("FL/Collider").GetComponent<WheelCollider>();
		FR = transform.Find("FR/Collider").GetComponent<WheelCollider>();
		RL = transform.Find("RL/Collider").GetComponent<WheelCollider>();
		RR = transform.Find("RR/Collider").GetComponent<WheelCollider>();

		FLSmoke = transform.Find("FL/Smoke").GetComponent<ParticleSystem>();
		FRSmoke = transform.Find("FR/Smoke").GetComponent<ParticleSystem>();
		RLSmoke = transform.Find("RL/Smoke").GetComponent<ParticleSystem>();
		RRSmoke = transform.Find("RR/Smoke").GetComponent<ParticleSystem>();

		FLWheel = transform.Find("FL/Wheel");
		FRWheel = transform.Find("FR/Wheel");
		RLWheel = transform.Find("RL/Wheel");
		RRWheel = transform.Find("RR/Wheel");

		// Lowers the centre of mass to y = -0.35 while keeping x and z, which makes the body less
		// prone to roll.
		GetComponent<Rigidbody>().centerOfMass = new Vector3(GetComponent<Rigidbody>().centerOfMass.x, -0.35f, GetComponent<Rigidbody>().centerOfMass.z); 
		yield return new WaitForSeconds(3);
		Clutch = false;
	}
	public virtual void SetAngle(float a)
	{
		Xaxis = a;
	}
	public virtual void Update()
	{
		if(!finish)
		{
			// Releasing W or Up while boost is audible plays the BOV sound at a volume equal to
			// the current pitch ratio.
			if(Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.UpArrow))
				if(!(Boost.GetComponent<AudioSource>().volume <= 0.05f))
				{
					BOV.GetComponent<AudioSource>().volume = GetComponent<AudioSource>().pitch / EnginePitch;
					BOV.GetComponent<AudioSource>().Play();
				}
				// Space is polled every frame, so the handbrake is held only while the key is
				// down.
				if(!Android)
					if(Input.GetKey(KeyCode.Space))
						EBrake = true;
					else 
						EBrake = false;
		}
		else 
			Brake = true;
	}
	/// <summary>
	/// Engages the clutch for ShiftTime and then raises the gear unless already in the top one;
	/// downshifts use half this time.
	/// </summary>
	public virtual IEnumerator GearUp()
	{
		Clutch = true;
		yield return new WaitForSeconds(ShiftTime);
		if(CurrentGear < Gears.Length - 1)
			CurrentGear++;
		Clutch = false;
	}
	public virtual IEnumerator GearDown()
	{
		Clutch = true;
		yield return new WaitForSeconds(ShiftTime / 2);
		if(CurrentGear > 0)
			CurrentGear--;
		Clutch = false;
	}
	public virtual void FixedUpdate()
	{
		// Activates only the camera at index CamNow - 1 and deactivates every other one.
		for(int i = 0; i < Cameras.Length; i++)
			if(i == CamNow - 1)
				Cameras[i].SetActive(true);
			else
				Cameras[i].SetActive(false);

			if(EBrake)
				EBrakeUI.sprite = EBrakeUp;
			else
				EBrakeUI.sprite = EBrakeDown;

			// Eases the steering wheel's z angle toward 180 minus 3.5 times the wheel angle,
			// covering 23% of the gap each step.
			float SteerAngle = Mathf.Lerp(SteerWheel.transform.localEulerAngles.z, 180 - Angle * 3.5f, 0.23f);
			SteerWheel.transform.localEulerAngles = new Vector3(SteerWheel.transform.localEulerAngles.x, SteerWheel.transform.localEulerAngles.y, SteerAngle);


			// Boost volume grows with the pitch ratio above BoostStart, with TurboBar and with
			// positive Vertical input. With BoostStart 4500, ratio 0.97, TurboBar 1 and full
			// throttle: (0.97 - 0.45) * 1 / 1.05 is about 0.5.
			Boost.GetComponent<AudioSource>().volume = (GetComponent<AudioSource>().pitch / EnginePitch - (BoostStart / 10000)) * (TurboBar / (0.5f + (1 - (BoostStart / 10000)))) * Mathf.Clamp(Input.GetAxis("Vertical"), 0, 1);
			Boost.GetComponent<AudioSource>().pitch = GetComponent<AudioSource>().pitch / EnginePitch / 1.2f;

			// With the clutch in, the engine sound settles toward idle and all four wheels lose
			// drive torque.
			if(Clutch)
			{
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 0.5f, 0.2f);
				GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, 0.1f, 0.02f);

				FL.motorTorque = 0;
				FR.motorTorque = 0;
				RL.motorTorque = 0;
				RR.motorTorque = 0;
				EngineTorque = 0;
			}


			Speed = (int)Mathf.Round(GetComponent<Rigidbody>().velocity.magnitude * 3.5f);

			// A started shift sets Clutch at once, so no further shift begins until the coroutine
			// releases it.
			if(!Clutch && !InReverse)
			{
				// Upshift when revs reach 97% and Speed is at least Gears[CurrentGear] / 1.1 times
				// EnginePitch; downshift when revs fall below 50% and Speed is at most Gears / 1.5
				// times EnginePitch.
				if(GetComponent<AudioSource>().pitch >= 0.97f * EnginePitch && Speed >= Gears[CurrentGear] / 1.1f * EnginePitch)
					if(CurrentGear < Gears.Length - 1)
						StartCoroutine(GearUp());
					if(GetComponent<AudioSource>().pitch < 0.5f * EnginePitch && Speed <= Gears[CurrentGear] / 1.5f * EnginePitch)
						if(CurrentGear > 0)
							StartCoroutine(GearDown());
			}


			if(!Android)
			{
				if(!Clutch)
				{
					// Engine volume is 0.3 plus the throttle amount; negative input changes it
					// only while reversing.
					if(Input.GetAxis("Vertical") >= 0)
						GetComponent<AudioSource>().volume = 0.3f + Mathf.Abs(Input.GetAxis("Vertical"));
					else if(InReverse)
						GetComponent<AudioSource>().volume = 0.3f + Mathf.Abs(Input.GetAxis("Vertical"));

					// Target pitch is 0.1 plus rear-left rpm over ten times the gear threshold;
					// rpm 800 with threshold 100 gives 0.9, times EnginePitch.
					if(CurrentGear != 0)
						GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RL.rpm / (Gears[CurrentGear] * 10))) * EnginePitch, 0.1f);
					else if(Input.GetAxis("Vertical") > 0 && Mathf.Abs(RL.rpm) < 200)
						GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, 0.4f, 0.03f);
					else
						GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RL.rpm / (Gears[CurrentGear] * 10))) * EnginePitch, 0.1f);
				}
			}
			else
			{
				// On touch, gear 0 with the gas held and the rear wheel under 200 rpm revs toward
				// 0.4 slightly faster than the keyboard path.
				if(CurrentGear != 0)
					GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RL.rpm / (Gears[CurrentGear] * 10))) * EnginePitch, 0.1f);
				else if(Gas && Mathf.Abs(RL.rpm) < 200)
					GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, 0.4f, 0.04f);
				else
					GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RL.rpm / (Gears[CurrentGear] * 10 ))) * EnginePitch, 0.1f);
				if(Gas)
					GetComponent<AudioSource>().volume = 1;
				else
					GetComponent<AudioSource>().volume = 0.3f;
			}


			localVel = transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity);

			// Steering mixes driver input with lateral velocity as countersteer and shrinks with
			// speed. Speed / 100 and Speed / 90 are integer divisions, so those reductions start
			// only at 100 and 90 Speed units.
			if(!Android)
				Angle = (Mathf.Clamp(Input.GetAxis("Horizontal") * MaxAngle / (1 + (Speed / 100/ (1 + Mathf.Abs(localVel.x)))), -MaxAngle, MaxAngle) + Mathf.Clamp(localVel.x, -MaxAngle, MaxAngle) * (1 - Mathf.Abs(Input.GetAxis("Horizontal") / (1 + Speed / 90)))) / (1 + (GetComponent<Rigidbody>().velocity.magnitude / 10 / (1 + Mathf.Abs(localVel.x / 2))));
			else
				Angle = (Mathf.Clamp(Xaxis * MaxAngle, -MaxAngle, MaxAngle) + Mathf.Clamp(localVel.x, -MaxAngle, MaxAngle) * (1 - Mathf.Abs(Mathf.Clamp(Xaxis, -1, 1)))) / (1 + (GetComponent<Rigidbody>().velocity.magnitude / 10 / (1 + Mathf.Abs(localVel.x / 2))));

			// Front wheels move 10% toward the target angle each step and stay within MaxAngle.
			FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, Angle, 0.1f), -MaxAngle, MaxAngle);
			FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, Angle, 0.1f), -MaxAngle, MaxAngle);

			// Rev limiter: at 97% pitch the engine torque is dropped, the pitch is pinned, and the
			// driven wheels get brake torque of 100 scaled by DriveWheelsFR.
			if(GetComponent<AudioSource>().pitch / EnginePitch >= 0.97f && Speed >= Gears[CurrentGear])
			{
				EngineTorque = 0;
				GetComponent<AudioSource>().pitch =  0.97f * EnginePitch;

				FL.brakeTorque = 100 * (1 - DriveWheelsFR);
				FR.brakeTorque = 100 * (1 - DriveWheelsFR);
				RL.brakeTorque = 100 * DriveWheelsFR;
				RR.brakeTorque = 100 * DriveWheelsFR;
			}
			else
			{
				FL.brakeTorque = 0;
				FR.brakeTorque = 0;
			}
			if(GetComponent<AudioSource>().pitch / EnginePitch >= 0.97f)
			{
				GetComponent<AudioSource>().pitch =  0.97f * EnginePitch;
				EngineTorque = 0;
				FL.brakeTorque = 100 * (1 - DriveWheelsFR);
				FR.brakeTorque = 100 * (1 - DriveWheelsFR);
				RL.brakeTorque = 100 * DriveWheelsFR;
				RR.brakeTorque = 100 * DriveWheelsFR;
			}
			else
			{
				FL.brakeTorque = 0;
				FR.brakeTorque = 0;
			}

			// Uses the EngineTorque left from the previous step, since the throttle branches below
			// set it after this assignment.
			FL.motorTorque = 10 * EngineTorque * (1 - DriveWheelsFR);
			FR.motorTorque = 10 * EngineTorque * (1 - DriveWheelsFR);
			RL.motorTorque = 10 * EngineTorque * DriveWheelsFR;
			RR.motorTorque = 10 * EngineTorque * DriveWheelsFR;
			// Front brakes are cleared every step so only the brake and reverse branches below can
			// set them.
			FL.brakeTorque = 0;
			FR.brakeTorque = 0;

			if(!Clutch)
			{
				if(!Android)
				{
					if(!InReverse)
						if(Input.GetAxis("Vertical") > 0)
						{
							// Throttle torque is raised by boost and lowered by taller gears. Max
							// 300, full throttle, boost 0.5 and a threshold of 130 give 300 * 2.5
							// / 2 = 375.
							EngineTorque = (int)(MaxEngineTorque * Input.GetAxis("Vertical") * (1 + (Boost.GetComponent<AudioSource>().volume * 3)) / (1 + Gears[CurrentGear] / 130f));
							FL.brakeTorque = 0;
							FR.brakeTorque = 0;
							RL.brakeTorque = 0;
							RR.brakeTorque = 0;
						}
						else
						{
							// Off throttle the engine gives no torque.
							EngineTorque = 0;
							// As on touch, the rear brakes are freed here, and the handbrake
							// locks them only while the throttle is released.
							if(EBrake)
							{
								RL.brakeTorque = 60000;
								RR.brakeTorque = 60000;
							}
							else
							{
								RL.brakeTorque = 0;
								RR.brakeTorque = 0;
							}
						}
					else
						if(Input.GetAxis("Vertical") > 0)
							InReverse = false;
				}
				else
				{
					// Touch pedals follow the keyboard logic, treating Gas as full throttle.
					if(!InReverse)
						if(Gas)
						{
							EngineTorque = (int)(MaxEngineTorque * (1 + (Boost.GetComponent<AudioSource>().volume * 3)) / (1 + Gears[CurrentGear] / 130f));
							FL.brakeTorque = 0;
							FR.brakeTorque = 0;
							RL.brakeTorque = 0;
							RR.brakeTorque = 0;
						}
						else
						{
							EngineTorque = 0;
							FL.brakeTorque = 0;
							FR.brakeTorque = 0;
							if(EBrake)
							{
								RL.brakeTorque = 60000;
								RR.brakeTorque = 60000;
							}
							else
							{
								RL.brakeTorque = 0;
								RR.brakeTorque = 0;
							}
						}
						else
							if(Gas)
								InReverse = false;
				}
				// Braking at under 0.2 m/s switches to reverse; above that, the fronts get ten
				// times BrakeTorque and the rears half of that.
				if(!Android)
					if(Input.GetAxis("Vertical") < 0)
					{
						if(GetComponent<Rigidbody>().velocity.magnitude < 0.2f)
							InReverse = true;
						if(!InReverse)
						{
							FL.brakeTorque = 10 * BrakeTorque;
							FR.brakeTorque = 10 * BrakeTorque;
							RL.brakeTorque = 10 * BrakeTorque / 2;
							RR.brakeTorque = 10 * BrakeTorque / 2;
						}
						if(InReverse)
						{
							FL.brakeTorque = 0;
							FR.brakeTorque = 0;
							RL.brakeTorque = 0;
							RR.brakeTorque = 0;

							// In reverse the same 97% limiter applies; otherwise torque is half
							// MaxEngineTorque scaled by the negative Vertical input, so the wheels
							// turn backward.
							if(GetComponent<AudioSource>().pitch / EnginePitch >= 0.97f)
							{
								GetComponent<AudioSource>().pitch =  0.97f * EnginePitch;
								EngineTorque = 0;
								FL.brakeTorque = 100 * (1 - DriveWheelsFR);
								FR.brakeTorque = 100 * (1 - DriveWheelsFR);
								RL.brakeTorque = 100 * DriveWheelsFR;
								RR.brakeTorque = 100 * DriveWheelsFR;
							}
							else
							{
								EngineTorque = (int)(MaxEngineTorque / 2 * Input.GetAxis("Vertical") * (1 + (Boost.GetComponent<AudioSource>().volume * 3)) / (1 + Gears[CurrentGear] / 130f));
								FL.brakeTorque = 0;
								FR.brakeTorque = 0;
							}
						}
					}
					else
					{
						// Letting go of the brake leaves reverse only once the car is nearly
						// stopped.
						if(GetComponent<Rigidbody>().velocity.magnitude < 0.2f)
							InReverse = false;
						FL.brakeTorque = 0;
						FR.brakeTorque = 0;
					}
				else
					if(Brake)
					{
						// The Brake forced after the finish only stops the car: it never engages reverse.
						if(GetComponent<Rigidbody>().velocity.magnitude < 0.2f && !finish)
							InReverse = true;
						// Touch reverse uses full negative half torque, and its limiter brakes
						// with 1000 instead of 100.
						if(!InReverse)
						{
							FL.brakeTorque = 10 * BrakeTorque;
							FR.brakeTorque = 10 * BrakeTorque;
							RL.brakeTorque = 10 * BrakeTorque / 2;
							RR.brakeTorque = 10 * BrakeTorque / 2;
						}

						if(InReverse)
						{
							FL.brakeTorque = 0;
							FR.brakeTorque = 0;
							RL.brakeTorque = 0;
							RR.brakeTorque = 0;

							if(GetComponent<AudioSource>().pitch / EnginePitch >= 0.97f)
							{
								GetComponent<AudioSource>().pitch =  0.97f * EnginePitch;
								EngineTorque = 0;
								FL.brakeTorque = 1000 * (1 - DriveWheelsFR);
								FR.brakeTorque = 1000 * (1 - DriveWheelsFR);
								RL.brakeTorque = 1000 * DriveWheelsFR;
								RR.brakeTorque = 1000 * DriveWheelsFR;
							}
							else
								EngineTorque = (int)(-MaxEngineTorque / 2 * (1 + (Boost.GetComponent<AudioSource>().volume * 3)) / (1 + Gears[CurrentGear] / 130f));
						}
					}
					else 
					{
						if(GetComponent<Rigidbody>().velocity.magnitude < 0.2f)
							InReverse = false;
						FL.brakeTorque = 0;
						FR.brakeTorque = 0;
					}
			}
			// Sideways stiffness is 2 divided by 1 plus five times forward slip, eased by lateral
			// speed: zero slip gives 2, and slip 0.4 with no lateral speed gives 2 / 3. Airborne
			// wheels fade their skid sound instead.
			if(FL.GetGroundHit(out FLhit))
			{
				float FLStiffness = 2 / (1 + (Mathf.Abs(FLhit.forwardSlip * 5 / (1 + Mathf.Abs(localVel.x)))));
				WheelFrictionCurve FLSidewaysFriction = FL.sidewaysFriction;
				FLSidewaysFriction.stiffness = FLStiffness;
				FL.sidewaysFriction = FLSidewaysFriction;
			}
			else
				FL.GetComponent<AudioSource>().volume = Mathf.Lerp(FL.GetComponent<AudioSource>().volume, 0, 0.2f);
			if(FR.GetGroundHit(out FRhit))
			{
				float FRStiffness = 2 / (1 + (Mathf.Abs(FRhit.forwardSlip * 5 / (1 + Mathf.Abs(localVel.x)))));
				WheelFrictionCurve FRSidewaysFriction = FR.sidewaysFriction;
				FRSidewaysFriction.stiffness = FRStiffness;
				FR.sidewaysFriction = FRSidewaysFriction; 
			}
			else
				FR.GetComponent<AudioSource>().volume = Mathf.Lerp(FR.GetComponent<AudioSource>().volume, 0, 0.2f);
			if(RL.GetGroundHit(out RLhit))
			{
				float RLStiffness = 2 / (1 + (Mathf.Abs(RLhit.forwardSlip * 5 / (1 + Mathf.Abs(localVel.x)))));
				WheelFrictionCurve RLSidewaysFriction = RL.sidewaysFriction;
				RLSidewaysFriction.stiffness = RLStiffness;
				RL.sidewaysFriction = RLSidewaysFriction;
			}
			else
				RL.GetComponent<AudioSource>().volume = Mathf.Lerp(RL.GetComponent<AudioSource>().volume, 0, 0.2f);
			if(RR.GetGroundHit(out RRhit))
			{
				float RRStiffness = 2 / (1 + (Mathf.Abs(RRhit.forwardSlip * 5 / (1 + Mathf.Abs(localVel.x)))));
				WheelFrictionCurve RRSidewaysFriction = RR.sidewaysFriction;
				RRSidewaysFriction.stiffness = RRStiffness;
				RR.sidewaysFriction = RRSidewaysFriction;
			}
			else
				RR.GetComponent<AudioSource>().volume = Mathf.Lerp(RR.GetComponent<AudioSource>().volume, 0, 0.2f);

			// Smoke and skid sound come only from colliders tagged Road. Forward slip over 0.55
			// and sideways slip over 0.4 each emit and raise the volume; otherwise it fades, and
			// both lerps run in turn each step.
			if(FL.GetGroundHit(out FLhit) && FLhit.collider.tag == "Road")
			{
				if(Mathf.Abs(FLhit.forwardSlip) > 0.55f)
				{
					// Particle start speed is three times the slip amount.
					FLSmoke.startSpeed = Mathf.Abs(FLhit.forwardSlip) * 3;
					FLSmoke.Emit(1);
					FL.GetComponent<AudioSource>().volume = Mathf.Lerp(FL.GetComponent<AudioSource>().volume, Mathf.Abs(FLhit.forwardSlip * 2), 0.15f);
				}
				else
					FL.GetComponent<AudioSource>().volume = Mathf.Lerp(FL.GetComponent<AudioSource>().volume, 0, 0.1f);
				if(Mathf.Abs(FLhit.sidewaysSlip) > 0.4f)
				{
					FLSmoke.startSpeed = Mathf.Abs(FLhit.sidewaysSlip) * 3;
					FLSmoke.Emit(1);
					FL.GetComponent<AudioSource>().volume = Mathf.Lerp(FL.GetComponent<AudioSource>().volume, Mathf.Abs(FLhit.sidewaysSlip), 0.15f);
				}	
				else
					FL.GetComponent<AudioSource>().volume = Mathf.Lerp(FL.GetComponent<AudioSource>().volume, 0, 0.1f);
			}
			if(FR.GetGroundHit(out FRhit) && FRhit.collider.tag == "Road")
			{
				if(Mathf.Abs(FRhit.forwardSlip) > 0.55f)
				{
					FRSmoke.startSpeed = Mathf.Abs(FRhit.forwardSlip) * 3;
					FRSmoke.Emit(1);
					FR.GetComponent<AudioSource>().volume = Mathf.Lerp(FR.GetComponent<AudioSource>().volume, Mathf.Abs(FRhit.forwardSlip * 2), 0.15f);
				}
				else
					FR.GetComponent<AudioSource>().volume = Mathf.Lerp(FR.GetComponent<AudioSource>().volume, 0, 0.1f);
				if(Mathf.Abs(FRhit.sidewaysSlip) > 0.4f)
				{
					FRSmoke.startSpeed = Mathf.Abs(FRhit.sidewaysSlip) * 3;
					FRSmoke.Emit(1);
					FR.GetComponent<AudioSource>().volume = Mathf.Lerp(FR.GetComponent<AudioSource>().volume, Mathf.Abs(FRhit.sidewaysSlip), 0.15f);
				}	
				else
					FR.GetComponent<AudioSource>().volume = Mathf.Lerp(FR.GetComponent<AudioSource>().volume, 0, 0.1f);
			}
			if(RL.GetGroundHit(out RLhit) && RLhit.collider.tag == "Road")
			{
				if(Mathf.Abs(RLhit.forwardSlip) > 0.55f)
				{
					RLSmoke.startSpeed = Mathf.Abs(RLhit.forwardSlip) * 3;
					// Rear wheels emit 1 + Speed / 50 particles, so Speed 100 gives 3.
					RLSmoke.Emit((int)(1 + Speed / 50f));
					RL.GetComponent<AudioSource>().volume = Mathf.Lerp(RL.GetComponent<AudioSource>().volume, Mathf.Abs(RLhit.forwardSlip * 2), 0.15f);
				}	
				else
					RL.GetComponent<AudioSource>().volume = Mathf.Lerp(RL.GetComponent<AudioSource>().volume, 0, 0.1f);
				if(Mathf.Abs(RLhit.sidewaysSlip) > 0.4f)
				{
					RLSmoke.startSpeed = Mathf.Abs(RLhit.sidewaysSlip) * 3;
					RLSmoke.Emit((int)(1 + Speed / 50f));
					RL.GetComponent<AudioSource>().volume = Mathf.Lerp(RL.GetComponent<AudioSource>().volume, Mathf.Abs(RLhit.sidewaysSlip), 0.15f);
				}	
				else
					RL.GetComponent<AudioSource>().volume = Mathf.Lerp(RL.GetComponent<AudioSource>().volume, 0, 0.1f);
			}
			if(RR.GetGroundHit(out RRhit) && RRhit.collider.tag == "Road")
			{
				if(Mathf.Abs(RRhit.forwardSlip) > 0.55f)
				{
					RRSmoke.startSpeed = Mathf.Abs(RRhit.forwardSlip) * 3;
					RRSmoke.Emit((int)(1 + Speed / 50f));
					RR.GetComponent<AudioSource>().volume = Mathf.Lerp(RR.GetComponent<AudioSource>().volume, Mathf.Abs(RRhit.forwardSlip * 2), 0.15f);
				}		
				else
					RR.GetComponent<AudioSource>().volume = Mathf.Lerp(RR.GetComponent<AudioSource>().volume, 0, 0.1f);
				if(Mathf.Abs(RRhit.sidewaysSlip) > 0.4f)
				{
					RRSmoke.startSpeed = Mathf.Abs(RRhit.sidewaysSlip) * 3;
					RRSmoke.Emit((int)(1 + Speed / 50f));
					RR.GetComponent<AudioSource>().volume = Mathf.Lerp(RR.GetComponent<AudioSource>().volume, Mathf.Abs(RRhit.sidewaysSlip), 0.15f);
				}	
				else
					RR.GetComponent<AudioSource>().volume = Mathf.Lerp(RR.GetComponent<AudioSource>().volume, 0, 0.1f);
			}

			// Wheel meshes are placed after all forces and steering for this step are set.
			ApplyLocalPositionToVisuals(FL);
			ApplyLocalPositionToVisuals(FR);
			ApplyLocalPositionToVisuals(RL);
			ApplyLocalPositionToVisuals(RR);
	}

	/// <summary>
	/// Finds the child named Wheel under the collider's parent by name on each call and copies the
	/// collider's world pose onto it.
	/// </summary>
	public virtual void ApplyLocalPositionToVisuals(WheelCollider collider)
	{
		Transform visualWheel = collider.transform.parent.Find("Wheel");

		Vector3 position;
		Quaternion rotation;
		collider.GetWorldPose(out position, out rotation);

		visualWheel.position = position;
		visualWheel.rotation = rotation;
	}

	/// <summary>
	/// Reads the first contact point, so the collision needs at least one contact.
	/// </summary>
	public virtual void OnCollisionEnter (Collision collision) 
	{
		ContactPoint contact = collision.contacts[0];
		if(Damage)
			for(int i = 0; i < Meshes.Length; i++)
			{
				vertices = Meshes[i].GetComponent<MeshFilter>().mesh.vertices;
				// Meshes with more than 1000 vertices lift only indices above Length / 1.6, so
				// 1600 vertices gives indices above 1000. Smaller meshes lift every vertex by 0.03
				// to 0.04.
				if(vertices.Length > 1000)
					for(int o = 0; o < vertices.Length; o++)
					{   
						// Draws a short green line in the editor for two seconds from each vertex
						// direction around the car.
						Debug.DrawLine(transform.localPosition + vertices[o].normalized / 1.03f, transform.localPosition + vertices[o].normalized, Color.green, 2, false);
						if(o > vertices.Length / 1.6f)
							vertices[o] = vertices[o] + Vector3.up * Random.Range(0.03f, 0.04f);
					}
				else
					for(int o = 0; o < vertices.Length; o++)
					{   
						Debug.DrawLine(transform.localPosition + vertices[o].normalized / 1.03f, transform.localPosition + vertices[o].normalized, Color.green, 2, false);
						vertices[o] = vertices[o] + Vector3.up * Random.Range(0.03f, 0.04f);
					}
				// The changed array must be written back for the mesh to change; bounds and
				// normals are then rebuilt so culling and lighting match the new shape.
				Meshes[i].GetComponent<MeshFilter>().mesh.vertices = vertices;
				Meshes[i].GetComponent<MeshFilter>().mesh.RecalculateBounds();
				Meshes[i].GetComponent<MeshFilter>().mesh.RecalculateNormals();
			}
	}
}

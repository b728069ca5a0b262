/*
 * Drives an AI car around a looped path of waypoints. Start reads difficulty and lap count, scales
 * engine power and mass from the tagged Player, finds wheels and the path, and creates an empty
 * child "Pilot" that FixedUpdate aims at the current waypoint to derive steering. FixedUpdate then
 * shifts gears, advances waypoints, decides gas or brake, and drives the wheel colliders. NewLap,
 * called from elsewhere, ends the race by setting finish.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Bot : MonoBehaviour
{
	public int Level = 1;
	public GameObject Player;
	public Transform PathTransform;
	public GameObject Pilot;
	public WheelCollider FL;
	public WheelCollider RL;
	public WheelCollider FR;
	public WheelCollider RR;
	public Transform FLWheel;
	public Transform RLWheel;
	public Transform FRWheel;
	public Transform RRWheel;
	public float Speed;
	public int HP;
	public int Torque;
	public float Angle;
	public float MaxAngle;
	public bool Gas;
	public bool Brake;
	public int TargetIndex;
	public GameObject Target;
	public int Gear;
	public int[] Gears;
	public bool finish;
	public int laps;
	public int lap;
	public float steerfactor;

	public IEnumerator Start()
	{
		yield return new WaitForSeconds(0.01f);
		Level = PlayerPrefs.GetInt("Difficult");
		laps = PlayerPrefs.GetInt("Laps");
		finish = true;
		steerfactor = UnityEngine.Random.Range(1.3f, 1.9f);
		Player = GameObject.FindGameObjectWithTag("Player");
		// Example: MaxEngineTorque 100 at Level 1 gives 100 - 39 plus -5..4 (the int upper bound
		// is exclusive), so 56..65; Level 4 has no penalty.
		HP = Player.GetComponent<Car>().MaxEngineTorque - 13 * (4 - Level) + UnityEngine.Random.Range(-5, 5);
		GetComponent<Rigidbody>().mass = Player.GetComponent<Rigidbody>().mass + UnityEngine.Random.Range(-100, 100);
		FL = transform.Find("FL/Collider").GetComponent<WheelCollider>();
		FR = transform.Find("FR/Collider").GetComponent<WheelCollider>();
		RL = transform.Find("RL/Collider").GetComponent<WheelCollider>();
		RR = transform.Find("RR/Collider").GetComponent<WheelCollider>();
		FLWheel = transform.Find("FL/Wheel");
		FRWheel = transform.Find("FR/Wheel");
		RLWheel = transform.Find("RL/Wheel");
		RRWheel = transform.Find("RR/Wheel");
		PathTransform = GameObject.FindGameObjectWithTag("Path").transform;
		Vector3 centerOfMass = GetComponent<Rigidbody>().centerOfMass;
		// A lowered centre of mass makes the car harder to roll over in corners.
		centerOfMass.y = -0.4f;
		GetComponent<Rigidbody>().centerOfMass = centerOfMass;
		// Empty helper whose local yaw toward the target serves as the steering error.
		Pilot = new GameObject();
		Pilot.transform.parent = transform;
		Pilot.transform.position = transform.position;
		TargetIndex = 0;
		// finish stays true for about three seconds, so the car holds its brakes through a start
		// countdown.
		yield return new WaitForSeconds(2.99f);
		finish = false;
	}

	/// <summary>
	/// With laps = 3, lap counts up to 3, and the next call sets finish.
	/// </summary>
	public void NewLap()
	{
		if (lap == laps)
		{
			finish = true;
		}
		if (lap < laps)
		{
			lap++;
		}
	}

	public void FixedUpdate()
	{
		// Start sets the wheels, the path and the pilot only after its first wait.
		if (Pilot == null)
			return;
		// Speed here is still the previous step's value, because it is updated further down.
		if (Speed >= Gears[Gear] && Gear < Gears.Length - 1)
		{
			Gear++;
		}
		// Integer halving: with Gears[Gear] = 60, downshift happens at 30 or below.
		if (Speed <= Gears[Gear] / 2 && Gear > 0)
		{
			Gear--;
		}
		GetComponent<AudioSource>().pitch = Mathf.Clamp(Speed / Gears[Gear], 0.1f, 1f);
		Speed = GetComponent<Rigidbody>().velocity.magnitude * 3.5f;
		Target = PathTransform.GetChild(TargetIndex).gameObject;
		// A waypoint counts as reached within 20 units, and the index wraps to 0 after the last
		// child.
		if (Vector3.Distance(transform.position, Target.transform.position) < 20)
		{
			if (TargetIndex < PathTransform.childCount - 1)
			{
				TargetIndex++;
			}
			else
			{
				TargetIndex = 0;
			}
		}
		if (!finish)
		{
			// Brakes when too fast for the remaining distance, e.g. 50 units away brakes above
			// 110.
			if (60 + Vector3.Distance(transform.position, Target.transform.position) < Speed)
			{
				Gas = false;
				Brake = true;
			}
			else
			{
				Gas = true;
				Brake = false;
			}
		}
		else
		{
			Gas = false;
			Brake = true;
		}
		if (Target != null)
		{
			Pilot.transform.LookAt(Target.transform);
		}
		// Yaw 350 becomes -10 / steerfactor (left); at exactly 180 neither branch runs, and Angle
		// keeps its old value.
		if (Pilot.transform.localEulerAngles.y < 180)
		{
			Angle = Mathf.Clamp(Pilot.transform.localEulerAngles.y / steerfactor, -MaxAngle, MaxAngle);
		}
		if (Pilot.transform.localEulerAngles.y > 180)
		{
			Angle = Mathf.Clamp(-(360 - Pilot.transform.localEulerAngles.y) / steerfactor, -MaxAngle, MaxAngle);
		}
		// Target behind the car: drive in reverse with doubled steering to turn around.
		if (Pilot.transform.localEulerAngles.y > 90 && Pilot.transform.localEulerAngles.y < 270)
		{
			Torque = -HP;
			FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, Angle, 0.2f) * 2, -MaxAngle, MaxAngle);
			FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, Angle, 0.2f) * 2, -MaxAngle, MaxAngle);
		}
		else
		{
			Torque = HP;
			FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, Angle, 0.2f), -MaxAngle, MaxAngle);
			FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, Angle, 0.2f), -MaxAngle, MaxAngle);
		}
		if (Gas)
		{
			FL.motorTorque = 3f * Torque;
			FR.motorTorque = 3f * Torque;
			RL.motorTorque = 3f * Torque;
			RR.motorTorque = 3f * Torque;
		}
		else
		{
			FL.motorTorque = 0f;
			FR.motorTorque = 0f;
			RL.motorTorque = 0f;
			RR.motorTorque = 0f;
		}
		// Only the rear wheels brake.
		if (Brake)
		{
			RL.brakeTorque = 4000f;
			RR.brakeTorque = 4000f;
		}
		else
		{
			RL.brakeTorque = 0f;
			RR.brakeTorque = 0f;
		}
		ApplyLocalPositionToVisuals(FL);
		ApplyLocalPositionToVisuals(FR);
		ApplyLocalPositionToVisuals(RL);
		ApplyLocalPositionToVisuals(RR);
	}

	/// <summary>
	/// Copies the collider's simulated pose onto the sibling "Wheel" mesh.
	/// </summary>
	public void ApplyLocalPositionToVisuals(WheelCollider collider)
	{
		Transform wheel = collider.transform.parent.Find("Wheel");
		Vector3 position;
		Quaternion rotation;
		collider.GetWorldPose(out position, out rotation);
		wheel.position = position;
		wheel.rotation = rotation;
	}
}

// Engine stand-in: a plain physics for the game's scripts, not Unity's. Flat ground, no gravity, a
// fixed step; bodies are driven, braked and steered by their wheel colliders, and triggers and
// collisions send their messages. It runs right after each step's FixedUpdate calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass = 1;
		public Vector3 velocity;
		public Vector3 centerOfMass;
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (var t = transform; (object)t != null; t = t.parent)
					if (t.GetComponent<Rigidbody>() != null)
						return t.GetComponent<Rigidbody>();
				return null;
			}
		}
		// The point of this collider nearest to p (p itself when inside).
		internal virtual Vector3 Closest(Vector3 p) { return transform.position; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal Vector3 Centre { get { return transform.position + transform.rotation * center; } }
		internal override Vector3 Closest(Vector3 p)
		{
			var d = p - Centre;
			return d.magnitude <= radius ? p : Centre + d.normalized * radius;
		}
	}

	// Axis-aligned, which is all the flat ground needs.
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);
		internal override Vector3 Closest(Vector3 p)
		{
			var c = transform.position + center;
			return new Vector3(Mathf.Clamp(p.x, c.x - size.x / 2, c.x + size.x / 2), Mathf.Clamp(p.y, c.y - size.y / 2, c.y + size.y / 2), Mathf.Clamp(p.z, c.z - size.z / 2, c.z + size.z / 2));
		}
	}

	public struct WheelFrictionCurve
	{
		public float stiffness;
	}

	public struct WheelHit
	{
		public Collider collider;
		public float forwardSlip;
		public float sidewaysSlip;
	}

	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;
		public float rpm;
		public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1 };

		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			pos = transform.position;
			quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
		}

		// Forward slip: how far the drive or brake force exceeds the wheel's share of the body's
		// weight, over that share. Sideways slip: the body's sideways speed over its speed.
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit { collider = Physics.Ground(transform.position) };
			if ((object)hit.collider == null)
				return false;
			var body = attachedRigidbody;
			var v = body.velocity;
			float share = body.mass * 9.81f / Physics.Wheels(body).Count;
			float force = Math.Abs(motorTorque) / radius;
			if (v.magnitude > 0.1f)
				force = Math.Max(force, brakeTorque / radius);
			hit.forwardSlip = Math.Max(0, force - share) / share;
			hit.sidewaysSlip = v.magnitude > 0.1f ? Math.Abs(Vector3.Dot(v, body.transform.rotation * Vector3.right)) / v.magnitude : 0;
			return true;
		}
	}

	public struct ContactPoint { }

	public class Collision
	{
		public ContactPoint[] contacts;
	}

	static class Physics
	{
		internal static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

		static IEnumerable<Component> All() { return Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components); }

		internal static List<WheelCollider> Wheels(Rigidbody body) { return All().OfType<WheelCollider>().Where(w => w.attachedRigidbody == body).ToList(); }

		// A static collider (no body, not a trigger) within a metre under the point.
		internal static Collider Ground(Vector3 p)
		{
			foreach (var c in All().OfType<Collider>())
				if (!c.isTrigger && !(c is WheelCollider) && c.attachedRigidbody == null)
				{
					var q = c.Closest(p);
					if (Math.Abs(q.x - p.x) < 0.001f && Math.Abs(q.z - p.z) < 0.001f && p.y - q.y <= 1)
						return c;
				}
			return null;
		}

		internal static void Step()
		{
			foreach (var body in All().OfType<Rigidbody>().ToList())
				Move(body);
			var colliders = All().OfType<Collider>().Where(c => !(c is WheelCollider)).ToList();
			var now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((object)ra == rb || a.isTrigger && b.isTrigger)
						continue;
					var s = a as SphereCollider ?? b as SphereCollider;
					if (s == null)
						continue;
					var point = (s == a ? b : a).Closest(s.Centre);
					if ((point - s.Centre).magnitude > s.radius)
						continue;
					var pair = Tuple.Create(a, b);
					now.Add(pair);
					if (touching.Contains(pair))
						continue;
					if (a.isTrigger)
						Tell(a, "OnTriggerEnter", b);
					else if (b.isTrigger)
						Tell(b, "OnTriggerEnter", a);
					else
					{
						Tell(a, "OnCollisionEnter", new Collision { contacts = new ContactPoint[1] });
						Tell(b, "OnCollisionEnter", new Collision { contacts = new ContactPoint[1] });
					}
				}
			touching = now;
		}

		static void Tell(Collider c, string message, object arg)
		{
			foreach (var b in c.gameObject.components.OfType<MonoBehaviour>().ToList())
				Engine.Send(b, message, arg);
		}

		// Drive and brake change the forward speed, the front wheels turn the heading, and the part
		// of the velocity across the new heading fades by the wheels' sideways grip.
		static void Move(Rigidbody body)
		{
			var t = body.transform;
			var forward = t.forward;
			float dt = Time.deltaTime, v = Vector3.Dot(body.velocity, forward);
			float drive = 0, brake = 0, grip = 0, steer = 0, front = float.MinValue, back = float.MaxValue;
			int grounded = 0, steering = 0;
			foreach (var w in Wheels(body))
			{
				float z = Vector3.Dot(w.transform.position - t.position, forward);
				front = Math.Max(front, z);
				back = Math.Min(back, z);
				w.rpm = v / (2 * (float)Math.PI * w.radius) * 60;
				if (Ground(w.transform.position) == null)
					continue;
				grounded++;
				drive += w.motorTorque / w.radius;
				brake += w.brakeTorque / w.radius;
				grip += w.sidewaysFriction.stiffness;
				if (z > 0)
				{
					steer += w.steerAngle;
					steering++;
				}
			}
			if (grounded > 0)
			{
				float nv = v + drive / body.mass * dt, stop = brake / body.mass * dt;
				nv = Math.Abs(nv) <= stop ? 0 : nv - Math.Sign(nv) * stop;
				var velocity = body.velocity + forward * (nv - v);
				if (steering > 0 && front > back)
					t.rotation = Quaternion.Euler(0, nv / (front - back) * (float)Math.Tan(steer / steering * Mathf.Deg2Rad) / Mathf.Deg2Rad * dt, 0) * t.rotation;
				var along = t.forward * Vector3.Dot(velocity, t.forward);
				body.velocity = along + (velocity - along) * (1 - Mathf.Clamp01(grip / grounded / 4));
			}
			t.position = t.position + body.velocity * dt;
		}
	}
}

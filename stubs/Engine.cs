// Engine stand-in: a plain replacement for the parts of the Unity engine that the game's scripts call
// (objects, transforms, scenes, messages, coroutines). It is not Unity and draws nothing; the host
// (the example, the tests) registers its scenes and prefabs with Engine and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool gone;
		internal virtual bool Gone { get { return gone; } }

		static bool Dead(Object o) { return (object)o == null || o.Gone; }
		public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		// Copies the object with its children and components; references inside the copied hierarchy
		// point at the copies, all others stay as they are.
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var map = new Dictionary<Object, Object>();
			var root = original as GameObject ?? ((Component)(Object)original).gameObject;
			var copy = Copy(root, map);
			foreach (var o in map.Values.ToList())
				Relink(o, map);
			copy.transform.parentT = null;
			copy.name = root.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return (T)map[original];
		}

		static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
		{
			var c = (GameObject)g.MemberwiseClone();
			map[g] = c;
			Engine.Objects.Add(c);
			foreach (var k in g.components)
			{
				map[k] = (Object)k.MemberwiseClone();
				if (map[k] is MonoBehaviour b)
					b.started = false;
			}
			foreach (var t in g.transform.children)
				Copy(t.gameObject, map);
			return c;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object m;
			return v is Object o && map.TryGetValue(o, out m) ? m : v;
		}

		static void Relink(Object o, Dictionary<Object, Object> map)
		{
			for (var type = o.GetType(); type != typeof(object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var v = f.GetValue(o);
					if (v is Array a)
					{
						var b = (Array)a.Clone();
						for (int i = 0; i < b.Length; i++)
							b.SetValue(Remap(b.GetValue(i), map), i);
						f.SetValue(o, b);
					}
					else if (v is IList l)
					{
						var n = (IList)Activator.CreateInstance(v.GetType());
						foreach (var e in l)
							n.Add(Remap(e, map));
						f.SetValue(o, n);
					}
					else
						f.SetValue(o, Remap(v, map));
				}
		}

		/// <summary>
		/// Destruction is immediate here and applies only to GameObjects, so a component passed in
		/// is left in place; Unity delays destruction to the end of the frame and removes a
		/// component that is passed in.
		/// </summary>
		public static void Destroy(Object o)
		{
			var g = o as GameObject;
			if (Dead(g))
				return;
			if ((object)g.transform.parentT != null)
				g.transform.parentT.children.Remove(g.transform);
			Kill(g);
		}

		static void Kill(GameObject g)
		{
			g.gone = true;
			Engine.Objects.Remove(g);
			foreach (var t in g.transform.children)
				Kill(t.gameObject);
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		internal List<Component> components = new List<Component>();
		bool active = true;

		public GameObject() : this("New Game Object") { }
		// Each new object joins the loaded scene; a RectTransform among the types becomes its transform.
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			foreach (var t in types)
				if (!typeof(Transform).IsAssignableFrom(t))
					Attach((Component)Activator.CreateInstance(t));
			Engine.Objects.Add(this);
		}

		Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && ((object)transform.parentT == null || transform.parentT.gameObject.activeInHierarchy); } }
		/// <summary>
		/// No OnEnable or OnDisable message is sent here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { active = value; }
		/// <summary>
		/// Awake is never sent in this stub, unlike Unity, which calls it when the component is
		/// added; Start comes in the next Frame.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() { return (T)Attach(new T()); }
		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

		public static GameObject Find(string name) { return Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.Objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray(); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
		internal override bool Gone { get { return (object)gameObject == null ? gone : gameObject.Gone; } }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		public void StartCoroutine(IEnumerator routine) { Engine.Advance(new Engine.Routine { owner = this, body = routine }); }
		/// <summary>
		/// Writes to the console rather than to Unity's log.
		/// </summary>
		public static void print(object message) { Console.WriteLine(message); }
	}

	public class Transform : Component
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent { get { return parentT; } set { SetParent(value); } }
		// Keeps the world pose.
		public void SetParent(Transform p)
		{
			var pos = position;
			var rot = rotation;
			if ((object)parentT != null)
				parentT.children.Remove(this);
			parentT = p;
			if ((object)p != null)
				p.children.Add(this);
			position = pos;
			rotation = rot;
		}
		public Vector3 position
		{
			get { return (object)parentT == null ? localPosition : parentT.position + parentT.rotation * localPosition; }
			set { localPosition = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position); }
		}
		public Quaternion rotation
		{
			get { return (object)parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
				if ((object)(t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null)
					return null;
			return t;
		}
		public void LookAt(Transform target) { rotation = Quaternion.LookRotation(target.position - position); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition;
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		/// <summary>
		/// Every frame advances time by exactly 0.02 s here, unlike Unity, where deltaTime varies
		/// with the frame rate.
		/// </summary>
		public static float time { get { return Engine.frames * deltaTime; } }
		public static float deltaTime { get { return 0.02f; } }
	}

	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static int loadedLevel { get { return Engine.level; } }
		public static string loadedLevelName { get { return Engine.level < 0 ? "" : Engine.scenes[Engine.level].Key; } }
		// Takes effect at the end of the frame.
		public static void LoadLevel(int index) { Engine.pending = index; }
		public static void LoadLevel(string name) { LoadLevel(Engine.scenes.FindIndex(s => s.Key == name)); }
		/// <summary>
		/// Only records the URL and opens nothing.
		/// </summary>
		public static void OpenURL(string url) { Engine.OpenedURL = url; }
		public static void Quit() { Engine.Quitted = true; }
	}

	// The host's side of the stand-in: scenes by build index, prefabs, the frame loop and what the
	// outside world would say (network, store page, quit).
	public static class Engine
	{
		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float at;
			public int frame;
		}

		internal static List<GameObject> Objects = new List<GameObject>();
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static List<Routine> routines = new List<Routine>();
		internal static int frames, level = -1, pending = -1;
		public static bool NetworkUp;
		public static bool Quitted;
		public static string OpenedURL;

		public static void Reset()
		{
			Unload();
			scenes.Clear();
			frames = 0;
			level = pending = -1;
			NetworkUp = Quitted = false;
			OpenedURL = null;
			Application.platform = RuntimePlatform.LinuxPlayer;
			Input.Reset();
		}

		// The loaded scene's objects go, with their coroutines and contacts.
		static void Unload()
		{
			foreach (var o in Objects)
				o.gone = true;
			Objects.Clear();
			routines.Clear();
			Physics.touching.Clear();
		}

		public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		// Takes the object and its children out of every scene: never updated or found, kept across loads.
		public static GameObject Prefab(GameObject g)
		{
			Objects.Remove(g);
			foreach (var t in g.transform.children)
				Prefab(t.gameObject);
			return g;
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Round(seconds / Time.deltaTime); n > 0 && !Quitted; n--)
				Frame();
		}

		public static bool RunUntil(Func<bool> done, float seconds)
		{
			for (int n = (int)Math.Round(seconds / Time.deltaTime); n > 0 && !Quitted && !done(); n--)
				Frame();
			return done();
		}

		/// <summary>
		/// Runs exactly one FixedUpdate and one Update per frame; Unity can run several FixedUpdate
		/// calls, or none, per rendered frame.
		/// </summary>
		public static void Frame()
		{
			Load();
			for (List<MonoBehaviour> todo; (todo = Behaviours().Where(b => !b.started).ToList()).Count > 0;)
				foreach (var b in todo)
					if (!b.started && !b.Gone)
					{
						b.started = true;
						Send(b, "Start");
					}
			foreach (var b in Behaviours())
				if (b.started && !b.Gone)
					Send(b, "FixedUpdate");
			Physics.Step();
			foreach (var b in Behaviours())
				if (b.started && !b.Gone)
					Send(b, "Update");
			frames++;
			foreach (var r in routines.ToList())
				if (r.owner.Gone)
					routines.Remove(r);
				else if (r.at >= 0 ? Time.time >= r.at - 0.001f : frames > r.frame)
					Advance(r);
			Input.EndFrame();
			Load();
		}

		static List<MonoBehaviour> Behaviours()
		{
			return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		static void Load()
		{
			if (pending < 0)
				return;
			Unload();
			level = pending;
			pending = -1;
			scenes[level].Value();
		}

		// Calls a message on a behaviour, as a coroutine when it returns IEnumerator. As in the
		// engine, an exception is logged and the game goes on.
		internal static void Send(MonoBehaviour b, string message, params object[] args)
		{
			var m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null)
				return;
			try
			{
				var e = m.Invoke(b, args) as IEnumerator;
				if (e != null)
					b.StartCoroutine(e);
			}
			catch (TargetInvocationException x)
			{
				Console.Error.WriteLine(x.InnerException.GetType().Name + " in " + b.GetType().Name + "." + message + ": " + x.InnerException.Message);
			}
		}

		internal static void Advance(Routine r)
		{
			routines.Remove(r);
			try
			{
				if (!r.body.MoveNext())
					return;
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x.GetType().Name + " in a coroutine of " + r.owner.GetType().Name + ": " + x.Message);
				return;
			}
			var wait = r.body.Current as WaitForSeconds;
			r.at = wait == null ? -1 : Time.time + wait.seconds;
			r.frame = frames;
			routines.Add(r);
		}
	}
}

// Stand-in for the Unity player loop: scenes, object activation (Awake, OnEnable), Start, Update,
// Invoke and deferred Destroy, on a simulated clock of 30 frames a second. The host registers the
// scene builders and calls Frame; tests do the same.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingScene;
		static bool building;

		public const float step = 1f / 30f;

		/// <summary>Exceptions thrown by scripts, logged as Unity's console would.</summary>
		public static readonly List<Exception> errors = new List<Exception>();

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		/// <summary>Forgets every object and timer, as a fresh start of the player.</summary>
		public static void Reset()
		{
			roots.Clear(); kept.Clear(); destroys.Clear(); errors.Clear(); pendingScene = null;
			Time.time = 0;
		}

		/// <summary>Every object, parents before their children.</summary>
		public static IEnumerable<GameObject> All() { return roots.ToList().SelectMany(Tree); }

		internal static IEnumerable<GameObject> Tree(GameObject g)
		{
			return new[] { g }.Concat(g.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));
		}

		internal static void RequestLoad(string name) { pendingScene = name; }

		/// <summary>Destroys what DontDestroyOnLoad did not keep, builds the scene, then wakes it.</summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject g in roots.Where(r => !kept.Contains(r)).ToList()) Remove(g);
			building = true;
			try { scenes[name](); }
			finally { building = false; }
			foreach (GameObject g in roots.ToList()) Activate(g);
		}

		internal static void Keep(GameObject g) { kept.Add(g); }

		/// <summary>Runs Awake and OnEnable on what has just become active in the hierarchy.</summary>
		internal static void Activate(GameObject go)
		{
			if (building) return;
			foreach (GameObject g in Tree(go).ToList())
			{
				bool was = g.wasActive;
				g.wasActive = g.activeInHierarchy;
				if (!g.wasActive || g.destroyed) continue;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (!b.awoken) { b.awoken = true; b.Call("Awake"); b.Call("OnEnable"); }
					else if (!was) b.Call("OnEnable");
				}
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return All().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList();
		}

		/// <summary>One frame: Start for new behaviours, Update, due invokes, destroys, then a pending scene load.</summary>
		public static void Frame()
		{
			Time.time += step;
			foreach (MonoBehaviour b in Live().Where(b => !b.started))
			{
				b.started = true;
				b.Call("Start");
			}
			foreach (MonoBehaviour b in Live().Where(b => b.started && !b.destroyed)) b.Call("Update");
			foreach (MonoBehaviour b in All().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
			{
				for (int i = 0; i < b.invokes.Count; i++)
				{
					var inv = b.invokes[i];
					if (inv.due > Time.time + 0.0001f || b.destroyed) continue;
					if (inv.repeat < 0) b.invokes.RemoveAt(i--);
					else b.invokes[i] = (inv.method, inv.due + Math.Max(inv.repeat, step), inv.repeat);
					b.Call(inv.method);
				}
			}
			foreach (var d in destroys.Where(d => d.due <= Time.time + 0.0001f).ToList())
			{
				destroys.Remove(d);
				if (d.obj is GameObject g) Remove(g);
				else if (d.obj is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; }
			}
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		public static void Run(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / step); i++) Frame();
		}

		internal static void Destroy(Object obj, float t) { destroys.Add((obj, Time.time + t)); }

		static void Remove(GameObject g)
		{
			if (g.destroyed) return;
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			roots.Remove(g);
			kept.Remove(g);
			foreach (GameObject x in Tree(g))
			{
				x.destroyed = true;
				foreach (Component c in x.components)
				{
					c.destroyed = true;
					if (c is MonoBehaviour b) b.invokes.Clear();
				}
			}
		}
	}
}

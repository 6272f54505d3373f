// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// MonoBehaviour, Transform): only the members the game calls, behaving as Unity does where the
// game depends on it. The frame loop that drives it is in Player.cs beside this file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		public static void Destroy(Object obj, float t = 0f) { if (obj != null) Player.Destroy(obj, t); }
		public static void DontDestroyOnLoad(Object obj) { Player.Keep((obj as Component)?.gameObject ?? (GameObject)obj); }
		/// <summary>
		/// Unity's ToString adds the type in parentheses after the name; here it is the name alone,
		/// as Show prints for a clip.
		/// </summary>
		public override string ToString() { return name; }

		/// <summary>A copy of the object with its components and children; references inside it point into the copy.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = (original as Component)?.gameObject ?? (GameObject)(Object)original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = source.Copy(null, map);
			foreach (Component c in map.Values.OfType<Component>())
				for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(c, Remap(f.GetValue(c), map));
			Player.Activate(copy);
			return (T)map[original];
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o && map.TryGetValue(o, out Object to)) return to;
			if (value is Object[] a && a.Any(e => e != null && map.ContainsKey(e)))
			{
				var b = (Object[])a.Clone();
				for (int i = 0; i < b.Length; i++) b[i] = (Object)Remap(b[i], map);
				return b;
			}
			return value;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool wasActive;
		bool active = true;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			// Every object here starts with a RectTransform, where Unity gives a plain Transform
			// to objects that are not UI.
			AddComponent<RectTransform>();
			Player.roots.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			active = value;
			Player.Activate(this);
		}

		public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public T AddComponent<T>() where T : Component, new() { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Player.Activate(this);
			return c;
		}

		public void SendMessage(string methodName, object value = null)
		{
			// A message no behaviour handles is dropped silently, where Unity by default logs an
			// error for lack of a receiver.
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
				b.Call(methodName, value == null ? new object[0] : new[] { value });
		}

		public static GameObject Find(string name)
		{
			return Player.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		internal GameObject Copy(Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the source's name, where Unity's Instantiate adds (Clone).
			var copy = new GameObject(name) { active = active };
			copy.components.Clear();
			map[this] = copy;
			foreach (Component c in components)
			{
				Component cc = c.Clone();
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			copy.transform.parent = null;
			if (parent != null) { Player.roots.Remove(copy); copy.transform.parent = parent; parent.children.Add(copy.transform); }
			foreach (Transform child in transform.children) child.gameObject.Copy(copy.transform, map);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		internal virtual Component Clone() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<(string method, float due, float repeat)> invokes = new List<(string, float, float)>();

		internal override Component Clone()
		{
			var c = (MonoBehaviour)base.Clone();
			c.invokes = new List<(string, float, float)>();
			c.awoken = c.started = false;
			return c;
		}

		public void Invoke(string methodName, float time) { invokes.Add((methodName, Time.time + time, -1f)); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { invokes.Add((methodName, Time.time + time, repeatRate)); }
		public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
		public void CancelInvoke() { invokes.Clear(); }
		public static void print(object message) { Debug.Log(message); }

		/// <summary>Calls a method by name, at any visibility up the class chain; a derived class's own method hides its base's.</summary>
		internal bool Call(string methodName, params object[] args)
		{
			for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= args.Length);
				if (m == null) continue;
				ParameterInfo[] ps = m.GetParameters();
				try { m.Invoke(this, ps.Select((p, i) => args[i] is IConvertible ? Convert.ChangeType(args[i], p.ParameterType) : args[i]).ToArray()); }
				catch (TargetInvocationException e)
				{
					// As in Unity, an exception in one script is logged and the frame goes on.
					Player.errors.Add(e.InnerException);
					Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " " + e.InnerException.StackTrace.Split('\n')[0].Trim());
				}
				return true;
			}
			return false;
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();

		internal override Component Clone()
		{
			var t = (Transform)base.Clone();
			t.children = new List<Transform>();
			return t;
		}

		public Transform parent { get; internal set; }

		Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

		public Vector3 position
		{
			// Rotation is ignored here, where Unity also rotates the local position by each
			// parent's rotation.
			get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
			set { localPosition = parent == null ? value : Vector3.Unscale(value - parent.position, parent.lossyScale); }
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 world = position;
			if (parent != null) parent.children.Remove(this); else Player.roots.Remove(gameObject);
			parent = p;
			if (p != null) p.children.Add(this); else Player.roots.Add(gameObject);
			if (worldPositionStays) position = world;
			Player.Activate(gameObject);
		}

		public void SetSiblingIndex(int index)
		{
			// This does nothing for a root object, which Unity would reorder among the scene's
			// roots.
			if (parent == null) return;
			parent.children.Remove(this);
			parent.children.Insert(Math.Min(index, parent.children.Count), this);
		}
	}

	public class RectTransform : Transform
	{
	}
}

// Small working replacement of the iTween library, written from this game's calls. A tween is a
// component on the tweened object, so like every behaviour it runs only while that object is
// active. Every ease type moves linearly.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only four ease types exist here, where the real library defines many more.
	/// </summary>
	public enum EaseType { linear, easeInCirc, easeOutBack, easeInBack }
	public enum LoopType { none, pingPong }

	enum Kind { Move, Scale, Shake, Value }

	Kind kind;
	Hashtable args;
	float time, delay, elapsed;
	bool isLocal, isPingPong, running;
	Vector3 from, to;
	float fromValue, toValue;

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, false); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, true); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, false); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, true); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.Shake, false); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value, false); }

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.components.OfType<iTween>())
		{
			t.destroyed = true;
			Destroy(t);
		}
	}

	static void Launch(GameObject target, Hashtable args, Kind kind, bool isFrom)
	{
		var keyed = new Hashtable(StringComparer.OrdinalIgnoreCase);
		foreach (DictionaryEntry e in args) keyed[e.Key] = e.Value;
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = keyed;
		t.time = t.Number("time", 1f);
		t.delay = t.Number("delay", 0f);
		t.isLocal = kind != Kind.Move || t.Flag("islocal");
		t.isPingPong = keyed["looptype"] is LoopType l && l == LoopType.pingPong;
		if (isFrom)
		{
			Vector3 now = t.Current();
			t.Apply(t.Target(now));
			t.from = t.Target(now);
			t.to = now;
			t.running = true;
		}
	}

	float Number(string key, float fallback) { return args[key] == null ? fallback : Convert.ToSingle(args[key]); }
	bool Flag(string key) { return args[key] is bool b && b; }

	Vector3 Current()
	{
		if (kind == Kind.Scale) return transform.localScale;
		return isLocal ? transform.localPosition : transform.position;
	}

	Vector3 Target(Vector3 now) { return new Vector3(Number("x", now.x), Number("y", now.y), Number("z", now.z)); }

	void Apply(Vector3 v)
	{
		if (kind == Kind.Scale) transform.localScale = v;
		else if (isLocal) transform.localPosition = v;
		else transform.position = v;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		if (!running)
		{
			running = true;
			from = Current();
			to = kind == Kind.Shake ? from : Target(from);
			// From and to are read only as floats, whereas the real ValueTo also tweens vectors,
			// colours and rectangles; a Vector3 given here would make Convert.ToSingle throw.
			fromValue = Number("from", 0f);
			toValue = Number("to", 0f);
		}
		float p = time <= 0 ? 1f : Math.Min(1f, (elapsed - delay) / time);
		if (isPingPong) p = 1f - Math.Abs(((elapsed - delay) / time) % 2f - 1f);
		if (kind == Kind.Value)
			Send("onupdate", fromValue + (toValue - fromValue) * p);
		else if (kind == Kind.Shake)
		{
			Vector3 amount = new Vector3(Number("x", 0f), Number("y", 0f)) * (1f - p);
			Apply(p < 1f ? from + new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y)) : from);
		}
		else
			Apply(from + (to - from) * p);
		if (p >= 1f && !isPingPong)
		{
			Destroy(this);
			Send("oncomplete", null);
		}
	}

	void Send(string key, object value)
	{
		if (!(args[key] is string method)) return;
		GameObject target = args[key + "target"] as GameObject ?? gameObject;
		target.SendMessage(method, value);
	}
}

// The program's start: it does the Unity player's part. It registers the three scenes, each
// built as its scripts expect (every public field filled before its object wakes), runs frames
// and reads typed commands, one a line: click, tap, drag, wait, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Common;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
	// Objects that the scripts show with SetActive(true) start hidden; prefabs too.
	static readonly HashSet<string> hidden = new HashSet<string> {
		"splash", "how2Page", "circle", "bubble", "managePanel", "replayAlert", "buyHeroPanel", "buyPetPanel",
		"attack", "attackMe", "attackMeClaw", "attackMeShield", "askSeeAdsPanel", "grave", "smokes", "comboBox",
		"dim", "chest", "btOK", "gotCoin", "bossAlert", "buyPanel", "arrow", "alertPopup", "monster" };

	// The components that the scripts look up on the objects of these fields.
	static readonly Dictionary<string, Type[]> extra = new Dictionary<string, Type[]> {
		{ "monster", new[] { typeof(Monster) } },
		{ "chest", new[] { typeof(Image), typeof(Chest) } },
		{ "map", new[] { typeof(Draggable) } },
		{ "managePanel", new[] { typeof(ManageHeroManager) } },
		{ "heart", new[] { typeof(Rigidbody2D) } },
		{ "smokes", new[] { typeof(Rigidbody2D) } },
		{ "prefabBlock", new[] { typeof(Image), typeof(block) } },
		{ "prefabNumber", new[] { typeof(Text), typeof(Number) } },
		{ "prefabCoin", new[] { typeof(Image), typeof(Coin), typeof(Rigidbody2D) } },
		{ "prefabWink", new[] { typeof(Image), typeof(Wink) } },
		{ "prefabMapComplete", new[] { typeof(Image) } } };

	// Arrays as long as the scripts index them.
	static readonly Dictionary<string, int> lengths = new Dictionary<string, int> {
		{ "clound", 3 }, { "heart", 4 }, { "smokes", 4 }, { "cardSP", 6 } };

	// Fields that take one object of the scene rather than a new one, by field name.
	static Dictionary<string, object> shared;

	public static void Main(string[] args)
	{
		// Without --data, or with --data as the last argument, saves go to .puzzle-rpg in the
		// user's profile folder.
		int i = Array.IndexOf(args, "--data");
		Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".puzzle-rpg"));
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// A command that throws, for instance one missing its numbers, prints the message, and
			// reading goes on.
			try { if (!Command(line)) break; }
			catch (Exception e) { Console.WriteLine("cannot do '" + line + "': " + e.Message); }
		}
	}

	/// <summary>Sets the save folder and loads the first scene.</summary>
	public static void Start(string dataDir)
	{
		Directory.CreateDirectory(dataDir);
		Application.persistentDataPath = Path.GetFullPath(dataDir);
		Player.Reset();
		Player.RegisterScene("01_LoginScene", BuildLogin);
		Player.RegisterScene("02_MapScene", BuildMap);
		Player.RegisterScene("03_GamePlayScene", BuildGamePlay);
		Player.LoadScene("01_LoginScene");
	}

	static void BuildLogin()
	{
		// The sound object is not put in shared, and Fill skips fields named sound, so scripts
		// find it by name, as BaseClass.Awake does with GameObject.Find.
		var sound = new GameObject("SoundManagerObject").AddComponent<SoundManager>();
		// shared is replaced only here, so the login scene has to be built before the others; its
		// AdsManager then fills each ads field in later scenes.
		shared = new Dictionary<string, object> { { "ads", new GameObject("AdsManager").AddComponent<AdsManager>() } };
		Fill(sound, sound.transform);
		Scene<LoginManager>();
	}

	static void BuildMap()
	{
		MapManager manager = Scene<MapManager>();
		// With worldPositionStays false, each object keeps its local position, so the hero sits at
		// the map's origin and moves with it; Show prints the pet 80 pixels left of the hero.
		manager.hero.transform.SetParent(manager.map.transform, false);
		manager.pet.transform.SetParent(manager.hero.transform, false);
		manager.pet.transform.localPosition = new Vector3(-80, 0);
		manager.bubble.transform.SetParent(manager.hero.transform, false);
		manager.bubble.transform.localPosition = new Vector3(0, 100);
		manager.map.transform.localPosition = new Vector3(-400, -720);
		ManageHeroManager panel = manager.managePanel.GetComponent<ManageHeroManager>();
		JSONNode config = Utils.jdConfig["game_config"];
		foreach (bool isPet in new[] { false, true })
		{
			GameObject buyPanel = isPet ? panel.buyPetPanel : panel.buyHeroPanel;
			// Ids start at 1 because BuyItem reads config entry id-1; the items are named hero1,
			// hero2, ... and pet1, ..., one per entry of each list.
			for (int id = 1; id <= config[isPet ? "pets_config" : "heros_config"].Count; id++)
			{
				BuyItem item = Make(buyPanel.transform, (isPet ? "pet" : "hero") + id).AddComponent<BuyItem>();
				item.id = id;
				item.isPet = isPet;
				item.manageHero = panel;
			}
		}
	}

	static void BuildGamePlay()
	{
		GamePlayManager manager = Scene<GamePlayManager>();
		manager.container.transform.localPosition = new Vector3(-375, 300);
		manager.monster.GetComponent<Monster>().hpBar.transform.SetParent(manager.barMonster.transform, false);
		manager.txtCombo.transform.SetParent(manager.comboBox.transform, false);
		manager.txtGotCoin.transform.SetParent(manager.gotCoin.transform, false);
		// The Chest's own chest field was made from the name chest, which is in hidden; this shows
		// that inner image, so only the outer chest object stays hidden.
		manager.chest.GetComponent<Chest>().chest.gameObject.SetActive(true);
		// These are plain objects with no script; btNo exists under both panels, and Click passes
		// the first object of that name in All's order.
		foreach (string name in new[] { "btBuy", "btNo" }) Make(manager.buyPanel.transform, name);
		foreach (string name in new[] { "btYes", "btNo" }) Make(manager.askSeeAdsPanel.transform, name);
		// Scene builders run with Awake held back, so the pool's Awake, which copies prefabWink,
		// runs after Fill below has set that field.
		var pool = Make(manager.transform, "ObjectPool").AddComponent<ObjectPool>();
		Fill(pool, pool.transform);
	}

	/// <summary>The scene's canvas (world units of 128 screen pixels) with its manager and the objects of its fields.</summary>
	static T Scene<T>() where T : BaseClass
	{
		var canvas = new GameObject("Canvas");
		canvas.transform.localScale = new Vector3(1 / 128f, 1 / 128f, 1);
		// Fields named mapManager or alertPopup get the canvas or this one popup, including fields
		// of nested scripts.
		shared["mapManager"] = canvas;
		shared["alertPopup"] = Create(typeof(AlertPopup), "alertPopup", "alertPopup", canvas.transform);
		T manager = (T)canvas.AddComponent(typeof(T));
		Fill(manager, canvas.transform);
		return manager;
	}

	static GameObject Make(Transform parent, string name)
	{
		var o = new GameObject(name);
		o.transform.SetParent(parent, false);
		return o;
	}

	/// <summary>Fills every empty public field of a script with an object named after the field.</summary>
	static void Fill(Component script, Transform parent)
	{
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			// Fields that are already set are kept, which leaves shared objects and values from
			// field initialisers alone; ints, strings and delegates are skipped, as they are not
			// Unity objects.
			if (f.GetValue(script) != null || f.Name == "sound" || !typeof(Object).IsAssignableFrom(type)) continue;
			if (shared.TryGetValue(f.Name, out object one))
				f.SetValue(script, one);
			else if (!f.FieldType.IsArray)
				f.SetValue(script, Create(type, f.Name, f.Name, parent));
			else if (lengths.TryGetValue(f.Name, out int n))
			{
				Array array = Array.CreateInstance(type, n);
				for (int i = 0; i < n; i++) array.SetValue(Create(type, f.Name, f.Name + i, parent), i);
				f.SetValue(script, array);
			}
		}
	}

	static object Create(Type type, string field, string name, Transform parent)
	{
		if (type == typeof(Sprite) || type == typeof(AudioClip))
		{
			var asset = (Object)Activator.CreateInstance(type);
			asset.name = name;
			return asset;
		}
		GameObject o = Make(parent, name);
		if (hidden.Contains(field) || field.StartsWith("prefab")) o.SetActive(false);
		var types = new List<Type>();
		if (type != typeof(GameObject)) types.Add(type);
		// An extra type is left out when the parent already has it; for the Chest's own chest
		// field this stops a second Chest, whose chest field would nest one more without end.
		if (extra.TryGetValue(field, out Type[] more)) types.AddRange(more.Where(t => parent.gameObject.GetComponent(t) == null && !types.Contains(t)));
		foreach (Type t in types)
		{
			Component c = o.AddComponent(t);
			// Only game scripts are filled in turn, so their fields become children of the new
			// object; engine components such as Image are not filled.
			if (t.Namespace == null || !t.Namespace.StartsWith("UnityEngine")) Fill(c, o.transform);
		}
		return type == typeof(GameObject) ? o : (object)o.GetComponent(type);
	}

	/// <summary>Runs one typed command; false on quit.</summary>
	public static bool Command(string line)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		// The words after the command are read as invariant-culture numbers; a word that is not a
		// number becomes 0, and a missing one throws.
		float[] n = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f).ToArray();
		switch (w.Length == 0 ? "" : w[0])
		{
			case "click": Click(w[1], w.Length > 2 ? w[2] : null); break;
			case "tap": Press(n[0], n[1]); Release(); break;
			case "drag":
				Press(n[0], n[1]);
				// drag 0 0 100 50 presses at (0, 0), moves through (20, 10), (40, 20) to (100, 50)
				// a frame each, then releases: seven frames in all.
				for (int i = 1; i <= 5; i++)
				{
					Input.mousePosition = new Vector3(n[0] + (n[2] - n[0]) * i / 5, n[1] + (n[3] - n[1]) * i / 5);
					Player.Frame();
				}
				Release();
				break;
			// Run rounds seconds to frames of 1/30 s: wait 1 runs 30 frames, and wait 0.01 runs
			// none.
			case "wait": Player.Run(n[0]); break;
			case "show": foreach (GameObject g in Player.roots.ToList()) Show(g.transform, 0); break;
			case "quit": return false;
			case "": break;
			default: Console.WriteLine("unknown command: " + line); break;
		}
		return true;
	}

	static IEnumerable<MonoBehaviour> Active()
	{
		return Player.All().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
	}

	/// <summary>What a button does: the public method of an active behaviour; NAME names the RectTransform passed, or picks the behaviour.</summary>
	static void Click(string method, string name)
	{
		var found = Active().Where(b => b.GetType().GetMethod(method) != null).ToList();
		// NAME narrows the choice only when more than one behaviour has the method; if none of
		// them is named so, nothing is called.
		if (found.Count > 1 && name != null) found = found.Where(b => b.name == name).ToList();
		if (found.Count == 0) { Console.WriteLine("no active button does " + method + (name == null ? "" : " on " + name)); return; }
		MethodInfo m = found[0].GetType().GetMethod(method);
		// Each RectTransform parameter gets the transform of the first object named NAME, and any
		// other parameter gets null; only the first argument is checked for being found.
		object[] args = m.GetParameters().Select(p => p.ParameterType == typeof(RectTransform) ? Player.All().FirstOrDefault(g => g.name == name)?.transform : null).ToArray();
		if (args.Length > 0 && args[0] == null) { Console.WriteLine("no object named " + name); return; }
		found[0].Call(method, args);
	}

	static void Press(float x, float y)
	{
		Input.mousePosition = new Vector3(x, y);
		// Every active pointer handler gets the event wherever it sits, as no hit test is made;
		// the frame after lets Update read the new mouse position.
		foreach (IPointerDownHandler h in Active().OfType<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData());
		Player.Frame();
	}

	static void Release()
	{
		foreach (IPointerUpHandler h in Active().OfType<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData());
		Input.mouseButtonUp = true;
		Player.Frame();
		Input.mouseButtonUp = false;
	}

	/// <summary>Prints an active object and its active children: screen position, text, sprite, colour, fill, sound.</summary>
	static void Show(Transform t, int depth)
	{
		if (!t.gameObject.activeSelf) return;
		// Positions are world units times 128, offset by half the screen, so the canvas origin
		// prints at the screen's centre, and the map, at local (-400, -720) under the 1/128
		// canvas, prints 400 and 720 pixels left of and below it.
		Vector3 p = t.position * 128 + new Vector3(Screen.width / 2, Screen.height / 2);
		var s = new StringBuilder(new string(' ', depth * 2) + t.name + string.Format(CultureInfo.InvariantCulture, " ({0:0}, {1:0})", p.x, p.y));
		foreach (Component c in t.gameObject.components)
		{
			if (c is Text text) s.Append(" text=\"" + text.text.Replace("\n", "\\n") + "\"");
			if (c is Image image)
			{
				if (image.sprite != null) s.Append(" sprite=" + image.sprite.name);
				if (image.color != Color.white) s.Append(" color=" + image.color);
				if (image.fillAmount != 1f) s.Append(" fill=" + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
			}
			if (c is Rigidbody2D body && !body.isKinematic) s.Append(" falling");
			if (c is AudioSource audio) s.Append(" clip=" + audio.clip + " volume=" + audio.volume + (audio.isPlaying ? " playing" : "") + " oneshot=" + audio.lastOneShot);
		}
		Console.WriteLine(s);
		foreach (Transform child in t.children.ToList()) Show(child, depth + 1);
	}
}

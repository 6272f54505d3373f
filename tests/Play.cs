/*
 * Drives the game for tests. Start gives each run a fresh temporary save folder seeded with files,
 * resets shared static state and starts Host, and Do then sends text commands and fails on any
 * recorded player error. Save files hold JSON run twice through UTF-8 Base64, which Write applies
 * and Read undoes.
 */
using System;
using System.IO;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as a player does, on a fresh save folder, and reads the save back.</summary>
static class Play
{
	/// <summary>
	/// Folder of the current run, null until the first Start; the next Start deletes it before
	/// making a new one.
	/// </summary>
	public static string dir;

	public static void Start(params string[] files)
	{
		if (dir != null) Directory.Delete(dir, true);
		dir = Path.Combine(Path.GetTempPath(), "rpg-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// Arguments come in name/content pairs, and an odd last name has no content and is
		// skipped.
		for (int i = 0; i + 1 < files.Length; i += 2) Write(files[i], files[i + 1]);
		Utils.isFirstIn = true;
		Utils.nodeReplay = 0;
		UnityEngine.Random.InitState(1);
		Input.touches = new Touch[0];
		Host.Start(dir);
	}

	public static void Do(params string[] commands)
	{
		foreach (string c in commands) Host.Command(c);
		Assert.Empty(Player.errors);
	}

	/// <summary>From the title to the map, as a player gets there.</summary>
	public static MapManager ToMap(params string[] files)
	{
		Start(files);
		Do("wait 2.5", "click onClickPlayGame", "wait 1");
		return Manager<MapManager>();
	}

	public static T Manager<T>() where T : Component
	{
		return GameObject.Find("Canvas").GetComponent<T>();
	}

	/// <summary>Runs a test with a changed config.json beside the program.</summary>
	public static void WithConfig(string from, string to, Action test)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "config.json");
		string config = File.ReadAllText(file);
		// Fails before writing when from is absent, so the test never runs on an unchanged config,
		// and finally restores the file even if the test fails.
		Assert.Contains(from, config);
		File.WriteAllText(file, config.Replace(from, to));
		try { test(); }
		finally { File.WriteAllText(file, config); }
	}

	public static string Encode(string text)
	{
		for (int i = 0; i < 2; i++) text = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		return text;
	}

	public static void Write(string file, string json) { File.WriteAllText(Path.Combine(dir, file), Encode(json)); }

	public static JSONNode Read(string file)
	{
		string text = File.ReadAllText(Path.Combine(dir, file));
		for (int i = 0; i < 2; i++) text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
		return JSON.Parse(text);
	}

	public static string PlayerData(int money, int map = 1, int node = 1, int hero = 1, int sword = 1, int shield = 1, int pet = 0)
	{
		// A pet sets pet_atk to five times its id and a cooldown of 3, and pet 0 gives 0 for both.
		return "{\"lv\":1,\"money\":" + money + ",\"map\":" + map + ",\"node\":" + node + ",\"hero_id\":" + hero + ",\"sword_lv\":" + sword
			+ ",\"sheild_lv\":" + shield + ",\"pet_id\":" + pet + ",\"pet_atk\":" + (pet * 5) + ",\"pet_cooldown\":" + (pet == 0 ? 0 : 3) + "}";
	}
}

using UnityEngine;
using System;
using System.IO;
using System.Text;
using Common;

/// <summary>
/// Base of the screen controllers: the sound manager, the alert popup, the save files' format and
/// the stat rules that every screen shares.
/// </summary>
public class BaseClass : MonoBehaviour 
{
	public GameObject sound;
	public AlertPopup alertPopup;

	// A subclass with its own Awake hides this one, as LoginManager does; it finds the sound in
	// Start instead.
	void Awake()
	{
		sound = GameObject.Find("SoundManagerObject");
	}

	public void showAlert(string message, AlertPopup.onAlertCallback callback)
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_ALERT_POPUP);
		alertPopup.show(message, callback);
	}

	// The save files hold Base64 of the UTF-8 text; callers apply encode and decode twice.
	public string encode(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public string decode(string text)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}

	// Two digits, as in the sprite names: 1 gives "01".
	public string addZero(int number)
	{
		return number.ToString("00");
	}

	public int getEpochTime()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public float swordLevel2Stat(int level)
	{
		return level;
	}

	public float shieldLevel2Stat(int level)
	{
		return level * 0.5f;
	}

	/// <summary>
	/// Saves Utils.money into the player data, data.dat.
	/// </summary>
	public void updateStat()
	{
		Utils.jdPlayer["money"].AsInt = Utils.money;
		File.WriteAllText(Utils.localPath+"data.dat", encode(encode(Utils.jdPlayer.ToString())));
	}
}

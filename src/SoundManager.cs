/*
 * Plays the game's music and sound effects from one object that persists across scene loads.
 * Callers pass one of the SFX_ string keys to playSFX, which stops the current effect and plays
 * the matching clip once; an unknown key plays nothing new. playSoundLoop switches the looping
 * source between the title and game tracks and restarts it, and setSoundVolume changes only the
 * loop's volume.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
	
	public static string SFX_START_GAME = "start_game";
	public static string SFX_CLICK = "click";
	public static string SFX_SELECT_GEM = "select_gem";
	public static string SFX_SELECT_MATCH = "select_match";
	public static string SFX_SELECT_FAIL = "select_fail";
	public static string SFX_WIN = "win";
	public static string SFX_LOSE = "lose";
	public static string SFX_COIN = "coin";
	public static string SFX_COIN_EXPLODE = "coin_explode";
	public static string SFX_ALERT_POPUP = "alert_popup";
	public static string SFX_POP = "pop";
	public static string SFX_BUY = "buy";
	public static string SFX_BOSS = "boss";
	public static string SFX_TOMB = "tomb";
	public static string SFX_ATTACK = "attack";
	public static string SFX_CURTAIN = "curtain";
	

	public AudioClip loopTitle, loopGame, sfxStartGamePlay, sfxClickButton, sfxSelectGem, sfxSelectMatch, sfxSelectFail, sfxWin, sfxLose, sfxCoin, sfxCoinExplode, sfxAlertPopup, sfxPop, sfxBuy, sfxBoss, sfxTomb, sfxAttack, sfxCurtain;
	
	public AudioSource audioLoop, audioFX;	

	void Start () 
	{
		// Keeping the object across scene loads lets music and effects go on when a level scene is
		// loaded.
		DontDestroyOnLoad(gameObject);	
	}
	
	
	public void playSFX(string type)
	{
		if(audioFX!=null)
		{
			// Stopping first means each new effect cuts off the previous one instead of
			// overlapping it.
			audioFX.Stop();
		} 
		
		// Cases match the string values of the SFX_ fields above, not the fields themselves.
		switch(type)
		{
		case "start_game":
			audioFX.PlayOneShot(sfxStartGamePlay);
			break;
		case "click":
			audioFX.PlayOneShot(sfxClickButton);
			break;
		case "select_gem":
			audioFX.PlayOneShot(sfxSelectGem);
			break;
		case "select_match":
			audioFX.PlayOneShot(sfxSelectMatch);
			break;
		case "select_fail":
			audioFX.PlayOneShot(sfxSelectFail);
			break;
		case "win":
			audioFX.PlayOneShot(sfxWin);
			break;
		case "lose":
			audioFX.PlayOneShot(sfxLose);
			break;
		case "coin":
			audioFX.PlayOneShot(sfxCoin);
			break;
		case "coin_explode":
			audioFX.PlayOneShot(sfxCoinExplode);
			break;
		case "alert_popup":
			audioFX.PlayOneShot(sfxAlertPopup);
			break;
			
		case "pop":
			audioFX.PlayOneShot(sfxPop);
			break;
			
		case "buy":
			audioFX.PlayOneShot(sfxBuy);
			break;
		
		case "boss":
			audioFX.PlayOneShot(sfxBoss);
			break;

		case "tomb":
			audioFX.PlayOneShot(sfxTomb);
			break;

			
		case "attack":
			audioFX.PlayOneShot(sfxAttack);
			break;	
			
		case "curtain":
			audioFX.PlayOneShot(sfxCurtain);
			break;		
		}
	}
	
	public void playSoundLoop(string type)
	{
		if(audioLoop!=null) 
		{
			audioLoop.Stop();
		}
		
		// Any other type leaves the current clip in place and restarts it.
		if(type == "title")
		{
			audioLoop.clip = loopTitle;
		}
		else if(type == "game")
		{
			audioLoop.clip = loopGame;
		}
		
		audioLoop.Play();
	}

	public void setSoundVolume(float vol)
	{
		// Effects keep their volume; MapManager uses this to silence only the music during ads.
		audioLoop.volume = vol;
	}
}

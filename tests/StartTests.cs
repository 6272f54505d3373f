/*
 * Checks how the game starts. A first start writes a save from config.json and a later start loads
 * one back, and the title screen times its splash, header, button and clouds. The tests also cover
 * the how-to page, the play button's circle leading to the map, and sound keys mapped to clips.
 * Each test begins with Play.Start, so it sees a fresh save folder, and moves time forward only
 * through wait commands.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartCreatesTheSaveFromConfig()
	{
		Play.Start();
		Play.Do("wait 0.1");
		// A fresh folder has no save, so these values come from config.json: 500 money, and map,
		// node and hero 1.
		JSONAssert(Play.Read("data.dat"), money: 500, map: 1, node: 1, hero: 1);
		Assert.Equal(1, Play.Read("data.dat")["sword_lv"].AsInt);
		Assert.Equal(1, Play.Read("data.dat")["sheild_lv"].AsInt);
		Assert.Equal(0, Play.Read("data.dat")["pet_id"].AsInt);
		Assert.Equal(10, Play.Read("hero1.dat")["atk"].AsInt);
		Assert.True(File.Exists(Path.Combine(Play.dir, "epoch.dat")));
		Assert.Equal(0, Play.Read("epochMap.dat").AsInt);
		Assert.False(File.Exists(Path.Combine(Play.dir, "hero2.dat")));
		// Save levels become these multipliers: sword level 1 gives 1 and shield level 1 gives
		// 0.5.
		Assert.Equal(1f, Utils.sword);
		Assert.Equal(0.5f, Utils.shield);
		Assert.Equal(6, Utils.colorDict.Count);
	}

	[Fact]
	public void StartHeroTwoWritesItsFileToo()
	{
		// With hero 2 as the start hero, hero2.dat is written with atk 15 while hero_id in
		// data.dat stays 1.
		Play.WithConfig("\"game_start_hero\": 1", "\"game_start_hero\": 2", () =>
		{
			Play.Start();
			Play.Do("wait 0.1");
			Assert.Equal(15, Play.Read("hero2.dat")["atk"].AsInt);
			Assert.Equal(1, Play.Read("data.dat")["hero_id"].AsInt);
		});
	}

	[Fact]
	public void LaterStartLoadsTheSaveBackAndWritesMissingEpochs()
	{
		Play.Start("data.dat", Play.PlayerData(1234, map: 2, node: 2, hero: 2, sword: 7, shield: 4),
			"hero2.dat", "{\"hero_id2\":2,\"sword_lv\":7,\"sheild_lv\":4,\"atk\":15,\"def\":20}");
		Play.Do("wait 0.1");
		Assert.Equal(1234, Utils.money);
		Assert.Equal(2, Utils.heroID);
		Assert.Equal(2, Utils.mapID);
		Assert.Equal(2, Utils.nodeID);
		Assert.Equal(7f, Utils.sword);
		// Shield level 4 loads as 2, matching 0.5 for level 1 in the first-start test.
		Assert.Equal(2f, Utils.shield);
		Assert.Equal(15, Utils.atk);
		Assert.Equal(20, Utils.def);
		Assert.Equal("hero02_1", Play.Manager<LoginManager>().hero.sprite.name);
		// epoch.dat was not among the seeded files, so a positive value shows it was written on
		// this load.
		Assert.True(Play.Read("epoch.dat").AsInt > 0);
		Assert.Equal(0, Play.Read("epochMap.dat").AsInt);
	}

	[Fact]
	public void TitleScreenShowsSplashThenSlidesHeaderAndButton()
	{
		Play.Start();
		LoginManager login = Play.Manager<LoginManager>();
		Assert.True(login.splash.activeSelf);
		float headerY = login.header.transform.localPosition.y;
		float cloudX = login.clound[0].transform.localPosition.x;
		Play.Do("wait 1");
		Assert.True(login.splash.activeSelf);
		Assert.True(login.clound[0].transform.localPosition.x < cloudX);
		// Times add up from the start: the splash is gone by 2.1 s, the header drops from over 400
		// above back to its start by 2.6 s, and the button rises from below -500 to 0 by 3.1 s.
		Play.Do("wait 1.1");
		Assert.False(login.splash.activeSelf);
		Assert.True(login.header.transform.localPosition.y > headerY + 400);
		Assert.True(login.btStart.transform.localPosition.y < -500);
		Play.Do("wait 0.5");
		Assert.InRange(login.header.transform.localPosition.y, headerY, headerY + 1);
		Assert.True(login.btStart.transform.localPosition.y < -100);
		Play.Do("wait 0.5");
		Assert.Equal(0, login.btStart.transform.localPosition.y, 1);
		Play.Do("wait 1");
		Assert.True(login.header.transform.localPosition.y > headerY + 2);
		// A long wait checks that the leftward drift keeps the clouds within ±600 rather than
		// carrying them steadily off.
		Play.Do("wait 10");
		foreach (GameObject cloud in login.clound)
			Assert.InRange(cloud.transform.localPosition.x, -600, 600);
	}

	[Fact]
	public void SplashShowsOnlyOnTheFirstLoadAndCloudsHideWithoutIsClound()
	{
		Play.Start("data.dat", Play.PlayerData(0, map: 2), "hero1.dat", "{\"sword_lv\":1,\"sheild_lv\":1,\"atk\":10,\"def\":10}");
		Play.Do("wait 0.1");
		Assert.False(Play.Manager<LoginManager>().clound[0].activeSelf);
		// Restarting the host on the same folder without Play.Start keeps the save, and with
		// isFirstIn cleared the splash does not show again.
		Utils.isFirstIn = false;
		Host.Start(Play.dir);
		Assert.False(Play.Manager<LoginManager>().splash.activeSelf);
	}

	[Fact]
	public void HowToPageOpensAndCloses()
	{
		Play.Start();
		// 2.5 s lets the title animation finish before the click, as in Play.ToMap.
		Play.Do("wait 2.5", "click onClickHow2");
		Assert.True(Play.Manager<LoginManager>().how2Page.activeSelf);
		Play.Do("click onClickCloseHow2");
		Assert.False(Play.Manager<LoginManager>().how2Page.activeSelf);
	}

	[Fact]
	public void PlayGrowsTheCircleThenLoadsTheMap()
	{
		Play.Start();
		Play.Do("wait 2.5", "click onClickPlayGame");
		LoginManager login = Play.Manager<LoginManager>();
		Assert.Equal("sfxClickButton", Sound().audioFX.lastOneShot.name);
		Assert.True(login.circle.activeSelf);
		Play.Do("wait 0.3");
		// Midway the circle is still growing, between 5 and 19 times its scale, and by 0.6 s the
		// map has loaded.
		Assert.InRange(login.circle.transform.localScale.x, 5, 19);
		Play.Do("wait 0.3");
		Assert.NotNull(Play.Manager<MapManager>());
		Assert.Equal("loopTitle", Sound().audioLoop.clip.name);
	}

	[Fact]
	public void SoundPlaysEachKeyOnItsOwnClip()
	{
		Play.Start();
		Play.Do("wait 0.1");
		SoundManager sound = Sound();
		Assert.Equal("loopTitle", sound.audioLoop.clip.name);
		Assert.True(sound.audioLoop.isPlaying);
		string[] keys = { SoundManager.SFX_START_GAME, SoundManager.SFX_CLICK, SoundManager.SFX_SELECT_GEM, SoundManager.SFX_SELECT_MATCH,
			SoundManager.SFX_SELECT_FAIL, SoundManager.SFX_WIN, SoundManager.SFX_LOSE, SoundManager.SFX_COIN, SoundManager.SFX_COIN_EXPLODE,
			SoundManager.SFX_ALERT_POPUP, SoundManager.SFX_POP, SoundManager.SFX_BUY, SoundManager.SFX_BOSS, SoundManager.SFX_TOMB,
			SoundManager.SFX_ATTACK, SoundManager.SFX_CURTAIN };
		string[] clips = { "sfxStartGamePlay", "sfxClickButton", "sfxSelectGem", "sfxSelectMatch", "sfxSelectFail", "sfxWin", "sfxLose",
			"sfxCoin", "sfxCoinExplode", "sfxAlertPopup", "sfxPop", "sfxBuy", "sfxBoss", "sfxTomb", "sfxAttack", "sfxCurtain" };
		for (int i = 0; i < keys.Length; i++)
		{
			sound.playSFX(keys[i]);
			Assert.Equal(clips[i], sound.audioFX.lastOneShot.name);
		}
		// Cleared first, so if it stays null after an unknown key, no clip was played.
		sound.audioFX.lastOneShot = null;
		sound.playSFX("no_such_key");
		Assert.Null(sound.audioFX.lastOneShot);
		sound.setSoundVolume(0.25f);
		Assert.Equal(0.25f, sound.audioLoop.volume);
		sound.playSoundLoop("game");
		Assert.Equal("loopGame", sound.audioLoop.clip.name);
	}

	static SoundManager Sound()
	{
		return GameObject.Find("SoundManagerObject").GetComponent<SoundManager>();
	}

	static void JSONAssert(SimpleJSON.JSONNode data, int money, int map, int node, int hero)
	{
		Assert.Equal(money, data["money"].AsInt);
		Assert.Equal(map, data["map"].AsInt);
		Assert.Equal(node, data["node"].AsInt);
		Assert.Equal(hero, data["hero_id"].AsInt);
	}
}

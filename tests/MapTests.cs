/*
 * Opens the map through Play.ToMap with player data, a hero save and the free-coin ad time, then
 * checks MapManager, ManageHeroManager, Draggable, Utils and save files after typed commands. At
 * and Reload set up and reopen the map scene, Markers lists its node markers by name, and Output
 * captures what the game writes to the console so ad calls can be checked. Setting
 * Utils.nextNodeID before Reload plays out a cleared node, and Play.WithConfig runs a body with
 * the config text edited.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
	/// <summary>
	/// Hero 1 with sword and shield at level 1 and atk and def 10, the values the panel texts below
	/// are built from.
	/// </summary>
	static readonly string hero1 = "{\"hero_id1\":1,\"sword_lv\":1,\"sheild_lv\":1,\"atk\":10,\"def\":10}";

	static MapManager At(int map, int node, int money = 0, string epochMap = "0")
	{
		return Play.ToMap("data.dat", Play.PlayerData(money, map, node), "hero1.dat", hero1, "epochMap.dat", epochMap);
	}

	static string[] Markers(MapManager manager)
	{
		// Only children of the map object whose names start with "id" count, sorted by name so the
		// order does not depend on creation.
		return Player.All().Where(g => g.name.StartsWith("id") && g.transform.parent == manager.map.transform).Select(g => g.name).OrderBy(n => n).ToArray();
	}

	static string Output(Action action)
	{
		TextWriter console = Console.Out;
		var text = new StringWriter();
		Console.SetOut(text);
		// The finally restores the previous writer even when the action throws, so a failed
		// assertion leaves the console working for later output.
		try { action(); }
		finally { Console.SetOut(console); }
		return text.ToString();
	}

	static void Reload()
	{
		Application.LoadLevel("02_MapScene");
		Play.Do("wait 0.1");
	}

	[Fact]
	public void MapShowsClearedNodesHeroMoneyAndFreeCoins()
	{
		// At node 3 of map 1 the cleared nodes show markers id0 and id1, the hero stands at (1000,
		// 1300) and 1234 coins show with a thousands separator. With the ad time 0 the free-coin
		// button slides 3 units left within two seconds.
		MapManager map = At(1, 3, 1234);
		Assert.Equal("map1", map.bg.sprite.name);
		Assert.Equal(new[] { "id0", "id1" }, Markers(map));
		Assert.Equal(1000f, map.hero.transform.localPosition.x);
		Assert.Equal(1300f, map.hero.transform.localPosition.y);
		Assert.Equal("1,234", map.txtMoney.text);
		float parked = map.btAdsFree.transform.position.x;
		string frame = map.hero.sprite.name;
		Play.Do("wait 0.5");
		Assert.NotEqual(frame, map.hero.sprite.name);
		Play.Do("wait 1.5");
		Assert.False(map.circle.activeSelf);
		Assert.Equal(parked - 3f, map.btAdsFree.transform.position.x, 3);
	}

	[Fact]
	public void FreeCoinsStayAwayWithin600Seconds()
	{
		int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// An ad time 500 seconds ago is still inside the 600-second wait, so the button stays
		// where it was placed.
		MapManager map = At(1, 1, 0, "" + (now - 500));
		float parked = map.btAdsFree.transform.position.x;
		Play.Do("wait 2");
		Assert.Equal(parked, map.btAdsFree.transform.position.x);
	}

	[Fact]
	public void FirstClearWalksTheHeroToTheNextNodeAndSaves()
	{
		MapManager map = At(1, 1);
		// Returning with nextNodeID 2 moves to node 2 and saves it within 1.1 seconds, and the
		// hero walks to x 700 by 2.6 seconds; node 1's marker id0 then appears.
		Utils.nextNodeID = 2;
		Reload();
		map = Play.Manager<MapManager>();
		Play.Do("wait 1.1");
		Assert.Equal(2, Utils.nodeID);
		Assert.Equal(2, Play.Read("data.dat")["node"].AsInt);
		Play.Do("wait 1.5");
		Assert.Equal(700f, map.hero.transform.localPosition.x, 1);
		Assert.Equal(new[] { "id0" }, Markers(map));
	}

	[Fact]
	public void EveryFifthNodeShowsAnInterstitialOnceTheCircleOpens()
	{
		At(1, 4);
		Utils.nextNodeID = 5;
		// Clearing into node 5 shows an interstitial, switching maps with the arrow afterwards
		// does not show another, and clearing into node 4 shows none.
		Assert.Contains("[ads] interstitial", Output(() => { Reload(); Play.Do("wait 2"); }));
		Assert.DoesNotContain("[ads] interstitial", Output(() => Play.Do("click onClickArrowRight", "wait 2")));
		At(1, 3);
		Utils.nextNodeID = 4;
		Assert.DoesNotContain("[ads] interstitial", Output(() => { Reload(); Play.Do("wait 2"); }));
	}

	[Fact]
	public void LastNodeOpensTheNextMapAndLastMapAsksToWait()
	{
		At(1, 5);
		// Clearing node 5 of map 1 moves to map 2 node 1 and saves both; clearing node 2 of map 2
		// instead shows the wait-for-update popup, which OK closes.
		Utils.nextNodeID = 6;
		Reload();
		Assert.Equal(2, Utils.mapID);
		Assert.Equal(2, Play.Read("data.dat")["map"].AsInt);
		Assert.Equal(1, Play.Read("data.dat")["node"].AsInt);
		Assert.Equal("map2", Play.Manager<MapManager>().bg.sprite.name);

		At(2, 2);
		Utils.nextNodeID = 3;
		Reload();
		MapManager map = Play.Manager<MapManager>();
		Assert.True(map.alertPopup.gameObject.activeSelf);
		Assert.Equal("Please wait for update", map.alertPopup.txtMessage.text);
		Play.Do("click onClickOK");
		Assert.False(map.alertPopup.gameObject.activeSelf);
	}

	[Fact]
	public void FightLoadsTheBattleOfTheCurrentNode()
	{
		At(1, 2);
		// Node 2 of map 1 is a two-wave battle, which the wave text shows.
		Play.Do("click onClickFight", "wait 0.1");
		Assert.Equal("WAVE\n1 of 2", Play.Manager<GamePlayManager>().txtWave.text);
	}

	[Fact]
	public void ReplayAsksThenFightsTheMarkedNodeOrClears()
	{
		MapManager map = At(1, 3);
		// Marker id0 stands for node 1: choosing it sets nodeReplay to 1 and shows the replay
		// question, No sets it back to 0, and Yes on id1 starts node 2's battle.
		Play.Do("wait 2", "click onClickNodeFight id0");
		Assert.True(map.replayAlert.activeSelf);
		Assert.Equal(1, Utils.nodeReplay);
		Play.Do("click onClickReplayNo");
		Assert.False(map.replayAlert.activeSelf);
		Assert.Equal(0, Utils.nodeReplay);
		Play.Do("click onClickNodeFight id1", "click onClickReplayYes", "wait 0.1");
		Assert.Equal("WAVE\n1 of 2", Play.Manager<GamePlayManager>().txtWave.text);
	}

	[Fact]
	public void ArrowsBrowseTheMapsAndHideAtTheEnds()
	{
		// From map 2, the left arrow shows map 1 with all five markers and no hero, and hides
		// itself there; going right restores map 2 with the hero and no markers. With map 2
		// removed from the config, map 1 shows neither arrow.
		MapManager map = At(2, 1);
		Assert.False(map.btR.activeSelf);
		Assert.True(map.btL.activeSelf);
		Play.Do("wait 2", "click onClickArrowLeft", "wait 0.6");
		Assert.Equal(1, Utils.playMapID);
		Assert.Equal("map1", map.bg.sprite.name);
		Assert.Equal(5, Markers(map).Length);
		Assert.False(map.hero.gameObject.activeSelf);
		Assert.False(map.btL.activeSelf);
		Play.Do("wait 2", "click onClickArrowRight", "wait 0.6");
		Assert.Equal("map2", map.bg.sprite.name);
		Assert.True(map.hero.gameObject.activeSelf);
		Assert.Empty(Markers(map));

		Play.WithConfig(",\n\t\t\t{\"id\": 2, \"bg\": 2}", "", () =>
		{
			map = At(1, 1);
			Assert.False(map.btL.activeSelf);
			Assert.False(map.btR.activeSelf);
		});
	}

	[Fact]
	public void FreeCoinsAdPaysFiveHundredOnSuccessOnly()
	{
		MapManager map = At(1, 1, 100);
		// During the ad the music volume is 0 and epochMap.dat holds a time within the last five
		// seconds. On success the button hides, the volume returns to 1, the money text shows a
		// count between 101 and 599 while it climbs, and after another second 500 coins have been
		// added and saved. A "fail" answer hides the button and adds nothing.
		Play.Do("wait 2", "click onClickAds");
		SoundManager sound = GameObject.Find("SoundManagerObject").GetComponent<SoundManager>();
		Assert.Equal(0f, sound.audioLoop.volume);
		Assert.InRange(Play.Read("epochMap.dat").AsInt, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, int.MaxValue);
		Play.Do("wait 1");
		Assert.False(map.btAdsFree.activeSelf);
		Assert.Equal(1f, sound.audioLoop.volume);
		Assert.InRange(int.Parse(map.txtMoney.text), 101, 599);
		Play.Do("wait 1");
		Assert.Equal(600, Utils.money);
		Assert.Equal(600, Play.Read("data.dat")["money"].AsInt);

		map = At(1, 1, 100);
		GameObject.Find("AdsManager").GetComponent<AdsManager>().answer = "fail";
		Play.Do("wait 2", "click onClickAds", "wait 3");
		Assert.False(map.btAdsFree.activeSelf);
		Assert.Equal(100, Utils.money);
		Assert.Equal(1f, sound.audioLoop.volume);
	}

	[Fact]
	public void DragPansFlingsAndStaysInBounds()
	{
		// The map starts at (-400, -720) and may range over x from -1200 to -400 and y from -1680
		// to -720, that is 400 - 1600 and 720 - 2400 for an 800 by 1280 screen. A drag of 100 both
		// ways moves it past the start, it keeps coasting for half a second and then slows to
		// under one unit a second.
		MapManager map = At(1, 1);
		Play.Do("wait 2", "drag 400 600 300 500");
		Vector3 released = map.map.transform.localPosition;
		Assert.True(released.x < -400 && released.y < -720);
		Play.Do("wait 0.5");
		Vector3 coasted = map.map.transform.localPosition;
		Assert.True(coasted.x < released.x && coasted.y < released.y);
		Play.Do("wait 3");
		Vector3 rest = map.map.transform.localPosition;
		Play.Do("wait 1");
		Assert.InRange(rest.x - map.map.transform.localPosition.x, 0, 1);

		// A tap straight after a drag stops the coasting at once.
		Play.Do("drag 400 600 300 500", "tap 300 500");
		Vector3 tapped = map.map.transform.localPosition;
		Play.Do("wait 0.5");
		Assert.Equal(tapped, map.map.transform.localPosition);

		// A drag far up and right stops at (-400, -720), and three long drags the other way stop
		// at (-1200, -1680).
		Play.Do("drag 100 100 800 1200", "wait 1");
		Assert.Equal(-400f, map.map.transform.localPosition.x);
		Assert.Equal(-720f, map.map.transform.localPosition.y);
		Play.Do("drag 700 1200 0 0", "drag 700 1200 0 0", "drag 700 1200 0 0", "wait 1");
		Assert.Equal(400f - 1600f, map.map.transform.localPosition.x);
		Assert.Equal(720f - 2400f, map.map.transform.localPosition.y);
	}

	[Fact]
	public void PinchZoomScalesStrictlyBetweenMinimumAndOne()
	{
		// Builds a bare map with a Draggable instead of a whole scene, with the same start
		// position and bounds as the drag checks.
		Player.Reset();
		var map = new GameObject("map");
		Draggable drag = map.AddComponent<Draggable>();
		map.transform.localPosition = new Vector3(-400, -720);
		drag.setBoundary(1600, 2400, true);
		drag.isReadyForDrag(true);
		// The fingers start 200 apart and closing to 100 gives scale 0.8. Starting again at 200,
		// moving to 20 and then to 300 both leave 0.8 unchanged, while 250 gives 0.9, and the
		// position stays within the bounds scaled by 0.9.
		Pinch(TouchPhase.Began, 100);
		Pinch(TouchPhase.Moved, 0);
		Assert.Equal(0.8f, map.transform.localScale.x, 3);
		Assert.InRange(map.transform.localPosition.x, 400f - 1600f * 0.8f, -400f);
		Pinch(TouchPhase.Ended, 0);
		Pinch(TouchPhase.Began, 100);
		Pinch(TouchPhase.Moved, -80);
		Assert.Equal(0.8f, map.transform.localScale.x, 3);
		Pinch(TouchPhase.Moved, 200);
		Assert.Equal(0.8f, map.transform.localScale.x, 3);
		Pinch(TouchPhase.Moved, 150);
		Assert.Equal(0.9f, map.transform.localScale.x, 3);
		Assert.InRange(map.transform.localPosition.x, 400f - 1600f * 0.9f, -400f);
		Assert.InRange(map.transform.localPosition.y, 720f - 2400f * 0.9f, -720f);
		// With dragging turned off a pinch changes nothing; the touches are cleared afterwards so
		// no pinch is left in Input.
		drag.isReadyForDrag(false);
		Pinch(TouchPhase.Began, 100);
		Pinch(TouchPhase.Moved, 0);
		Assert.Equal(0.9f, map.transform.localScale.x, 3);
		Input.touches = new Touch[0];
	}

	static void Pinch(TouchPhase phase, float apart)
	{
		// The fingers stand at x 400 and 500 + apart on the same row, so they are 100 + apart
		// pixels apart.
		Input.touches = new[] { new Touch { phase = phase, position = new Vector2(400, 600) }, new Touch { phase = phase, position = new Vector2(500 + apart, 600) } };
		Player.Frame();
	}

	[Fact]
	public void HeroPanelShowsLevelsAndAnimatesThenCloses()
	{
		At(1, 1);
		// At level 1 the sword costs 250 and the shield 600, and the panel's hero frame changes
		// within 0.4 seconds.
		Play.Do("wait 2", "click showManage", "wait 0.1");
		ManageHeroManager panel = Play.Manager<MapManager>().managePanel.GetComponent<ManageHeroManager>();
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal("Lv.1/100", panel.txtSwordLv.text);
		Assert.Equal("Atk : 10+1", panel.txtSwordStat.text);
		Assert.Equal("Def : 10+0.5%", panel.txtShieldStat.text);
		Assert.Equal("250", panel.txtSwordPrice.text);
		Assert.Equal("600", panel.txtShieldPrice.text);
		string frame = panel.hero.sprite.name;
		Play.Do("wait 0.4");
		Assert.NotEqual(frame, panel.hero.sprite.name);
		Play.Do("click onClickClose");
		Assert.False(panel.gameObject.activeSelf);
	}

	[Fact]
	public void UpgradesChargeRaiseAndSaveOrRefuse()
	{
		MapManager map = At(1, 1, 900);
		// The sword upgrade takes 250 of 900 and saves level 2 to data.dat and hero1.dat, with the
		// next level priced at 300. The shield takes 600 more, leaving 50, too few for another
		// sword; at level 100 each upgrade reports the maximum and takes nothing.
		Play.Do("wait 2", "click showManage", "click onClickUpgradeSword");
		ManageHeroManager panel = map.managePanel.GetComponent<ManageHeroManager>();
		Assert.Equal(650, Utils.money);
		Assert.Equal(2, Play.Read("data.dat")["sword_lv"].AsInt);
		Assert.Equal(650, Play.Read("data.dat")["money"].AsInt);
		Assert.Equal(2, Play.Read("hero1.dat")["sword_lv"].AsInt);
		Assert.Equal(2f, Utils.sword);
		Assert.Equal("300", panel.txtSwordPrice.text);
		Assert.Equal("650", map.txtMoney.text);
		Play.Do("click onClickUpgradeShield");
		Assert.Equal(50, Utils.money);
		Assert.Equal(2, Play.Read("hero1.dat")["sheild_lv"].AsInt);
		Assert.Equal(1f, Utils.shield);
		Assert.Equal("700", panel.txtShieldPrice.text);
		Play.Do("click onClickUpgradeSword");
		Assert.Equal("Not enought coins", map.alertPopup.txtMessage.text);
		Assert.Equal(50, Utils.money);

		Play.ToMap("data.dat", Play.PlayerData(99999, sword: 100, shield: 100), "hero1.dat", hero1);
		Play.Do("wait 2", "click showManage", "click onClickUpgradeSword");
		Assert.Equal("Level max!", Play.Manager<MapManager>().alertPopup.txtMessage.text);
		Play.Do("click onClickOK", "click onClickUpgradeShield");
		Assert.Equal("Level max!", Play.Manager<MapManager>().alertPopup.txtMessage.text);
		Assert.Equal(99999, Utils.money);
	}

	[Fact]
	public void BuyHeroChargesOnceThenSwitchesFree()
	{
		MapManager map = At(1, 1, 1500);
		// Hero 2 costs 1000 of 1500 and brings atk 15 and its own save at sword level 1; going
		// back to hero 1 costs nothing and restores atk 10. With 999 coins the purchase is refused
		// and hero 1 stays.
		Play.Do("wait 2", "click showManage", "click onClickBuyHero");
		ManageHeroManager panel = map.managePanel.GetComponent<ManageHeroManager>();
		Assert.Equal(new[] { "hero1", "hero2" }, Player.All().Where(g => g.transform.parent == panel.buyHeroPanel.transform).Select(g => g.name));
		Play.Do("click onClickBuy hero2");
		Assert.Equal(500, Utils.money);
		Assert.Equal(2, Utils.heroID);
		Assert.Equal(15, Utils.atk);
		Assert.Equal(1, Play.Read("hero2.dat")["sword_lv"].AsInt);
		Assert.Equal("hero02_1", map.hero.sprite.name);
		Assert.Equal("hero02_1", panel.hero.sprite.name);
		Play.Do("click onClickBuy hero1");
		Assert.Equal(500, Utils.money);
		Assert.Equal(10, Utils.atk);
		Assert.Equal("hero01_1", map.hero.sprite.name);

		map = At(1, 1, 999);
		Play.Do("wait 2", "click showManage", "click onClickBuyHero", "click onClickBuy hero2");
		Assert.Equal("Not enought money!", map.alertPopup.txtMessage.text);
		Assert.Equal(1, Utils.heroID);
	}

	[Fact]
	public void BuyPetShowsAndAnimatesItOnPanelAndMap()
	{
		MapManager map = At(1, 1, 600);
		// Pet 1 costs 500 of 600 and saves a cooldown of 3; it shows on the panel and the map,
		// whose frame moves to pet01_2 within half a second. Pet 2 is refused with 100 coins, and
		// choosing the owned pet 1 again is free.
		Play.Do("wait 2", "click showManage", "click onClickBuyPet", "click onClickBuy pet1");
		ManageHeroManager panel = map.managePanel.GetComponent<ManageHeroManager>();
		Assert.Equal(100, Utils.money);
		Assert.Equal(1, Utils.jdPlayer["pet_id"].AsInt);
		Assert.Equal(3, Utils.jdPlayer["pet_cooldown"].AsInt);
		Assert.Equal(3, Play.Read("pet1.dat")["cooldown"].AsInt);
		Assert.Equal("pet01_1", panel.pet.sprite.name);
		Assert.Equal("pet01_1", map.pet.sprite.name);
		Play.Do("wait 0.5");
		Assert.Equal("pet01_2", map.pet.sprite.name);
		Play.Do("click onClickBuy pet2");
		Assert.Equal("Not enought money!", map.alertPopup.txtMessage.text);
		Play.Do("click onClickOK", "click onClickBuy pet1");
		Assert.Equal(100, Utils.money);
	}
}

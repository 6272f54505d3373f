/*
 * Drives whole battles through Play's typed commands and checks the GamePlayManager state, Utils
 * values and save files they leave. Battle builds each fight: it passes player, hero, pet and
 * epoch saves to Play.ToMap, marks the tutorial as seen unless told not to, clicks Fight and
 * returns the scene's manager, and Defeat builds on it. Blocks, Tap and Match act on the board:
 * Blocks picks the countable cells, Tap turns a cell into a screen tap, and Match taps
 * same-coloured pairs. Assertions sit between wait commands, so each check depends on the waits
 * before it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
	/// <summary>
	/// Pet 0 means no pet; the hero save holds the atk and def that the hit and shield checks below
	/// depend on.
	/// </summary>
	static GamePlayManager Battle(int node = 1, int money = 0, int atk = 10, int def = 10, int pet = 0, bool tutorialSeen = true, int map = 1, string epoch = "0")
	{
		Play.ToMap("data.dat", Play.PlayerData(money, map, node, pet: pet), "hero1.dat", "{\"sword_lv\":1,\"sheild_lv\":1,\"atk\":" + atk + ",\"def\":" + def + "}",
			"pet1.dat", "{\"cooldown\":3,\"atk\":5}", "epoch.dat", epoch);
		// The tutorial file holding "complete" is what keeps the how-to page away; leaving it out
		// lets TutorialShowsInTheFirstBattleOnly see the page.
		if (tutorialSeen) File.WriteAllText(Path.Combine(Play.dir, "how2.dat"), "complete");
		Play.Do("click onClickFight", "wait 0.1");
		return Play.Manager<GamePlayManager>();
	}

	static GameObject[] Blocks()
	{
		// Leaves out inactive cells and any whose x scale is not exactly 1, such as one partway
		// through a scale tween, so counts of 36 or 32 see only full-size cells.
		return Player.All().Where(g => g.activeInHierarchy && g.GetComponent<block>() != null && g.transform.localScale.x == 1).ToArray();
	}

	static void Tap(GameObject cell)
	{
		// Scales the world position by 128, moves the origin to the middle of the stub's 800 by
		// 1280 screen, then adds 62 to x and subtracts 62 from y; a cell at world (1, 2) is tapped
		// at 590, 834.
		Vector3 p = cell.transform.position * 128;
		Play.Do("tap " + (p.x + 400 + 62) + " " + (p.y + 640 - 62));
	}

	/// <summary>Taps n pairs, taking the colours in turn.</summary>
	static void Match(int n)
	{
		// Each colour's cells are cut into pairs numbered k within that colour, an odd cell left
		// over is dropped, and OrderBy on k takes the first pair of every colour before any second
		// pair. With four red and two blue cells the order is red pair 0, blue pair 0, red pair 1,
		// so Match(2) taps one red and one blue pair.
		var pairs = Blocks().GroupBy(b => b.GetComponent<block>().getColor()).SelectMany(g => g.Chunk(2).Where(p => p.Length == 2).Select((p, k) => (p, k)))
			.OrderBy(x => x.k).Take(n).ToArray();
		foreach (var pair in pairs) { Tap(pair.p[0]); Tap(pair.p[1]); }
	}

	static Monster Monster(GamePlayManager battle) { return battle.monster.GetComponent<Monster>(); }

	[Fact]
	public void SetupShowsHeroPetWaveAndMonster()
	{
		GamePlayManager battle = Battle(node: 2, pet: 1);
		// Node 2 has two waves and a monster with 80 HP once the 1.6-second wait lets it appear;
		// the later check only needs the pet's frame to change within 0.3 seconds.
		Assert.Equal("loopGame", GameObject.Find("SoundManagerObject").GetComponent<SoundManager>().audioLoop.clip.name);
		Assert.Equal("BG1", battle.bg.sprite.name);
		Assert.Equal("hero01_1", battle.hero.sprite.name);
		Assert.True(battle.pet.gameObject.activeSelf);
		Assert.Equal("pet01_1", battle.pet.sprite.name);
		Assert.Equal("WAVE\n1 of 2", battle.txtWave.text);
		Play.Do("wait 1.6");
		Assert.Equal(80, Monster(battle).monsterHP);
		Assert.StartsWith("monster01_", battle.monster.sprite.name);
		Assert.Equal(1f, battle.monster.fillAmount);
		Assert.False(battle.bossAlert.activeSelf);
		string frame = battle.pet.sprite.name;
		Play.Do("wait 0.3");
		Assert.NotEqual(frame, battle.pet.sprite.name);
	}

	[Fact]
	public void BossWaveBlinksTheAlertForAboutThreeAndAHalfSeconds()
	{
		// Node 5 is a boss wave: the alert starts shown, blinks, and after about 3.6 seconds no
		// longer changes, which the final equal check shows.
		GamePlayManager battle = Battle(node: 5);
		Assert.True(battle.bossAlert.activeSelf);
		Play.Do("wait 0.5");
		Assert.False(battle.bossAlert.activeSelf);
		Play.Do("wait 3.1");
		bool last = battle.bossAlert.activeSelf;
		Play.Do("wait 1");
		Assert.Equal(last, battle.bossAlert.activeSelf);
	}

	[Fact]
	public void ExtraHeartIsOfferedAndBoughtOrDeclined()
	{
		// The heart costs 200: 500 drops to 300 in memory and in data.dat, while 199 coins or node
		// 1 get no offer at all.
		GamePlayManager battle = Battle(node: 2, money: 500);
		Assert.True(battle.buyPanel.activeSelf);
		float arrowY = battle.arrow.transform.localPosition.y;
		Play.Do("wait 0.3");
		Assert.True(battle.arrow.transform.localPosition.y < arrowY);
		Play.Do("click onBuyHeart btBuy");
		// The bought heart fills slot 3, above the three starting hearts 0 to 2.
		Assert.True(battle.heart[3].activeSelf);
		Assert.False(battle.buyPanel.activeSelf);
		Assert.Equal(300, Utils.money);
		Assert.Equal(300, Play.Read("data.dat")["money"].AsInt);
		Play.Do("wait 1.6");
		Assert.Equal(80, Monster(battle).monsterHP);

		battle = Battle(node: 2, money: 500);
		Play.Do("click onBuyHeart btNo", "wait 1.6");
		Assert.False(battle.heart[3].activeSelf);
		Assert.Equal(500, Utils.money);
		Assert.True(battle.container.activeSelf);

		Assert.False(Battle(node: 2, money: 199).buyPanel.activeSelf);
		Assert.False(Battle(node: 1, money: 500).buyPanel.activeSelf);
	}

	[Fact]
	public void TutorialShowsInTheFirstBattleOnly()
	{
		GamePlayManager battle = Battle(tutorialSeen: false);
		Play.Do("wait 1.6");
		Assert.True(battle.how2Page.activeSelf);
		Assert.True(File.Exists(Path.Combine(Play.dir, "how2.dat")));
		Assert.False(battle.container.activeSelf);
		Play.Do("tap 300 500", "click onClickCloseHow2Page", "wait 1");
		Assert.False(battle.how2Page.activeSelf);
		Assert.Equal(36, Blocks().Length);

		battle = Battle();
		Play.Do("wait 1.6");
		Assert.False(battle.how2Page.activeSelf);
		Assert.True(battle.container.activeSelf);
	}

	[Fact]
	public void BoardMatchesPairsHitsTheMonsterAndRefills()
	{
		// Node 5's boss starts at 300 HP; the board must hold 36 cells with an even count of every
		// colour, using at most the first five colours of Utils.colorDict.
		GamePlayManager battle = Battle(node: 5);
		Play.Do("wait 2.6");
		GameObject[] cells = Blocks();
		Assert.Equal(36, cells.Length);
		var counts = cells.GroupBy(b => b.GetComponent<block>().getColor()).ToArray();
		Assert.All(counts, g => Assert.True(g.Count() % 2 == 0));
		Assert.InRange(counts.Length, 1, 5);
		Assert.All(counts, g => Assert.Contains(g.Key, Utils.colorDict.Values.Take(5)));

		// A tap away from the board, then tapping one cell twice, selects (alpha 0.5) and
		// deselects it; a mismatched pair clears both selections and leaves the HP at 300.
		Play.Do("tap 10 10");
		Tap(cells[0]);
		Assert.Equal(0.5f, cells[0].GetComponent<Image>().color.a);
		Tap(cells[0]);
		Assert.Equal(1f, cells[0].GetComponent<Image>().color.a);
		GameObject other = cells.First(b => b.GetComponent<block>().getColor() != cells[0].GetComponent<block>().getColor());
		Tap(cells[0]);
		Tap(other);
		Assert.Equal(1f, cells[0].GetComponent<Image>().color.a);
		Assert.Equal(1f, other.GetComponent<Image>().color.a);
		Assert.Equal(300, Monster(battle).monsterHP);

		GameObject[] same = cells.GroupBy(b => b.GetComponent<block>().getColor()).First(g => g.Count() >= 4).ToArray();
		Tap(same[0]);
		Tap(same[1]);
		// With atk 10 the first match deals 11 and the next, counted as a one-hit combo, deals 13;
		// the newest text starting with "-" shows the damage.
		Assert.Equal(300 - 11, Monster(battle).monsterHP);
		Assert.Equal("-11", Player.All().Select(g => g.GetComponent<Text>()).Last(t => t != null && t.text.StartsWith("-")).text);
		Tap(same[2]);
		Tap(same[3]);
		Assert.Equal(300 - 11 - 13, Monster(battle).monsterHP);
		Assert.Equal("<color=#FF0000>+1</color> HIT!", battle.txtCombo.text);
		Play.Do("wait 0.1");
		Assert.Equal(32, Blocks().Length);
		// Sixteen pairs are the 32 cells left after two matches, and the board refills to 36
		// within 0.6 seconds.
		Match(16);
		Play.Do("wait 0.6");
		Assert.Equal(36, Blocks().Length);
	}

	[Fact]
	public void MonsterHitsTheHighestHeartUnlessTheShieldBlocks()
	{
		// Def -1 keeps the shield from ever blocking, so the monster knocks off heart 2, the
		// highest starting one, and its Rigidbody2D turns non-kinematic while heart 1 stays; def
		// 100 shows the shield instead and heart 2 stays put.
		GamePlayManager battle = Battle(node: 2, def: -1);
		Play.Do("wait 2.5");
		Assert.True(battle.heart[2].GetComponent<Rigidbody2D>().isKinematic);
		Play.Do("wait 5");
		Assert.False(battle.heart[2].GetComponent<Rigidbody2D>().isKinematic);
		Assert.True(battle.heart[1].GetComponent<Rigidbody2D>().isKinematic);
		Assert.True(battle.attackMe.activeSelf);

		battle = Battle(node: 2, def: 100);
		Play.Do("wait 7.5");
		Assert.True(battle.attackMeShield.activeSelf);
		Assert.True(battle.heart[2].GetComponent<Rigidbody2D>().isKinematic);
	}

	[Fact]
	public void PetAttacksOnItsCooldownUntilTheMonsterDies()
	{
		// The pet save gives atk 5 and cooldown 3, so HP goes from 300 to 295 after the next three
		// seconds; def 100 stops the hearts falling during the long waits.
		GamePlayManager battle = Battle(node: 5, pet: 1, def: 100);
		Vector3 home = battle.pet.transform.position;
		Play.Do("wait 2.5");
		Assert.Equal(300, Monster(battle).monsterHP);
		Play.Do("wait 3");
		Assert.Equal(295, Monster(battle).monsterHP);
		Match(18);
		Play.Do("wait 3.5");
		int hp = Monster(battle).monsterHP;
		Play.Do("wait 3");
		Assert.Equal(hp - 5, Monster(battle).monsterHP);
		// Raising atk makes the next match kill, and for four seconds after that the pet must stay
		// at its starting position, so a pending pet attack does not run on a dead monster.
		Utils.atk = 1000;
		Match(1);
		Play.Do("wait 0.6");
		for (int i = 0; i < 40; i++)
		{
			Play.Do("wait 0.1");
			Assert.Equal(home, battle.pet.transform.position);
		}
	}

	[Fact]
	public void WavesLeadToAWinThatPaysAndUnlocks()
	{
		// Atk 1000 kills each wave with one match. The dead monster is still shown shortly after,
		// displaced from the origin, then hidden before wave 2 begins.
		GamePlayManager battle = Battle(node: 2, atk: 1000);
		Play.Do("wait 2.5");
		Match(1);
		Assert.Equal(0, Monster(battle).monsterHP);
		Play.Do("wait 0.5");
		Assert.True(battle.monster.gameObject.activeSelf);
		Assert.NotEqual(0f, battle.monster.transform.localPosition.x + battle.monster.transform.localPosition.y);
		Play.Do("wait 2.5");
		Assert.False(battle.monster.gameObject.activeSelf);
		Play.Do("wait 1");
		Assert.Equal("WAVE\n2 of 2", battle.txtWave.text);
		Play.Do("wait 2.6");
		Match(1);
		Play.Do("wait 4");
		Assert.Equal("YOU WIN", battle.txtResult.text);
		Play.Do("wait 1.5");
		Assert.Equal("chestOpenSP", battle.chest.GetComponent<Chest>().chest.sprite.name);
		Assert.Contains(Player.All(), g => g.GetComponent<Coin>() != null && g.activeInHierarchy);
		Assert.Equal("+" + Utils.money, battle.txtGotCoin.text);
		// Winning from 0 coins pays 8 or 9, saves it, and unlocks node 3.
		Assert.InRange(Utils.money, 8, 9);
		Assert.Equal(Utils.money, Play.Read("data.dat")["money"].AsInt);
		Assert.Equal(3, Utils.nextNodeID);

		// Replaying node 1 while node 3 is current leaves nextNodeID at 3 and pays 4.
		Battle(node: 3, atk: 1000);
		Utils.nodeReplay = 1;
		Application.LoadLevel("03_GamePlayScene");
		Play.Do("wait 2.6");
		Match(1);
		Play.Do("wait 9");
		Assert.Equal(3, Utils.nextNodeID);
		Assert.Equal(4, Utils.money);
	}

	static GamePlayManager Defeat(string epoch)
	{
		GamePlayManager battle = Battle(node: 2, def: -1, epoch: epoch);
		// Eighteen seconds with def -1 is enough for the monster to take every heart.
		Play.Do("wait 18");
		return battle;
	}

	[Fact]
	public void DefeatOffersARevivingAdThatGivesOneHeart()
	{
		GamePlayManager battle = Defeat("0");
		Assert.True(battle.askSeeAdsPanel.activeSelf);
		// Watching the ad offer writes a positive time into epoch.dat; a recent time there, as in
		// DefeatWithoutTheAdLoses, means no offer.
		Assert.True(Play.Read("epoch.dat").AsInt > 0);
		Play.Do("click onClickSeeAdsYes btYes", "wait 1");
		Assert.Equal("You got one chance", battle.alertPopup.txtMessage.text);
		Play.Do("click onClickOK", "wait 1");
		// The ad returns only heart 0, which falls again after 5.5 more seconds and ends the
		// battle with a loss and no second offer.
		Assert.True(battle.heart[0].GetComponent<Rigidbody2D>().isKinematic);
		Assert.Equal(36, Blocks().Length);
		Play.Do("wait 5.5");
		Assert.False(battle.heart[0].GetComponent<Rigidbody2D>().isKinematic);
		Play.Do("wait 3");
		Assert.Equal("YOU LOSE", battle.txtResult.text);
		Assert.False(battle.askSeeAdsPanel.activeSelf);
	}

	[Fact]
	public void DefeatWithoutTheAdLoses()
	{
		GamePlayManager battle = Defeat("0");
		Play.Do("click onClickSeeAdsYes btNo", "wait 0.6");
		// Declining shows smoke, hides the hero and places the grave before the result text
		// appears.
		Assert.True(battle.smokes[0].activeSelf);
		Assert.False(battle.hero.gameObject.activeSelf);
		Assert.True(battle.grave.activeSelf);
		Play.Do("wait 0.6");
		Assert.Equal("YOU LOSE", battle.txtResult.text);

		battle = Defeat("" + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		Assert.False(battle.askSeeAdsPanel.activeSelf);
		Play.Do("wait 1");
		Assert.Equal("YOU LOSE", battle.txtResult.text);

		battle = Defeat("0");
		// The AdsManager's answer set to "fail" gives a "Load Fail" popup and a loss once it is
		// dismissed.
		GameObject.Find("AdsManager").GetComponent<AdsManager>().answer = "fail";
		Play.Do("click onClickSeeAdsYes btYes", "wait 1");
		Assert.Equal("Load Fail", battle.alertPopup.txtMessage.text);
		Play.Do("click onClickOK");
		Assert.Equal("YOU LOSE", battle.txtResult.text);
	}

	[Fact]
	public void BackToTheMapShowsTheProgress()
	{
		Battle(atk: 1000);
		Play.Do("wait 2.5");
		Match(1);
		Play.Do("wait 9", "click onClickBackMap", "wait 0.1");
		// Leaving the battle removes the ObjectPool and switches the music to loopTitle; the hero
		// then walks to node 2's x position 700 and data.dat records node 2.
		Assert.Null(GameObject.Find("ObjectPool"));
		Assert.Equal("loopTitle", GameObject.Find("SoundManagerObject").GetComponent<SoundManager>().audioLoop.clip.name);
		Play.Do("wait 3");
		Assert.Equal(700f, Play.Manager<MapManager>().hero.transform.localPosition.x, 1);
		Assert.Equal(2, Play.Read("data.dat")["node"].AsInt);
	}

	[Fact]
	public void ImageGameShowsEachColoursCard()
	{
		// Runs the battle with the config's game_type_image text switched to true; every cell's
		// sprite must be "cardSP" followed by its colour's key in Utils.colorDict.
		Play.WithConfig("\"game_type_image\": false", "\"game_type_image\": true", () =>
		{
			GamePlayManager battle = Battle();
			Play.Do("wait 2.5");
			foreach (GameObject cell in Blocks())
			{
				int index = Utils.colorDict.First(c => c.Value == cell.GetComponent<block>().getColor()).Key;
				Assert.Equal("cardSP" + index, cell.GetComponent<Image>().sprite.name);
			}
		});
	}
}

/*
 * Runs one battle of a color-pair matching puzzle against the monster waves of one map node. Start
 * reads node, hero and pet data from the Utils JSON and may offer a 200-coin extra heart;
 * loadMonsterAsset then fades in each monster, and once the fade ends startNewGame deals a
 * shuffled 6x6 board of color pairs. Taps in Update map to grid cells: two equal colors clear both
 * blocks and damage the monster, while the Monster component calls back on its cooldown to strike
 * and remove hearts. The steps are chained through Invoke and iTween oncomplete callbacks, and
 * they share fields such as blockList, firstID/secondID, combo, earned and myHeart. Clearing every
 * wave opens a chest that adds earned to money and saves it; losing every heart may first offer an
 * ad for one more heart.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class GamePlayManager : BaseClass {

	public GameObject prefabBlock;
	public GameObject prefabNumber;
	public GameObject container;
	public GameObject attack;
	public GameObject barMonster;
	public GameObject attackMe;
	public GameObject attackMeClaw;
	public GameObject attackMeShield;
	public GameObject effectPanel;
	public GameObject askSeeAdsPanel;
	public GameObject grave;
	public GameObject[] heart;
	public GameObject[] smokes;
	public Image bg;
	public Image monster;
	public Image hero;
	public Image pet;
	public GameObject comboBox;
	public Text txtCombo;
	public Text txtWave;
	public Text txtResult;
	public GameObject dim;
	public GameObject chest;
	public GameObject btOK;
	public GameObject gotCoin;
	public Text txtGotCoin;
	public GameObject bossAlert;
	public GameObject buyPanel;
	public GameObject arrow;
	public GameObject ice;
	public Sprite[] cardSP;
	public GameObject how2Page;

	/// <summary>
	/// Loop indices kept as fields; generatePuzzle, showBlock and the monster-death branch of
	/// onMonsterCallback all reuse i.
	/// </summary>
	int i;
	int v;
	int h;

	/// <summary>
	/// Grid size, set to 6 by 6 in Start; maxComplete is the cell count (36), and cntComplete grows
	/// by 2 per match until it reaches that.
	/// </summary>
	int vertical;
	int horizontal;

	int cntComplete;
	int maxComplete;

	/// <summary>
	/// Blocks indexed by v*horizontal+h; a cleared cell is set to null, so null means empty and is
	/// skipped by taps and cleanup.
	/// </summary>
	GameObject[] blockList;

	float scale;

	/// <summary>
	/// bw is the cell size in container units (125); bwScale is that size in screen pixels, e.g.
	/// 250 on a 1600-pixel-wide screen because scale = 1600/800 = 2.
	/// </summary>
	float bw;
	float bwHalf;
	float bwScale;

	/// <summary>
	/// colorRange is how many colors the current wave uses; colorList and colorIndexList are
	/// parallel arrays shuffled together.
	/// </summary>
	int colorRange;
	Color[] colorList;
	int[] colorIndexList;

	/// <summary>
	/// Hearts left: 3 at start, 4 after buying, 1 after an ad revive; after each decrement it also
	/// indexes the heart object to knock away.
	/// </summary>
	int myHeart;
	Vector3 heartPos;
	Vector3 containerPos;

	/// <summary>
	/// Coins gathered across all waves of this node; only chestOpen, reached on a win, adds them to
	/// money.
	/// </summary>
	int earned;

	/// <summary>
	/// nodePlayID is a zero-based index into Utils.jdMap["nodes"], and monsterCur is the current
	/// wave within that node.
	/// </summary>
	int nodePlayID;
	int monsterCur;
	int monsterMax;
	Vector3 monsterPos;
	Vector3 numberPos;

	/// <summary>
	/// An ID of -1 means no block is selected in that slot.
	/// </summary>
	int firstID;
	Color firstColor;
	int secondID;
	Color secondColor;

	/// <summary>
	/// combo counts matches in a row of the same color as the previous match; comboColor holds that
	/// color.
	/// </summary>
	int combo;
	Color comboColor;

	bool isGameFinish;
	bool isBuySpecialHeart;

	/// <summary>
	/// isPlayable gates taps; isSeeAds marks an accepted ad so a second death skips the offer;
	/// isAdsStart lets adsCallback handle only one result.
	/// </summary>
	bool isPlayable;
	bool isSeeAds;
	bool isAdsStart;

	Sprite[] heroSP;
	int cntHeroSP;
	int numHeroSP;

	Sprite[] petSP;
	int cntPetSP;
	int numPetSP;

	/// <summary>
	/// Rest positions saved in Start; attacks move the pet and monster away, and petBackPosition
	/// and resetAttackMe put them back.
	/// </summary>
	Vector3 petDefPosition;
	Vector3 monsterDefPosition;

	string adsResult;
	int bossAlertCnt;

	void Start ()
	{
		sound.GetComponent<SoundManager>().playSoundLoop("game");
		// On narrow screens the board is shrunk by Utils.ratio and pinned; Update divides tap
		// positions by bwScale*Utils.ratio to match.
		if(Utils.ratio < 1)
		{
			container.transform.localScale = new Vector3(Utils.ratio,Utils.ratio,1.0f);
			container.transform.localPosition = new Vector3(-260,94,container.transform.localPosition.z);
		}

		vertical = 6;
		horizontal = 6;

		cntComplete = 0;
		maxComplete = vertical * horizontal;

		firstID = -1;
		secondID = -1;

		bw = 125.0f;
		bwHalf = bw * 0.5f;

		combo = 0;
		earned = 0;

		isGameFinish = false;
		isBuySpecialHeart = false;
		isPlayable = false;
		isSeeAds = false;

		myHeart = 3;
		monsterPos = monster.transform.localPosition;
		barMonster.SetActive(false);
		// heartPos lets an ad revive put heart[0] back after physics has thrown it off.
		heartPos = heart[0].gameObject.transform.localPosition;
		containerPos = container.transform.localPosition;
		// The fourth heart stays hidden unless onBuyHeart buys it.
		heart[3].SetActive(false);
		container.SetActive(false);

		petDefPosition = pet.transform.position;
		monsterDefPosition = monster.transform.position;


		// Board pixels scale with screen width against an 800-pixel reference.
		scale = Screen.width / 800.0f;
		bwScale = bw * scale;

		// Utils.nodeID is one-based; a nonzero nodeReplay plays that earlier node instead.
		nodePlayID = Utils.nodeID - 1;
		if(Utils.nodeReplay > 0)
		{
			nodePlayID = Utils.nodeReplay - 1;
		}

		monster.fillAmount = 0.0f;
		monsterCur = 0;
		monsterMax = Utils.jdMap["nodes"][nodePlayID]["monster"].Count;

		// The first node of map 1, or fewer than 200 coins, goes straight to the first wave;
		// otherwise the buy panel opens and the first wave waits for onBuyHeart.
		if((Utils.playMapID==1 && Utils.nodeID == 1) || Utils.money < 200)
		{
			loadMonsterAsset();
		}
		else
		{
			buyPanel.SetActive(true);
			buyPanel.transform.localScale = new Vector3(1.2f,1.2f,1.0f);
			Hashtable ht = new Hashtable();
			ht.Add("x",1);
			ht.Add("y",1);
			ht.Add("time",0.3f);
			iTween.ScaleTo(buyPanel,ht);

			arrow.SetActive(true);
			ht.Clear();
			ht.Add("y",arrow.transform.localPosition.y - 20.0f);
			ht.Add("time",0.5f);
			ht.Add("islocal",true);
			ht.Add("easeType",iTween.EaseType.linear);
			ht.Add("loopType",iTween.LoopType.pingPong);
			iTween.MoveTo(arrow,ht);
		}

		bg.sprite = Resources.Load<Sprite>("maps/BG" + Utils.jdConfig["game_config"]["maps_config"][Utils.playMapID-1]["bg"].AsInt);

		cntHeroSP = 0;
		// The frame count comes from heros_config by Utils.heroID, while the sprite file names use
		// the player's hero_id passed through addZero, numbered from _1 up to the frame count.
		numHeroSP = Utils.jdConfig["game_config"]["heros_config"][Utils.heroID-1]["frame"].AsInt;
		heroSP = new Sprite[numHeroSP];
		for(int i=0;i<numHeroSP;i++)
		{
			heroSP[i] = Resources.Load<Sprite>("heros/hero" + addZero(Utils.jdPlayer["hero_id"].AsInt) + "_" + (i+1));
		}
		hero.sprite = heroSP[0];

		// A pet_id of 0 means no pet: the pet is hidden, and animateHero and startNewGame skip it.
		if(Utils.jdPlayer["pet_id"].AsInt > 0)
		{
			numPetSP = Utils.jdConfig["game_config"]["pets_config"][Utils.jdPlayer["pet_id"].AsInt-1]["frame"].AsInt;
			cntPetSP = 0;
			petSP = new Sprite[numPetSP];
			for(int i=0;i<numPetSP;i++)
			{
				petSP[i] = Resources.Load<Sprite>("pets/pet" + addZero(Utils.jdPlayer["pet_id"].AsInt) + "_" + (i+1));
			}
			pet.sprite = petSP[0];
		}
		else
		{
			pet.gameObject.SetActive(false);
		}
		// Cycles hero and pet frames every 0.3 s for the whole scene.
		InvokeRepeating("animateHero",0.3f,0.3f);
	}

	/// <summary>
	/// Handles both buy-panel buttons; only the one named "btBuy" buys, taking 200 coins and saving
	/// player data to data.dat, encoded twice. Either button closes the panel and starts the first
	/// wave.
	/// </summary>
	public void onBuyHeart(RectTransform rt)
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_POP);
		if(rt.name == "btBuy")
		{
			myHeart = 4;
			heart[3].gameObject.SetActive(true);
			Hashtable ht = new Hashtable();
			ht.Add("x",0);
			ht.Add("y",0);
			ht.Add("time",0.3f);
			ht.Add("easetype",iTween.EaseType.easeOutBack);
			iTween.ScaleFrom(heart[3].gameObject,ht);

			Utils.money -= 200;
			Utils.jdPlayer["money"].AsInt = Utils.money;
			File.WriteAllText(Utils.localPath + "data.dat",encode(encode(Utils.jdPlayer.ToString())));
		}

		iTween.Stop(arrow.gameObject);
		arrow.SetActive(false);
		buyPanel.SetActive(false);
		loadMonsterAsset();
	}

	/// <summary>
	/// Wraps each frame counter, e.g. with 4 frames it shows 1, 2, 3, 0, 1 and so on; the pet
	/// branch uses the same pet_id test under which Start built petSP.
	/// </summary>
	void animateHero()
	{
		cntHeroSP ++;
		if(cntHeroSP >= numHeroSP)
		{
			cntHeroSP = 0;
		}
		hero.sprite = heroSP[cntHeroSP];

		if(Utils.jdPlayer["pet_id"].AsInt > 0)
		{
			cntPetSP ++ ;
			if(cntPetSP >= numPetSP)
			{
				cntPetSP = 0;
			}
			pet.sprite = petSP[cntPetSP];
		}


	}

	/// <summary>
	/// Sets up the wave at monsterCur, from Start or onBuyHeart for the first wave and from
	/// monsterDieComplete for later ones. The wave text reads e.g. "WAVE\n2 of 3". The id, hp and
	/// cooldown go to Monster together with onMonsterCallback, then the fill tweens 0 to 1 over 1 s
	/// after a 0.5 s delay and ends in monsterShowComplete.
	/// </summary>
	void loadMonsterAsset()
	{
		monster.transform.position = monsterDefPosition;

		txtWave.text = "WAVE\n" + (monsterCur+1) + " of " + monsterMax;
		colorRange = Utils.jdMap["nodes"][nodePlayID]["monster"][monsterCur]["range"].AsInt;

		if(Utils.jdMap["nodes"][nodePlayID]["monster"][monsterCur]["is_boss"].AsBool)
		{
			showBossAlert();
		}

		monster.GetComponent<Monster>().addData(Utils.jdMap["nodes"][nodePlayID]["monster"][monsterCur]["id"].AsInt ,
		                                        Utils.jdMap["nodes"][nodePlayID]["monster"][monsterCur]["hp"].AsInt ,
		                                        Utils.jdMap["nodes"][nodePlayID]["monster"][monsterCur]["cooldown"].AsInt,
		                                        onMonsterCallback);
		monster.gameObject.SetActive(true);

		monster.fillAmount = 0.0f;
		Hashtable ht = new Hashtable();
		ht.Add("from",0.0f);
		ht.Add("to",1.0f);
		ht.Add("time",1);
		ht.Add("delay",0.5f);
		ht.Add("onupdatetarget",this.gameObject);
		ht.Add("onupdate","monsterShowUpdate");
		ht.Add("oncompletetarget",this.gameObject);
		ht.Add("oncomplete","monsterShowComplete");
		iTween.ValueTo(monster.gameObject,ht);
	}

	void monsterShowUpdate(float val)
	{
		monster.fillAmount = val;
	}

	/// <summary>
	/// The presence of how2.dat means the help page was already seen; the first time, the file is
	/// written and the page shown, and onClickCloseHow2Page then does what the other branch does
	/// here.
	/// </summary>
	void monsterShowComplete()
	{
		barMonster.SetActive(true);
		if(File.Exists(Utils.localPath + "how2.dat"))
		{
			isPlayable = true;
			Utils.ads.onClickShowHideBanner(true);
			Invoke("monsterStartCoolDown",1.0f);
			startNewGame();
		}
		else
		{
			File.WriteAllText(Utils.localPath + "how2.dat","complete");
			how2Page.SetActive(true);
		}
	}

	void monsterStartCoolDown()
	{
		monster.GetComponent<Monster>().startCoolDown();
	}

	// Update is called once per frame
	void Update () 
	{
		// On release, convertPoint gives board-relative pixels with y growing downward, and floor
		// division picks the cell; e.g. with bwScale 125 and ratio 1, a point at (260, 130) gives
		// h 2, v 1 and id 8. Points off the 6x6 grid are ignored.
		if(Input.GetMouseButtonUp(0) && !isGameFinish && isPlayable)
		{
			Vector2 pos = convertPoint(Input.mousePosition);
			int vCal = (int)Mathf.Floor(pos.y / (bwScale * Utils.ratio));
			int hCal = (int)Mathf.Floor(pos.x / (bwScale * Utils.ratio));
			if(vCal >= 0 && vCal < vertical && hCal >= 0 && hCal < horizontal)
			{
				int id = vCal * horizontal + hCal;
				if(blockList[id]!=null)
					onBlockSelect(vCal,hCal,id,blockList[id].GetComponent<block>().getColor());
			}
		}

	}

	/// <summary>
	/// Deals a board at the start of each wave, after a full clear and after an ad revive;
	/// resetting cntComplete and combo keeps the clear check and the damage tied to this board.
	/// </summary>
	void startNewGame()
	{
		isPlayable = true;
		cntComplete = 0;
		combo = 0;
		generatePuzzle();
		showBlock();

		// petManagement replaces any repeating petAttack, so a refill does not add another.
		if(pet.gameObject.activeSelf)
		{
			petManagement();
		}
	}

	/// <summary>
	/// Fills cells in pairs: indexes i and i+1 share one color drawn from 0..colorRange-1, which
	/// works because maxComplete is even. Each color then appears an even number of times, so the
	/// board can always be cleared.
	/// </summary>
	void generatePuzzle()
	{
		colorList = new Color[maxComplete];
		colorIndexList = new int[maxComplete];
		int col;
		for(i=0;i<maxComplete;i=i+2)
		{
			col = Random.Range(0,colorRange);
			colorList[i] = Utils.colorDict[col];
			colorList[i+1] = colorList[i];
			colorIndexList[i] = col;
			colorIndexList[i+1] = col;
		}

		// random
		for(i=0;i<maxComplete;i++)
		{
			Color col1 = colorList[i];
			int rand = Random.Range(i,colorList.Length);
			colorList[i] = colorList[rand];
			colorList[rand] = col1;

			col = colorIndexList[i];
			colorIndexList[i] = colorIndexList[rand];
			colorIndexList[rand] = col;
		}
	}

	void showBlock()
	{
		GameObject blockObject;
		Color col;

		int cntBlock = 0;
		// Destroys any blocks left from the previous board before the array is replaced.
		if(blockList!=null)
		{
			int max =  blockList.Length;
			for(i=0;i<max;i++)
			{
				if(blockList[i]!=null)
				{
					Destroy(blockList[i]);
				}
			}
		}
		blockList = new GameObject[maxComplete];
		for(v=0;v<vertical;v++)
		{
			for(h=0;h<horizontal;h++)
			{
				col = colorList[(v*horizontal) + h];
				blockObject = Instantiate(prefabBlock);
				blockObject.transform.SetParent(container.transform,false);
				// Rows go downward (negative y), matching the inverted y that convertPoint
				// returns.
				blockObject.transform.localPosition = new Vector3(h*bw,-v*bw,-100);

				if(Utils.isImageGame)
				{
					blockObject.gameObject.GetComponent<block>().addData(cntBlock,col,cardSP[colorIndexList[(v*horizontal) + h]]);
				}
				else
				{
					blockObject.gameObject.GetComponent<block>().addData(cntBlock,col,null);
				}
				blockObject.gameObject.SetActive(true);
				blockList[(v*horizontal) + h] = blockObject;
				cntBlock++;
			}
		}

		// Drops the board 1500 units below its place and slides it up to containerPos.y;
		// movePuzzlePanelDown uses the same offset.
		container.transform.localPosition = new Vector3(container.transform.localPosition.x,container.transform.localPosition.y - 1500.0f,0.0f);
		container.SetActive(true);

		Hashtable ht = new Hashtable();
		ht.Add("y",containerPos.y);
		ht.Add("time",0.5f);
		ht.Add("delay",0.5f);
		ht.Add("islocal",true);
		iTween.MoveTo(container.gameObject,ht);

		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CURTAIN);
	}

	/// <summary>
	/// Two-step selection: the first tap stores a block, tapping it again deselects it and ends the
	/// combo, and a different block becomes the second pick and is checked.
	/// </summary>
	void onBlockSelect(int vCal,int hCal,int id,Color color)
	{
		if(blockList[id]!=null)
		{
			if(firstID == -1)
			{
				sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_SELECT_GEM);
				firstID = id;
				firstColor = color;
				blockList[id].GetComponent<block>().setSelect();
			}
			else
			{
				if(firstID == id)
				{
					combo = 0;
					firstID = -1;
					blockList[id].GetComponent<block>().clearSelect();
				}
				else
				{
					secondID = id;
					secondColor = color;
					blockList[id].GetComponent<block>().setSelect();
					checkColorMatching();
				}
			}
		}
	}

	void checkColorMatching()
	{
		// On a match both cells become null before the damage step. Payout example with mapID 2: a
		// new color earns 2+4 = 6; the next match of the same color has combo 1 and earns 4+2 = 6;
		// the one after has combo 2 and earns 8+4 = 12.
		if(firstColor == secondColor)
		{
			blockList[firstID].GetComponent<block>().setScaleDown();
			blockList[secondID].GetComponent<block>().setScaleDown();
			blockList[firstID] = null;
			blockList[secondID] = null;
			cntComplete += 2;
			// comboColor starts at the default Color, so the first match of the scene takes the
			// else branch.
			if(firstColor == comboColor)
			{
				combo ++;
				comboColor = firstColor;
				earned += (combo * 4) + (Utils.mapID * combo);
			}
			else
			{
				combo = 0;
				comboColor = firstColor;
				earned += 2 + (Utils.mapID * 2);
			}

			showWink(firstID,secondID,firstColor);
			showAttackMonster();

			// A full clear brings a new board after 0.5 s while the monster lives. After a kill the
			// next wave brings its own board.
			if(cntComplete >= maxComplete && monster.GetComponent<Monster>().monsterHP > 0)
			{
				Invoke("startNewGame",0.5f);
			}
		}
		else
		{
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_SELECT_FAIL);
			combo = 0;
			blockList[firstID].GetComponent<block>().clearSelect();
			blockList[secondID].GetComponent<block>().clearSelect();
		}
		firstID = -1;
		secondID = -1;
	}

	/// <summary>
	/// Puts three pool effects on each block center, e.g. id 8 gives x = 2*125+62.5 = 312.5 and y =
	/// -125-62.5 = -187.5; it stops early if the pool returns null.
	/// </summary>
	void showWink(int id1,int id2,Color color)
	{
		for(int i=0;i<3;i++)
		{
			GameObject wink = ObjectPool.instance.getPoolObject();
			if(wink == null) return;
			wink.SetActive(true);
			wink.GetComponent<Wink>().addData(color * 0.5f);
			wink.transform.SetParent(container.transform,false);
			wink.transform.localPosition = new Vector3((id1 % horizontal) * bw + bwHalf,Mathf.Floor(id1/horizontal) * -bw - bwHalf , -200);

			wink = ObjectPool.instance.getPoolObject();
			if(wink == null) return;
			wink.SetActive(true);
			wink.GetComponent<Wink>().addData(color * 0.5f);
			wink.transform.SetParent(container.transform,false);
			wink.transform.localPosition = new Vector3((id2 % horizontal) * bw + bwHalf,Mathf.Floor(id2/horizontal) * -bw - bwHalf , -200);
		}
	}

	void showAttackMonster()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_ATTACK);
		attack.SetActive(true);
		Invoke("hideAttack",0.1f);


		// Damage is atk + combo*2 + sword truncated to int, e.g. 10 + 2*2 + 3 = 17 for atk 10,
		// combo 2 and sword 3.5; the floating number shows the same value.
		monster.GetComponent<Monster>().attack(Utils.atk + (combo*2) + (int)Utils.sword);

		GameObject dmg = Instantiate(prefabNumber);
		dmg.SetActive(true);
		dmg.transform.SetParent(effectPanel.transform,false);
		dmg.transform.localPosition = new Vector3(monsterPos.x+Random.Range(-10,10) , monsterPos.y+Random.Range(-10,10) , -100);
		dmg.GetComponent<Number>().addDamage(Utils.atk + (combo*2) + (int)Utils.sword);

		if(combo > 0)
		{
			comboBox.SetActive(true);
			txtCombo.text = "<color=#FF0000>+" + combo + "</color> HIT!";
			Invoke("hideCombo",0.3f);
		}

	}

	void hideAttack()
	{
		attack.SetActive(false);
	}

	void hideCombo()
	{
		comboBox.SetActive(false);
	}

	/// <summary>
	/// Monster reports "attack" on each cooldown hit; any other string is handled as its death.
	/// </summary>
	void onMonsterCallback(string what)
	{
		if(what == "attack")
		{
			// Random.Range on ints returns 0..99, so with def 30 a hit lands on 31..99, which is
			// 69 of 100 rolls.
			if(Random.Range(0,100) > Utils.def)
			{
				sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_ATTACK);
				// With 3 hearts the first hit knocks away heart[2]; on the last hit heroDieCheck
				// runs before heart[0] falls.
				myHeart -- ;
				if(myHeart <= 0)
				{
					isPlayable = false;
					heroDieCheck();
				}
				heart[myHeart].GetComponent<Rigidbody2D>().isKinematic = false;
				heart[myHeart].GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(50,150),Random.Range(100,200)));
				heart[myHeart].GetComponent<Rigidbody2D>().AddTorque(Random.Range(-20,20));

				attackMe.SetActive(true);
				attackMeClaw.SetActive(true);
			
				monster.transform.position = hero.transform.position + Vector3.right * 0.5f;
				Hashtable ht = new Hashtable();
				ht.Add("x",10);
				ht.Add("y",10);
				ht.Add("islocal",true);
				ht.Add("time",0.3f);
				ht.Add("easeType",iTween.EaseType.linear);
				iTween.ShakePosition(hero.gameObject,ht);
				Invoke("resetAttackMe",0.2f);
			}
			else
			{
				sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_BUY);
				attackMeShield.SetActive(true);
				Hashtable ht = new Hashtable();
				ht.Add("x",0);
				ht.Add("y",0);
				ht.Add("time",0.1f);
				ht.Add("easeType",iTween.EaseType.linear);
				iTween.ScaleFrom(attackMeShield.gameObject,ht);
				monster.transform.position = hero.transform.position + Vector3.right * 0.5f;
				Invoke("resetAttackMe",0.3f);
			}
		}
		else
		{
			// On death taps stop, the monster shakes for 1 s and then showMonsterDie runs;
			// remaining blocks shrink but stay in blockList until showBlock destroys them.
			isPlayable = false;
			barMonster.SetActive(false);
			Hashtable ht = new Hashtable();
			ht.Add("x",10);
			ht.Add("y",10);
			ht.Add("islocal",true);
			ht.Add("time",1.0f);
			ht.Add("easeType",iTween.EaseType.linear);
			ht.Add("oncompletetarget",this.gameObject);
			ht.Add("oncomplete","showMonsterDie");
			iTween.ShakePosition(monster.gameObject,ht);

			if(blockList!=null)
			{
				int max =  blockList.Length;
				for(i=0;i<max;i++)
				{
					if(blockList[i]!=null)
					{
						blockList[i].GetComponent<block>().setScaleDown();
					}
				}
			}
		}
	}

	/// <summary>
	/// Slides the board back to the offset used by showBlock, so the next wave's board rises from
	/// the same place.
	/// </summary>
	void movePuzzlePanelDown()
	{
		Hashtable ht = new Hashtable();
		ht.Add("y",containerPos.y - 1500.0f);
		ht.Add("time",0.5f);
		ht.Add("easeType",iTween.EaseType.linear);
		ht.Add("islocal",true);
		iTween.MoveTo(container,ht);
	}

	void resetAttackMe()
	{
		monster.transform.position = monsterDefPosition;
		attackMe.SetActive(false);
		attackMeClaw.SetActive(false);
		attackMeShield.SetActive(false);
	}

	/// <summary>
	/// Cancels any running petAttack first so only one repeat is active, then attacks every
	/// pet_cooldown seconds.
	/// </summary>
	void petManagement()
	{
		CancelInvoke("petAttack");
		InvokeRepeating("petAttack",Utils.jdPlayer["pet_cooldown"].AsFloat,Utils.jdPlayer["pet_cooldown"].AsFloat);
	}

	void petAttack()
	{
		if( monster.GetComponent<Monster>().monsterHP > 0)
		{
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_ATTACK);
			// Subtracting Vector3.down moves the pet 0.2 up and 0.5 to the left of the monster.
			pet.gameObject.transform.position = monster.transform.position - Vector3.down * 0.2f - Vector3.right * 0.5f;
			monster.gameObject.GetComponent<Monster>().attack(Utils.jdPlayer["pet_atk"].AsInt);
			attack.SetActive(true);
			Invoke("petBackPosition",0.5f);
		}
		else
		{
			stopPetActive();
		}
	}

	void petBackPosition()
	{
		attack.SetActive(false);
		pet.gameObject.transform.position = petDefPosition;
	}

	void stopPetActive()
	{
		CancelInvoke("petAttack");
	}

	void showMonsterDie()
	{
		stopPetActive();
		// Only non-final waves drop the board here; on the final wave showGameResult slides it
		// away instead.
		if(monsterCur < monsterMax-1)
		{
			Invoke("movePuzzlePanelDown",1.0f);
		}
		monster.GetComponent<Monster>().stopAnimate();
		Hashtable ht = new Hashtable();
		ht.Add("from",1.0f);
		ht.Add("to",0.0f);
		ht.Add("time",1);
		ht.Add("delay",0.5f);
		ht.Add("onupdatetarget",this.gameObject);
		ht.Add("onupdate","monsterDieUpdate");
		ht.Add("oncompletetarget",this.gameObject);
		ht.Add("oncomplete","monsterDieComplete");
		iTween.ValueTo(monster.gameObject,ht);
	}

	void monsterDieUpdate(float val)
	{
		monster.fillAmount = val;
	}

	void monsterDieComplete()
	{
		monster.gameObject.SetActive(false);
		monsterCur ++;
		// Each completed fade advances the wave; after the last one the node is won.
		if(monsterCur < monsterMax)
		{
			Invoke("loadMonsterAsset",1.0f); // next monster
		}
		else
		{
			isGameFinish = true;
			showGameResult(true);
		}
	}

	void heroDieCheck()
	{
		stopPetActive();
		monster.GetComponent<Monster>().stopCoolDown();
		if(isSeeAds)
		{
			showHeroDie();
		}
		else
		{
			// The ad is offered only if more than 300 seconds (60*5) have passed since
			// Utils.epoch; offering it stores the new time in epoch.dat and Utils.epoch.
			int diffTime = getEpochTime() - Utils.epoch;
			if(diffTime > 60*5)
			{
				dim.SetActive(true);
				askSeeAdsPanel.SetActive(true);
				Hashtable ht = new Hashtable();
				ht.Add("x",-1200);
				ht.Add("time",0.3f);
				ht.Add("islocal",true);
				iTween.MoveFrom(askSeeAdsPanel,ht);
				string epocString = "" + getEpochTime();
				File.WriteAllText(Utils.localPath + "epoch.dat",encode(encode(epocString)));
				Utils.epoch = int.Parse(epocString);
			}
			else
			{
				showHeroDie();
			}
		}
	}

	/// <summary>
	/// Handles both ad-panel buttons: "btYes" starts the ad, and any other button goes to the death
	/// animation.
	/// </summary>
	public void onClickSeeAdsYes(RectTransform rt)
	{
		if(rt.name == "btYes")
		{
			isSeeAds = true;
			isAdsStart = true;
			onSelectUnityAds();
		}
		else
		{
			isSeeAds = false;
			askSeeAdsPanel.SetActive(false);
			dim.SetActive(false);
			showHeroDie();
		}
	}

	void showHeroDie()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_TOMB);
		Hashtable ht = new Hashtable();
		ht.Add("from",1.0f);
		ht.Add("to",0.0f);
		ht.Add("time",0.5f);
		ht.Add("onupdatetarget",this.gameObject);
		ht.Add("onupdate","heroDieUpdate");
		ht.Add("oncompletetarget",this.gameObject);
		ht.Add("oncomplete","heroDieComplete");
		iTween.ValueTo(hero.gameObject,ht);
	}

	void heroDieUpdate(float val)
	{
		hero.fillAmount = val;
	}

	/// <summary>
	/// Hides the hero, throws four smoke objects with random force and spin, pops up the grave, and
	/// after 0.5 s removeSmoke shows the loss.
	/// </summary>
	void heroDieComplete()
	{
		hero.gameObject.SetActive(false);
		for(int i=0;i<4;i++)
		{
			smokes[i].SetActive(true);
			smokes[i].GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-300,300),Random.Range(50,400)));
			smokes[i].GetComponent<Rigidbody2D>().AddTorque(Random.Range(-500,500));
		}

		grave.SetActive(true);
		Hashtable ht = new Hashtable();
		ht.Add("y",0);
		ht.Add("time",0.3f);
		ht.Add("easeType",iTween.EaseType.easeOutBack);
		iTween.ScaleFrom(grave,ht);

		Invoke("removeSmoke",0.5f);
	}

	void removeSmoke()
	{
		for(int i=0;i<4;i++)
		{
			Destroy(smokes[i]);
		}
		showGameResult(false);
	}

	/// <summary>
	/// A win shows the chest after 1.5 s and slides the board to y -3000 after 1 s, then shows the
	/// coin count; a loss only slides the board, and earned is not paid.
	/// </summary>
	void showGameResult(bool isWin)
	{
		Hashtable ht =  new Hashtable();

		if(isWin)
		{
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_WIN);
			txtResult.text = "YOU WIN";
			Invoke("showChest",1.5f);

			ht.Clear();
			ht.Add("y",-3000);
			ht.Add("time",0.5f);
			ht.Add("delay",1.0f);
			ht.Add("easeType",iTween.EaseType.linear);
			ht.Add("islocal",true);
			ht.Add("oncompletetarget",this.gameObject);
			ht.Add("oncomplete","showGotCoin");
			iTween.MoveTo(container.gameObject,ht);
		}
		else
		{
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_LOSE);
			txtResult.text = "YOU LOSE";

			ht.Clear();
			ht.Add("y",-3000);
			ht.Add("time",0.5f);
			ht.Add("delay",1.0f);
			ht.Add("easeType",iTween.EaseType.linear);
			ht.Add("islocal",true);
			iTween.MoveTo(container.gameObject,ht);
		}

		ht.Clear();
		ht.Add("x",0);
		ht.Add("y",0);
		ht.Add("time",0.5f);
		ht.Add("easeType",iTween.EaseType.easeOutBack);
		iTween.ScaleFrom(txtResult.gameObject,ht);

		btOK.SetActive(true);
		ht.Clear();
		ht.Add("x",0);
		ht.Add("y",0);
		ht.Add("time",0.3f);
		ht.Add("delay",1.5f);
		ht.Add("easeType",iTween.EaseType.easeOutBack);
		iTween.ScaleFrom(btOK,ht);

		txtWave.text = string.Empty;
	}

	void showGotCoin()
	{
		txtGotCoin.text = "+" + earned;
		gotCoin.SetActive(true);
		Hashtable ht = new Hashtable();
		ht.Add("x",1.2f);
		ht.Add("y",1.2f);
		ht.Add("time",0.3f);
		ht.Add("easeType",iTween.EaseType.easeInBack);
		iTween.ScaleFrom(gotCoin,ht);
	}

	void showChest()
	{
		chest.SetActive(true);
		Hashtable ht = new Hashtable();
		ht.Add("y",0);
		ht.Add("time",0.3f);
		ht.Add("easeType",iTween.EaseType.easeOutBack);
		ht.Add("oncompletetarget",this.gameObject);
		ht.Add("oncomplete","chestOpen");
		iTween.ScaleFrom(chest.gameObject,ht);
		txtResult.gameObject.SetActive(false);
	}

	/// <summary>
	/// Adds earned to money, saves it to data.dat encoded twice, and moves to the next node only
	/// when this was not a replay.
	/// </summary>
	void chestOpen()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_COIN);
		Utils.money += earned;
		Utils.jdPlayer["money"].AsInt = Utils.money;
		File.WriteAllText(Utils.localPath + "data.dat",encode(encode(Utils.jdPlayer.ToString())));


		if(Utils.nodeReplay == 0) // not replay
		{
			Utils.nextNodeID ++;
		}

		GameObject coinNumber = Instantiate(prefabNumber);
		coinNumber.SetActive(true);
		coinNumber.transform.SetParent(effectPanel.transform,false);
		coinNumber.transform.localPosition = new Vector3(monsterPos.x+Random.Range(-10,10) , monsterPos.y+Random.Range(-10,10) , -100);
		coinNumber.GetComponent<Number>().addCoin(earned);

		chest.GetComponent<Chest>().startPlay(earned);
	}

	/// <summary>
	/// Destroys the object pool along with the scene change, then loads the map scene by name.
	/// </summary>
	public void onClickBackMap()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		Utils.ads.onClickShowHideBanner(false);
		Destroy(ObjectPool.instance.gameObject);
		sound.GetComponent<SoundManager>().playSoundLoop("title");
		Application.LoadLevel("02_MapScene");
	}

	/// <summary>
	/// Mouse coordinates start at the bottom left. Example on an 800x480 screen with scale 1 and
	/// the container at (-260, 94): a mouse at (150, 280) gives x = 150-400+260 = 10 and y =
	/// -(280-240-94) = 54, which is cell 0.
	/// </summary>
	Vector2 convertPoint(Vector3 mousePos)
	{
		return new Vector2((mousePos.x - (Screen.width*0.5f)) - (container.transform.localPosition.x*scale),
		                   ((mousePos.y - (Screen.height*0.5f)) - (container.transform.localPosition.y*scale)) * -1);
	}

	/// <summary>
	/// Mutes sound and sends the ad result to adsCallback, then closes the offer panel.
	/// </summary>
	void onSelectUnityAds()
	{
		sound.GetComponent<SoundManager>().setSoundVolume(0.0f);
		Utils.ads.updateCallback(adsCallback);
		Utils.ads.onClickShowAds();

		askSeeAdsPanel.SetActive(false);
		dim.SetActive(false);
	}

	/// <summary>
	/// Only a "fail" or "success" result clears isAdsStart; the result is stored so
	/// adsAlertCallback can act once the alert closes.
	/// </summary>
	void adsCallback(string result)
	{
		if(isAdsStart)
		{
			adsResult = result;
			switch(result)
			{
			case "fail":
				showAlert("Load Fail",adsAlertCallback);
				isAdsStart = false;
				break;
			case "success":
				showAlert("You got one chance",adsAlertCallback);
				isAdsStart = false;
				break;
			}
			sound.GetComponent<SoundManager>().setSoundVolume(1.0f);
		}
	}

	void adsAlertCallback()
	{
		switch(adsResult)
		{
		case "fail":
			showGameResult(false);
			break;
		// The revive gives back one heart by resetting heart[0]'s physics, position and rotation,
		// then restarts the pet, the monster cooldown after 1 s and a fresh board.
		case "success":
			isPlayable = true;
			heart[0].gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
			heart[0].gameObject.transform.localPosition = heartPos;
			heart[0].gameObject.transform.localRotation = Quaternion.identity;
			myHeart = 1;
			Hashtable ht = new Hashtable();
			ht.Add("x",0);
			ht.Add("y",0);
			ht.Add("time",0.3f);
			ht.Add("easeType",iTween.EaseType.easeOutBack);
			iTween.ScaleFrom(heart[0].gameObject,ht);
			petManagement();
			Invoke("monsterStartCoolDown",1.0f);
			startNewGame();
			break;
		default:
			showGameResult(false);
			break;
		}
	}

	/// <summary>
	/// Shows an ad through onClickShowAdsOnce; whatever result comes back, adsAutoCallback restores
	/// volume and loads the map scene.
	/// </summary>
	void autoAds()
	{
		sound.GetComponent<SoundManager>().setSoundVolume(0.0f);
		Utils.ads.updateCallback(adsAutoCallback);
		Utils.ads.onClickShowAdsOnce();
	}

	void adsAutoCallback(string result)
	{
		sound.GetComponent<SoundManager>().setSoundVolume(1.0f);
		sound.GetComponent<SoundManager>().playSoundLoop("title");
		Application.LoadLevel("02_MapScene");
	}

	void showBossAlert()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_BOSS);
		bossAlertCnt = 0;
		bossAlert.SetActive(true);
		InvokeRepeating("showBossAlertWink",0.5f,0.5f);
	}

	/// <summary>
	/// Flips visibility every 0.5 s and stops after the seventh flip, when the count passes 6;
	/// since the alert starts visible, it ends hidden.
	/// </summary>
	void showBossAlertWink()
	{
		bossAlertCnt ++;
		if(bossAlert.activeSelf)
		{
			bossAlert.SetActive(false);
		}
		else
			bossAlert.SetActive(true);
		if(bossAlertCnt > 6)
		{
			CancelInvoke("showBossAlertWink");
		}
	}

	void defaultAlertCallback()
	{
	}

	/// <summary>
	/// Does the same start steps as the how2.dat branch of monsterShowComplete once the help page
	/// closes; startNewGame enables taps.
	/// </summary>
	public void onClickCloseHow2Page()
	{
		Utils.ads.onClickShowHideBanner(true);
		how2Page.SetActive(false);
		Invoke("monsterStartCoolDown",1.0f);
		startNewGame();
	}
}

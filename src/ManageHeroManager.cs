/*
 * Runs the hero panel where the player upgrades sword and shield and switches or buys heroes and
 * pets, all through the shared Utils state. Upgrades change money and levels and save data.dat and
 * the current hero's file. Choosing a hero or pet either reloads its saved file or writes a new
 * one and charges the price. One repeating animateHero timer steps both the hero and pet frames,
 * so each sprite refresh cancels and restarts it. After a hero or pet change the MapManager is
 * told to refresh its sprites too.
 */
using UnityEngine;
using System.Collections;

using System.IO;
using SimpleJSON;
using UnityEngine.UI;
using Common;


public class ManageHeroManager : BaseClass {

	public Image hero;
	public Sprite heroSP1;
	public Sprite heroSP2;

	public Text txtSwordLv;
	public Text txtShieldLv;
	public Text txtSwordStat;
	public Text txtShieldStat;
	public Text txtSwordPrice;
	public Text txtShieldPrice;
	public GameObject iconSword;
	public GameObject iconShield;

	public GameObject mapManager;

	public Image pet;


	public GameObject buyHeroPanel;
	public GameObject buyPetPanel;

	private int swordPrice;
	private int shieldPrice;
	
	/// <summary>
	/// Frames of the current hero; cntHeroSP is the frame shown and numHeroSP the frame count from
	/// the config.
	/// </summary>
	public Sprite[] heroSP;
	private int cntHeroSP;
	private int numHeroSP;

	public Sprite[] petSP;
	private int cntPetSP;
	private int numPetSP;

	public delegate void callbackMoney(string what);
	/// <summary>
	/// Set by updateStat and called after each successful upgrade, so updateStat must have been
	/// called before an upgrade goes through.
	/// </summary>
	private callbackMoney callback;

	// Use this for initialization
	void Start () {
		updateHeroSprite();
		updatePetSprite();
		
	}

	void OnEnable() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_POP);
	}

	void updateHeroSprite() {
		CancelInvoke("animateHero");
		// heros_config is zero-based while hero ids start at 1, so hero 2 reads entry 1.
		numHeroSP = Utils.jdConfig["game_config"]["heros_config"][Utils.heroID-1]["frame"].AsInt;
		cntHeroSP = 0;
		heroSP = new Sprite[numHeroSP];
		for (int i=0;i<numHeroSP;i++) {
			// Frame files are numbered from 1, so frame index 0 loads file _1.
			heroSP[i] = Resources.Load<Sprite>("heros/hero"+addZero(Utils.jdPlayer["hero_id"].AsInt)+"_"+(i+1));
		}
		hero.sprite = heroSP[0];

		updateStatNow();

		// Only one animateHero timer runs at a time, because the old one was cancelled above.
		InvokeRepeating("animateHero", 0.3f, 0.3f);
	}


	public void updatePetSprite() {
		// The pet shares the hero's animateHero timer, so it is restarted here as well.
		CancelInvoke("animateHero");
		// pet_id 0 means no pet; the pet sprite is left as it is.
		if (Utils.jdPlayer["pet_id"].AsInt > 0) {
			numPetSP = Utils.jdConfig["game_config"]["pets_config"][Utils.jdPlayer["pet_id"].AsInt-1]["frame"].AsInt;
			cntPetSP = 0;
			petSP = new Sprite[numPetSP];
			for (int i=0;i<numPetSP;i++) {
				petSP[i] = Resources.Load<Sprite>("pets/pet"+addZero(Utils.jdPlayer["pet_id"].AsInt)+"_"+(i+1));
			}
			pet.sprite = petSP[0];
		}


		InvokeRepeating("animateHero", 0.3f, 0.3f);
	}

	public void updateStat(callbackMoney cb) {
		callback = cb;
		updateStatNow();
	}

	private void updateStatNow() {
		txtSwordLv.text = "Lv."+Utils.jdPlayer["sword_lv"].AsInt+"/100";
		txtShieldLv.text = "Lv."+Utils.jdPlayer["sheild_lv"].AsInt+"/100";
		txtSwordStat.text = "Atk : "+Utils.atk+"+"+Utils.sword+"";
		txtShieldStat.text = "Def : "+Utils.def+"+"+Utils.shield+"%";

		// Prices rise with level; at sword level 3 the sword costs 200 + 3*50 = 350, and at shield
		// level 3 the shield costs 500 + 3*100 = 800.
		swordPrice = 200 + Utils.jdPlayer["sword_lv"].AsInt*50;
		shieldPrice = 500 + Utils.jdPlayer["sheild_lv"].AsInt*100;
		txtSwordPrice.text = ""+swordPrice;
		txtShieldPrice.text = ""+shieldPrice;
	}
	
	void animateHero () {
		// With four frames the index runs 0, 1, 2, 3, then back to 0.
		cntHeroSP++;
		if (cntHeroSP >= numHeroSP) {
			cntHeroSP = 0;
		}
		hero.sprite = heroSP[cntHeroSP];

		if (Utils.jdPlayer["pet_id"].AsInt > 0) {
			cntPetSP++;
			if (cntPetSP >= numPetSP) {
				cntPetSP = 0;
			}
			pet.sprite = petSP[cntPetSP];
		}

	}
	
	public void onClickUpgradeSword() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		// The level cap is checked before the price, so a maxed sword never takes money.
		if (Utils.jdPlayer["sword_lv"].AsInt >= 100) {
			showAlert("Level max!", defaultAlertCallback);
			return;
		}
		
		// swordPrice was set by the last updateStatNow, so it is the price of the current level.
		if (swordPrice <= Utils.money) {
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_BUY);
			
			Utils.money -= swordPrice;
			if (Utils.money < 0) {
				Utils.money = 0;
			}
			// The money is taken first and the level raised second; updateStatNow below then
			// prices the next level.
			Utils.jdPlayer["sword_lv"].AsInt = Utils.jdPlayer["sword_lv"].AsInt+1;
			Utils.jdPlayer["money"].AsInt = Utils.money;
			
			File.WriteAllText(Utils.localPath+"data.dat", encode(encode(Utils.jdPlayer.ToString())));
			//save value
			string strData = ""+
				"{"+
					"\"hero_id"+Utils.heroID+"\":"+Utils.heroID+"," +
					"\"sword_lv\":"+Utils.jdPlayer["sword_lv"].AsInt+"," +
					"\"sheild_lv\":"+Utils.jdPlayer["sheild_lv"].AsInt+"," +
					"\"atk\":"+Utils.atk+"," +
					"\"def\":"+Utils.def+"" +
				"}";
			Debug.Log(strData);
			File.WriteAllText(Utils.localPath+"hero"+Utils.heroID+".dat", encode(encode(strData)));
		
			Utils.sword = swordLevel2Stat(Utils.jdPlayer["sword_lv"].AsInt);
			updateStatNow();
			
			
			
			Hashtable hashData = new Hashtable();
			hashData.Add("x", 1.2);
			hashData.Add("y", 1.2);
			hashData.Add("time", 0.3);
			// The icon pops from 1.2 times its size back to normal as feedback.
			iTween.ScaleFrom(iconSword, hashData);
			
			callback("upgrade sword");
			
		}
		else {
			showAlert("Not enought coins", defaultAlertCallback);
		}
	}
	
	
	
	public void onClickUpgradeShield() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		// As with the sword, the cap is checked first, then the price set by the last
		// updateStatNow.
		if (Utils.jdPlayer["sheild_lv"].AsInt >= 100) {
			showAlert("Level max!", defaultAlertCallback);
			return;
		}

		if (shieldPrice <= Utils.money) {
			sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_BUY);
			
			Utils.money -= shieldPrice;
			if (Utils.money < 0) {
				Utils.money = 0;
			}
			// The shield key is spelled sheild_lv throughout the save data, and this must match.
			Utils.jdPlayer["sheild_lv"].AsInt = Utils.jdPlayer["sheild_lv"].AsInt+1;
			Utils.jdPlayer["money"].AsInt = Utils.money;
			
			File.WriteAllText(Utils.localPath+"data.dat", encode(encode(Utils.jdPlayer.ToString())));
			//save value
			string strData = ""+
				"{"+
				"\"hero_id"+Utils.heroID+"\":"+Utils.heroID+"," +
				"\"sword_lv\":"+Utils.jdPlayer["sword_lv"].AsInt+"," +
				"\"sheild_lv\":"+Utils.jdPlayer["sheild_lv"].AsInt+"," +
				"\"atk\":"+Utils.atk+"," +
				"\"def\":"+Utils.def+"" +
				"}";
			// The hero file is rewritten with both levels so the shield level survives a hero
			// switch.
			File.WriteAllText(Utils.localPath+"hero"+Utils.heroID+".dat", encode(encode(strData)));
			
			
			Utils.shield = shieldLevel2Stat(Utils.jdPlayer["sheild_lv"].AsInt);
			updateStatNow();
			
			Hashtable hashData = new Hashtable();
			hashData.Add("x", 1.2);
			hashData.Add("y", 1.2);
			hashData.Add("time", 0.3);
			iTween.ScaleFrom(iconShield, hashData);
			
			callback("upgrade shield");
			
		}
		else {
			showAlert("Not enought coins", defaultAlertCallback);
		}
		
	}

	public void onClickBuyHero() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		buyHeroPanel.SetActive(true);
	}


	public void onClickBuyPet() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		buyPetPanel.SetActive(true);
	}
	
	public void onClickClose() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_POP);
		gameObject.SetActive(false);
	}


	public void onUpdateHero(bool isReadyBuy, int hero_id, int price, int atk, int def) {
		Debug.Log("Call Buy "+hero_id+"  "+isReadyBuy);
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		// An owned hero, marked by isReadyBuy, is switched to free; otherwise the money must cover
		// the price.
		if (Utils.money >= price || isReadyBuy) {
			string strData;
			if (isReadyBuy) {
				//update from file
				strData = File.ReadAllText(Utils.localPath+"hero"+hero_id+".dat");
				JSONNode jdHero = JSON.Parse(decode(decode(strData)));
				//update hero data -> Utils
				Utils.heroID = hero_id;
				Utils.sword = swordLevel2Stat(jdHero["sword_lv"].AsInt);
				Utils.shield = shieldLevel2Stat(jdHero["sheild_lv"].AsInt);
				//update hero data -> local
				Utils.jdPlayer["hero_id"].AsInt = hero_id;
				Utils.jdPlayer["sword_lv"].AsInt = jdHero["sword_lv"].AsInt;
				Utils.jdPlayer["sheild_lv"].AsInt = jdHero["sheild_lv"].AsInt;
				Utils.atk = jdHero["atk"].AsInt;
				Utils.def = jdHero["def"].AsInt;
				
				Debug.Log(""+jdHero["sword_lv"].AsInt+" "+jdHero["sheild_lv"].AsInt);

			}
			else {
				// A newly bought hero starts with sword and shield at level 1 and the given atk
				// and def.
				strData = "{"+
						  "\"hero_id"+hero_id+"\":"+hero_id+"," +
						  "\"sword_lv\":1," +
					      "\"sheild_lv\":1," +
					      "\"atk\":"+atk+"," +
					      "\"def\":"+def+"" +
						  "}";
				File.WriteAllText(Utils.localPath+"hero"+hero_id+".dat", encode(encode(strData)));
				
				Utils.heroID = hero_id;
				Utils.sword = swordLevel2Stat(1);
				Utils.shield = shieldLevel2Stat(1);
				Utils.jdPlayer["hero_id"].AsInt = hero_id;
				Utils.jdPlayer["sword_lv"].AsInt = 1;
				Utils.jdPlayer["sheild_lv"].AsInt = 1;
				Utils.atk = atk;
				Utils.def = def;
				
				// The price is taken only on a new purchase and clamped at zero.
				Utils.money -= price;
				if (Utils.money < 0) {
					Utils.money = 0;
				}
				
			}
			
			
			
			
			
			updateStatNow();
			
			CancelInvoke("animateHero");
			// This also refreshes the stat texts and restarts the single animation timer.
			updateHeroSprite();
			mapManager.GetComponent<MapManager>().updateHeroSprite();
			
		}
		else {
			showAlert("Not enought money!", defaultAlertCallback);
		}
		
	}



	public void onUpdatePet(bool isReadyBuy, int pet_id, int cooldown, int atk, int price) {
		Debug.Log("Call Buy "+pet_id+" "+isReadyBuy);
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		// As with heroes, an owned pet is switched to free and a new one must be affordable.
		if (Utils.money >= price || isReadyBuy) {
			string strData;
			if (isReadyBuy) {
				// The saved pet file gives the cooldown and attack copied into the player data.
				strData = File.ReadAllText(Utils.localPath+"pet"+pet_id+".dat");
				JSONNode jdPet = JSON.Parse(decode(decode(strData)));
				//update pet data -> local
				Utils.jdPlayer["pet_id"].AsInt = pet_id;
				Utils.jdPlayer["pet_cooldown"].AsInt = jdPet["cooldown"].AsInt;
				Utils.jdPlayer["pet_atk"].AsInt = jdPet["atk"].AsInt;
			}
			else {
				// A new pet's file stores its cooldown and attack for later switches.
				strData = "{"+
					"\"pet_id"+pet_id+"\":"+pet_id+"," +
					"\"cooldown\":"+cooldown+"," +
					"\"atk\":"+atk+"" +
					"}";
				File.WriteAllText(Utils.localPath+"pet"+pet_id+".dat", encode(encode(strData)));
				
				
				Utils.jdPlayer["pet_id"].AsInt = pet_id;
				Utils.jdPlayer["pet_cooldown"].AsInt = cooldown;
				Utils.jdPlayer["pet_atk"].AsInt = atk;
				
				Utils.money -= price;
				if (Utils.money < 0) {
					Utils.money = 0;
				}
				
			}
			
			
			updateStatNow();
			
			CancelInvoke("animateHero");
			updatePetSprite();
			mapManager.GetComponent<MapManager>().updatePetSprite();
			
		}
		else {
			showAlert("Not enought money!", defaultAlertCallback);
		}
		
	}






	/// <summary>
	/// Passed to showAlert for alerts that need no follow-up.
	/// </summary>
	private void defaultAlertCallback() {
		
	}
}

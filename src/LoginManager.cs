/*
 * Sets up the title screen and loads or creates the saved player state that later scenes read from
 * the shared Utils fields. Awake loads the bundled config and the save folder path; Start must
 * follow, because it reads both. Start restores data.dat, the current hero's file and the timer
 * files, or writes fresh ones for a new player. It then fills the Utils fields, colours and map
 * data, and starts the ads. Update drifts the clouds, hideSplash and pingpongHeader animate the
 * title, and the play button scales a circle before loading the map scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.UI;
using Common;


public class LoginManager : BaseClass {
	
	
	public GameObject splash;
	public GameObject[] clound;
	public GameObject circle;
	public GameObject header;
	public GameObject btStart;
	public Image hero;
	public Image map;


	public GameObject how2Page;

	public AdsManager ads;

	void Awake() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
				
		
		TextAsset tsConfig = Resources.Load<TextAsset>("config");
		Utils.jdConfig = JSON.Parse(tsConfig.text);
		
		Utils.localPath = Application.persistentDataPath+ "/";
		Debug.Log(Utils.localPath);
		// isFirstIn is cleared in Start, so the splash is switched on only on the first visit;
		// hideSplash still runs on every visit.
		if (Utils.isFirstIn) {
			splash.SetActive(true);
		}
	}



	// Use this for initialization
	void Start () {
		

		sound = GameObject.Find("SoundManagerObject");
		sound.GetComponent<SoundManager>().playSoundLoop("title");
		
		Utils.isFirstIn = false;

		// A narrow portrait screen such as 720x1280 gives 0.5625, under 0.7, so the ratio becomes
		// 1.0; a 768x1024 screen gives 0.75 and keeps 0.75.
		Utils.ratio = (float)Screen.width/Screen.height;
		if (Utils.ratio < 0.7f) {
			Utils.ratio = 1.0f;
		}
		else {
			Utils.ratio = 0.75f;
		}

		// After two seconds the splash is hidden and the header and start button slide in.
		Invoke("hideSplash", 2.0f);

		string strData = string.Empty;
		JSONNode jsonHero;



		if (File.Exists(Utils.localPath+"data.dat")) {
			strData = File.ReadAllText(Utils.localPath+"data.dat");
			// Every save file is passed through encode twice when written, so it is passed through
			// decode twice here.
			Utils.jdPlayer = JSON.Parse(decode(decode(strData)));
			
			// The hero file is chosen by the hero_id in data.dat, so that hero's file must already
			// exist.
			strData = File.ReadAllText(Utils.localPath+"hero"+Utils.jdPlayer["hero_id"].AsInt+".dat");
			jsonHero = JSON.Parse(decode(decode(strData)));
			
			hero.sprite = Resources.Load<Sprite>("heros/hero"+addZero(Utils.jdPlayer["hero_id"].AsInt)+"_1");


			if (File.Exists(Utils.localPath+"epoch.dat")) {
				strData = File.ReadAllText(Utils.localPath+"epoch.dat");
				strData = decode(decode(strData));
				Utils.epoch = int.Parse(strData);
			}
			else {
				// If epoch.dat is missing, the current time is stored as the new epoch.
				strData = ""+getEpochTime();
				File.WriteAllText(Utils.localPath+"epoch.dat", encode(encode(strData)));
				Utils.epoch = int.Parse(strData);
			}


			if (File.Exists(Utils.localPath+"epochMap.dat")) {
				strData = File.ReadAllText(Utils.localPath+"epochMap.dat");
				strData = decode(decode(strData));
				Utils.epochMap = int.Parse(strData);
			}
			else {
				File.WriteAllText(Utils.localPath+"epochMap.dat", encode(encode("0")));
				Utils.epochMap = 0;
			}

		}
		else {
			
			// New player: sword and shield start at level 1, as hero1.dat below stores them.
			strData = ""+
				"{"+
				"\"lv\":1,"+			//hero level
				"\"money\":"+Utils.jdConfig["game_config"]["game_start_money"].AsInt+","+//money
				"\"map\":1,"+			//current map
				"\"node\":1,"+			//current node
				"\"hero_id\":1,"+		//hero_id
				"\"sword_lv\":1,"+	//sword level
				"\"sheild_lv\":1,"+	//shield level
				"\"pet_id\":0,"+		//pet_id
				"\"pet_atk\":0,"+		//pet_atk
				"\"pet_cooldown\":0"+	//pet_cooldown
				"}";

			File.WriteAllText(Utils.localPath+"data.dat", encode(encode(strData)));

			// The new player's data is parsed from the plain JSON text, not read back from the
			// file just written.
			Utils.jdPlayer = JSON.Parse(strData);


			strData = ""+
				"{"+
				"\"hero_id1\":1," +
				"\"sword_lv\":1," +
				"\"sheild_lv\":1," +
				"\"atk\":"+Utils.jdConfig["game_config"]["heros_config"][0]["atk"].AsInt+"," +
				"\"def\":"+Utils.jdConfig["game_config"]["heros_config"][0]["def"].AsInt+"" +
				"}";
			File.WriteAllText(Utils.localPath+"hero1.dat", encode(encode(strData)));
			jsonHero = JSON.Parse(strData);


			// A second starting hero only gets its file here; data.dat still points at hero 1, so
			// jsonHero stays hero 1's stats.
			if (Utils.jdConfig["game_config"]["game_start_hero"].AsInt == 2) {
				strData = ""+
					"{"+
					"\"hero_id2\":2," +
					"\"sword_lv\":1," +
					"\"sheild_lv\":1," +
					"\"atk\":"+Utils.jdConfig["game_config"]["heros_config"][1]["atk"].AsInt+"," +
					"\"def\":"+Utils.jdConfig["game_config"]["heros_config"][1]["def"].AsInt+"" +
					"}";
				File.WriteAllText(Utils.localPath+"hero2.dat", encode(encode(strData)));
			
			}
			
			
			
			
			strData = ""+getEpochTime();
			File.WriteAllText(Utils.localPath+"epoch.dat", encode(encode(strData)));
			Utils.epoch = int.Parse(strData);

			File.WriteAllText(Utils.localPath+"epochMap.dat", encode(encode("0")));
			Utils.epochMap = 0;
		}





		Utils.heroID = Utils.jdPlayer["hero_id"].AsInt;
		Utils.mapID = Utils.jdPlayer["map"].AsInt;
		Utils.playMapID = Utils.mapID;
		Utils.nodeID = Utils.jdPlayer["node"].AsInt;
		// Both the current and the next node start at the saved node.
		Utils.nextNodeID = Utils.jdPlayer["node"].AsInt;
		Utils.money = Utils.jdPlayer["money"].AsInt;
		// Sword and shield levels are turned into stat values, not stored as levels.
		Utils.sword = swordLevel2Stat(Utils.jdPlayer["sword_lv"].AsInt);
		Utils.shield = shieldLevel2Stat(Utils.jdPlayer["sheild_lv"].AsInt);

		Utils.atk = jsonHero["atk"].AsInt;
		Utils.def = jsonHero["def"].AsInt;

		Debug.Log(Utils.jdPlayer);
		Debug.Log(jsonHero);


		Utils.isImageGame = false;
		if (Utils.jdConfig["game_config"]["game_type_image"].AsBool){
			Utils.isImageGame = true;
		}
		
		Utils.colorDict = new Dictionary<int, Color>();
		// Each colour is keyed by its list index and scaled from 0-255 to 0-1; for example r 255
		// becomes 1.0 and r 51 becomes 0.2.
		for (int i=0;i<Utils.jdConfig["game_config"]["game_color_list"].Count;i++) {
			Utils.colorDict.Add(i, new Color(
				Utils.jdConfig["game_config"]["game_color_list"][i]["r"].AsFloat/255.0f,
				Utils.jdConfig["game_config"]["game_color_list"][i]["g"].AsFloat/255.0f,
				Utils.jdConfig["game_config"]["game_color_list"][i]["b"].AsFloat/255.0f
				));
		}


		map.sprite = Resources.Load<Sprite>("maps/map"+Utils.mapID);

		Utils.mapMax = Utils.jdConfig["game_config"]["maps_config"].Count;




		// playMapID was just set equal to mapID, so the sprite and the map JSON come from the same
		// map number.
		TextAsset tsConfigmap = Resources.Load<TextAsset>("maps/map"+Utils.playMapID);


		Utils.jdMap = JSON.Parse(tsConfigmap.text);
		print(tsConfigmap.text);




		if (Utils.jdMap["isClound"].AsBool) {
			// Exactly three cloud objects are used, so the clound array needs at least three
			// entries.
			for (int i=0;i<3;i++) {
				clound[i].SetActive(true);
			}
		}
		else {
			for (int i=0;i<3;i++) {
				clound[i].SetActive(false);
			}		
		}


		Utils.ads = ads;
		Utils.ads.callInitAds(new AdsManager.onAdsCallback(adsCallback));
		Utils.ads.callInitBanner(new AdsManager.onAdsCallback(adsCallback));
		Utils.ads.onShow30SecondsAds();
	}
	

	void Update() {
		if (Utils.jdMap["isClound"].AsBool) {
			for (int i=0;i<3;i++) {
				// Clouds move 2 units left every frame, so their speed follows the frame rate.
				clound[i].transform.localPosition = new Vector3(clound[i].transform.localPosition.x-2.0f, clound[i].transform.localPosition.y, clound[i].transform.localPosition.z);
				
				if (clound[i].transform.localPosition.x < -600.0f) {
					// Past x -600 a cloud jumps to x 600 at a random whole y from -600 up to 599.
					clound[i].transform.localPosition = new Vector3(600.0f, UnityEngine.Random.Range(-600, 600), clound[i].transform.localPosition.z);
				}
			}	
		}	
	}
	

	void hideSplash() {
		splash.SetActive(false);
		Hashtable hashData = new Hashtable();
		// MoveFrom starts the header 600 units above its place and slides it down; when it lands,
		// pingpongHeader starts.
		hashData.Add("y",header.transform.localPosition.y+600.0f);
		hashData.Add("time",0.5);
		hashData.Add("islocal",true);
		hashData.Add("oncompletetarget", gameObject);
		hashData.Add("oncomplete", "pingpongHeader");
		iTween.MoveFrom(header, hashData);
		// The same table is cleared and reused for the start button.
		hashData.Clear();
		
		hashData.Add("y",btStart.transform.localPosition.y-600.0f);
		hashData.Add("time",0.5);
		// The button waits 0.5 seconds, so it rises from below as the header finishes.
		hashData.Add("delay",0.5);
		hashData.Add("islocal",true);
		iTween.MoveFrom(btStart, hashData);
	}

	void pingpongHeader() {
		Hashtable hashData = new Hashtable();
		// The header bobs 10 units up and back over two seconds, looping without end.
		hashData.Add("y", header.transform.localPosition.y+10.0f);
		hashData.Add("time", 2);
		hashData.Add("islocal",true);
		hashData.Add("easeType",iTween.EaseType.linear);
		hashData.Add("loopType",iTween.LoopType.pingPong);
		iTween.MoveTo(header, hashData);
	}

	public void onClickPlayGame() {
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);

		circle.SetActive(true);
		Hashtable hashData = new Hashtable();
		// The circle grows to 20 times its size over half a second, and the map scene loads only
		// when this finishes.
		hashData.Add("x", 20);
		hashData.Add("y", 20);
		hashData.Add("time", 0.5f);
		hashData.Add("easeType",iTween.EaseType.easeInCirc);
		hashData.Add("oncompletetarget", gameObject);
		hashData.Add("oncomplete", "moveMapScene");
		iTween.ScaleTo(circle, hashData);
	}


	void moveMapScene() {
		Application.LoadLevel("02_MapScene");
	}


	void adsCallback(string result) {

	}


	public void onClickHow2() {
		how2Page.SetActive(true);
	}
	
	
	public void onClickCloseHow2() {
		how2Page.SetActive(false);
	}
}

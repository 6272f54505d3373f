/*
 * Runs the world-map screen. Start compares saved progress with the node just reached to either
 * walk the hero to a newly cleared node, move on to the next map, or just show the map for a
 * replay or unchanged node. loadMap loads the background and node layout of Utils.playMapID from
 * Resources, places markers on cleared nodes, configures Draggable and clouds, sets the map arrows
 * and opens an iris circle. Progress changes are written to data.dat after encoding twice, and
 * buttons switch maps, open the hero panel, start a level or grant 500 coins after a rewarded ad.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using SimpleJSON;
using System;

public class MapManager : BaseClass 
{
	public GameObject prefabMapComplete;
	public Image bg, hero, pet;
	public GameObject circle, bubble;
	public GameObject[] clound;
	public Text txtMoney;
	public GameObject map, btL,btR, managePanel, replayAlert;
	public Sprite[] heroSP;
	int cntHeroSP, numHeroSP;

	public Sprite[] petSP;
	int cntPetSP, numPetSP;

	float scale;
	Sprite bgSP;
	GameObject[] nodeList;

	public GameObject btAdsFree;
	Vector3 adsFreePos;
	bool isShowIterstitial;

	void Start()
	{
		isShowIterstitial = false;

		adsFreePos = btAdsFree.transform.position; 
		// The ad-free button starts 3 units right of its place; destroyCircle slides it back to
		// adsFreePos once enough time has passed since the last ad.
		btAdsFree.transform.position = new Vector3(btAdsFree.transform.position.x+3f, btAdsFree.transform.position.y, btAdsFree.transform.position.z);
		sound.GetComponent<SoundManager>().playSoundLoop("title");
		cntHeroSP = 0;
		cntPetSP = 0;

		circle.SetActive(true);

		txtMoney.text = ""+Utils.money;

		scale = Screen.width/800f*Utils.ratio;

		// Differing nodeID and nextNodeID mean a node was newly cleared; a nonzero nodeReplay
		// means a finished node was replayed, which skips the progress update.
		if(Utils.nodeID != Utils.nextNodeID && Utils.nodeReplay==0)
		{
			//Unlock Map
			if(Utils.nextNodeID > Utils.jdMap["totalNode"].AsInt)
			{
				//ไม่มีแมพใหม่
				if(Utils.mapID == Utils.mapMax)
				{
					//สิ้นสุดเกม
					showAlert("Please wait for update", defaultAlertCallback);
					loadMap();
					updateHeroSprite();
				}
				else
				{
					//ไปแมพใหม่
					Utils.mapID++;
					// Moving to a new map starts it at node 1 and saves map and node at once.
					Utils.playMapID = Utils.mapID;
					Utils.nodeID = 1;
					Utils.nextNodeID = 1;

					Utils.jdPlayer["map"].AsInt = Utils.mapID;
					Utils.jdPlayer["node"].AsInt = Utils.nodeID;
					File.WriteAllText(Utils.localPath+"data.dat", encode(encode(Utils.jdPlayer.ToString())));

					Invoke("showBubble", 1.5f);
					loadMap();
					updateHeroSprite();
				}
			}
			else
			{
				//ยังเล่นอยู่บนแมพเดิม
				loadMap();
				updateHeroSprite();
				// Every fifth node reached queues an interstitial, shown when the iris circle
				// finishes closing.
				if(Utils.nextNodeID % 5 == 0)
				{
					isShowIterstitial = true;
				}

				Invoke("showHeroMove", 1f);		
			}
		}
		else
		{
			//Play node that completed
			Utils.nodeReplay = 0;
			Invoke("showBubble", 1.5f);
			loadMap();
			updateHeroSprite();

		}
	}

	void loadMap()
	{
		// playMapID is 1-based, hence the -1 into maps_config; the same configured id names both
		// the background sprite and the layout file.
		bgSP = Resources.Load<Sprite>("maps/map"+Utils.jdConfig["game_config"]["maps_config"][Utils.playMapID-1]["id"].AsInt);
		bg.sprite = bgSP;

		//Clear Node
		if(nodeList!=null)
		{
			int i;
			int l = nodeList.Length;
			for(i=0; i<l; i++)
			{
				Destroy (nodeList[i]);
			}
		}

		TextAsset mapFile = Resources.Load<TextAsset>("maps/map"+Utils.jdConfig["game_config"]["maps_config"][Utils.playMapID-1]["id"].AsInt);
		Utils.jdMap = JSON.Parse(mapFile.text);

		GameObject o;

		// On the current map only nodes before nextNodeID get a marker (nextNodeID 4 gives markers
		// 0..2); an earlier map marks all totalNode nodes.
		if(Utils.playMapID == Utils.mapID)
		{
			nodeList = new GameObject[Utils.nextNodeID-1];
			
			for(int i=0; i<Utils.nextNodeID-1; i++)
			{
				o= Instantiate(prefabMapComplete);
				o.transform.SetParent(map.transform, false);
				// Markers sit just above the background child, 15 units above their node, and
				// their "id"+index names are parsed by onClickNodeFight.
				o.transform.SetSiblingIndex(1);
				o.transform.localPosition = new Vector3(Utils.jdMap["nodes"][i]["x"].AsInt, Utils.jdMap["nodes"][i]["y"].AsInt+15);
				o.transform.name = "id"+i;
				o.SetActive(true);
				
				nodeList[i] = o;
			}
		}
		else if(Utils.playMapID < Utils.mapID)
		{
			nodeList = new GameObject[Utils.jdMap["totalNode"].AsInt];
			
			for(int i=0; i<Utils.jdMap["totalNode"].AsInt; i++)
			{
				o= Instantiate(prefabMapComplete);
				o.transform.SetParent(map.transform, false);
				o.transform.SetSiblingIndex(1);
				o.transform.localPosition = new Vector3(Utils.jdMap["nodes"][i]["x"].AsInt, Utils.jdMap["nodes"][i]["y"].AsInt+15);
				o.transform.name = "id"+i;
				o.SetActive(true);
				
				nodeList[i] = o;
			}
		}

		// Boundary is set before dragging is enabled, as Draggable requires.
		map.GetComponent<Draggable>().setBoundary(Utils.jdMap["mapW"].AsInt, Utils.jdMap["mapH"].AsInt);
		map.GetComponent<Draggable>().isReadyForDrag(true);

		if(Utils.jdMap["isClound"].AsBool)
		{
			// Exactly three cloud objects are used here and in Update.
			for(int i=0; i<3 ; i++)
			{
				clound[i].SetActive(true);
			}
		}
		else
		{
			for(int i=0; i<3 ; i++)
			{
				clound[i].SetActive(false);
			}
		}

		showHeroPosition();
		checkMapArrow();
		Invoke("scaleCircle", 1f);
	}

	void showHeroPosition()
	{
		if(Utils.playMapID == Utils.mapID)
		{
			hero.gameObject.SetActive(true);
			// nodeID is 1-based; z -100 keeps the hero in front.
			hero.transform.localPosition = new Vector3(Utils.jdMap["nodes"][Utils.nodeID-1]["x"].AsInt, Utils.jdMap["nodes"][Utils.nodeID-1]["y"].AsInt, -100);
		}
		else
		{
			hero.gameObject.SetActive(false);
		}
	}

	public void updateHeroSprite()
	{
		// heroWalk animates both hero and pet, so each sprite update restarts the one shared 0.5 s
		// timer.
		CancelInvoke("heroWalk");

		numHeroSP = Utils.jdConfig["game_config"]["heros_config"][Utils.heroID-1]["frame"].AsInt;

		cntHeroSP = 0;

		heroSP = new Sprite[numHeroSP];
		for(int i=0; i<numHeroSP; i++)
		{
			// Frame files are loaded by hero_id from the player data, numbered from 1.
			heroSP[i] = Resources.Load<Sprite>("heros/hero"+addZero(Utils.jdPlayer["hero_id"].AsInt)+"_"+(i+1));
		}
		hero.sprite = heroSP[0];

		txtMoney.text = Utils.money.ToString("n0");

		InvokeRepeating("heroWalk", 0.5f, 0.5f);
	}

	public void updatePetSprite()
	{
		CancelInvoke("heroWalk");
		
		// With no pet (pet_id 0) no frames are loaded and numPetSP keeps its value.
		if(Utils.jdPlayer["pet_id"].AsInt>0)
		{
			numPetSP = Utils.jdConfig["game_config"]["pets_config"][Utils.jdPlayer["pet_id"].AsInt-1]["frame"].AsInt;
			
			cntPetSP = 0;
			
			petSP = new Sprite[numPetSP];

			for(int i=0; i<numPetSP; i++)
			{
				petSP[i] = Resources.Load<Sprite>("pets/pet"+addZero(Utils.jdPlayer["pet_id"].AsInt)+"_"+(i+1));
			}
		}
		pet.sprite = petSP[0];

		txtMoney.text = Utils.money.ToString("n0");
		
		InvokeRepeating("heroWalk", 0.5f, 0.5f);
	}

	void showHeroMove()
	{
		// The reached node is committed and saved before the walk tween starts; the tween runs 1 s
		// linearly after a 0.5 s delay and then calls showBubble.
		Utils.nodeID = Utils.nextNodeID;
		Utils.jdPlayer["node"].AsInt = Utils.nodeID;
		File.WriteAllText(Utils.localPath+"data.dat", encode(encode(Utils.jdPlayer.ToString())));

		Hashtable hash = new Hashtable();
		hash.Add("x", Utils.jdMap["nodes"][Utils.nodeID-1]["x"].AsInt);
		hash.Add("y", Utils.jdMap["nodes"][Utils.nodeID-1]["y"].AsInt);
		hash.Add("islocal", true);
		hash.Add("time",1);
		hash.Add("easeType",iTween.EaseType.linear);
		hash.Add("delay",0.5);
		hash.Add("oncompletetarget",gameObject);
		hash.Add("oncomplete","showBubble");
		iTween.MoveTo(hero.gameObject, hash);
	}

	void Update()
	{
		//Cloud
		if(Utils.jdMap["isClound"].AsBool)
		{
			for(int i=0; i<3; i++)
			{
				// Clouds drift left 2 units per frame and wrap from -600 to x 600 at a random
				// height.
				clound[i].transform.localPosition = new Vector3(clound[i].transform.localPosition.x-2, clound[i].transform.localPosition.y, clound[i].transform.localPosition.z);

				if(clound[i].transform.localPosition.x < -600)
				{
					clound[i].transform.localPosition = new Vector3(600, UnityEngine.Random.Range(-600, 600), clound[i].transform.localPosition.z);
				}
			}
		}
	}
	void scaleCircle()
	{
		Hashtable hash = new Hashtable();
		hash.Add("x", 0);
		hash.Add("y", 0);
		hash.Add("time",0.5f);
		hash.Add("oncompletetarget", gameObject);
		hash.Add("oncomplete","destroyCircle");
		iTween.ScaleTo(circle, hash);
	}

	void scaleCircleUp(bool isDestroyAfterComplete=true, bool isReloadMap=false)
	{
		circle.SetActive(true);

		circle.transform.localScale = new Vector3(0,0,1);

		Hashtable hash = new Hashtable();
		// Grows the circle from 0 to 20 to cover the screen; when not destroying on completion it
		// calls loadMap, which opens the circle again through scaleCircle.
		hash.Add("x", 20);
		hash.Add("y", 20);
		hash.Add("time",0.5f);
		if(isDestroyAfterComplete)
		{
			hash.Add("oncompletetarget", gameObject);
			hash.Add("oncomplete","destroyCircle");
		}
		else
		{
			hash.Add("oncompletetarget", gameObject);
			hash.Add("oncomplete","loadMap");
		}

		iTween.ScaleTo(circle, hash);
	}

	void destroyCircle()
	{
		circle.SetActive(false);

		// Shows the ad-free button again once at least 600 has passed since epochMap, the time
		// stored by onClickAds.
		if(getEpochTime() - Utils.epochMap >= 600)
		{
			Hashtable hash = new Hashtable();
			hash.Add("x", adsFreePos.x);
			hash.Add("time",0.5f);
			iTween.MoveTo(btAdsFree.gameObject, hash);
		}

		//Show Interaitial
		if(isShowIterstitial)
		{
			// Once per cleared fifth stage, not again on each map switch.
			isShowIterstitial = false;
			Utils.ads.onClickShowInterstitial();
		}
	}

	void heroWalk()
	{
		// Frames cycle 0,1,2,3,0 for four frames.
		cntHeroSP++;
		if(cntHeroSP >= numHeroSP)
		{
			cntHeroSP = 0;
		}

		hero.sprite = heroSP[cntHeroSP];

		// The pet walks too once updatePetSprite has loaded its frames.
		if(numPetSP > 0)
		{
			cntPetSP++;
			if(cntPetSP >= numPetSP)
			{
				cntPetSP = 0;
			}
			pet.sprite = petSP[cntPetSP];
		}
	}

	void showBubble()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_POP);

		bubble.SetActive(true);

		Hashtable hash = new Hashtable();
		hash.Add("x", 0);
		hash.Add("y", 0);
		hash.Add("time",0.3);
		hash.Add("easeType",iTween.EaseType.easeOutBack);

		iTween.ScaleFrom(bubble, hash);
	}

	public void showManage()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);

		managePanel.SetActive(true);

		managePanel.GetComponent<ManageHeroManager>().updateStat(updateManageHero);

		Hashtable hash = new Hashtable();
		hash.Add("x", 0.8);
		hash.Add("y", 0.8);
		hash.Add("time",0.3);
		hash.Add("easeType",iTween.EaseType.easeOutBack);

		iTween.ScaleFrom(managePanel, hash);
	}

	public void onClickFight()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);

		Application.LoadLevel("03_GamePlayScene");
	}

	public void onClickNodeFight(RectTransform rt)
	{	
		// A marker named "id7" yields "7" and nodeReplay 8, the 1-based node number.
		Utils.nodeReplay = int.Parse(rt.name.Substring(2))+1;
		Debug.Log("Utils.nodeReplay > "+Utils.nodeReplay+"  "+rt.name);

		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		replayAlert.SetActive(true);
	}

	public void onClickReplayYes()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		Application.LoadLevel("03_GamePlayScene");
	}

	public void onClickReplayNo()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		// Clearing nodeReplay cancels the pending replay.
		Utils.nodeReplay = 0;
		replayAlert.SetActive(false);
	}

	void updateManageHero(string what)
	{
		txtMoney.text = ""+Utils.money;
	}

	public void onClickArrowLeft()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		Utils.playMapID--;

		scaleCircleUp(false, true);
	}

	public void onClickArrowRight()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_CLICK);
		Utils.playMapID++;

		scaleCircleUp(false, true);
	}

	void checkMapArrow()
	{
		// With one map both arrows hide; otherwise the left one hides on map 1 and the right one
		// on the last map.
		if(Utils.mapMax == 1)
		{
			btL.SetActive(false);
			btR.SetActive(false);
		}
		else
		{
			btL.SetActive(true);
			btR.SetActive(true);

			if(Utils.playMapID <= 1)
			{
				btL.SetActive(false);
			}
			if(Utils.playMapID == Utils.mapMax)
			{
				btR.SetActive(false);
			}
		}	

	}

	void defaultAlertCallback()
	{

	}

	public void onClickAds()
	{
		// Music is muted while the ad plays, and the ad time is saved so the button stays hidden
		// for the cool-down.
		sound.GetComponent<SoundManager>().setSoundVolume(0);

		Utils.epochMap = getEpochTime();
		File.WriteAllText(Utils.localPath+"epochMap.dat", encode(encode(""+Utils.epochMap)));
		
		Utils.ads.updateCallback(adsCallback);
		Utils.ads.onClickShowAdsOnce();
	}

	void adsCallback(string result)
	{
		// Volume is restored and the button hidden whatever the ad result; only "success" pays
		// out.
		sound.GetComponent<SoundManager>().setSoundVolume(1);
		
		btAdsFree.SetActive(false);
		
		switch(result)
		{
		case "success":
			gotCoin();
			break;
		case "fail":
			break;
		}
	}
	void gotCoin()
	{
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_COIN_EXPLODE);

		Hashtable hash = new Hashtable();
		// The counter animates from 1 to 500 over 1 s while gotCoinUpdate shows money plus the
		// current value; the 500 is added to Utils.money only in gotCoinComplete.
		hash.Add("from", 1);
		hash.Add("to", 500);
		hash.Add("time",1);
		hash.Add("delay",0.2);
		hash.Add("onupdatetarget", gameObject);
		hash.Add("onupdate","gotCoinUpdate");
		hash.Add("oncompletetarget", gameObject);
		hash.Add("oncomplete","gotCoinComplete");
		
		iTween.ValueTo(gameObject, hash);
	}
	
	void gotCoinUpdate(float val)
	{
		txtMoney.text = ((int)(Utils.money+val)).ToString("n0");
	}
	
	void gotCoinComplete()
	{
		Utils.money += 500;
		
		txtMoney.text = Utils.money.ToString("n0");
		
		updateStat();
	}

	//test show interation
	public void onClickShowInterstitial()
	{
		Utils.ads.updateCallback(callback);
		Utils.ads.onClickShowInterstitial();
	}
	
	void callback(string result)
	{
		
	}


}

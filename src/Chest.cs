/*
 * Plays a chest-opening reward effect: startPlay stores the reward, half a second later the chest
 * sprite switches to its open image and a coin burst is spawned every 0.1 s until a capped count
 * is reached. stopCoin ends the burst early.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SimpleJSON;
using System;

public class Chest : BaseClass {

	public GameObject prefabCoin;

	public Image chest;
	public Sprite chestOpenSP;

	public float cnt, num;
	public int coinGot;
	
	GameObject coin;
	
	public void startPlay(int got)
	{
		coinGot = got;

		Invoke("openChest", 0.5f);
	}
	
	
	void openChest()
	{
		chest.sprite = chestOpenSP;
		
		// The burst size is half the reward, rounded down, clamped to 5..20 coins: 7 gives
		// floor(3.5)=3 and becomes 5, 30 gives 15, 100 gives 50 and becomes 20.
		num = Mathf.Floor(coinGot*0.5f);
		if(num < 5)
		{
			num = 5;
		}
		else if(num > 20)
		{
			num = 20;
		}
		
		InvokeRepeating("addCoin", 0, 0.1f);
		
		sound.GetComponent<SoundManager>().playSFX(SoundManager.SFX_COIN_EXPLODE);
	}
	
	void addCoin()
	{
		coin = Instantiate(prefabCoin);
		coin.SetActive(true);
		coin.transform.SetParent(gameObject.transform, false);
		// Each coin appears at a random spot just above the chest and is pushed upward with a
		// random sideways spread.
		coin.transform.localPosition = new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(100, 120));
		
		coin.GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-200,200), UnityEngine.Random.Range(200, 300)));
	
		cnt++;
		if(cnt >= num)
		{
			CancelInvoke("addCoin");
		}
	}

	public void stopCoin()
	{
		CancelInvoke("addCoin");
	}
	

}

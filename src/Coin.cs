/*
 * Animates each spawned coin: it grows from a fifth of its size over half a second, then destroys
 * itself 1.2 s after Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using SimpleJSON;

public class Coin : MonoBehaviour {

	bool isFlip;
	float scaleX = 1;

	// Use this for initialization
	void Start () 
	{
		Hashtable hash = new Hashtable();
		hash.Add("x", 0.2);
		hash.Add("y", 0.2);
		hash.Add("time",0.5);
		
		iTween.ScaleFrom(gameObject, hash);

		Destroy(gameObject, 1.2f);
	}

}

using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A sparkle from the ObjectPool: tinted, it pops in briefly and then goes back to the pool
/// inactive.
/// </summary>
public class Wink : MonoBehaviour 
{
	public void addData(Color color)
	{
		GetComponent<Image>().color = color;

		Hashtable hash = new Hashtable();
		hash.Add("x", 0);
		hash.Add("y", 0);
		hash.Add("time", 0.3f);
		iTween.ScaleFrom(gameObject, hash);

		Invoke("backToPool", 0.4f);
	}

	void backToPool()
	{
		gameObject.SetActive(false);
	}
}

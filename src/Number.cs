using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A floating number: damage as "-n", coins as "+n". It rises and then removes itself.
/// </summary>
public class Number : MonoBehaviour 
{
	public void addDamage(int damage)
	{
		show("-"+damage);
	}

	public void addCoin(int coin)
	{
		show("+"+coin);
	}

	void show(string text)
	{
		GetComponent<Text>().text = text;

		Hashtable hash = new Hashtable();
		hash.Add("y", transform.localPosition.y+100);
		hash.Add("time", 1);
		hash.Add("islocal", true);
		iTween.MoveTo(gameObject, hash);

		Destroy(gameObject, 1.0f);
	}
}

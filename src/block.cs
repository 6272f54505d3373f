using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// One cell of the battle board: its colour, shown as a tint or as the colour's card sprite.
/// </summary>
public class block : MonoBehaviour 
{
	Color color;
	Color tint;

	public void addData(int id, Color col, Sprite sprite)
	{
		color = col;
		// An image game shows the card untinted; otherwise the cell is tinted with its colour.
		tint = sprite != null ? Color.white : col;
		if(sprite != null)
		{
			GetComponent<Image>().sprite = sprite;
		}
		GetComponent<Image>().color = tint;
	}

	public Color getColor()
	{
		return color;
	}

	// A selected cell shows at half alpha.
	public void setSelect()
	{
		GetComponent<Image>().color = new Color(tint.r, tint.g, tint.b, 0.5f);
	}

	public void clearSelect()
	{
		GetComponent<Image>().color = tint;
	}

	public void setScaleDown()
	{
		Hashtable hash = new Hashtable();
		hash.Add("x", 0);
		hash.Add("y", 0);
		hash.Add("time", 0.2f);
		iTween.ScaleTo(gameObject, hash);
		Destroy(gameObject, 0.2f);
	}
}

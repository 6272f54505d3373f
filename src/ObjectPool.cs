using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A fixed number of inactive copies of a prefab, handed out by getPoolObject.
/// </summary>
public class ObjectPool : MonoBehaviour 
{
	public static ObjectPool instance;

	public GameObject prefabWink;
	public int size = 18;

	List<GameObject> pool = new List<GameObject>();

	void Awake()
	{
		instance = this;
		for(int i=0; i<size; i++)
		{
			GameObject o = Instantiate(prefabWink);
			o.SetActive(false);
			o.transform.SetParent(transform, false);
			pool.Add(o);
		}
	}

	// An inactive copy, or null when all of them are out.
	public GameObject getPoolObject()
	{
		foreach(GameObject o in pool)
		{
			if(!o.activeSelf)
			{
				return o;
			}
		}
		return null;
	}
}

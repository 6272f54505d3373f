using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The battle's monster: animates its frames, attacks through the callback on its cooldown and
/// reports "die" once when its HP runs out.
/// </summary>
public class Monster : MonoBehaviour 
{
	public delegate void monsterCallback(string what);

	public Image hpBar;
	public int monsterHP;

	int maxHP;
	float coolDown;
	monsterCallback callback;
	Sprite[] frames;
	int cntFrame;

	public void addData(int id, int hp, int cooldown, monsterCallback cb)
	{
		CancelInvoke();
		callback = cb;
		monsterHP = hp;
		maxHP = hp;
		coolDown = cooldown;
		hpBar.fillAmount = 1.0f;

		// Frames are monsters/monsterNN_1, _2, ... for as long as one exists.
		List<Sprite> list = new List<Sprite>();
		Sprite sp;
		while((sp = Resources.Load<Sprite>("monsters/monster"+id.ToString("00")+"_"+(list.Count+1))) != null)
		{
			list.Add(sp);
		}
		frames = list.ToArray();
		cntFrame = 0;
		GetComponent<Image>().sprite = frames[0];
		InvokeRepeating("animate", 0.3f, 0.3f);
	}

	void animate()
	{
		cntFrame = (cntFrame+1) % frames.Length;
		GetComponent<Image>().sprite = frames[cntFrame];
	}

	public void startCoolDown()
	{
		InvokeRepeating("coolDownAttack", coolDown, coolDown);
	}

	public void stopCoolDown()
	{
		CancelInvoke("coolDownAttack");
	}

	void coolDownAttack()
	{
		callback("attack");
	}

	public void attack(int damage)
	{
		if(monsterHP <= 0)
		{
			return;
		}
		monsterHP -= damage;
		if(monsterHP < 0)
		{
			monsterHP = 0;
		}
		hpBar.fillAmount = monsterHP*1.0f/maxHP;
		if(monsterHP == 0)
		{
			stopCoolDown();
			callback("die");
		}
	}

	public void stopAnimate()
	{
		CancelInvoke("animate");
	}
}

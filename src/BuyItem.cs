using UnityEngine;
using System.IO;
using SimpleJSON;

/// <summary>
/// One hero or pet in the buy panels. A click buys it, or switches to it when its file shows that
/// it is owned.
/// </summary>
public class BuyItem : MonoBehaviour 
{
	public int id;
	public bool isPet;
	public ManageHeroManager manageHero;

	public void onClickBuy()
	{
		if(isPet)
		{
			JSONNode config = Utils.jdConfig["game_config"]["pets_config"][id-1];
			manageHero.onUpdatePet(File.Exists(Utils.localPath+"pet"+id+".dat"), id, config["cooldown"].AsInt, config["atk"].AsInt, config["price"].AsInt);
		}
		else
		{
			JSONNode config = Utils.jdConfig["game_config"]["heros_config"][id-1];
			manageHero.onUpdateHero(File.Exists(Utils.localPath+"hero"+id+".dat"), id, config["price"].AsInt, config["atk"].AsInt, config["def"].AsInt);
		}
	}
}

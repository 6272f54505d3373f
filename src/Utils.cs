/*
 * Holds game-wide state as static fields, so any script can read or set the current hero, map,
 * node, money, combat stats and parsed JSON data without an instance reference. The class declares
 * no methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class Utils : MonoBehaviour {
    public static bool isFirstIn = true;
    /// <summary>
    /// All ids here start at 1, not 0.
    /// </summary>
    public static int heroID = 1;
    public static int monsterID = 1;
    public static int mapID= 1;
    public static int playMapID = 1;
    public static int nodeID = 1;
    public static int nextNodeID = 1;
    public static float ratio;
    public static int mapMax;
    public static int money;
    public static float sword;
    public static float shield;
    public static int atk;
    public static int def;
    public static JSONNode jdPlayer;
    public static JSONNode jdMap;
    public static JSONNode jdHeros;
    public static JSONNode jdPets;
    public static JSONNode jdConfig;

    public static string localPath;
    public static bool isImageGame = false;

    /// <summary>
    /// Null until a dictionary is assigned, so reading it earlier throws.
    /// </summary>
    public static Dictionary<int, Color> colorDict;

    public static int nodeReplay;

    public static AdsManager ads;

    public static int epoch;
    public static int epochMap;
}

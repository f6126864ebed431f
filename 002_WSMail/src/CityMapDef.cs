/*
 * Serializable description of a city map: its level list with node indices, boss level index, gate
 * and previous-level names, arrival sound, and the star requirement for each gate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class CityMapDef
{
    public int BossLvlIndex = 0;
    public string CityGate = string.Empty;
    public string PreviousLevel = string.Empty;
    public string MonsterArrivalSound = string.Empty;
    public string[] LevelList = new string[] { "DefaultLevel" };
    public int[] NodeList = new int[1];
    public Dictionary<string, int> GateLevelReqs = new Dictionary<string, int>();
}

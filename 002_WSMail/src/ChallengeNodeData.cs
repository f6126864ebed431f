/*
 * Stores candidate map positions and paired level requirements for a challenge node. A seed picks
 * one index, and both TodaysPos and TodaysLevelReq read that same index.
 */
using System;
using UnityEngine;

[Serializable]
public class ChallengeNodeData
{
    public Vector3[] Locations;
    public string[] LevelRequirements;
    public string ZoneName;
    public string CityName;
    private int TodaysIndex { get; set; }

    public Vector3 TodaysPos
    {
        get { return this.Locations[this.TodaysIndex]; }
    }

    public string TodaysLevelReq
    {
        get { return this.LevelRequirements[this.TodaysIndex]; }
    }

    public void SetTodaysIndex(int seed)
    {
        // The modulo keeps a non-negative seed in range: seed 10 with 4 locations gives index 2.
        // LevelRequirements needs at least as many entries as Locations.
        this.TodaysIndex = seed % this.Locations.Length;
    }
}

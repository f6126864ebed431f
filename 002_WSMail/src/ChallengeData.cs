/*
 * Holds one challenge's time window, level ID, leaderboard, location key and three reward strings.
 */
using UnityEngine;
using System;

public class ChallengeData
{
    public DateTime StartDateTime;
    public DateTime EndDateTime;
    public string LevelID;
    public string LeaderboardName;
    public string LevelLocation;
    public string[] Rewards = new string[3];
}

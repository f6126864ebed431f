/*
 * Empty panel class; LeaderboardScreen looks it up by name to get its UIScrollView.
 */
using UnityEngine;

public class LeaderboardList : GUIPanel
{
}

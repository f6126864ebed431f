/*
 * Builds a fixed row of six leaderboard entries once in Awake and fills them from a level's leader
 * list. PopulateForLevel fetches that list through WSApp and calls Populate, which picks the
 * leaders for the slots by where the local player's ID sits in the list. PopulateEntries binds
 * each slot to a leader and a one-based rank, requests the friend's picture with UpdateImage as
 * the callback, and hides slots past the end of the list. The instance is kept in a static field
 * and survives scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopulateLeaderboard : MonoBehaviour
{
    //Constants
    private const int _numEntries = 6;
    /// <summary>
    /// Slot i is placed at x = -460 + 275·i, so the six slots run from -460 to 915, all at y =
    /// -590.
    /// </summary>
    private  const float _xStart = -460f;
    private const float _xDiff = 275f;
    private const float _yPos = -590f;

    //Variables
    private static PopulateLeaderboard _inst;
    public Transform Leaderboard;
    public List<FriendLeaderData> Leaders;
    public LeaderboardEntry _entryPrefab;
    private List<LeaderboardEntry> _entryItems;

    //properties
    public static PopulateLeaderboard Inst
    {
        get
        { 
            return _inst;
        }
    }

    //Awake - Use this for initialization
    void Awake()
    {
        // Each Awake overwrites Inst with the newest instance.
        _inst = this;
        DontDestroyOnLoad(this);

        Leaders = new List<FriendLeaderData>();
        _entryItems = new List<LeaderboardEntry>();

        for (int i = 0; i < _numEntries; i ++)
        {
            LeaderboardEntry tempEntry = Instantiate(_entryPrefab);
            tempEntry.transform.parent = Leaderboard.transform;
            tempEntry.transform.localPosition = new Vector3(_xStart + _xDiff * i, _yPos, 0f);
            tempEntry.transform.localScale = Vector3.one;
            _entryItems.Add(tempEntry);
        }
    }

    //This Method will Clear
    public void Clear()
    {
        if(Leaderboard == null)
        {
            return;
        }

        foreach (LeaderboardEntry entry in _entryItems)
        {
            entry.gameObject.SetActive(true);
        }
    }

    //This Method will Update Image
    public void UpdateImage(string id, Texture2D texture)
    {
        FriendLeaderData data = Leaders.FirstOrDefault(item => item.ID==id);
        if(data != null)
        {
            data.Parent.UpdateImage();
        }
    }

    //This Method will Populate
    public void Populate()
    {
        if(Leaderboard == null)
        {
            return;
        }

        // Six or fewer leaders fit in the row, and PopulateEntries hides the slots that have no
        // leader.
        if (Leaders.Count <= _entryItems.Count)
        {
            PopulateEntries(0, _entryItems.Count, 0);
        }
        else
        {
            // Find the index to make use of.
            int index = 0;
            // The index stays 0 when the player's ID is absent, which leads to the plain top-six
            // layout.
            for (int i = 0; i < Leaders.Count; i++)
            {
                if (Leaders[i].ID == WSApp.Inst.Me.Id)
                {
                    index = i;
                    break;
                }
            }

            // A player already within the first six ranks is covered by the top-six layout.
            if (index < _entryItems.Count)
            {
                PopulateEntries(0, _entryItems.Count, 0);
            }
            else if (index == Leaders.Count - 1)
            {
                // For last place, the top four fill slots 0-3, then the player's predecessor and
                // the player fill slots 4-5; with ten leaders, those two slots show ranks 9 and
                // 10.
                PopulateEntries(0, _entryItems.Count - 2, 0);
                PopulateEntries(_entryItems.Count - 2, _entryItems.Count, index - 1);
            }
            else
            {
                // Otherwise the top three are shown, then the player with one neighbour on each
                // side. Index 7 shows ranks 7, 8 and 9 in slots 3-5.
                PopulateEntries(0, _entryItems.Count - 3, 0);
                PopulateEntries(_entryItems.Count - 3, _entryItems.Count, index - 1);
            }
        }
    }

    //This Method wil Populate Entries start entry idx, end entry idx, leader idx
    private void PopulateEntries(int start_entry_idx, int end_entry_idx, int leader_idx)
    {
        // leader_idx advances with every slot, hidden ones included.
        for (int i = start_entry_idx; i < end_entry_idx; ++i)
        {
            if (leader_idx < Leaders.Count)
            {
                // Ranks are one-based, so leader index 0 is shown as rank 1.
                _entryItems[i].Init(Leaders[leader_idx], leader_idx + 1);

                if(Leaders[leader_idx].ID != null)
                {
                    WSApp.Inst.GetFriendImage(Leaders[leader_idx].ID, UpdateImage, 100, 100);
                }
            }
            else
            {
                _entryItems[i].gameObject.SetActive(false);
            }

            ++leader_idx;
        }
    }

    //This Method will Populate
    public void PopulateForLevel(string levelName)
    {
        // Clear reactivates every slot, so entries hidden after a shorter earlier list can be
        // filled again.
        Clear();
        Leaders.Clear();

        if (Leaderboard == null)
        {
            return;
        }

        PlayerProfile.Inst.AddNewLevel(levelName);
        Leaders = WSApp.Inst.GetLeaderboardData(levelName);

        Populate();
    }
}

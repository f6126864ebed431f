using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Base leader data class
/// contains all of the relevant information for every card
/// </summary>
public class LeaderData
{
    /// <summary>
    /// One shared 100×100 texture, created once for all entries.
    /// </summary>
    public static Texture2D DefaultImage = new Texture2D(100, 100);

    public string Name;
    public int Score;
    public string ID;
    public Texture2D Image;	
	
	/// <summary>
	/// Score indicator object.
	/// </summary>
	public LeaderboardEntry Parent;
	
	public LeaderData() { }
	
	/// <summary>
	/// create a blank card
	/// </summary>
	public LeaderData( string name, int score )
	{
		Name = name;
		Score = score;
		// A blank card has no ID or image.
		ID = null;
		Image = null;
	}
	
	/// <summary>
	/// update the image of the leader using ID if image is null
	/// </summary>
	public virtual void UpdateImage() {  }
}

/// <summary>
/// Friend leader data class
/// contains all of the relevant information for Friends List cards
/// </summary>
public class FriendLeaderData : LeaderData
{
	public WSAppUser Friend;
	
	/// <summary>
	/// since we're dealing with two different types of friend, we have to take that into account
	/// </summary>
	public FriendLeaderData( WSAppUser friend, int score )
	{
		// A null friend builds the local player's own entry, which leaves Friend and ID null.
		if( friend != null )
		{
			Friend = friend;
	        Name = friend.Name;
	        ID = friend.Id;
		}
		else
			Name = PlayerProfile.Inst.PlayerName;
		
        Score = score;
		Image = null;
	}
	
	/// <summary>
	/// Copies the friend's current image reference; the local player's own entry has none to copy.
	/// </summary>
	public override void UpdateImage() { if( Friend != null ) Image = Friend.image; }
}

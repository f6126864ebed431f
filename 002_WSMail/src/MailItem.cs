/// <summary>
/// Mail item kinds: both request kinds are negative, the gift is positive and None is zero.
/// </summary>
[System.Serializable]
public enum MailItem {
	LifeRequest = -1,
	InviteRequest = -2,
	None = 0,
	LifeGift = 1
}

/// <summary>
/// Index into CGame.m_pending and the request type of a pending player request.
/// </summary>
public enum PlayerRequestType
{
	FriendRequest = 0,
	DuelRequest = 1
};

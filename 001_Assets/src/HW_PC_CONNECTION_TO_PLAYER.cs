/// <summary>
/// Enum of a character's link to the player: none (0), party or friend.
/// </summary>
internal enum HW_PC_CONNECTION_TO_PLAYER
{
	HW_PC_CONNECTION_TO_PLAYER_NONE = 0,
	HW_PC_CONNECTION_TO_PLAYER_PARTY,
	HW_PC_CONNECTION_TO_PLAYER_FRIEND
};

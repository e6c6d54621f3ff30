/// <summary>
/// Enum of player actions; NONE is -1 and no action uses 0.
/// </summary>
public enum HW_PLAYER_ACTIONS
{
	HW_PLAYER_ACTIONS_NONE = -1,
	HW_PLAYER_ACTIONS_TALKING = 1,
	HW_PLAYER_ACTIONS_ATTACKING = 2
};

/// <summary>
/// Clan ranks run from 0 (lowest) to 4 (leader); admins and the leader may edit the clan message.
/// </summary>
public enum HW_CLAN_MEMBER_RANK
{
	HW_CLAN_MEMBER_RANK_ADMIN = 3
};

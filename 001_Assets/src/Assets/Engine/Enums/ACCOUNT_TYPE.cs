namespace Assets.Engine.Enums
{
	/// <summary>
	/// Stored as the last login type: 0 normal, 1 guest, 2 Facebook.
	/// </summary>
	public enum ACCOUNT_TYPE
	{
		AT_GUEST = 1
	}
}

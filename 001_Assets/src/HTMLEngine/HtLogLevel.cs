/*
 * Log severities ordered 0 to 3, so comparing values ranks them.
 */
namespace HTMLEngine
{
	public enum HtLogLevel
	{
		Debug = 0,
		Info = 1,
		Warning = 2,
		Error = 3
	}
}

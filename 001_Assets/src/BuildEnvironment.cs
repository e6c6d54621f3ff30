/// <summary>
/// The environment this build was made for.
/// </summary>
internal static class BuildEnvironment
{
	internal static TargetEnvironment GetTargetEnvironment()
	{
		return CUtilities.TARGET_ENVIRONMENT;
	}
}

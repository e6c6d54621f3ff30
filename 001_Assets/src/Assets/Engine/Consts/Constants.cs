namespace Assets.Engine.Consts
{
	/// <summary>
	/// Folders of the shipped data, relative to the resources root.
	/// </summary>
	internal static class Constants
	{
		internal const string STRINGS_ID_DIRECTORY = "strings";
		internal const string TEXT_FILES_DIRECTORY = "text";
		internal const string TEXTURES_DIRECTORY = "Textures";
	}
}

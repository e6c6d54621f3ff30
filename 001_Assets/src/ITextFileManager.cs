/// <summary>
/// Interface that loads a text asset by path and returns it as a string.
/// </summary>
public interface ITextFileManager
{
	string LoadTextAssetImmediately( string path );
}

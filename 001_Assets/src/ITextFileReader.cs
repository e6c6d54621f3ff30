/// <summary>
/// Interface with two loaders, one for text assets and one for resources, each returning a string.
/// </summary>
public interface ITextFileReader
{
	string LoadTextAssetImmediately( string path );
	string LoadResourceImmediate( string path );
}

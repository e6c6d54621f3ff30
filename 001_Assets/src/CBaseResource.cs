/// <summary>
/// A loaded asset shared through the resource manager: known by its file name and kind, and kept
/// while anything still holds a reference to it.
/// </summary>
public class CBaseResource
{
	internal string m_ResourceFilename;
	internal RESOURCE_TYPE m_ResourceType;
	internal CBGLoadingTask m_loadingTask;
	internal int m_referenceCount;

	internal void setFilename(string filename)
	{
		m_ResourceFilename = filename;
	}
}

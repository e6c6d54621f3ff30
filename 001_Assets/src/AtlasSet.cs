/// <summary>
/// A resolution set of the UI atlases: the folder they sit in and the prefix of their file names.
/// </summary>
internal class AtlasSet
{
	internal readonly int m_atlasSetID;
	private readonly string m_folderName;
	private readonly string m_filePrefix;

	internal AtlasSet(int atlasSetID, string folderName, string filePrefix)
	{
		m_atlasSetID = atlasSetID;
		m_folderName = folderName;
		m_filePrefix = filePrefix;
	}

	internal string FolderName
	{
		get { return m_folderName; }
	}

	internal string FilePrefix
	{
		get { return m_filePrefix; }
	}
}

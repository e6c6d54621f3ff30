/// <summary>
/// Record of an animation a rig handed out, so a playing clip can be traced back to its file
/// entry (m_ResourceFilename is the clip's name).
/// </summary>
internal class CAnimationObject : CBaseResource
{
	internal CAnimationFileNameIDStorage m_fileStorage;

	internal CAnimationObject(CAnimationFileNameIDStorage fileStorage)
	{
		m_fileStorage = fileStorage;
		m_ResourceType = RESOURCE_TYPE.ANIM_RESOURCE;
		setFilename(fileStorage.m_fileName);
	}
}

using System.Collections.Generic;

/// <summary>
/// The tables that tie rigs and animations to their files: rig_list (rig id to rig file and key
/// bones), rig_animations_list (rig id to the rig's animation table) and animations_list
/// (animation id to clip file).
/// </summary>
public class CAnimationManager
{
	private const string RIG_LIST = "rig_list";
	private const string RIG_ANIMATIONS_LIST = "rig_animations_list";
	private const string ANIMATIONS_LIST = "animations_list";

	private readonly List<CRigFileIDStorage> m_rigs = new List<CRigFileIDStorage>();
	private readonly List<CFileNameIDStorage> m_rigAnimations = new List<CFileNameIDStorage>();
	private readonly List<CAnimationFileNameIDStorage> m_animations = new List<CAnimationFileNameIDStorage>();

	public CAnimationManager()
	{
		CRigFileIDStorage.ReadRigFileIDsIntoVector(m_rigs, RIG_LIST);
		CFileNameIDStorage.ReadFilenameIDsIntoVector(m_rigAnimations, RIG_ANIMATIONS_LIST);
		CAnimationFileNameIDStorage.ReadFilenameIDsIntoVector(m_animations, ANIMATIONS_LIST);
	}

	public CRigFileIDStorage GetRigInfoForID(int rigID)
	{
		return CRigFileIDStorage.GetStorageForID(m_rigs, rigID);
	}

	internal CFileNameIDStorage GetRigAnimationInfoForID(int rigID)
	{
		return CFileNameIDStorage.GetStorageForID(m_rigAnimations, rigID);
	}

	internal CAnimationFileNameIDStorage GetAnimationInfoForID(int animationID)
	{
		return CAnimationFileNameIDStorage.GetStorageForID(m_animations, animationID);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rig's animations by set (the weapon stance) and animation number, each naming an animation
/// id of the animation manager. Clips come from the controller's animation cache; each clip handed
/// out is recorded with the resource manager.
/// </summary>
internal class CRigAnimationHolder
{
	private readonly CResourceManager m_resourceManager;
	private readonly CAnimationManager m_animationManager;
	private readonly List<Dictionary<int, int>> m_sets = new List<Dictionary<int, int>>();
	private GameObject m_rigObject;

	internal CRigAnimationHolder(CResourceManager resourceManager, CAnimationManager animationManager)
	{
		m_resourceManager = resourceManager;
		m_animationManager = animationManager;
	}

	internal int GetSetCount()
	{
		return m_sets.Count;
	}

	internal void AddAnimation(int setID, int animationID, int animationNumber)
	{
		while (m_sets.Count <= setID)
		{
			m_sets.Add(new Dictionary<int, int>());
		}
		m_sets[setID][animationNumber] = animationID;
	}

	/// <summary>
	/// Replaces an animation the rig already has; there is nothing to replace for an unknown set
	/// or number.
	/// </summary>
	internal void UpdateAnimation(int setID, int animationID, int animationNumber)
	{
		if (setID < 0 || setID >= m_sets.Count || !m_sets[setID].ContainsKey(animationNumber))
		{
			throw new KeyNotFoundException("no animation " + animationNumber + " in set " + setID);
		}
		m_sets[setID][animationNumber] = animationID;
	}

	internal bool AnimationAvailable(int animationNumber, int setID)
	{
		return GetAnimationInfo(animationNumber, setID) != null;
	}

	internal bool AnimationAvailableForSubtype(int animationNumber, int setID)
	{
		return AnimationAvailable(animationNumber, setID);
	}

	internal AnimationClip GetAnimation(int animationNumber, int setID)
	{
		CAnimationFileNameIDStorage info = GetAnimationInfo(animationNumber, setID);
		if (info == null || CController.m_AnimationCache == null)
		{
			return null;
		}
		AnimationClip clip = CController.m_AnimationCache.getAnimationClip(info);
		if (clip != null)
		{
			RecordAnimation(info);
		}
		return clip;
	}

	/// <summary>
	/// The first attack, or any of the set's attacks at random.
	/// </summary>
	internal AnimationClip GetAttackAnimation(int setID, bool first)
	{
		if (first)
		{
			return GetAnimation((int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1, setID);
		}
		List<int> attacks = new List<int>();
		for (int number = (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1; number <= (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK3; number++)
		{
			if (AnimationAvailable(number, setID))
			{
				attacks.Add(number);
			}
		}
		if (attacks.Count == 0)
		{
			return null;
		}
		int pick;
		lock (CommonValues.m_rand)
		{
			pick = CommonValues.m_rand.Next(attacks.Count);
		}
		return GetAnimation(attacks[pick], setID);
	}

	/// <summary>
	/// The prefab holding the rig's bones: the one that carries the rig's first animation.
	/// </summary>
	internal GameObject getRigObject()
	{
		if (m_rigObject != null)
		{
			return m_rigObject;
		}
		for (int setID = 0; setID < m_sets.Count; setID++)
		{
			foreach (int animationID in m_sets[setID].Values)
			{
				CAnimationFileNameIDStorage info = m_animationManager.GetAnimationInfoForID(animationID);
				if (info != null)
				{
					m_rigObject = ResourceLocator.LoadMasterAssetAnimation(info.m_fileName);
					if (m_rigObject != null)
					{
						return m_rigObject;
					}
				}
			}
		}
		return null;
	}

	private CAnimationFileNameIDStorage GetAnimationInfo(int animationNumber, int setID)
	{
		if (setID < 0 || setID >= m_sets.Count)
		{
			return null;
		}
		int animationID;
		if (!m_sets[setID].TryGetValue(animationNumber, out animationID))
		{
			return null;
		}
		return m_animationManager.GetAnimationInfoForID(animationID);
	}

	private void RecordAnimation(CAnimationFileNameIDStorage info)
	{
		List<CAnimationObject> records = m_resourceManager.m_AnimArray;
		for (int i = 0; i < records.Count; i++)
		{
			if (records[i].m_fileStorage.m_fileID == info.m_fileID)
			{
				return;
			}
		}
		records.Add(new CAnimationObject(info));
	}
}

/*
 * Holds one animation clip with its looping flag, animation identifier and set number.
 */
using UnityEngine;

public class CAnim_Info {
	
	
	public AnimationClip m_anim;
	
	public bool anim_looping;
	public BASIC_ANIMATIONS m_animation;
	public int m_animationSet;
	
	public CAnim_Info()
	{
		m_anim = null;			
		anim_looping = true;
	}
	
	public void Reset()
	{
	}
}

/*
 * Plain struct holding a skill's ID, level, maximum level and time remaining.
 */
using UnityEngine;

internal struct TempSkill
{
	internal int m_skillID;
	internal int m_skillLevel;
	internal int m_maxSkillLevel;
	internal float m_timeRemaining;
}

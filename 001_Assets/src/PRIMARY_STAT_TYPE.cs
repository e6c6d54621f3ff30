/*
 * Enum of the four primary stats, from strength at 0 to vitality at 3.
 */
using UnityEngine;

public enum PRIMARY_STAT_TYPE
{
	PRIMARY_STAT_STRENGTH = 0,
	PRIMARY_STAT_DEXTERITY,
	PRIMARY_STAT_FOCUS,
	PRIMARY_STAT_VITALITY
}

/*
 * Enum of races, where NOT_SPECIFIC is an alias of IRRELEVANT and both equal 0.
 */
using UnityEngine;


public enum RACE_TYPE
{
	RACE_TYPE_IRRELEVANT = 0,
	RACE_TYPE_HIGHLANDER,
	RACE_TYPE_FIRBOLG,
	RACE_TYPE_BOGGAN,
	RACE_TYPE_NOT_SPECIFIC = RACE_TYPE_IRRELEVANT,
}

/*
 * Enum of a reaction to damage: none (0), parry or block.
 */
using Assets.Engine.Enums;

public enum HW_DAMAGE_INFORMATION_REACTION
{
	HW_DAMAGE_INFORMATION_REACTION_NONE = 0,
	HW_DAMAGE_INFORMATION_REACTION_PARRY,
	HW_DAMAGE_INFORMATION_REACTION_BLOCK
};

/*
 * Enum of spell effect kinds: growing sphere, implosion, projectile or targeted.
 */
using UnityEngine;

internal enum SpellEffectType
{
	EFFECT_TYPE_GROWING_SPHERE = 0,
	EFFECT_TYPE_IMPLOSION,
	EFFECT_TYPE_PROJECTILE,
	EFFECT_TYPE_TARGETED
}

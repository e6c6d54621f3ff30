/*
 * Four visibility states: hidden, active, and the two transitions between them.
 */
using UnityEngine;

namespace CelticHeroesGUI
{
	public enum TransitionState
	{
		hidden,
		active,
		transitionOn,
		transitionOff
	}
}

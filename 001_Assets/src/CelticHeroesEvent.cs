/*
 * Lists three audio event kinds: play a sound, play music, stop music.
 */
using UnityEngine;

public enum CelticHeroesEvent
{
	PlaySound,
	PlayMusic,
	StopMusic
}

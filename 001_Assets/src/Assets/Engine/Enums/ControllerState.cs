/*
 * Enum of the app controller's states, each with an explicit int value.
 */
using UnityEngine;


namespace Assets.Engine.Enums
{
	public enum ControllerState : int
	{
		None = 0,
		CheckObb = 1,
		DownloadingObb = 2,
		PreInit = 3,
		PostPreInit = 4,
		SetupDecompress = 5,
		Decompressing = 6,
		Init_App = 7,
		/// <summary>
		/// Values jump here and again at Backgrounded, so 8, 16 and 17 name no state.
		/// </summary>
		Developer_Splash = 9,
		Menu = 10,
		Normal_Game = 11,
		Character_Creation = 12,
		Character_Select = 13,
		Settings = 14,
		World_Select = 15,
		Backgrounded = 18,
		TouchScreenToQuit = 19,
		Patching = 20,
		Dressup = 21,
	}
	
} 

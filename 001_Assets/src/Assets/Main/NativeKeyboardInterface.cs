/*
 * Passes keyboard requests straight to Unity's native TouchScreenKeyboard and logs most calls
 * through CUtilities.logDebug. Open creates the keyboard and stores it in mKeyboard. GetText,
 * SetText, IsActive, SetActive, IsDone and WasCancelled all read that field, so Open has to run
 * before them. HideInput and Visible use static TouchScreenKeyboard properties instead, and
 * GetInProgressText reads the IME composition string from Input.
 */
using UnityEngine;

namespace Assets.Main
{
	public class NativeKeyboardInterface : IKeyboard
	{
		protected TouchScreenKeyboard mKeyboard = null;
		
		public NativeKeyboardInterface ()
		{
		
		}
		
		#region implemented abstract members of IKeyboard
		
		public void Open (string startString)
		{
			// Each call opens a new keyboard and replaces the one stored before.
			mKeyboard = TouchScreenKeyboard.Open(startString);
			CUtilities.logDebug("NativeKeyboard Open");
		}

		public void HideInput (bool hide)
		{
			TouchScreenKeyboard.hideInput = hide;
			CUtilities.logDebug("NativeKeyboard hide: " + hide);
		}

		public bool Visible ()
		{
			return TouchScreenKeyboard.visible;
		}

		public string GetText ()
		{
			CUtilities.logDebug("NativeKeyboard GetText: " + mKeyboard.text);
			return mKeyboard.text;
		}

		public void SetText (string value)
		{
			CUtilities.logDebug("NativeKeyboard SetText:" + value);
			mKeyboard.text = value;
		}

		public bool IsActive ()
		{
			CUtilities.logDebug("NativeKeyboard IsActive:" + mKeyboard.active);
			return mKeyboard.active;
		}
		
		public void SetActive (bool active)
		{
			CUtilities.logDebug("NativeKeyboard SetActive: " + active);
			mKeyboard.active = active;
		}

		public bool IsDone ()
		{
			CUtilities.logDebug("NativeKeyboard IsDone: " + mKeyboard.done);
			return mKeyboard.done;
		}

		public bool WasCancelled ()
		{		
			CUtilities.logDebug("NativeKeyboard WasCancelled: " + mKeyboard.wasCanceled);
			return mKeyboard.wasCanceled;
		}

		public string GetInProgressText ()
		{
			return Input.compositionString;
		}
		#endregion	
		
		
		
	}
}

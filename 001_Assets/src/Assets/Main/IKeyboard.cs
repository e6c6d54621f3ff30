/*
 * Text-input contract: open with a start string, get or set text, and query visibility, active
 * state and completion.
 */
using UnityEngine;

namespace Assets.Main
{
	interface IKeyboard
	{
		void Open(string startString);
		void HideInput(bool hide);
		bool Visible();
		
		string GetText();
		string GetInProgressText();
		
		void SetText(string value);
		
		bool IsActive();
		void SetActive(bool active);
		
		bool IsDone();
		bool WasCancelled();
	}
}

// Stand-in for the on-screen keyboard asset's OnScreenKeyboard component: draws a keyboard along
// the bottom of the screen with the engine's immediate-mode GUI, one GUI.Button per key (letters,
// or digits and signs in the numbers layout), and GetKeyPressed hands out the caption of the key
// pressed since the last call. The asset's ShiftState enum is the first commit's
// 001_Assets/src/ShiftState.cs, built into this library beside it (stubs/Stubs.csproj).
using UnityEngine;

public class OnScreenKeyboard : MonoBehaviour
{
	private static readonly string[][] s_letterRows =
	{
		new[] { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p", "Backspace" },
		new[] { "a", "s", "d", "f", "g", "h", "j", "k", "l", "Enter" },
		new[] { "⇧ ", "z", "x", "c", "v", "b", "n", "m", ",", ".", "Caps" },
		new[] { "123", "Space", "Done", "Close" },
	};

	private static readonly string[][] s_numberRows =
	{
		new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "Backspace" },
		new[] { "-", "/", ":", ";", "(", ")", "$", "&", "@", "Enter" },
		new[] { "_", "#", "%", "*", "+", "=", "?", "!", "'", "\"" },
		new[] { "ABC", "Space", "Done", "Close" },
	};

	public GUIStyle keyStyle = new GUIStyle();
	public Vector2 stdKeySize = new Vector2(64f, 64f);
	public Vector2 lgeKeySize = new Vector2(128f, 64f);
	public Vector2 spaceKeySize = new Vector2(512f, 64f);

	private string m_keyPressed = string.Empty;
	private ShiftState m_shiftState = ShiftState.Off;

	// The screen area the keyboard covers: the full width, four rows of keys high, at the bottom.
	public Rect screenRect
	{
		get
		{
			float height = s_letterRows.Length * stdKeySize.y;
			return new Rect(0f, Screen.height - height, Screen.width, height);
		}
	}

	public string GetKeyPressed()
	{
		string key = m_keyPressed;
		m_keyPressed = string.Empty;
		return key;
	}

	public ShiftState GetShiftState()
	{
		return m_shiftState;
	}

	public void SetShiftState(ShiftState state)
	{
		m_shiftState = state;
	}

	private void OnGUI()
	{
		string[][] rows = m_shiftState >= ShiftState.Numbers ? s_numberRows : s_letterRows;
		Rect area = screenRect;
		for (int row = 0; row < rows.Length; row++)
		{
			float rowWidth = 0f;
			foreach (string key in rows[row])
			{
				rowWidth += KeySize(key).x;
			}
			float x = area.x + Mathf.Max(0f, (area.width - rowWidth) / 2f);
			float y = area.y + row * stdKeySize.y;
			foreach (string key in rows[row])
			{
				Vector2 size = KeySize(key);
				string caption = Caption(key);
				if (GUI.Button(new Rect(x, y, size.x, size.y), caption, keyStyle))
				{
					Press(caption);
				}
				x += size.x;
			}
		}
	}

	private void Press(string caption)
	{
		m_keyPressed = caption;
		if (m_shiftState == ShiftState.Shift && caption.Length == 1 && char.IsLetter(caption[0]))
		{
			m_shiftState = ShiftState.Off;
		}
	}

	private string Caption(string key)
	{
		bool upper = m_shiftState == ShiftState.Shift || m_shiftState == ShiftState.CapsLock;
		if (upper && key.Length == 1)
		{
			return key.ToUpperInvariant();
		}
		return key;
	}

	private Vector2 KeySize(string key)
	{
		if (key == "Space")
		{
			return spaceKeySize;
		}
		if (key.Length > 2)
		{
			return lgeKeySize;
		}
		return stdKeySize;
	}
}

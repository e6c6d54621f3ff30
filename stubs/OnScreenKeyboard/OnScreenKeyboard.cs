// Stand-in for the on-screen keyboard asset's OnScreenKeyboard component: draws a keyboard along
// the bottom of the screen with the engine's immediate-mode GUI, one GUI.Button per key (letters,
// or digits and signs in the numbers layout), and GetKeyPressed hands out the caption of the key
// pressed since the last call. The shift state takes the values of the asset's ShiftState enum,
// which the game declares (Off 0, Shift 1, CapsLock 2, Numbers 3, Symbols 4); see GetShiftState.
using System;
using UnityEngine;

public class OnScreenKeyboard : MonoBehaviour
{
	private const int SHIFT_OFF = 0;
	private const int SHIFT_ON = 1;
	private const int SHIFT_CAPS_LOCK = 2;
	private const int SHIFT_NUMBERS = 3;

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
	private int m_shiftState = SHIFT_OFF;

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

	// The game compares this with its ShiftState values: osk.GetShiftState() == ShiftState.CapsLock.
	public KeyboardShiftState GetShiftState()
	{
		return new KeyboardShiftState(m_shiftState);
	}

	public void SetShiftState<TShiftState>(TShiftState state) where TShiftState : struct, Enum
	{
		m_shiftState = Convert.ToInt32(state);
	}

	private void OnGUI()
	{
		string[][] rows = m_shiftState >= SHIFT_NUMBERS ? s_numberRows : s_letterRows;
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
		if (m_shiftState == SHIFT_ON && caption.Length == 1 && char.IsLetter(caption[0]))
		{
			m_shiftState = SHIFT_OFF;
		}
	}

	private string Caption(string key)
	{
		bool upper = m_shiftState == SHIFT_ON || m_shiftState == SHIFT_CAPS_LOCK;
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

// A shift state of the keyboard, compared with the game's ShiftState enum values by number.
public struct KeyboardShiftState
{
	private readonly int m_value;

	internal KeyboardShiftState(int value)
	{
		m_value = value;
	}

	public static bool operator ==(KeyboardShiftState state, Enum other)
	{
		return other != null && state.m_value == Convert.ToInt32(other);
	}

	public static bool operator !=(KeyboardShiftState state, Enum other)
	{
		return !(state == other);
	}

	public override bool Equals(object obj)
	{
		return obj is KeyboardShiftState && ((KeyboardShiftState)obj).m_value == m_value;
	}

	public override int GetHashCode()
	{
		return m_value;
	}
}

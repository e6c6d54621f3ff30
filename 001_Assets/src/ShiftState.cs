/// <summary>
/// Enum of keyboard shift modes: off, shift, caps lock, numbers or symbols.
/// </summary>
public enum ShiftState
{
	Off = 0,
	Shift,
	CapsLock,
	Numbers,
	Symbols
}

/// <summary>
/// Enum of target lock states numbered 1 to 3, so 0 names no state.
/// </summary>
internal enum TargetLockType
{
	TLT_Open = 1, 
	TLT_Locked = 2,
	TLT_Owned  = 3
}

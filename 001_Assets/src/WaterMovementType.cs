/// <summary>
/// Enum of water motion modes: directional (0), island, flowmap or still.
/// </summary>
public enum WaterMovementType
{
	directional = 0,
	island,
	flowmap,
	still
}

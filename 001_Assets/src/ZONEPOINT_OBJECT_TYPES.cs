/// <summary>
/// Enum of zone point object kinds: AACYLINDER (0) or AABB (1).
/// </summary>
internal enum ZONEPOINT_OBJECT_TYPES
{
	ZONEPOINT_OBJECT_AACYLINDER = 0,
	ZONEPOINT_OBJECT_AABB
}

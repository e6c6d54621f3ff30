/// <summary>
/// Item template ids of the resurrection items. Held as int constants because
/// CInventory.GetItemOfInventoryIDType takes the id as an int.
/// </summary>
public static class EInventoryIDType
{
	public const int IDType_IDOL = 7;
	public const int IDType_TOTEM = 8;
}

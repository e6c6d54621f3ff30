/// <summary>
/// Equipment slot numbers as used by CBasicPC.GetIDForSlot; same numbers as CInventory.EQUIP_SLOT.
/// </summary>
public enum SLOT_TYPE
{
	MAIN_HAND = CInventory.EQUIP_SLOT.SLOT_WEAPON,
	OFF_HAND = CInventory.EQUIP_SLOT.SLOT_OFFHAND
};

/// <summary>
/// Indexes into CInventory.m_EquipedItems; same numbers as CInventory.EQUIP_SLOT.
/// </summary>
public enum EQUIPMENT_SLOT
{
	EQUIPMENT_SLOT_MAINHAND = CInventory.EQUIP_SLOT.SLOT_WEAPON,
	EQUIPMENT_SLOT_OFFHAND = CInventory.EQUIP_SLOT.SLOT_OFFHAND
};

/// <summary>
/// Indexes into CInventory.m_EquipedItems; a mob's weapon is held in the right hand, the weapon slot.
/// </summary>
public enum EQUIPPING_POSITIONS
{
	EQUIP_POS_RIGHT_FINGER = CInventory.EQUIP_SLOT.SLOT_WEAPON
};

/// <summary>
/// Enum of item sub-types, numbered implicitly from NONE at 0. The entries run from SWORD, AXE and
/// BLUNT through CLOTH to PLATE, then staffs, bows, two-handed and offhand weapons, then FASHION
/// and JEWELRY, then NOVELTY entries and later additions, ending with NOVELTY_GRIFFINMOUNT. No
/// member after NONE has an explicit value, so inserting a name in the middle shifts every later
/// value by one. Only names added at the end keep the existing values unchanged.
/// </summary>
internal enum ITEM_SUB_TYPE
{
	ITEM_SUB_TYPE_NONE = 0,

	ITEM_SUB_TYPE_SWORD,
	ITEM_SUB_TYPE_AXE,
	ITEM_SUB_TYPE_BLUNT,

	ITEM_SUB_TYPE_CLOTH,
	ITEM_SUB_TYPE_LEATHER,
	ITEM_SUB_TYPE_CHAIN,
	ITEM_SUB_TYPE_PLATE,

	ITEM_SUB_TYPE_STAFF,
	ITEM_SUB_TYPE_DAGGER,
	ITEM_SUB_TYPE_WAND,
	ITEM_SUB_TYPE_BOW,
	ITEM_SUB_TYPE_SHIELD,

	ITEM_SUB_TYPE_SWORD_TWO_HANDED,
	ITEM_SUB_TYPE_AXE_TWO_HANDED,
	ITEM_SUB_TYPE_BLUNT_TWO_HANDED,
	ITEM_SUB_TYPE_ARROW,
	ITEM_SUB_TYPE_OFFHAND_DAGGER,
	ITEM_SUB_TYPE_OFFHAND_SWORD,
	ITEM_SUB_TYPE_SPEAR,

	ITEM_SUB_TYPE_TOTEM,
	ITEM_SUB_TYPE_BROOM,
	ITEM_SUB_TYPE_SLEDGE,
	ITEM_SUB_TYPE_HAND_TO_HAND,

	ITEM_SUB_TYPE_FASHION,
	ITEM_SUB_TYPE_JEWELRY,

	ITEM_SUB_TYPE_MAGIC_CARPET,
	ITEM_SUB_TYPE_BROOM_NOVELTY,
	ITEM_SUB_TYPE_NOVELTY_WAND,
	ITEM_SUB_TYPE_NOVELTY_LUTE,
	ITEM_SUB_TYPE_NOVELTY_DRAGONSTAFF,
	ITEM_SUB_TYPE_NOVELTY_FLUTE,
	ITEM_SUB_TYPE_NOVELTY_6,
	ITEM_SUB_TYPE_NOVELTY_7,
	ITEM_SUB_TYPE_NOVELTY_8,
	ITEM_SUB_TYPE_NOVELTY_9,
	ITEM_SUB_TYPE_NOVELTY_10,
	ITEM_SUB_TYPE_NOVELTY_BATMOUNT,
	ITEM_SUB_TYPE_NOVELTY_ANGEL_WINGS,
	ITEM_SUB_TYPE_NOVELTY_DRUM,
	ITEM_SUB_TYPE_NOVELTY_BAGPIPES,
    ITEM_SUB_TYPE_NOVELTY_EAGLEMOUNT,

	ITEM_SUB_TYPE_TEST,
	
	ITEM_SUB_TYPE_CROW,
	ITEM_SUB_TYPE_SPARROW,
	ITEM_SUB_TYPE_SPARROWHAWK,
	ITEM_SUB_TYPE_SPIRITCAPE,
	ITEM_SUB_TYPE_HORSEMOUNT,
	
	ITEM_SUB_TYPE_BANSHEE_BLADE,
	
	ITEM_SUB_TYPE_BONE_BIRD,
	ITEM_SUB_TYPE_HELL_WINGS,
	
	ITEM_SUB_TYPE_PLAY_DEAD,

	ITEM_SUB_TYPE_BANNER,

	ITEM_SUB_TYPE_NOVELTY_GRIFFINMOUNT
};

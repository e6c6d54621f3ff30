/// <summary>
/// Pairs an item template ID with a quantity, both fixed at construction; the -1 defaults set first
/// are overwritten at once by SetUp.
/// </summary>
public class CItemReward
{
	int m_itemTemplateID;
	int m_quantity;
	
	public CItemReward (int itemTemplateID, int quantity)
	{
		NilAllPointers();
		SetUp (itemTemplateID, quantity);
	}
	
	void NilAllPointers()
	{
		m_itemTemplateID = -1;
		m_quantity = -1;
	}
	
	void SetUp (int itemTemplateID, int quantity)
	{
		m_itemTemplateID = itemTemplateID;
		m_quantity = quantity;
	}
	
	public int GetItemTemplateID ()
	{
		return m_itemTemplateID;
	}
	
	public int GetQuantity ()
	{
		return m_quantity;
	}
}

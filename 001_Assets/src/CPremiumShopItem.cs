/// <summary>
/// Holds one premium-shop stock entry: stock ID, template ID, quantity, price, name, description
/// and category. The constructor resolves the template through the game's master items manager and
/// wraps it in a CItem built from the stock ID and quantity. SetItemTemplate repeats that
/// resolution with a given manager.
/// </summary>
internal class CPremiumShopItem
{
    private int m_stockID;
    private int m_itemTemplateID;
    private CItemTemplate m_itemTemplate;
    private CItem m_item;
    private int m_quantity;
    private int m_price;
    private string m_shopName;
    private string m_shopDescription;
    private int m_category;

    internal CPremiumShopItem(CGame theGame, int stockID, int itemTemplateID, int quantity, int price, string name, string description, int category)
    {
        m_stockID = stockID;
        m_itemTemplateID = itemTemplateID;
        m_itemTemplate = null;
        m_item = null;

        // A null game or a template ID of -1 leaves both the template and the item null. A failed
        // lookup also leaves the item null.
        if (theGame != null && itemTemplateID != -1)
        {
            m_itemTemplate  = theGame.m_controller.m_masterItemsManager.GetItemTemplateForID(itemTemplateID);
            if (m_itemTemplate != null)
            {
                m_item = new CItem(m_itemTemplate, stockID, quantity);
            }
        }

        m_quantity = quantity;
        m_price = price;

        m_category = category;


        // A null name or description stays null, so getters can return null.
        m_shopDescription = null;
        m_shopName = null;
        if (description != null)
        {
            m_shopDescription = description;
        }



        if (name != null)
        {
            m_shopName = name;
        }
    }


    internal CItemTemplate GetItemTemplate()
    {
        return m_itemTemplate;
    }

    /// <summary>
    /// On a failed lookup the template becomes null, but m_item keeps whatever item it held before.
    /// </summary>
    internal void SetItemTemplate(CItemManager manager, int templateID)
    {
        m_itemTemplate = manager.GetItemTemplateForID(templateID);
        if (m_itemTemplate != null)
        {
            m_item = new CItem(m_itemTemplate, m_stockID, m_quantity);
        }
    }

    internal CItem GetItem()
    {
        return m_item;
    }

    internal int GetStockID()
    {
        return m_stockID;
    }

    internal string GetName()
    {
        return m_shopName;
    }

    internal string GetDescription()
    {
        return m_shopDescription;
    }
    
    internal int GetPrice()
    { 
        return m_price;
    }

    internal int GetCategory()
    {
        return m_category;
    }


}

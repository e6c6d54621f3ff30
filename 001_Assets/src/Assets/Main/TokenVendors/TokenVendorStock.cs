/*
 * Holds one token vendor stock entry's ids, which are fixed at construction, plus an item object
 * that is attached later through SetItem.
 */
namespace Assets.Main.TokenVendors
{
  class TokenVendorStock
  {
    public TokenVendorStock(int tokenVendorStockId, int itemTemplateId, int tokenVendorStockCostId)
    {
      this.TokenVendorStockId = tokenVendorStockId;
      this.ItemTemplateId = itemTemplateId;
      this.TokenVendorCostId = tokenVendorStockCostId;
    }

    public int TokenVendorStockId { get; private set; }
    public int ItemTemplateId { get; private set; }
    public int TokenVendorCostId { get; private set; }
    /// <summary>
    /// Stays null after construction until SetItem runs; nothing here checks it against
    /// ItemTemplateId.
    /// </summary>
    public CItem Item { get; private set; }

    public void SetItem(CItem item)
    {
      this.Item = item;
    }
  }
}

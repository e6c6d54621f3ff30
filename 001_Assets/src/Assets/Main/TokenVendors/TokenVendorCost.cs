/*
 * Pairs an item template with the quantity of it required as a cost; the constructor fixes both
 * values.
 */
namespace Assets.Main.TokenVendors
{
    class TokenVendorCost
    {
        public TokenVendorCost(CItemTemplate itemTemplate, int quantity)
        {
            ItemTemplate = itemTemplate;
            Quantity = quantity;
        }

        public CItemTemplate ItemTemplate { get; private set; }

        public int Quantity { get; private set; }
    }
}

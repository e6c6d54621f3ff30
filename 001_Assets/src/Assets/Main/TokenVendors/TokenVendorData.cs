/*
 * Holds the state of the token vendor being shown: its stock, cost lists keyed by an int id, the
 * vendor id and a running inventory of recent purchases. SetUpForTokenVendor switches vendor and
 * empties stock and costs. A purchase is recorded in two steps: AddItemToWatchList snapshots the
 * player's item before the purchase, and AddItemToRecentlyPurchasedInventory compares it
 * afterwards and records only the gain.
 */
using System.Collections.Generic;

namespace Assets.Main.TokenVendors
{
    class TokenVendorData
    {
        private List<TokenVendorStock> m_tokenVendorStock = new List<TokenVendorStock>();
        private List<int> m_tokenVendorCostsItemTemplateIds = new List<int>();
        /// <summary>
        /// Replaced wholesale through the TokenVendorCosts setter as well as cleared by EmptyShop.
        /// </summary>
        private Dictionary<int, List<TokenVendorCost>> m_tokenVendorCosts = new Dictionary<int, List<TokenVendorCost>>();

        /// <summary>
        /// Stays -1 until SetUpForTokenVendor is called.
        /// </summary>
        private int m_tokenVendorID = -1;
        /// <summary>
        /// EmptyShop and SetUpForTokenVendor leave this untouched, so entries remain across vendor
        /// changes.
        /// </summary>
        private readonly CInventory m_recentlyPurchased = new CInventory();
        private bool m_waitingForReply;
        /// <summary>
        /// The item found before a purchase, compared against once and then cleared.
        /// </summary>
        private CItem m_watchChangeInPurchasedItem;

        internal List<TokenVendorStock> TokenVendorStock
        {
            get
            {
                return m_tokenVendorStock;
            }
        }

        internal int TokenVendorId
        {
            get
            {
                return m_tokenVendorID;
            }
        }
        
        /// <summary>
        /// Resets only stock and costs; the vendor id and recent purchases are kept.
        /// </summary>
        internal void EmptyShop()
        {
            m_tokenVendorStock.Clear();
            m_tokenVendorCosts.Clear();
            m_tokenVendorCostsItemTemplateIds.Clear();
        }

        internal void AddItem(TokenVendorStock newItem)
        {
            m_tokenVendorStock.Add(newItem);
        }

        internal void SetUpForTokenVendor(int tokenVendorId) 
        {
            m_tokenVendorID = tokenVendorId;
            EmptyShop();
        }

        internal Dictionary<int, List<TokenVendorCost>> TokenVendorCosts 
        {
            get 
            {
                return m_tokenVendorCosts;
            }
            set 
            {
                m_tokenVendorCosts = value;
            }
        }

        internal List<int> TokenVendorCostItemTemplateIds
        {
            get
            {
                return m_tokenVendorCostsItemTemplateIds;
            }
            set
            {
                m_tokenVendorCostsItemTemplateIds = value;
            }
        }

        internal CInventory GetRecentlyPurchasedInventory()
        {
            return m_recentlyPurchased;
        }

        internal void AddItemToWatchList(CInventory playersInventory, int newlyPurchasedItemServerId)
        {
            m_watchChangeInPurchasedItem = playersInventory.getItemFromServerID(newlyPurchasedItemServerId);
        }

        internal void AddItemToRecentlyPurchasedInventory(CInventory playersInventory, int newlyPurchasedItemServerId)
        {
            CItem newlyPurchasedItem = playersInventory.getItemFromServerID(newlyPurchasedItemServerId);

            // With a snapshot, only the change is recorded: a watched count of 3 that is now 5
            // gives a difference of 2.
            if (m_watchChangeInPurchasedItem != null && newlyPurchasedItem != null)
            {
                int itemNumberDifference = newlyPurchasedItem.getNumber() - m_watchChangeInPurchasedItem.getNumber();

                var recentlyPurchasedItem = new CItem(newlyPurchasedItem);
                recentlyPurchasedItem.setNumber(itemNumberDifference);
                CItem existingRecentlyPurchasedItem = m_recentlyPurchased.getItemFromServerID(newlyPurchasedItemServerId);

                // A stackable item already recorded grows by the difference; otherwise a new copy
                // carrying just the difference is added, even for a repeat non-stackable item.
                if (existingRecentlyPurchasedItem != null && existingRecentlyPurchasedItem.getIsStackable())
                {
                    existingRecentlyPurchasedItem.setNumber(existingRecentlyPurchasedItem.getNumber() + itemNumberDifference);
                }
                else
                {
                    m_recentlyPurchased.addToInventory(recentlyPurchasedItem);
                }
            }
            else
            {
                // Without a snapshot, or if the item is not found now, the item is recorded as
                // found, with its full count.
                m_recentlyPurchased.addToInventory(newlyPurchasedItem);
            }
            // Cleared so each snapshot serves only one purchase.
            m_watchChangeInPurchasedItem = null;
        }
    }
}

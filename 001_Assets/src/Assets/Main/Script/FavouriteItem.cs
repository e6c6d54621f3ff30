/*
 * Keeps the HUD skill-icon slots in step with an item's favourite flag. It first sends the flag to
 * the server. Then it either places the item's server inventory ID in the first empty slot across
 * all slot sets, or clears every slot that holds that ID. The slot layout is pushed with
 * sendHudSlots only when a slot actually changed.
 */
namespace Assets.Main.Script
{
    internal class FavouriteItem
    {
        private readonly CGame m_game;
        internal FavouriteItem(CGame game)
        {
            m_game = game;
        }
        internal void SendFavouriteItem(CItem item, bool isFavourite)
        {
            m_game.m_controller.m_networkManager.SendFavouriteItem(item, isFavourite);
            // The server is told first; the local slots then follow the same flag without waiting
            // for a reply.
            FavouriteItemSkillIconSlot(item.m_ServerInventoryID, isFavourite);
        }

        private void FavouriteItemSkillIconSlot(int serverId, bool isFavourite)
        {
            if (isFavourite)
            {
                AddFavouriteItemToSlots(serverId);
            }
            else
            {
                RemoveFavouriteItemFromSlots(serverId);
            }
        }

        private void AddFavouriteItemToSlots(int serverId)
        {
            var setCount = m_game.GetSlotManager().setCount();

            var availableEmptySlotIndex = -1;
            var availableEmptySlotSet = -1;

            for (var i = 0; i < setCount; i++)
            {
                var set = m_game.GetSlotManager().GetSetFromID(i);

                for (var ii = 0; ii < set.GetNumSlotsInSet(); ii++)
                {
                    // An item already in any slot is left where it is, so favouriting twice never
                    // makes a second icon and sends nothing.
                    if (set.GetSlot(ii).m_serverID == serverId)
                        return;

                    // Only the first empty slot in set-then-index order is kept, but the scan goes
                    // on so later sets are still checked for the ID. For example, with empties at
                    // set 0 index 3 and set 1 index 0, the pick is (0, 3).
                    if(set.GetSlot(ii).m_itemType==ICON_TYPE.NONE&& availableEmptySlotIndex==-1)
                    {
                         availableEmptySlotIndex = ii;
                         availableEmptySlotSet = i;
                    }
                 }
            }

            // When every slot is filled, the item is not placed and no HUD update is sent.
            if (availableEmptySlotIndex != -1 && availableEmptySlotSet != -1)
            {
                var hudItem = new CHudItem(ICON_TYPE.EQUIPMENT, availableEmptySlotIndex, serverId);
                m_game.GetSlotManager().GetSetFromID(availableEmptySlotSet).SetSlot(availableEmptySlotIndex, hudItem);
                m_game.sendHudSlots();
            }
        }

        private void RemoveFavouriteItemFromSlots(int serverId)
        {
            var isSet = false;
            var setCount = m_game.GetSlotManager().setCount();
            for (var i = 0; i < setCount; i++)
            {
                var set = m_game.GetSlotManager().GetSetFromID(i);
                for (var ii = 0; ii < set.GetNumSlotsInSet(); ii++)
                {
                    if (set.GetSlot(ii).m_serverID != serverId)continue;
                    // Every matching slot is cleared, not just the first, and one sendHudSlots
                    // covers them all.
                    SetSlotToEmpty(i,ii);
                    if (!isSet)
                        isSet = true;
                }    
            }
            
            if(isSet)
                m_game.sendHudSlots();
        }

        private void SetSlotToEmpty(int slotSetId, int index)
        {
            // An empty slot is marked by type NONE with server ID -1.
            var hudItem = new CHudItem(ICON_TYPE.NONE, index, -1);
            m_game.GetSlotManager().GetSetFromID(slotSetId).SetSlot(index, hudItem);
        }

    }
}

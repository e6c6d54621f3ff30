/*
 * Reads a quest's reward fields from a network message and shows them in a preview panel.
 * Experience, coins and one item stack each get their own label and icon, and each icon is hidden
 * when its reward is absent. The panel as a whole is shown only when at least one of the three
 * rewards exists. The item part needs the game to be ready, because it looks up the item's
 * template and loads its icon texture.
 */
using UnityEngine;
using Lidgren.Network;
using CelticHeroesGUI;

namespace Assets.Main.GUIHelper
{
   class QuestRewardPreview:MonoBehaviour
   {
      public UITexture itemIcon;
      public UISprite xpIcon;
      public UISprite coinIcon;
      public UILabel itemText;
      public UILabel coinText;
      public UILabel xpText;
      public UISprite backgroundImage;
      public GameObject previewPanel;
      /// <summary>
      /// Reads five fields in a fixed order: experience as a number, experience as display text,
      /// coins, item id and item quantity. The order must match how the message was written, or
      /// every later field is misread.
      /// </summary>
      internal void fillDetailsFromBuffer(NetIncomingMessage buffer,int quest_id)
      {
         int quest_reward_exp = buffer.ReadVariableInt32();
         string quest_reward_exp_display = buffer.ReadString();
         int quest_reward_coins = buffer.ReadVariableInt32();
         int quest_reward_item_id = buffer.ReadVariableInt32();
         int quest_reward_item_quantity = buffer.ReadVariableInt32();

         // An item counts as a reward only with a nonzero id and a positive quantity. For example,
         // id 0 with quantity 3, no experience and no coins leaves the panel hidden.
         if (quest_reward_exp > 0 ||
             ((quest_reward_item_quantity > 0)
             && (quest_reward_item_id != 0))
             || (quest_reward_coins > 0))
         {
            if (previewPanel != null)
            {
               previewPanel.SetActive(true);
            }
         }
         else
         {
            if (previewPanel != null)
            {
               previewPanel.SetActive(false);
            }
         }

         if (quest_reward_coins > 0)
         {
            coinText.text = "" + quest_reward_coins;
            coinIcon.gameObject.SetActive(true);
         }
         else
         {
            coinIcon.gameObject.SetActive(false);
         }

         //Xp
         if (quest_reward_exp > 0)
         {
            // The label shows the display string from the message; the numeric experience only
            // decides whether the icon is visible.
            xpText.text = "" + quest_reward_exp_display;
            xpIcon.gameObject.SetActive(true);
         }
         else
         {
            xpIcon.gameObject.SetActive(false);
         }

         if ((quest_reward_item_quantity > 0)
            && (quest_reward_item_id != 0))
         {
            int item_id = quest_reward_item_id;
            int amount = quest_reward_item_quantity;            

            // While the game is not ready, the item label and icon keep whatever they showed
            // before.
            if (CGame.Ready)
            {
               CItemTemplate item = CController.instance.m_masterItemsManager.GetItemTemplateForID(item_id);
               string imageName = item != null ? item.getIconImage(CController.instance.m_game.GetPlayer().GetGender()) : string.Empty;

               Texture2D icon =
                  Resources.Load<Texture2D>("Icons/" + imageName);

               if (item != null && (item.getName() != null))
               {
                  string item_name = item.getName();
                  // A quantity below 2 shows the bare name. A larger quantity is prefixed and
                  // pluralised by appending "s", so 3 of "Arrow" reads "3 Arrows".
                  if (amount < 2)
                  {
                     itemText.text = "" + item_name;
                     itemIcon.mainTexture = (Texture)icon;
                     itemIcon.gameObject.SetActive(true);
                  }
                  else
                  {
                     itemText.text = "" + amount + " " + item_name + "s";
                     itemIcon.mainTexture = (Texture)icon;
                     itemIcon.gameObject.SetActive(true);
                  }
               }
            }
         }
         else
         {
            itemIcon.gameObject.SetActive(false);
         }
      }//end of method fill details from buffer
   }
}

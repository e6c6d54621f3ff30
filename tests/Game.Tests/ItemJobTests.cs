/*
 * Runs each item feature end to end through a GameRun. A test first seeds the server-side
 * character through EnterWorld's setup callback, then taps, drags and types through the client
 * pages with ItemSteps, and finally checks both the client (CGame state, labels, found objects)
 * and the server-side character's fields. ItemSteps holds the shared gestures and scene lookups.
 * Most checks poll with run.Until up to a limit and, on failure, attach Screen's dump of the scene
 * and the scripts' errors. A page must be opened (OpenInventory, OpenItemShop or TalkToMerchant)
 * before its icons can be tapped.
 */
extern alias server;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Hero = server::GameServer.Character;

namespace Game.Tests
{
    // The item jobs, each from the start through the program as Host runs it: the player
    // enters the world, opens the page and taps; the server stand-in answers from its state.
    public class ItemJobTests
    {
        [Fact]
        public void EquippingAnItemThatBindsAsksFirstThenWearsIt()
        {
            using (var run = new GameRun())
            {
                // The callback runs before the player enters, so item 101 is already in the
                // carried list when the inventory first shows; its icon is found by the name
                // leather_cap.
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 101, 1));
                ItemSteps.OpenInventory(run);

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/leather_cap");
                run.Click("btnEquip");
                // The bind question comes before the item is worn: the check waits for it, and the
                // cap only reaches EquipmentAnchor after btnOk.
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblPopupText", "bound to you"), 5), "no bind question:\n" + ItemSteps.Screen());
                run.Click("btnOk");

                Assert.True(run.Until(() => GameHost.Find("InventoryPage/EquipmentAnchor/leather_cap") != null, 5), "the cap is not worn:\n" + ItemSteps.Screen());
                // The worn cap is looked for in equipped slot 1, the same slot the next test fills
                // with a helm directly.
                Assert.True(hero.m_equipped[1].m_bound);
                // The armour total is polled because it is only updated after the equip reply
                // reaches the client; the message names the data file the value 2 is expected to
                // come from.
                Assert.True(run.Until(() => CGame.ThePlayer.CharacterData.CharacterDetails.GetArmourValue() == 2, 5), "the cap's armour (item_list.txt) did not count");
            }
        }

        [Fact]
        public void AWornItemDraggedToTheBagIsTakenOff()
        {
            using (var run = new GameRun())
            {
                // The helm goes straight into equipped slot 1 with no equip step, so it is already
                // under EquipmentAnchor when the page opens.
                Hero hero = run.EnterWorld(c => c.m_equipped[1] = run.Server.World.NewItem(102, 1));
                ItemSteps.OpenInventory(run);
                Assert.NotNull(GameHost.Find("InventoryPage/EquipmentAnchor/iron_helm"));

                // Dropping the worn icon over the bag side of the page is the whole take-off
                // request; no button is pressed.
                ItemSteps.DragIconToBag(run, "InventoryPage/EquipmentAnchor/iron_helm");

                Assert.True(run.Until(() => GameHost.Find("InventoryPage/DragScrollObj/iron_helm") != null, 5), "the helm is not in the bag:\n" + ItemSteps.Screen());
                // The server clears the slot rather than leaving an empty item in it.
                Assert.Null(hero.m_equipped[1]);
            }
        }

        [Fact]
        public void UsingAPotionDrinksOne()
        {
            using (var run = new GameRun())
            {
                // A stack of three of template 110 is given, so one use should leave 2 on both the
                // client and the server.
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 110, 3));
                ItemSteps.OpenInventory(run);
                // btnOther is clicked before the potion is tapped; TapIcon asserts the icon
                // exists, so potion_red must be listed after this click.
                run.Click("btnOther");

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/potion_red");
                run.Click("btnUse");

                // The client count is polled first; the server count is then read directly and
                // must already match.
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.getInventoryCount(110) == 2, 5), "no potion was drunk:\n" + ItemSteps.Screen());
                Assert.Equal(2, hero.CountCarried(110));
            }
        }

        [Fact]
        public void DestroyingAnImportantItemAsksTwice()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 120, 1));
                ItemSteps.OpenInventory(run);
                run.Click("btnOther");

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/ring_gold");
                run.Click("btnDrop");
                // The first popup is a prefab instance, so its yes button is found by its parent
                // name with the "(Clone)" suffix.
                Assert.True(run.Until(() => ItemSteps.Under("pnlItemDeletePopup(Clone)", "btnYes") != null, 5), "no delete popup:\n" + ItemSteps.Screen());
                ItemSteps.ClickUnder(run, "pnlItemDeletePopup(Clone)", "btnYes");
                // The second question needs both its text and its own popup's yes button, since
                // the first popup's btnYes shares that name.
                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "Destroy an important item?") && ItemSteps.Under("objImportantItemPopup(Clone)", "btnYes") != null, 5), "no second question:\n" + ItemSteps.Screen());
                // Between the two answers the ring is still held, which shows that the first yes
                // alone destroys nothing.
                Assert.Equal(1, hero.CountCarried(120));
                ItemSteps.ConfirmImportant(run);

                Assert.True(run.Until(() => hero.CountCarried(120) == 0, 5), "the ring was not destroyed:\n" + ItemSteps.Screen());
                // The icon is expected to disappear too, checked separately from the server count.
                Assert.True(run.Until(() => GameHost.Find("InventoryPage/DragScrollObj/ring_gold") == null, 5));
            }
        }

        [Fact]
        public void AFavouriteMarkIsKeptByTheServer()
        {
            using (var run = new GameRun())
            {
                // Only one item is given, so the sword is carried index 0 on the server and item 0
                // in the client's list.
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 100, 1));
                ItemSteps.OpenInventory(run);
                // btnWeapons is clicked so that the sword's icon is listed before TapIcon looks
                // for it.
                run.Click("btnWeapons");

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/sword");
                run.Click("chkFavourite");

                // The server flag is polled; the client's flag is read only afterwards and must
                // already agree.
                Assert.True(run.Until(() => hero.m_carried[0].m_favourite, 5), "the server has no favourite mark:\n" + ItemSteps.Screen());
                Assert.True(CGame.Instance.m_playersInvent.m_InventoryItems[0].IsFavourite);
            }
        }

        [Fact]
        public void DraggingOneItemOntoAnotherSwapsThem()
        {
            using (var run = new GameRun())
            {
                // The cap (101) is given before the helm (102), so the cap starts at index 0.
                Hero hero = run.EnterWorld(c => { ItemSteps.Give(run, c, 101, 1); ItemSteps.Give(run, c, 102, 1); });
                ItemSteps.OpenInventory(run);

                ItemSteps.DragIconOnto(run, "InventoryPage/DragScrollObj/leather_cap", "InventoryPage/DragScrollObj/iron_helm");

                // After dropping the cap on the helm, index 0 on the server holds 102, and the
                // client's first item must show the same order.
                Assert.True(run.Until(() => hero.m_carried[0].m_templateID == 102, 5), "the server kept the old order:\n" + ItemSteps.Screen());
                Assert.Equal(102, CGame.Instance.m_playersInvent.m_InventoryItems[0].GetTemplateID());
            }
        }

        [Fact]
        public void TheSortOrderChosenIsKeptInThePlayersSettings()
        {
            using (var run = new GameRun())
            {
                // The helm is given before the cap, so a sort that puts Leather Cap first changed
                // the order.
                run.EnterWorld(c => { ItemSteps.Give(run, c, 102, 1); ItemSteps.Give(run, c, 101, 1); });
                ItemSteps.OpenInventory(run);

                run.Click("btnSort");
                // Two frames let the sort popup appear before its buttons are clicked.
                GameHost.Frames(2);
                run.Click("btnDescending");
                run.Click("btnConfirmed");
                GameHost.Frames(2);

                // The key is built from the last selected world ID, so the stored choice belongs
                // to that world; the value 2 is what choosing btnDescending stores.
                string key = "HERO_" + CController.instance.GetSettings().GetLastSelectedWorldID() + "_SORT_INVENTORY_METHOD";
                Assert.Equal(2, PlayerPrefs.GetInt(key));
                Assert.Equal("Leather Cap", CGame.Instance.m_playersInvent.m_InventoryItems[0].getItemName());
            }
        }

        [Fact]
        public void HidingTheHelmetGoesThroughTheServer()
        {
            using (var run = new GameRun())
            {
                // No setup callback: the character enters with its defaults, and the toggle must
                // start on.
                Hero hero = run.EnterWorld();
                ItemSteps.OpenInventory(run);
                Assert.True(GameHost.Find("chkShowHelmet").GetComponent<UIToggle>().value);

                run.Click("chkShowHelmet");

                // Both the toggle and the client appearance are polled, so the check waits for the
                // server's answer rather than the tap alone.
                Assert.True(run.Until(() => !GameHost.Find("chkShowHelmet").GetComponent<UIToggle>().value && !CGame.ThePlayer.CharacterData.GetAppearance().GetShowHeadGear(), 5), "the helmet still shows:\n" + ItemSteps.Screen());
                Assert.False(hero.m_showHelmet);
                // The fashion flag stays true, so only the helmet flag was changed.
                Assert.True(hero.m_showFashion);
            }
        }

        [Fact]
        public void BuyingFromTheItemShopSpendsPlatinum()
        {
            using (var run = new GameRun())
            {
                // With 60 platinum and 10 left after the purchase, the Party Hat costs 50 (60 − 50
                // = 10).
                Hero hero = run.EnterWorld(c => c.m_platinum = 60);
                ItemSteps.OpenItemShop(run);

                // The click is made on the caption "Party Hat" and must land on that entry's
                // chkItemBack, which selects the item for btnBuy.
                ItemSteps.ClickUnderLabel(run, "Party Hat", "chkItemBack");
                run.Click("btnBuy");

                Assert.True(run.Until(() => ItemSteps.LabelShows("lblPlat", "10"), 5), "the platinum shown did not drop:\n" + ItemSteps.Screen());
                Assert.True(WorldSteps.ChatShows("You bought Party Hat."));
                Assert.Equal(10, hero.m_platinum);
                // The character started with an empty bag, so Single holds only if the hat
                // (template 103) is the one carried item.
                Assert.Equal(103, hero.m_carried.Single().m_templateID);
            }
        }

        [Fact]
        public void OpeningAMysteryChestWithoutAKeyOffersTheItemShop()
        {
            using (var run = new GameRun())
            {
                // Template 150 is a chest with no key in the bag; using it leads to the item shop
                // offer instead of opening.
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 150, 1));
                ItemSteps.OpenInventory(run);
                run.Click("btnOther");
                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/chest");
                run.Click("btnUse");

                Assert.True(run.Until(() => ItemSteps.LabelShows("lblPopupText", "This chest needs a key"), 5), "no item shop offer:\n" + ItemSteps.Screen());
                run.Click("btnOk");

                // The shop must open showing the Chest Key, and the chest stays in the bag
                // afterwards.
                Assert.True(run.Until(() => CGame.Instance.m_UI_ItemShop != null && ItemSteps.LabelShows("lblItemName", "Chest Key"), 5), "the item shop did not open:\n" + ItemSteps.Screen());
                Assert.Equal(1, hero.CountCarried(150));
            }
        }

        [Fact]
        public void BuyingPlatinumWithMoneyFailsAtTheStoreAndGrantsNothing()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => c.m_platinum = 60);
                ItemSteps.OpenItemShop(run);
                // chkPlatinum switches the item shop to its platinum bundles; two frames let them
                // show.
                run.Click("chkPlatinum");
                GameHost.Frames(2);

                run.Click("btnHandful");
                // Right after the click the bundle button is disabled while the store request is
                // pending; its re-enabling is taken as the store's answer.
                Assert.False(GameHost.Find("btnHandful").GetComponent<UIButton>().isEnabled, "the bundle stayed open:\n" + ItemSteps.Screen());

                Assert.True(run.Until(() => GameHost.Find("btnHandful").GetComponent<UIButton>().isEnabled, 5), "the store never answered:\n" + ItemSteps.Screen());
                // Ten more frames give any late grant time to arrive before the platinum is
                // checked on the server, the client and the label.
                GameHost.Frames(10);
                Assert.Equal(60, hero.m_platinum);
                Assert.Equal(60, CGame.Instance.m_playersInvent.getPlatCoins());
                Assert.True(ItemSteps.LabelShows("lblPlat", "60"));
            }
        }

        [Fact]
        public void TradingGivesAnItemAndGoldToTheOtherCharacter()
        {
            using (var run = new GameRun())
            {
                // The character starts with 100 coins and the helm (102); the companion is read
                // inside run.Server, as every later server read here is.
                Hero hero = run.EnterWorld(c => { c.m_coins = 100; ItemSteps.Give(run, c, 102, 1); });
                Hero cadoc = run.Server(() => run.Server.World.Companion);
                // The companion must be known to the client as a nearby player before it can ask
                // to trade.
                Assert.True(run.Until(() => CGame.Instance.GetSocialPC((int)cadoc.m_id) != null, 5), "the companion is not beside the player");

                // The server side makes the companion ask, and run.Answer accepts the question
                // that asking shows.
                run.Server(() => new server::GameServer.TradeHandlers(run.Server.Game).Asks(cadoc, hero));
                run.Answer("Cadoc wants to trade with you. Accept?", true);
                Assert.True(run.Until(() => CGame.Instance.m_UI_Trade != null && GameHost.Find("TradePage/pnlInventory") != null, 5), "the trade did not open:\n" + ItemSteps.Screen());
                // Three frames let the trade page lay out its panels before the drag.
                GameHost.Frames(3);

                ItemSteps.DragIconOnto(run, "TradePage/pnlEquipment/iron_helm", "TradePage/pnlTradeInventory");
                // The drag only counts once the server's trade holds exactly one item.
                Assert.True(run.Until(() => run.Server(() => hero.m_trade != null && hero.m_trade.m_items.Count == 1), 5), "the helm is not offered:\n" + ItemSteps.Screen());
                run.Click("btnAddGold");
                ItemSteps.EnterNumber(run, 25);
                // Offering 25 of 100 coins shows 75 on the client while the trade is open, and the
                // server's trade must hold 25.
                Assert.True(run.Until(() => run.Server(() => hero.m_trade.m_coins == 25) && CGame.Instance.m_playersInvent.getCoins() == 75, 5), "the gold is not offered:\n" + ItemSteps.Screen());

                run.Click("chkReady");
                // Marking ready makes the confirm button appear; it is waited for because it is
                // not there before.
                Assert.True(run.Until(() => GameHost.Find("btnConfirmTrade") != null, 5), "no confirm button:\n" + ItemSteps.Screen());
                run.Click("btnConfirmTrade");

                Assert.True(run.Until(() => WorldSteps.ChatShows("Trade Complete"), 5), "the trade did not complete:\n" + ItemSteps.Screen());
                // After completion 100 − 25 = 75 stays with the player, the companion holds 25,
                // and the helm has moved over.
                Assert.Equal(75, run.Server(() => hero.m_coins));
                Assert.Equal(25, run.Server(() => cadoc.m_coins));
                Assert.Equal(0, run.Server(() => hero.CountCarried(102)));
                Assert.Equal(1, run.Server(() => cadoc.CountCarried(102)));
                Assert.Equal(75, CGame.Instance.m_playersInvent.getCoins());
            }
        }

        [Fact]
        public void TheMerchantsShopSellsAndBuysBack()
        {
            using (var run = new GameRun())
            {
                // From 100 coins, buying leaves 60, so the sword costs 40; selling it back brings
                // 70, so the merchant pays 10.
                Hero hero = run.EnterWorld(c => c.m_coins = 100);
                ItemSteps.TalkToMerchant(run);
                // The merchant's dialogue option is clicked by its shown text.
                run.Click("Show me your wares.");
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblItemName", "Short Sword"), 5), "the shop did not open:\n" + ItemSteps.Screen());

                ItemSteps.ClickUnderLabel(run, "Short Sword", "chkItemBack");
                run.Click("btnBuy");
                // The buy is confirmed through a question that run.Answer accepts with yes.
                run.Answer("Buy Short Sword?", true);
                Assert.True(run.Until(() => run.Server(() => hero.CountCarried(100)) == 1, 5), "the sword was not bought:\n" + ItemSteps.Screen());
                Assert.Equal(60, run.Server(() => hero.m_coins));

                // chkWeapons switches the shop's bag list so that the bought sword's icon can be
                // found.
                run.Click("chkWeapons");
                Assert.True(run.Until(() => GameHost.Find("ShopPage/pnlInventory/sword") != null, 5), "the sword is not in the bag:\n" + ItemSteps.Screen());
                ItemSteps.TapIcon(run, "ShopPage/pnlInventory/sword");
                run.Click("btnSell");
                run.Answer("Sell Short Sword?", true);

                Assert.True(run.Until(() => run.Server(() => hero.CountCarried(100)) == 0, 5), "the sword was not sold:\n" + ItemSteps.Screen());
                Assert.Equal(70, run.Server(() => hero.m_coins));
                // The client's coin count is polled separately, since it can trail the server.
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.getCoins() == 70, 5));
            }
        }

        [Fact]
        public void TheBankTakesAndGivesBackItems()
        {
            using (var run = new GameRun())
            {
                // The cap is carried and the helm is banked; two drags swap them between the bag
                // and the bank.
                Hero hero = run.EnterWorld(c => { ItemSteps.Give(run, c, 101, 1); c.m_bank.Add(run.Server.World.NewItem(102, 1)); });
                ItemSteps.TalkToMerchant(run);
                run.Click("Open my bank.");
                // The bank page is ready only when both panels show their icon, since they fill
                // from the server.
                Assert.True(run.Until(() => ItemSteps.ShowsIcon("BankPage/pnlBankItems", "iron_helm") && ItemSteps.ShowsIcon("BankPage/pnlInventoryItems", "leather_cap"), 5), "the bank did not open:\n" + ItemSteps.Screen());

                ItemSteps.DragIconOnto(run, "BankPage/pnlInventoryItems/leather_cap", "BankPage/pnlBankItems");
                // The cap counts as banked only once it shows in the bank panel and the client's
                // bag count for 101 is 0.
                Assert.True(run.Until(() => ItemSteps.ShowsIcon("BankPage/pnlBankItems", "leather_cap") && CGame.Instance.m_playersInvent.getInventoryCount(101) == 0, 5), "the cap is not in the bank:\n" + ItemSteps.Screen());
                ItemSteps.DragIconOnto(run, "BankPage/pnlBankItems/iron_helm", "BankPage/pnlInventoryItems");
                Assert.True(run.Until(() => ItemSteps.ShowsIcon("BankPage/pnlInventoryItems", "iron_helm"), 5), "the helm is not in the bag:\n" + ItemSteps.Screen());

                // Single on both lists checks that each side ended with exactly the swapped item.
                Assert.Equal(101, run.Server(() => hero.m_bank.Single().m_templateID));
                Assert.Equal(102, run.Server(() => hero.m_carried.Single().m_templateID));
            }
        }

        [Fact]
        public void MailIsReadItsAttachmentsTakenAndAnswered()
        {
            using (var run = new GameRun())
            {
                // The mail is made from the companion with 40 gold and a helm attached; three of
                // template 21948 are also given.
                Hero hero = run.EnterWorld(c =>
                {
                    var mail = run.Server.World.NewMail(run.Server.World.Companion, "Your share", "As promised.");
                    mail.m_gold = 40;
                    mail.m_items.Add(run.Server.World.NewItem(102, 1));
                    c.m_mailbox.Add(mail);
                    ItemSteps.Give(run, c, 21948, 3);
                });
                Hero cadoc = run.Server(() => run.Server.World.Companion);
                ItemSteps.TalkToMerchant(run);
                run.Click("Any post for me?");
                // The inbox is opened through the merchant's dialogue option.
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblSubject", "Your share"), 5), "the inbox does not show the mail:\n" + ItemSteps.Screen());

                // The mail is opened by clicking its subject, which must land on the entry's
                // chkItemBack.
                ItemSteps.ClickUnderLabel(run, "Your share", "chkItemBack");
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblMessage", "As promised.") && ItemSteps.LabelShows("lblGoldAmount", "40"), 5), "the mail did not open:\n" + ItemSteps.Screen());
                run.Click("btnTake");
                // Taking the attachments brings the 40 gold and the helm into the client, starting
                // from no coins.
                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.getCoins() == 40 && CGame.Instance.m_playersInvent.getInventoryCount(102) == 1, 5), "the attachments were not taken:\n" + ItemSteps.Screen());
                // The server must mark the mail read and empty its item list once they are taken.
                Assert.True(run.Server(() => hero.m_mailbox[0].m_read && hero.m_mailbox[0].m_items.Count == 0));

                run.Click("btnReply");
                // The reply page is ready when its body input exists.
                Assert.True(run.Until(() => CGame.Instance.m_UI_MailCompose != null && GameHost.Find("inptBody") != null, 5), "no reply page:\n" + ItemSteps.Screen());
                GameHost.Type("inptBody", "Thank you.");
                run.Click("btnSendMessage");
                // Sending shows a confirm page, and the mail is only sent after its OK.
                Assert.True(run.Until(() => GameHost.Find("UI_MailConfirm/btnOk") != null, 5), "no confirm page:\n" + ItemSteps.Screen());
                run.Click("UI_MailConfirm/btnOk");

                Assert.True(run.Until(() => run.Server(() => cadoc.m_mailbox.Count) == 1, 5), "the reply did not arrive:\n" + ItemSteps.Screen());
                // The reply's subject is the original one prefixed with "Re: ".
                Assert.Equal("Re: Your share", run.Server(() => cadoc.m_mailbox[0].m_subject));
                // Three of template 21948 were given and 2 remain, so sending the reply used one.
                Assert.Equal(2, run.Server(() => hero.CountCarried(21948)));
            }
        }
    }

    // What a player's finger does on the item pages.
    internal static class ItemSteps
    {
        /// <summary>
        /// Builds a new stack from the server world and adds it to the carried list; it is called
        /// inside EnterWorld callbacks so that the item is there before the player enters.
        /// </summary>
        internal static void Give(GameRun run, Hero c, int templateID, int count)
        {
            c.m_carried.Add(run.Server.World.NewItem(templateID, count));
        }

        /// <summary>
        /// Reaches the inventory through the options menu; two frames let the menu show before the
        /// next click.
        /// </summary>
        internal static void OpenInventory(GameRun run)
        {
            run.Click("btnOptions");
            GameHost.Frames(2);
            run.Click("inventoryButton");
            // Both the page object and its scroll area must exist, since the icons are found under
            // DragScrollObj; two more frames let the icons be placed.
            Assert.True(run.Until(() => CGame.Instance.m_UI_Inventory != null && GameHost.Find("InventoryPage/DragScrollObj") != null, 5), "the inventory did not open:\n" + ItemSteps.Screen());
            GameHost.Frames(2);
        }

        // Taps the merchant, presses the action button (talk) and waits for his greeting.
        internal static void TalkToMerchant(GameRun run)
        {
            // Waits until the merchant's object exists in the zone, then gives the scene 30 frames
            // before tapping it.
            Assert.True(run.Until(() => GameHost.Find(Merchant) != null, 5), "the merchant is not in the zone");
            GameHost.Frames(30);
            GameHost.Tap(Merchant);
            // The tap must set the HUD action button to Talk before pressing it starts the
            // conversation.
            Assert.True(run.Until(() => CGame.GameHUD.m_actionButton.currentMode == Assets.Main.HUD.HUDActionButton.Mode.Talk, 5), "no talk action for the merchant");
            run.Click("m_actionButton");
            Assert.True(run.Until(() => LabelShows("m_ConversationText", "Welcome, Hero."), 10), "the merchant does not talk:\n" + Screen());
        }

        /// <summary>
        /// The object name the merchant is found and tapped by in TalkToMerchant.
        /// </summary>
        internal const string Merchant = "mob 106";

        /// <summary>
        /// Opens the item shop through the options menu and selects the chkItemsUpgrades tab; the
        /// Party Hat appearing is taken as the list being filled, and the tests that buy the hat or
        /// the Mystery Chest rely on this tab.
        /// </summary>
        internal static void OpenItemShop(GameRun run)
        {
            run.Click("btnOptions");
            GameHost.Frames(2);
            run.Click("btnItemShop");
            Assert.True(run.Until(() => CGame.Instance.m_UI_ItemShop != null && GameHost.Find("chkItemsUpgrades") != null, 5), "the item shop did not open:\n" + Screen());
            run.Click("chkItemsUpgrades");
            Assert.True(run.Until(() => LabelShows("lblItemName", "Party Hat"), 5), "the item shop shows no items:\n" + Screen());
        }

        // A finger on the icon where it shows (Host's click), pressed and lifted.
        internal static void TapIcon(GameRun run, string iconPath)
        {
            // The icon's existence is asserted first so that a missing icon fails with the screen
            // dump rather than a failed click; the click goes to its ImageObject child.
            Assert.True(GameHost.Find(iconPath) != null, "no icon " + iconPath + ":\n" + ItemSteps.Screen());
            run.Click(iconPath + "/ImageObject");
            GameHost.Frames(2);
        }

        // A finger pressing the icon and lifting it over the bag (the right-hand side of the page).
        internal static void DragIconToBag(GameRun run, string iconPath)
        {
            GameObject icon = GameHost.Find(iconPath);
            Assert.True(icon != null, "no icon " + iconPath + ":\n" + ItemSteps.Screen());
            // The pointer is put at 80% of the width and half the height, then the ImageObject is
            // dragged by 40% of the width; on a 1000 × 600 screen that is (800, 300) and 400
            // pixels. A false return from Drag fails the step.
            EngineHost.SetMousePosition(new Vector3(UnityEngine.Screen.width * 0.8f, UnityEngine.Screen.height * 0.5f, 0));
            Assert.True(UICamera.Drag(GameHost.Find(iconPath + "/ImageObject"), new Vector2(UnityEngine.Screen.width * 0.4f, 0)), "the icon takes no touches");
            GameHost.Frames(2);
        }

        // A finger pressing the icon and lifting it over another icon or a panel's shown area (Host's drag).
        internal static void DragIconOnto(GameRun run, string iconPath, string ontoPath)
        {
            // Sends a text command to the host; a reply starting with "dragged" is success, and
            // any other reply is shown in the failure message.
            string said = GameHost.Execute("drag " + iconPath + "/ImageObject onto " + ontoPath);
            Assert.True(said.StartsWith("dragged"), said + ":\n" + Screen());
            GameHost.Frames(2);
        }

        // The open number box: the number typed into it, then OK.
        internal static void EnterNumber(GameRun run, int number)
        {
            // Waits for an active number box; the first active one found is used.
            Assert.True(run.Until(() => Object.FindObjectsOfType<UI_NumBox>().Any(b => b.gameObject.activeInHierarchy), 5), "no number box:\n" + Screen());
            UI_NumBox box = Object.FindObjectsOfType<UI_NumBox>().First(b => b.gameObject.activeInHierarchy);
            // Both parts are found at any depth below the box.
            Transform input = FindBelow(box.transform, "txtNumItems"), ok = FindBelow(box.transform, "btnOK");
            // The number is typed as decimal text, for example 25 as "25", and then OK is tapped.
            Assert.True(UICamera.Type(input.gameObject, number.ToString(), true), "the number box takes no typing");
            Assert.True(UICamera.Tap(ok.gameObject), "the number box's OK takes no touches");
            GameHost.Frames(2);
        }

        // The important-item popup's yes.
        internal static void ConfirmImportant(GameRun run)
        {
            ClickUnder(run, "objImportantItemPopup(Clone)", "btnYes");
        }

        // The named object directly under an object of the other name.
        internal static GameObject Under(string parentName, string name)
        {
            // Scans the Transforms that FindObjectsOfType returns, so inactive objects are not
            // found. Only the immediate parent's name is compared, so prefab instances must be
            // named with their "(Clone)" suffix. The first match is returned; null when there is
            // none.
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
                if (t.name == name && t.parent != null && t.parent.name == parentName) return t.gameObject;
            return null;
        }

        // A tap on the named object that sits directly under an object of the other name.
        internal static void ClickUnder(GameRun run, string parentName, string name)
        {
            // A missing target fails with the screen dump; a tap the object does not take fails
            // separately.
            GameObject target = Under(parentName, name);
            Assert.True(target != null, "no " + name + " under " + parentName + ":\n" + Screen());
            Assert.True(UICamera.Tap(target), name + " under " + parentName + " takes no touches");
            GameHost.Frames(2);
        }

        // The screen and the scripts' exceptions, for a failing check.
        internal static string Screen()
        {
            // The host's screen text followed by every recorded error, one per line.
            return GameHost.Show() + string.Join("\n", EngineHost.Errors.Select(e => e.ToString()));
        }

        // A tap on the named object of the entry (a shop item, a mail) whose label shows the text (Host's caption click).
        internal static void ClickUnderLabel(GameRun run, string text, string name)
        {
            // run.Click on a caption returns the path it clicked; it must end with "/" plus the
            // name, for example ".../chkItemBack".
            string said = run.Click(text);
            Assert.True(said.EndsWith("/" + name), said + ":\n" + Screen());
            GameHost.Frames(2);
        }

        /// <summary>
        /// Searches depth first in child order and returns the first match at any depth; the
        /// starting transform itself is not checked, and null means no match.
        /// </summary>
        static Transform FindBelow(Transform t, string name)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.name == name) return child;
                Transform found = FindBelow(child, name);
                if (found != null) return found;
            }
            return null;
        }

        // An icon of the name shows under the page's panel.
        internal static bool ShowsIcon(string panelPath, string icon)
        {
            // A missing panel counts as not shown, so polling callers keep waiting; only direct,
            // active children are compared by name.
            GameObject panel = GameHost.Find(panelPath);
            if (panel == null) return false;
            foreach (Transform child in panel.transform)
                if (child.name == icon && child.gameObject.activeInHierarchy) return true;
            return false;
        }

        internal static bool LabelShows(string name, string text)
        {
            // A substring match over active labels, so "10" is also found in "100"; a null name
            // lets any label match.
            foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
                if ((name == null || label.name == name) && label.text != null && label.text.Contains(text)) return true;
            return false;
        }
    }
}

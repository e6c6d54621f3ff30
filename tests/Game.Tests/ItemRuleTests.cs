/*
 * Checks the limits behind the item features: caps on what can be bought, refused trades, a full
 * bank and an unsent mail. Each test sets the server-side character through EnterWorld, drives the
 * client with the shared ItemSteps gestures, and then checks that the server state was left
 * unchanged or only partly changed, along with the refusal text the client shows.
 */
extern alias server;
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;
using Hero = server::GameServer.Character;

namespace Game.Tests
{
    // The checks the item jobs rest on: caps on what can be bought, the trade request
    // throttle, a full bank, the mail's subject, what cannot be afforded or traded.
    public class ItemRuleTests
    {
        [Fact]
        public void AShopBuysNoMoreThanTheCoinsPayFor()
        {
            using (var run = new GameRun())
            {
                // With 23 coins a request for 10 potions yields 4 and leaves 3, so one costs 5: 4
                // × 5 = 20 and 23 − 20 = 3.
                Hero hero = run.EnterWorld(c => c.m_coins = 23);
                ItemSteps.TalkToMerchant(run);
                run.Click("Show me your wares.");
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblItemName", "Healing Potion"), 5), "the shop did not open:\n" + ItemSteps.Screen());

                ItemSteps.ClickUnderLabel(run, "Healing Potion", "chkItemBack");
                run.Click("btnBuy");
                // The number box opens after btnBuy, and 10 is more than the coins pay for.
                ItemSteps.EnterNumber(run, 10);

                Assert.True(run.Until(() => run.Server(() => hero.CountCarried(110)) == 4, 5), "not four potions:\n" + ItemSteps.Screen());
                Assert.Equal(3, run.Server(() => hero.m_coins));
            }
        }

        [Fact]
        public void TheTokenVendorSellsNoMoreThanTheTokensPayFor()
        {
            using (var run = new GameRun())
            {
                // With 7 tokens (template 130) a request for 5 potions yields 3 and leaves 1
                // token, so one costs 2: 3 × 2 = 6 and 7 − 6 = 1.
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 130, 7));
                ItemSteps.TalkToMerchant(run);
                run.Click("What will you give for tokens?");
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblItemName", "Healing Potion"), 5), "the token vendor did not open:\n" + ItemSteps.Screen());

                ItemSteps.ClickUnderLabel(run, "Healing Potion", "chkItemBack");
                run.Click("btnBuy");
                ItemSteps.EnterNumber(run, 5);

                Assert.True(run.Until(() => run.Server(() => hero.CountCarried(110)) == 3, 5), "not three potions:\n" + ItemSteps.Screen());
                Assert.Equal(1, run.Server(() => hero.CountCarried(130)));
                // The null-conditional lets the poll go on while the recent-purchases icon does
                // not exist yet; its stack number must read 3.
                Assert.True(run.Until(() => GameHost.Find("TokenVendorPage/pnlRecentlyPurchasedInventory/potion_red/NumberObject")?.GetComponent<UILabel>().text == "3", 5), "the recent purchases lack the potions:\n" + ItemSteps.Screen());
            }
        }

        [Fact]
        public void AnItemShopItemBeyondThePlatinumHeldCannotBeBought()
        {
            using (var run = new GameRun())
            {
                // With only 60 platinum, selecting the Mystery Chest shows the unaffordable line
                // and no btnBuy at all.
                run.EnterWorld(c => c.m_platinum = 60);
                ItemSteps.OpenItemShop(run);

                ItemSteps.ClickUnderLabel(run, "Mystery Chest", "chkItemBack");

                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "You cannot afford this"), 5), "no unaffordable mark:\n" + ItemSteps.Screen());
                Assert.Null(GameHost.Find("btnBuy"));
            }
        }

        [Fact]
        public void AHotBarPotionIsNotDrunkAgainBeforeItsCooldownEnds()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c =>
                {
                    var potions = run.Server.World.NewItem(110, 3);
                    c.m_carried.Add(potions);
                    // Hot-bar slot 0 holds one entry pairing the consumable icon type with the
                    // stack's server ID, so the button uses that stack.
                    c.m_hudSlots[0] = new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>((int)ICON_TYPE.CONSUMABLE, potions.m_serverID) };
                });
                Assert.True(run.Until(() => GameHost.Find("Hud/m_skillButtons/potion_red/ImageObject") != null, 5), "no potion on the hot bar:\n" + GameHost.Show());
                // The result of this wait is not checked.
                run.Until(() => CController.instance.SystemcurrentTimeSeconds() > 10, 15);     // the first use, too, waits out the 10 s recharge

                run.Click("Hud/m_skillButtons/potion_red/ImageObject");
                Assert.True(run.Until(() => run.Server(() => hero.CountCarried(110)) == 2, 5), "no potion was drunk:\n" + ItemSteps.Screen());
                // The second click comes only ten frames after the first drink, inside the
                // cooldown, so the count must stay 2.
                GameHost.Frames(10);
                run.Click("Hud/m_skillButtons/potion_red/ImageObject");
                GameHost.Frames(10);

                Assert.Equal(2, run.Server(() => hero.CountCarried(110)));
            }
        }

        [Fact]
        public void TradeRequestsWaitFifteenSecondsApart()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld();
                Hero cadoc = run.Server(() => run.Server.World.Companion);

                // The request is sent straight through the network handler, right after entering,
                // with no page involved.
                bool sent = CController.instance.m_networkManager.TradeNetworkHandler.initiateTrade((int)cadoc.m_id, false);

                Assert.False(sent);
                Assert.True(run.Until(() => WorldSteps.ChatShows("Too many trade requests, please wait a moment"), 5), "no throttle line:\n" + ItemSteps.Screen());
                GameHost.Frames(10);
                // Ten frames give a late server reply time to arrive; the server must still have
                // no trade.
                Assert.Null(run.Server(() => hero.m_trade));
            }
        }

        [Fact]
        public void AnItemThatCannotBeTradedStaysInTheBag()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 120, 1));
                Hero cadoc = run.Server(() => run.Server.World.Companion);
                Assert.True(run.Until(() => CGame.Instance.GetSocialPC((int)cadoc.m_id) != null, 5), "the companion is not beside the player");
                run.Server(() => new server::GameServer.TradeHandlers(run.Server.Game).Asks(cadoc, hero));
                run.Answer("Cadoc wants to trade with you. Accept?", true);
                Assert.True(run.Until(() => CGame.Instance.m_UI_Trade != null && GameHost.Find("TradePage/pnlEquipment") != null, 5), "the trade did not open:\n" + ItemSteps.Screen());
                GameHost.Frames(3);
                // chkOther switches the list so that the ring's icon can be found under
                // pnlEquipment.
                run.Click("chkOther");
                GameHost.Frames(2);

                ItemSteps.DragIconOnto(run, "TradePage/pnlEquipment/ring_gold", "TradePage/pnlTradeInventory");

                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "You cannot trade this item"), 5), "no refusal:\n" + ItemSteps.Screen());
                // The trade exists on the server but holds nothing, and the ring stays carried.
                Assert.Empty(run.Server(() => hero.m_trade.m_items));
                Assert.Equal(1, run.Server(() => hero.CountCarried(120)));
            }
        }

        [Fact]
        public void AFullBankTakesNothingMore()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c =>
                {
                    ItemSteps.Give(run, c, 101, 1);
                    // The bank is filled to BANK_SIZE; the page must then show "50/50", so both
                    // must agree.
                    for (int i = 0; i < Hero.BANK_SIZE; i++)
                        c.m_bank.Add(run.Server.World.NewItem(102, 1));
                });
                ItemSteps.TalkToMerchant(run);
                run.Click("Open my bank.");
                Assert.True(run.Until(() => ItemSteps.ShowsIcon("BankPage/pnlInventoryItems", "leather_cap") && ItemSteps.LabelShows("lblSlots", "50/50"), 5), "the bank did not open:\n" + ItemSteps.Screen());

                ItemSteps.DragIconOnto(run, "BankPage/pnlInventoryItems/leather_cap", "BankPage/pnlBankItems");

                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "Your bank is full."), 5), "no bank full alert:\n" + ItemSteps.Screen());
                Assert.Equal(1, run.Server(() => hero.CountCarried(101)));
                // Both the bag and the bank count are unchanged after the refused drag.
                Assert.Equal(Hero.BANK_SIZE, run.Server(() => hero.m_bank.Count));
            }
        }

        [Fact]
        public void MailWithoutASubjectIsNotSent()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 21948, 1));
                ItemSteps.TalkToMerchant(run);
                run.Click("Any post for me?");
                Assert.True(run.Until(() => GameHost.Find("btnWriteMail") != null, 5), "the inbox did not open:\n" + ItemSteps.Screen());
                run.Click("btnWriteMail");
                Assert.True(run.Until(() => CGame.Instance.m_UI_MailCompose != null && GameHost.Find("inptBody") != null, 5), "no compose page:\n" + ItemSteps.Screen());

                // Only the recipient and the body are filled in; the subject is left empty.
                GameHost.Type("inptSendTo", "Cadoc");
                GameHost.Type("inptBody", "Hello.");
                run.Click("btnSendMessage");

                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "Please enter a subject and try again."), 5), "no subject alert:\n" + ItemSteps.Screen());
                GameHost.Frames(10);
                // No confirm page opens, and the one item of template 21948 is not used.
                Assert.Null(GameHost.Find("UI_MailConfirm"));
                Assert.Equal(1, run.Server(() => hero.CountCarried(21948)));
            }
        }
    }
}

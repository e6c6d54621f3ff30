extern alias server;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Hero = server::GameServer.Character;

namespace Game.Tests
{
    // The item jobs (issue 15), each from the start through the program as Host runs it: the player
    // enters the world, opens the page and taps; the server stand-in answers from its state.
    public class ItemJobTests
    {
        [Fact]
        public void EquippingAnItemThatBindsAsksFirstThenWearsIt()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 101, 1));
                ItemSteps.OpenInventory(run);

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/leather_cap");
                run.Click("btnEquip");
                Assert.True(run.Until(() => ItemSteps.LabelShows("lblPopupText", "bound to you"), 5), "no bind question:\n" + ItemSteps.Screen());
                run.Click("btnOk");

                Assert.True(run.Until(() => GameHost.Find("InventoryPage/EquipmentAnchor/leather_cap") != null, 5), "the cap is not worn:\n" + ItemSteps.Screen());
                Assert.True(hero.m_equipped[1].m_bound);
            }
        }

        [Fact]
        public void AWornItemDraggedToTheBagIsTakenOff()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => c.m_equipped[1] = run.Server.World.NewItem(102, 1));
                ItemSteps.OpenInventory(run);
                Assert.NotNull(GameHost.Find("InventoryPage/EquipmentAnchor/iron_helm"));

                ItemSteps.DragIconToBag(run, "InventoryPage/EquipmentAnchor/iron_helm");

                Assert.True(run.Until(() => GameHost.Find("InventoryPage/DragScrollObj/iron_helm") != null, 5), "the helm is not in the bag:\n" + ItemSteps.Screen());
                Assert.Null(hero.m_equipped[1]);
            }
        }

        [Fact]
        public void UsingAPotionDrinksOne()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 110, 3));
                ItemSteps.OpenInventory(run);
                run.Click("btnOther");

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/potion_red");
                run.Click("btnUse");

                Assert.True(run.Until(() => CGame.Instance.m_playersInvent.getInventoryCount(110) == 2, 5), "no potion was drunk:\n" + ItemSteps.Screen());
                Assert.Equal(2, hero.CountCarried(110));
            }
        }

        [Fact(Skip = "breaks with the world pages merged (CItemPopup.ResizePopup); being fixed on the items branch")]
        public void DestroyingAnImportantItemAsksTwice()
        {
            using (var run = new GameRun())
            {
                Hero hero = run.EnterWorld(c => ItemSteps.Give(run, c, 120, 1));
                ItemSteps.OpenInventory(run);
                run.Click("btnOther");

                ItemSteps.TapIcon(run, "InventoryPage/DragScrollObj/ring_gold");
                run.Click("btnDrop");
                Assert.True(run.Until(() => GameHost.Find("btnYes") != null, 5), "no delete popup:\n" + ItemSteps.Screen());
                run.Click("btnYes");
                Assert.True(run.Until(() => ItemSteps.LabelShows(null, "Destroy an important item?"), 5), "no second question:\n" + ItemSteps.Screen());
                Assert.Equal(1, hero.CountCarried(120));
                ItemSteps.ConfirmImportant(run);

                Assert.True(run.Until(() => hero.CountCarried(120) == 0, 5), "the ring was not destroyed:\n" + ItemSteps.Screen());
                Assert.True(run.Until(() => GameHost.Find("InventoryPage/DragScrollObj/ring_gold") == null, 5));
            }
        }
    }

    // What a player's finger does on the item pages.
    internal static class ItemSteps
    {
        internal static void Give(GameRun run, Hero c, int templateID, int count)
        {
            c.m_carried.Add(run.Server.World.NewItem(templateID, count));
        }

        internal static void OpenInventory(GameRun run)
        {
            run.Click("btnOptions");
            GameHost.Frames(2);
            run.Click("inventoryButton");
            Assert.True(run.Until(() => CGame.Instance.m_UI_Inventory != null && GameHost.Find("InventoryPage/DragScrollObj") != null, 5), "the inventory did not open:\n" + ItemSteps.Screen());
            GameHost.Frames(2);
        }

        // A finger on the icon (the game reads icon places as screen pixels from the screen's
        // centre), pressed and lifted.
        internal static void TapIcon(GameRun run, string iconPath)
        {
            GameObject icon = GameHost.Find(iconPath);
            Assert.True(icon != null, "no icon " + iconPath + ":\n" + ItemSteps.Screen());
            Vector3 at = icon.transform.localPosition;
            EngineHost.SetMousePosition(new Vector3(at.x + UnityEngine.Screen.width / 2, at.y + UnityEngine.Screen.height / 2, 0));
            run.Click(iconPath + "/ImageObject");
            GameHost.Frames(2);
        }

        // A finger pressing the icon and lifting it over the bag (the right-hand side of the page).
        internal static void DragIconToBag(GameRun run, string iconPath)
        {
            GameObject icon = GameHost.Find(iconPath);
            Assert.True(icon != null, "no icon " + iconPath + ":\n" + ItemSteps.Screen());
            EngineHost.SetMousePosition(new Vector3(UnityEngine.Screen.width * 0.8f, UnityEngine.Screen.height * 0.5f, 0));
            Assert.True(UICamera.Drag(GameHost.Find(iconPath + "/ImageObject"), new Vector2(UnityEngine.Screen.width * 0.4f, 0)), "the icon takes no touches");
            GameHost.Frames(2);
        }

        // The important-item popup's yes.
        internal static void ConfirmImportant(GameRun run)
        {
            run.Click("objImportantItemPopup(Clone)/btnYes");
            GameHost.Frames(2);
        }

        // The screen and the scripts' exceptions, for a failing check.
        internal static string Screen()
        {
            return GameHost.Show() + string.Join("\n", EngineHost.Errors.Select(e => e.ToString()));
        }

        internal static bool LabelShows(string name, string text)
        {
            foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
                if ((name == null || label.name == name) && label.text != null && label.text.Contains(text)) return true;
            return false;
        }
    }
}

/*
 * Checks the mod's patches to the gold-sending window, the item right-click menu, the OnScreen
 * clamp and the experience-bar screens. Gold recipients grow to one row per other hero and page by
 * the game's five rows, the item menu gets a send option per hero and is pulled back inside an
 * 8-unit screen margin, and XP bars are added only with the setting on.
 */
using System.Linq;
using PlayerLimitMod.Patches;
using UnityEngine;
using Xunit;

namespace PlayerLimitMod.Tests
{
    public class GoldItemXpTests : GameTest
    {
        [Fact]
        public void GiveGoldGrowsTheRowsAndPagesThemByTheGamesRowCount()
        {
            Game.CurrentlySelectedCharacter = Heroes[0];
            GoldSendManager gold = GoldSendManager.Create();
            gold.ShowGoldSendWindow();
            // With hero 1 sending, the other seven are recipients: five per page shows 2 to 6 and
            // makes two pages.
            Assert.Equal(7, gold.GoldSendItems.Length);
            Assert.Equal("2,3,4,5,6", Shown<GoldSendItem>(gold, r => r.Character));
            Assert.Equal("Page 1/2", Texts(gold));
            // The pager's top sits 6 units below the bottom of the recipient grid.
            Assert.Equal(Corners(gold, "RecipientGrid")[0].y - 6f, Corners(gold, "PLM_GoldNav")[1].y, 3);

            Click(gold, "GoldNavNext");
            Assert.Equal("7,8", Shown<GoldSendItem>(gold, r => r.Character));
            Wheel(gold.GoldSendItems[0].transform.parent, 1f);
            Assert.Equal("2,3,4,5,6", Shown<GoldSendItem>(gold, r => r.Character));

            // Shown again with its seven rows, the window still pages by the game's five.
            Game.CurrentlySelectedCharacter = Heroes[7];
            gold.ShowGoldSendWindow();
            Assert.Equal("1,2,3,4,5", Shown<GoldSendItem>(gold, r => r.Character));
            Assert.Equal("Page 1/2", Texts(gold));
        }

        [Fact]
        public void ItemMenuGetsAnOptionPerHeroAndStaysOnScreen()
        {
            Heroes.Add(new Character { Name = "Hero 9" });
            ItemRightClick menu = ItemRightClick.Create();
            ((RectTransform)menu.transform).anchoredPosition = new Vector2(-200f, -400f);
            menu.ShowRightClickTooltip(Heroes[0], new ItemSlot());

            // Six game options plus one per hero, the sender included: fifteen with nine heroes,
            // all shown.
            Assert.Equal(new[] { "EQUIP", "SEND TO", "LOOT", "USE ITEM", "STACK", "DESTROY" }.Concat(Heroes.Select(h => h.Name)),
                menu.Options.Select(o => o.Label));
            Assert.All(menu.Options, o => Assert.True(o.gameObject.activeSelf));
            // Rows start at y = -15 and step down 30, so the fifteenth, index 14, sits at -435.
            Assert.Equal(new Vector2(80f, -15f - 14 * 30f), ((RectTransform)menu.Options[14].transform).anchoredPosition);
            // Placed low, the menu is pushed up until its bottom edge is 8 units above the
            // screen's bottom.
            Assert.Equal(8f, Corners(menu)[0].y, 3);

            ((RectTransform)menu.transform).anchoredPosition = new Vector2(900f, 600f);
            menu.ShowRightClickTooltip(Heroes[0], new ItemSlot());
            // Placed high and right, its top-right corner is pulled in to 8 units inside the 1920
            // by 1080 screen.
            Assert.Equal(Screen.width - 8f, Corners(menu)[2].x, 3);
            Assert.Equal(Screen.height - 8f, Corners(menu)[2].y, 3);
        }

        [Fact]
        public void OnScreenKeepsTheBottomEdgeOfAMenuTallerThanTheScreen()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var menu = (RectTransform)new GameObject("Menu", typeof(RectTransform)).transform;
            menu.SetParent(canvas.transform, false);
            menu.sizeDelta = new Vector2(100f, 1200f);
            menu.localPosition = new Vector3(500f, 0f, 0f);
            // A 1200-tall menu cannot fit the 1080 screen; centred at y = 0 it spans -600 to 600,
            // and the clamp keeps its bottom edge at 8.
            OnScreen.Clamp(menu);
            Assert.Equal(8f, Corners(menu)[0].y, 3);
        }

        [Fact]
        public void XpBarsAreAddedForEveryControlledHero()
        {
            AdventureRewards rewards = AdventureRewards.Create();
            rewards.ExecuteOpenAdventureRewards();
            Assert.Equal("1,2,3,4,5,6,7,8", Shown<CharXpMeter>(rewards, m => m.Character));
            // The first and eighth bars share one parent, so the added bars sit beside the game's.
            Assert.Equal(rewards.GetComponentsInChildren<CharXpMeter>(true)[0].transform.parent,
                rewards.GetComponentsInChildren<CharXpMeter>(true)[7].transform.parent);

            PostBattleManager post = PostBattleManager.Create();
            post.OpenPostBattleMenu();
            Assert.Equal("1,2,3,4,5,6,7,8", Shown<CharXpMeter>(post, m => m.Character));
        }

        [Fact]
        public void XpBarsStayAsTheyAreWhenTurnedOffOrOutsideALayoutGroup()
        {
            Set(PlayerLimitPlugin.ExtraRewardBarsEntry, false);
            AdventureRewards rewards = AdventureRewards.Create();
            rewards.ExecuteOpenAdventureRewards();
            // With the setting off only the game's six bars are filled.
            Assert.Equal("1,2,3,4,5,6", Shown<CharXpMeter>(rewards, m => m.Character));

            Set(PlayerLimitPlugin.ExtraRewardBarsEntry, true);
            rewards = new GameObject("AdventureRewards", typeof(RectTransform)).AddComponent<AdventureRewards>();
            // Built by hand with six bars straight under the rewards object and no layout group,
            // nothing is added even with the setting on.
            for (int i = 0; i < 6; i++) new GameObject("CharXpMeter").AddComponent<CharXpMeter>().transform.SetParent(rewards.transform, false);
            rewards.ExecuteOpenAdventureRewards();
            Assert.Equal("1,2,3,4,5,6", Shown<CharXpMeter>(rewards, m => m.Character));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using PlayerLimitMod.Patches;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PlayerLimitMod.Tests
{
    public class EventAndBattleTests : GameTest
    {
        [Fact]
        public void EventCharacterRowGrowsAndPagesUnderTheRow()
        {
            EventWindow window = EventWindow.Create();
            window.ChooseCharacter(0, Heroes);
            // Eight heroes at six per page: all eight portraits exist, six are shown, and ceil(8 /
            // 6) gives two pages.
            Assert.Equal(8, window.CharacterImageTileHolder.GetComponentsInChildren<EventCharacterPortrait>(true).Length);
            Assert.Equal("1,2,3,4,5,6", Shown<EventCharacterPortrait>(window, t => t.Character));
            Assert.Equal("Page 1/2", Texts(window));
            // Corner 1 is top-left and corner 0 bottom-left, so the pager's top sits 6 units below
            // the portrait row.
            Assert.Equal(Corners(window, "CharacterImageTileHolder")[0].y - 6f, Corners(window, "PLM_EventNav")[1].y, 3);

            Click(window, "EventNavNext");
            Assert.Equal("7,8", Shown<EventCharacterPortrait>(window, t => t.Character));
            Wheel(window.CharacterImageTileHolder.transform, 1f);
            Assert.Equal("1,2,3,4,5,6", Shown<EventCharacterPortrait>(window, t => t.Character));

            Wheel(window.CharacterImageTileHolder.transform, -1f);
            // A wheel step of +1 turned back a page, so -1 turned forward; even so, a new
            // seven-hero party opens on page one, and five heroes fit one page, leaving the pager
            // with no text.
            window.ChooseOptionAsParty(1, Heroes.Take(7).ToList());
            Assert.Equal("1,2,3,4,5,6", Shown<EventCharacterPortrait>(window, t => t.Character));
            window.ChooseOptionAsParty(1, Heroes.Take(5).ToList());
            Assert.Equal("1,2,3,4,5", Shown<EventCharacterPortrait>(window, t => t.Character));
            Assert.Equal("", Texts(window));
        }

        [Fact]
        public void EventResultRowsAreGrownHiddenAndEmptyThenFilledForEveryHero()
        {
            EventWindow window = EventWindow.Create();
            new GameObject("Option").AddComponent<EventOptionSelectionItem>().ShowAllCharacterResultEffectText();
            AllCharactersResultItem[] rows = window.AllCharactersResultItems;
            Assert.Equal(8, rows.Length);
            Assert.Equal("Hero 8: +1 Gold", rows[7].ResultText);
            // The two rows past six already carry their text but stay hidden, with no character,
            // until the event starts.
            Assert.All(rows.Skip(6), r => Assert.False(r.gameObject.activeSelf));
            Assert.All(rows.Skip(6), r => Assert.Null(r.Character));

            window.ExecuteStartEvent();
            Assert.Equal(Heroes, window.AllCharactersResultItems.Select(r => r.Character));
            Assert.All(window.AllCharactersResultItems, r => Assert.True(r.gameObject.activeSelf));
        }

        [Fact]
        public void VoteDotsAreAddedUpToThePlayerIndexInThePlayersColour()
        {
            VotingColorTiles tiles = VotingColorTiles.Create();
            // Votes from indices 0 and 7 make dots up to index 7, eight in all, with only those
            // two active.
            tiles.UpdateTiles(new List<int> { 0, 7 });
            Image[] dots = tiles.GetComponentsInChildren<Image>(true);
            Assert.Equal(8, dots.Length);
            Assert.Equal(new[] { dots[0], dots[7] }, tiles.GetComponentsInChildren<Image>(false));
            // Index 7 takes palette entry 42, that is 7 times 6, the same colour
            // GetPlayerControllerColor gives player 7 and character 0.
            Assert.Equal(GUIManager.instance.ConnectionColors[42], dots[7].color);
            Assert.Equal(new Root { ActiveConnections = { [0] = "", [1] = "", [2] = "", [3] = "", [4] = "", [5] = "", [6] = "" } }
                .GetPlayerControllerColor(7, 0), dots[7].color);
        }

        [Fact]
        public void DiceLimitAndBattleDropsReadThePaddedTables()
        {
            Assert.Equal(13, new EventResultSetting { RollLimit = 10 }.RollLimitWithCharacterCountModifier);
            var battle = new GameObject("BattleManager").AddComponent<BattleManager>();
            battle.CheckBattleDrops();
            // The per-player drop table reaches eight entries, and the drops for eight heroes
            // equal its last one, 3.
            Assert.Equal(3, battle.DropsToSpawn);
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3, 3, 3 }, battle.BattleDropSpawnCountPerPlayer);
        }

        [Fact]
        public void PadWithLastLeavesTablesItCannotOrNeedNotGrow()
        {
            int[] full = { 1, 2, 3 };
            // A table already as long as asked for comes back as the same array; an empty or null
            // table is left as it is.
            Assert.Same(full, Arrays.PadWithLast(full, 3, "t"));
            Assert.Equal(new int[0], Arrays.PadWithLast(new int[0], 8, "t"));
            Assert.Null(Arrays.PadWithLast(null, 8, "t"));
            // Ten heroes, two past the eight slots: 9 becomes 12, the same bonus of 3 that eight
            // heroes gave when 10 became 13.
            Heroes.AddRange(new[] { new Character(), new Character() });
            Assert.Equal(12, new EventResultSetting { RollLimit = 9 }.RollLimitWithCharacterCountModifier); // table grown past MaxPlayers
        }

        /// <summary>
        /// Runs the game's battle setup for the given budget and returns the enemy points it
        /// settles on.
        /// </summary>
        private static int Points(int budget)
        {
            var battle = new Burst2Flame.BattleInfo();
            GameLogic.instance.SetupBattleInfo(battle, budget);
            return battle.EnemyPoints;
        }

        [Fact]
        public void BigPartiesMeetMoreEnemies()
        {
            Heroes.Add(new Character());
            Set(PlayerLimitPlugin.ExtraEnemyPointsEntry, 0.5f);
            Assert.Equal(22, Points(20)); // 3 heroes past six at 0.5: 1.5 rounds to 2

            // At rate 0 nothing is added; at rate 2, budgets of 0 and -3 come back unchanged.
            Set(PlayerLimitPlugin.ExtraEnemyPointsEntry, 0f);
            Assert.Equal(20, Points(20));
            Set(PlayerLimitPlugin.ExtraEnemyPointsEntry, 2f);
            Assert.Equal(0, Points(0));
            Assert.Equal(-3, Points(-3));
            // Removing three leaves six heroes, none past six, so even at rate 2 the budget of 20
            // stays.
            Heroes.RemoveRange(6, 3);
            Assert.Equal(20, Points(20));
        }

        [Fact]
        public void EnemiesTakeTheNearestFreeHexWhenTheSpawnAreaIsFull()
        {
            var room = new RoomInfo();
            foreach (int x in new[] { 5, 1, 3, 2, 9 })
            {
                HexCell hex = new GameObject("Hex").AddComponent<HexCell>();
                hex.transform.localPosition = new Vector3(x, 0f, 0f);
                room.Hexes.Add(hex);
            }
            room.Hexes[3].IsWalkable = false;
            new GameObject("WorldMapGenerator").AddComponent<WorldMapGenerator>().CurrentRoom = room;
            // Hexes sit at x = 5, 1, 3, 2 and 9, the one at 2 is unwalkable, and the spawn area
            // holds only the hex at 5.
            List<HexCell> area = room.Hexes.Take(1).ToList();

            var taken = new List<float>();
            string log = GameTest.Log(() =>
            {
                // Each hex returned is added to the used set before the next call, so the loop
                // ends at the first null.
                for (HexCell at; (at = Game.GetSpawnPoint(area)) != null; Game.UsedSpawnHexes.Add(at)) taken.Add(at.transform.position.x);
            });
            // The area hex at 5 goes first, then by distance from it: 3 is 2 away, 2 is skipped as
            // unwalkable, and 1 and 9 are both 4 away, with 1 first.
            Assert.Equal(new[] { 5f, 3f, 1f, 9f }, taken);
            Assert.Contains("[Warning:Player Limit Mod] No free hex left in the room for an enemy spawn", log);
        }

        [Fact]
        public void ConnectionColoursGrowForEveryPlayerSlot()
        {
            var root = new Root();
            for (int player = 0; player < 9; player++) root.ActiveConnections[player] = "Player " + player;
            List<Color> palette = GUIManager.instance.ConnectionColors;

            Color seventh = root.GetPlayerControllerColor(6, 1);
            // The palette grows to 48, six colours for each of eight slots, read at player times 6
            // plus character: (6, 1) gives 37, (7, 0) gives 42, (1, 0) gives 6; player 8 is past
            // the slots and gets the no-character colour.
            Assert.Equal(48, palette.Count);
            Assert.Equal(palette[37], seventh);
            Assert.Equal(palette[42], root.GetPlayerControllerColor(7, 0));
            Assert.Equal(GUIManager.instance.NoCharacterColor, root.GetPlayerControllerColor(8, 0));
            Assert.Equal(palette[6], root.GetPlayerControllerColor(1, 0));
            Assert.Equal(Enumerable.Range(0, 8).Select(i => palette[i * 6]), root.PartyCharactersColor);
            Assert.NotEqual(palette[36], palette[42]);
        }
    }
}

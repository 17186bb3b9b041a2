/*
 * Checks that lobbies are made for MaxPlayers, that character select and its party pager take and
 * page heroes up to MaxPlayers, that the roster limit never falls below MaxPlayers, and that the
 * portrait column pages and follows the selection. Select and Hint build a select screen and read
 * a roster item's hover hint.
 */
using System.Linq;
using PlayFab.Multiplayer;
using UnityEngine;
using PlayerLimitMod.UI;
using Xunit;

namespace PlayerLimitMod.Tests
{
    public class LobbyAndSelectTests : GameTest
    {
        [Fact]
        public void SteamLobbyIsMadeForMaxPlayers()
        {
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            menu.StartCoroutine(menu.CreateSteamLobby());
            Assert.Equal(8, menu.SteamLobby.MaxMembers);
        }

        [Fact]
        public void PlayFabLobbyIsMadeForMaxPlayersWithinTheSdkLimits()
        {
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            menu.CreatePlayFabLobby();
            Assert.Equal(8u, menu.PlayFabLobby.MaxMemberCount);
            try
            {
                // An upper limit of 5 caps the lobby below eight; a lower limit of 9 then raises
                // it above eight.
                PlayFabMultiplayer.LobbyMaxMemberCountUpperLimit = 5;
                menu.CreatePlayFabLobby();
                Assert.Equal(5u, menu.PlayFabLobby.MaxMemberCount);
                PlayFabMultiplayer.LobbyMaxMemberCountLowerLimit = 9;
                PlayFabMultiplayer.LobbyMaxMemberCountUpperLimit = 0; // no usable limit: 128
                menu.CreatePlayFabLobby();
                Assert.Equal(9u, menu.PlayFabLobby.MaxMemberCount);
            }
            finally
            {
                // The limits are static, so they are put back for the tests that follow.
                PlayFabMultiplayer.LobbyMaxMemberCountLowerLimit = 2;
                PlayFabMultiplayer.LobbyMaxMemberCountUpperLimit = 128;
            }
        }

        /// <summary>
        /// Start runs before any toggling and one Update after it, so the returned screen shows the
        /// party made of the first given heroes.
        /// </summary>
        private CharacterChoiceManager Select(int heroes)
        {
            var select = CharacterChoiceManager.Create();
            select.Start();
            foreach (Character hero in Heroes.Take(heroes))
            {
                select.SelectedCharacter = hero;
                select.ToggleSelectedCharacter();
            }
            select.Update();
            return select;
        }

        /// <summary>
        /// Hovers a roster item for the given hero and returns its hint text.
        /// </summary>
        private static string Hint(CharacterChoiceManager select, Character hero)
        {
            var item = new GameObject("RosterItem").AddComponent<CharacterChoiceItem>();
            item.Manager = select;
            item.Character = hero;
            item.MouseOver();
            return item.Hint;
        }

        [Fact]
        public void CharacterSelectTakesHeroesUpToMaxPlayers()
        {
            Heroes.Add(new Character { Name = "Hero 9" });
            CharacterChoiceManager select = Select(7);
            // With nine heroes and seven in the party, the eighth can still join.
            Assert.True(select.AcceptButton.interactable);
            Assert.Equal("Hero 8", Hint(select, Heroes[7]));

            // The eighth is taken and the ninth refused: its hint says the party is full, while a
            // member still shows its name.
            select.SelectedCharacter = Heroes[7];
            select.ToggleSelectedCharacter();
            select.SelectedCharacter = Heroes[8];
            select.ToggleSelectedCharacter();
            Assert.Equal("Party is full", Hint(select, Heroes[8]));
            Assert.Equal("Hero 1", Hint(select, Heroes[0]));
            CharacterChoiceItem[] slots = select.partyHolder.GetComponentsInChildren<CharacterChoiceItem>(true);
            Assert.Equal(Heroes.Take(8), slots.Select(s => s.Character));
            Assert.True(select.PartyFullMark.activeSelf);
        }

        [Fact]
        public void PartyPagerPagesTheSlotsAndJumpsToANewHero()
        {
            CharacterChoiceManager select = Select(5);
            // Four slots per page: five heroes make two pages, and the view opens on the last
            // page, which holds only the newest hero.
            Assert.Equal("Party: 5/8 | Page 2/2", Texts(select));
            Assert.Equal("5", Shown<CharacterChoiceItem>(select, s => s.Character));
            Click(select, "PartyPrev");
            Assert.Equal("1,2,3,4", Shown<CharacterChoiceItem>(select, s => s.Character));
            Assert.Equal("Party: 5/8 | Page 1/2", Texts(select));
            // A wheel step of -1 turns forward, +1 turns back.
            Wheel(select.partyHolder, -1f);
            Assert.Equal("5", Shown<CharacterChoiceItem>(select, s => s.Character));

            Wheel(select.partyHolder, 1f);
            // Adding a sixth hero jumps to the page that holds it, now showing 5 and 6.
            select.SelectedCharacter = Heroes[5];
            select.ToggleSelectedCharacter();
            Assert.Equal("5,6", Shown<CharacterChoiceItem>(select, s => s.Character));
            // Below the limit the first shown text keeps UiKit's normal text colour.
            Assert.Equal(UiKit.TextColor, select.GetComponentsInChildren<TMPro.TMP_Text>(false)[0].color);
        }

        [Fact]
        public void PartyPagerShowsNoArrowsForOnePageAndTheFullColourAtTheLimit()
        {
            CharacterChoiceManager select = Select(4);
            Assert.Equal("Party: 4/8", Texts(select));
            // Four heroes fit one page: no page text and no active button whose name starts with
            // PLM_.
            Assert.DoesNotContain(select.GetComponentsInChildren<UnityEngine.UI.Button>(false), b => b.name.StartsWith("PLM_"));

            select = Select(8);
            Assert.Equal("Party: 8/8 | Page 2/2", Texts(select));
            Assert.Equal(UiKit.FullColor, select.GetComponentsInChildren<TMPro.TMP_Text>(false)[0].color);
        }

        [Fact]
        public void RosterLimitIsNeverBelowMaxPlayers()
        {
            // The roster limit is 12 by default and rises to a MaxPlayers of 20.
            Assert.Equal(12, GlobalSettings.CharacterLimit);
            Set(PlayerLimitPlugin.MaxPlayersEntry, 20);
            Assert.Equal(20, GlobalSettings.CharacterLimit);
        }

        [Fact]
        public void PortraitColumnGrowsPagesAndFollowsTheSelection()
        {
            Set(PlayerLimitPlugin.PortraitsPerPageEntry, 3);
            PortraitManager column = PortraitManager.Create();
            column.Update();
            // Three per page: eight portraits in pages of 1-3, 4-6 and 7-8, so three pages.
            Assert.Equal(8, column.GetComponentsInChildren<Portrait>(true).Length);
            Assert.Equal("1,2,3", Shown<Portrait>(column, p => p.Character));
            Assert.Equal("1/3", Texts(column));

            // Selecting hero 8 moves the column to the page that holds it.
            Game.CurrentlySelectedCharacter = Heroes[7];
            column.Update();
            Assert.Equal("7,8", Shown<Portrait>(column, p => p.Character));
            Click(column, "PortraitNavPrev");
            column.Update();
            Assert.Equal("4,5,6", Shown<Portrait>(column, p => p.Character));
            Wheel(column, 1f);
            column.Update();
            Assert.Equal("1,2,3", Shown<Portrait>(column, p => p.Character));

            // Selecting hero 5 brings page two back; with following off, selecting hero 1 then
            // leaves it there.
            Game.CurrentlySelectedCharacter = Heroes[4];
            column.Update();
            Assert.Equal("4,5,6", Shown<Portrait>(column, p => p.Character));
            Set(PlayerLimitPlugin.PortraitFollowSelectionEntry, false);
            Game.CurrentlySelectedCharacter = Heroes[0];
            column.Update();
            Assert.Equal("4,5,6", Shown<Portrait>(column, p => p.Character));

            Vector3[] nav = Corners(column, "PLM_PortraitNav");
            Vector3[] first = Corners(column.GetComponentsInChildren<Portrait>(false)[0]);
            // Here the pager sits above: its bottom edge is 6 units over the first shown
            // portrait's top.
            Assert.Equal(first[1].y + 6f, nav[0].y, 3);
        }
    }
}

using HarmonyLib;
using PlayerLimitMod.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerLimitMod.Patches
{
    // Helpers for the game's per player tables, which only hold six entries.
    internal static class Arrays
    {
        /// <summary>Extends a per player table to the given length by repeating its last entry.</summary>
        public static int[] PadWithLast(int[] table, int length, string what)
        {
            // A null or empty table is returned as is, since there is no last entry to repeat; a
            // table already long enough is returned unchanged, not copied. For example, a table of
            // 6 entries padded to 8 gets entries 6 and 7 equal to entry 5.
            if (table == null || table.Length == 0 || table.Length >= length) return table;
            int[] grown = new int[length];
            Array.Copy(table, grown, table.Length);
            for (int k = table.Length; k < length; k++) grown[k] = table[table.Length - 1];
            PlayerLimitPlugin.Debug(string.Format("{0}: extended {1} -> {2} entries", what, table.Length, length));
            return grown;
        }

        /// <summary>Number of characters in the current party, 0 when there is none.</summary>
        public static int PartyCount()
        {
            return NetworkingManager.Instance?.PartyCharacters?.Count ?? 0;
        }
    }

    [HarmonyPatch(typeof(EventResultSetting), "RollLimitWithCharacterCountModifier", MethodType.Getter)]
    internal static class Event_DiceModifierTable
    {
        // Pads the dice modifier table before it is read by party size.
        static void Prefix()
        {
            DiceRollingManager dice = DiceRollingManager.instance;
            if (dice == null) return;
            // The length covers both the configured limit and the current party, so a party larger
            // than MaxPlayers still finds an entry.
            int length = Mathf.Max(PlayerLimitPlugin.MaxPlayers, Arrays.PartyCount());
            // The padded array replaces the stored one, so later reads see the longer table and
            // the next call returns early.
            dice.PartyCountRollModifiers = Arrays.PadWithLast(dice.PartyCountRollModifiers, length, "PartyCountRollModifiers");
        }
    }

    /// <summary>Pads the per player drop count table so a party larger than the table
    /// still finds an entry.</summary>
    [HarmonyPatch(typeof(BattleManager), nameof(BattleManager.CheckBattleDrops))]
    internal static class Battle_DropTable
    {
        static void Prefix(BattleManager __instance)
        {
            int length = Mathf.Max(PlayerLimitPlugin.MaxPlayers, Arrays.PartyCount());
            __instance.BattleDropSpawnCountPerPlayer = Arrays.PadWithLast(
                __instance.BattleDropSpawnCountPerPlayer, length, "BattleDropSpawnCountPerPlayer");
        }
    }

    /// <summary>Adds battle points for every hero beyond six, so bigger parties meet more enemies.</summary>
    [HarmonyPatch(typeof(GameLogic), nameof(GameLogic.SetupBattleInfo))]
    internal static class Enemies_MoreForBigParties
    {
        static void Prefix(Burst2Flame.BattleInfo battle, ref int pointsToSpend)
        {
            // Zero or negative budgets are left alone, so a battle that spends no points does not
            // gain enemies.
            if (pointsToSpend <= 0 || battle == null) return;
            int bonus = Bonus();
            if (bonus <= 0) return;

            pointsToSpend += bonus;
            PlayerLimitPlugin.Debug(string.Format("Battle points {0} -> {1} (+{2} for {3} heroes)",
                pointsToSpend - bonus, pointsToSpend, bonus, Arrays.PartyCount()));
        }

        public static int Bonus()
        {
            float per = PlayerLimitPlugin.ExtraEnemyPointsPerHero;
            // Six is the table size the game was built for; only heroes beyond it add points.
            int extraHeroes = Arrays.PartyCount() - PlayerLimitPlugin.VanillaLimit;
            if (per <= 0f || extraHeroes <= 0) return 0;
            // The product is rounded, so with 0.5 points per hero and 3 extra heroes, 1.5 rounds
            // to 2.
            return Mathf.RoundToInt(extraHeroes * per);
        }
    }

    /// <summary>When the game finds no spawn point for an enemy, this takes the free
    /// walkable hex of the current room that lies nearest to the spawn area instead.</summary>
    [HarmonyPatch(typeof(GameLogic), nameof(GameLogic.GetSpawnPoint))]
    internal static class Enemies_SpawnFallback
    {
        static void Postfix(GameLogic __instance, List<HexCell> cells, ref HexCell __result)
        {
            // The fallback only runs when the game's own search came back empty.
            if (__result != null) return;
            RoomInfo room = WorldMapGenerator.instance ? WorldMapGenerator.instance.CurrentRoom : null;
            List<HexCell> hexes = room?.Hexes;
            if (hexes == null || hexes.Count == 0) return;

            // Distances are measured from the first candidate cell when there is one, otherwise
            // from the world origin.
            Vector3 centre = cells != null && cells.Count > 0 && cells[0] ? cells[0].transform.position : Vector3.zero;

            __result = hexes.Where(delegate(HexCell h)
                {
                    // SpawnHexUsed keeps two enemies from being placed on the same hex.
                    return h && h.IsValid && h.IsWalkable && !__instance.SpawnHexUsed(h, true);
                })
                .OrderBy(delegate(HexCell h)
                {
                    Vector3 offset = h.transform.position - centre;
                    // Squared distance gives the same order as distance without a square root.
                    return offset.sqrMagnitude;
                })
                .FirstOrDefault();

            if (__result != null)
            {
                PlayerLimitPlugin.Debug("Enemy spawn area full; used a nearby free hex");
                return;
            }

            // The result stays null here, exactly as the game returned it.
            PlayerLimitPlugin.Log.LogWarning("No free hex left in the room for an enemy spawn");
        }
    }

    /// <summary>
    /// Prepares the event window's character pager for the whole list before a character
    /// or party choice is shown, and applies it once the row is built.
    /// </summary>
    [HarmonyPatch]
    internal static class Event_CharacterRow
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(EventWindow), nameof(EventWindow.ChooseCharacter));
            yield return AccessTools.Method(typeof(EventWindow), nameof(EventWindow.ChooseOptionAsParty));
        }

        static void Prefix(EventWindow __instance, object[] __args)
        {
            // The character list is taken as the second argument of either target method; a
            // shorter argument list or a different type counts as zero characters.
            System.Collections.IList characters = __args.Length > 1 ? __args[1] as System.Collections.IList : null;
            int count = characters?.Count ?? 0;
            // The tiles are prepared before the original method builds the row, and Apply runs
            // after it.
            EventPager.EnsureTiles(__instance, count);
            EventPager.NewRow(count);
        }

        static void Postfix(EventWindow __instance)
        {
            EventPager.Apply(__instance);
        }
    }

    /// <summary>Adds vote dots, copied from the last one and coloured from the connection
    /// palette, when a vote names a player index beyond the dots that exist.</summary>
    [HarmonyPatch(typeof(VotingColorTiles), "UpdateTiles")]
    internal static class Event_VoteDots
    {
        static void Prefix(VotingColorTiles __instance, List<int> activeIndicies)
        {
            if (activeIndicies == null || activeIndicies.Count == 0) return;
            // The largest player index decides how many dots are needed; index 7 needs eight dots.
            int needed = activeIndicies.Max() + 1;
            Transform holder = __instance.transform;
            // With no existing dot there is nothing to copy.
            if (holder.childCount == 0 || needed <= holder.childCount) return;

            // The palette is grown first so the new dots can find a colour at their index.
            Palette.Ensure();
            List<Color> palette = GUIManager.instance ? GUIManager.instance.ConnectionColors : null;
            GameObject template = holder.GetChild(holder.childCount - 1).gameObject;
            for (int k = holder.childCount; k < needed; k++)
            {
                GameObject dot = UnityEngine.Object.Instantiate(template, holder);
                dot.name = template.name + " (PLM " + (k + 1) + ")";
                Image image = dot.GetComponent<Image>();
                // Player k's colour opens its block of six; a dot with no matching palette entry keeps
                // the colour copied from the template.
                if (image && palette != null && k * 6 < palette.Count)
                    image.color = palette[k * 6];
            }
        }
    }

    /// <summary>Grows the event window's result rows to one per party character by
    /// copying the last row; the copies start hidden and without a character.</summary>
    internal static class EventResultRows
    {
        public static void Ensure(EventWindow window)
        {
            if (!window) return;
            AllCharactersResultItem[] rows = window.AllCharactersResultItems;
            if (rows == null || rows.Length == 0) return;
            int count = NetworkingManager.Instance?.PartyCharacters?.Count ?? 0;
            // An empty or missing party gives a count of zero, so nothing is grown.
            if (rows.Length >= count) return;

            AllCharactersResultItem template = rows[rows.Length - 1];
            Transform parent = template.transform.parent;
            AllCharactersResultItem[] grown = new AllCharactersResultItem[count];
            Array.Copy(rows, grown, rows.Length);
            // Each clone is placed right after the previous one, so the rows stay in party order
            // beneath the original last row.
            int sibling = template.transform.GetSiblingIndex() + 1;
            for (int k = rows.Length; k < count; k++)
            {
                GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, parent);
                clone.name = template.gameObject.name + " (PLM " + (k + 1) + ")";
                // Clones start inactive and empty so they stay invisible until the game fills them
                // in.
                clone.SetActive(false);
                clone.transform.SetSiblingIndex(sibling++);
                AllCharactersResultItem item = clone.GetComponent<AllCharactersResultItem>();
                item.Character = null;
                grown[k] = item;
            }
            window.AllCharactersResultItems = grown;
            PlayerLimitPlugin.Debug(string.Format("Event result rows grown {0} -> {1}", rows.Length, count));
        }
    }

    [HarmonyPatch(typeof(EventWindow), "ExecuteStartEvent")]
    internal static class Event_ResultRows_Start
    {
        static void Prefix(EventWindow __instance) { EventResultRows.Ensure(__instance); }
    }

    [HarmonyPatch(typeof(EventOptionSelectionItem), "ShowAllCharacterResultEffectText")]
    internal static class Event_ResultRows_Show
    {
        // No window is passed here, so the shown instance is used.
        static void Prefix() { EventResultRows.Ensure(LoadableUIWindow<EventWindow>.Instance); }
    }

    /// <summary>
    /// The connection colours, six per player slot.
    /// </summary>
    internal static class Palette
    {
        /// <summary>Grows GUIManager.ConnectionColors to six colours per player slot, spreading
        /// the added hues by the golden ratio.</summary>
        public static void Ensure()
        {
            GUIManager gui = GUIManager.instance;
            if (gui == null || gui.ConnectionColors == null || gui.ConnectionColors.Count == 0) return;
            // Always at least 36 colours, six slots for each of six players; with MaxPlayers 8
            // this is 48.
            int need = Mathf.Max(36, PlayerLimitPlugin.MaxPlayers * 6);
            List<Color> palette = gui.ConnectionColors;
            if (palette.Count >= need) return;

            for (int k = palette.Count; k < need; k++)
            {
                // Adding the golden ratio step each time keeps neighbouring hues far apart; k = 36
                // gives about 0.378.
                float hue = (0.13f + k * 0.618034f) % 1f;
                // Every block of six colours alternates saturation, so each player's block differs
                // from the one before it.
                float sat = (k / 6) % 2 == 0 ? 0.7f : 0.5f;
                palette.Add(Color.HSVToRGB(hue, sat, 0.95f));
            }
            PlayerLimitPlugin.Debug(string.Format("ConnectionColors extended to {0}", palette.Count));
        }
    }

    [HarmonyPatch(typeof(Root), nameof(Root.GetPlayerControllerColor))]
    internal static class Colors_PlayerControllerColor
    {
        // Once six or more connections come before the owner, the colour is taken
        // from the grown palette at active * 6 + id.
        static bool Prefix(Root __instance, int owner, int controllerPlayerId, ref Color __result)
        {
            Palette.Ensure();
            // A controller id of six or more, or fewer than six earlier connections, leaves the
            // game's own colour logic in charge.
            if (controllerPlayerId >= 6) return true;
            // Only connections with a key below the owner are counted, which makes this count the
            // owner's slot.
            int active = __instance.ActiveConnections.Count(kv => kv.Key < owner);
            if (active < 6) return true;

            List<Color> palette = GUIManager.instance.ConnectionColors;
            int i = active * 6 + controllerPlayerId;
            // An index beyond the palette falls back to the no-character colour, rather than
            // reading past the end.
            __result = i < palette.Count ? palette[i] : GUIManager.instance.NoCharacterColor;
            return false;
        }
    }

    [HarmonyPatch(typeof(Root), nameof(Root.PartyCharactersColor), MethodType.Getter)]
    internal static class Colors_PartyCharactersColor
    {
        static void Prefix() { Palette.Ensure(); }
    }
}

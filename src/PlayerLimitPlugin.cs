/*
 * Binds the mod's settings and applies its Harmony patches when BepInEx loads the plugin. Each
 * setting is a static ConfigEntry, with a static accessor that clamps the value and falls back to
 * a default while the entry is still null, so patches and pagers can read settings without a
 * plugin instance. Awake does its work in a fixed order: it keeps the logger, binds every entry,
 * logs the effective limit, and then patches each class marked with HarmonyPatch one at a time. A
 * class that fails is collected and reported instead of ending the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PlayerLimitMod
{
    [BepInPlugin(Guid, Name, Version)]
    public class PlayerLimitPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake, so every patch this mod applies is
        /// registered under this string.
        /// </summary>
        public const string Guid = "com.stolenrealm.playerlimit";
        public const string Name = "Player Limit Mod";
        public const string Version = "2.1.1";

        /// <summary>The cap this mod replaces.</summary>
        public const int VanillaLimit = 6;

        /// <summary>
        /// Assigned first in Awake. Debug checks VerboseEntry before it touches Log, and that entry
        /// is bound after Log is set, so Debug called before Awake does nothing instead of reaching
        /// a null logger.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// All null until Awake binds them. The accessors below use their fallbacks until then.
        /// </summary>
        internal static ConfigEntry<int> MaxPlayersEntry;
        internal static ConfigEntry<int> PartySlotsPerPageEntry;
        internal static ConfigEntry<int> PortraitsPerPageEntry;
        internal static ConfigEntry<int> EventPortraitsPerPageEntry;
        internal static ConfigEntry<bool> PortraitFollowSelectionEntry;
        internal static ConfigEntry<bool> ExtraRewardBarsEntry;
        internal static ConfigEntry<bool> VerboseEntry;

        /// <summary>Party size and lobby size.</summary>
        public static int MaxPlayers => Mathf.Clamp(MaxPlayersEntry?.Value ?? VanillaLimit, 1, 30);

        /// <summary>
        /// Its accessor clamps to 0..10 and returns 0 while unbound, so before Awake no extra enemy
        /// points are added.
        /// </summary>
        internal static ConfigEntry<float> ExtraEnemyPointsEntry;

        /// <summary>
        /// Extra enemy points per hero above 6, on top of the 2 the game adds per hero.
        /// </summary>
        public static float ExtraEnemyPointsPerHero => Mathf.Clamp(ExtraEnemyPointsEntry?.Value ?? 0f, 0f, 10f);

        /// <summary>
        /// Each falls back to VanillaLimit (6) while unbound and clamps to 1..12 whatever the
        /// stored value is. For example, 20 gives 12 and 0 gives 1.
        /// </summary>
        public static int PartySlotsPerPage => Mathf.Clamp(PartySlotsPerPageEntry?.Value ?? VanillaLimit, 1, 12);
        public static int PortraitsPerPage => Mathf.Clamp(PortraitsPerPageEntry?.Value ?? VanillaLimit, 1, 12);
        public static int EventPortraitsPerPage => Mathf.Clamp(EventPortraitsPerPageEntry?.Value ?? VanillaLimit, 1, 12);

        /// <summary>
        /// Verbose-only logging. It costs nothing when VerboseLogging is off.
        /// </summary>
        internal static void Debug(string msg)
        {
            if (VerboseEntry != null && VerboseEntry.Value)
                Log.LogInfo(msg);
        }

        /// <summary>
        /// Order matters here: Log is set before anything logs, all entries are bound before
        /// MaxPlayers is logged or any patch runs, and patching comes last.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            // The default of 16 and the range 1..30 match the clamp in MaxPlayers.
            MaxPlayersEntry = Config.Bind(
                "General",
                "MaxPlayers",
                16,
                new ConfigDescription(
                    "Maximum party size (heroes in the party) and lobby size. Vanilla is 6. Everyone in a multiplayer " +
                    "session needs the mod with the same value. Restart the game after changing.",
                    new AcceptableValueRange<int>(1, 30)));

            ExtraEnemyPointsEntry = Config.Bind(
                "Enemies",
                "ExtraPointsPerHeroAbove6",
                2f,
                new ConfigDescription(
                    "Extra enemy points per hero beyond 6, added when a battle's enemies are rolled (host's setting decides). " +
                    "The game already adds 2 per hero; the default 2 doubles that past 6, keeping about the same " +
                    "enemies-per-hero as a full 6-party. 0 = game's own scaling only. Higher = more enemies.",
                    new AcceptableValueRange<float>(0f, 10f)));

            // The UI page sizes default to VanillaLimit, so pages look like vanilla until the user
            // changes them.
            PartySlotsPerPageEntry = Config.Bind(
                "UI",
                "PartySlotsPerPage",
                VanillaLimit,
                new ConfigDescription(
                    "Party slots shown per page on the character select screen.",
                    new AcceptableValueRange<int>(1, 12)));

            PortraitsPerPageEntry = Config.Bind(
                "UI",
                "PortraitsPerPage",
                VanillaLimit,
                new ConfigDescription(
                    "Hero portraits shown per page in the left-hand portrait column. Values above 6 may run off small screens.",
                    new AcceptableValueRange<int>(1, 12)));

            EventPortraitsPerPageEntry = Config.Bind(
                "UI",
                "EventPortraitsPerPage",
                VanillaLimit,
                new ConfigDescription(
                    "Hero tiles shown per page in map events (Choose Character / Choose As Party). The row is sized for 6; higher values may overflow it.",
                    new AcceptableValueRange<int>(1, 12)));

            PortraitFollowSelectionEntry = Config.Bind("UI", "PortraitsFollowSelection", true,
                "Automatically flip the portrait column to the page holding the hero you select.");

            ExtraRewardBarsEntry = Config.Bind("UI", "ExtraRewardXpBars", true,
                "Add XP bars on the adventure results screen for heroes beyond the game's 6.");

            VerboseEntry = Config.Bind("Debug", "VerboseLogging", false,
                "Log extra detail to BepInEx/LogOutput.log.");

            // Logged after binding, so it shows the configured limit and not the fallback of 6.
            Log.LogInfo($"{Name} v{Version} - game version {Application.version} - MaxPlayers = {MaxPlayers}");

            var harmony = new Harmony(Guid);

            // Patch each patch class explicitly so one that cannot bind (because a game method was
            // renamed) is reported and skipped instead of taking the whole mod down.
            var ok = new List<string>();
            var failed = new List<string>();

            // Only types that carry HarmonyPatch directly are picked (inherit is false). Sorting
            // by name keeps the log order the same on every run.
            foreach (var type in typeof(PlayerLimitPlugin).Assembly.GetTypes()
                         .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                         .OrderBy(t => t.Name))
            {
                try
                {
                    // Patch returns the methods it patched. A null or empty result means the class
                    // bound to nothing, so it counts as a failure even though no exception was
                    // thrown.
                    var patched = harmony.CreateClassProcessor(type).Patch();
                    if (patched == null || patched.Count == 0)
                        failed.Add(type.Name + " (no target found)");
                    else
                        ok.Add(type.Name);
                }
                catch (Exception ex)
                {
                    failed.Add(type.Name);
                    // GetBaseException unwraps outer exceptions to show the root message. The full
                    // stack trace goes only to the verbose log.
                    Log.LogError($"Patch {type.Name} failed: {ex.GetBaseException().Message}");
                    Debug(ex.ToString());
                }
            }

            // The total counts every patch class, so for example 9/10 means one class failed.
            Log.LogInfo($"Patches applied: {ok.Count}/{ok.Count + failed.Count}");
            if (failed.Count > 0)
                Log.LogWarning($"Patches NOT applied (the game may have changed): {string.Join(", ", failed)}");
        }
    }
}

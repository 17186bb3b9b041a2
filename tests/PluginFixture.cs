/*
 * Shared test scaffolding. A fixture writes a config file, starts the plug-in once by adding its
 * component, and keeps what it printed. Every test class derived from GameTest joins that
 * fixture's collection and builds a fresh set of game managers around eight heroes. Tests change
 * config entries through Set so that Dispose can roll them back, and they read screens through
 * helpers that look only at active children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using PlayerLimitMod;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The pagers keep static state and the patches are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlayerLimitMod.Tests
{
    /// <summary>Starts the plug-in once, as the loader does, from a .cfg file written beforehand.</summary>
    public sealed class PluginFixture
    {
        /// <summary>
        /// Console output captured while the plug-in starts, for tests that check which patches
        /// were applied or which warnings were logged.
        /// </summary>
        public readonly string StartLog;

        public PluginFixture()
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            // Only MaxPlayers, ExtraPointsPerHeroAbove6 and PartySlotsPerPage are written, so
            // every other entry keeps its default; the file is written before the component is
            // added so start-up can read it.
            File.WriteAllText(Path.Combine("BepInEx", "config", PlayerLimitPlugin.Guid + ".cfg"),
                "[General]\nMaxPlayers = 8\n\n[Enemies]\nExtraPointsPerHeroAbove6 = 25\n\n[UI]\nPartySlotsPerPage = 4\n");
            StartLog = GameTest.Log(() => new GameObject("BepInEx_Manager").AddComponent<PlayerLimitPlugin>());
        }
    }

    /// <summary>
    /// Tests in the "Plugin" collection share one PluginFixture, so the plug-in is started once for
    /// all of them.
    /// </summary>
    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }

    /// <summary>A fresh game with a party of heroes; config changes are undone after each test.</summary>
    [Collection("Plugin")]
    public abstract class GameTest : IDisposable
    {
        private readonly List<Action> undo = new List<Action>();
        /// <summary>
        /// Names run from "Hero 1" to "Hero 8"; Shown relies on that five-character "Hero " prefix.
        /// </summary>
        protected readonly List<Character> Heroes = Enumerable.Range(1, 8).Select(i => new Character { Name = "Hero " + i }).ToList();
        protected readonly GameLogic Game;

        protected GameTest()
        {
            new GameObject("NetworkingManager").AddComponent<NetworkingManager>().PartyCharacters = Heroes;
            Game = new GameObject("GameLogic").AddComponent<GameLogic>();
            Game.ControlledCharacters = Heroes;
            new GameObject("GUIManager").AddComponent<GUIManager>();
            new GameObject("DiceRollingManager").AddComponent<DiceRollingManager>();
        }

        protected void Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            // The old value is captured before the change so that Dispose can put it back.
            undo.Add(() => entry.Value = old);
            entry.Value = value;
        }

        public void Dispose()
        {
            // Undoing in reverse means that two Sets on one entry end with the value it had before
            // the first Set.
            undo.Reverse();
            undo.ForEach(a => a());
        }

        /// <summary>What the plug-in logs while the action runs.</summary>
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally restores the console even when the action throws, so later tests still
            // write to the real output.
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        protected static string Texts(Component screen) =>
            string.Join(" | ", screen.GetComponentsInChildren<TMP_Text>(false).Select(t => t.text));

        /// <summary>
        /// Substring(5) drops "Hero ", so if heroes 3 and 7 are shown the result reads "3,7".
        /// </summary>
        protected static string Shown<T>(Component screen, Func<T, Character> hero) where T : Component =>
            string.Join(",", screen.GetComponentsInChildren<T>(false).Select(c => hero(c).Name.Substring(5)));

        /// <summary>
        /// Single throws unless exactly one active button carries the "PLM_" name.
        /// </summary>
        protected static void Click(Component screen, string button) =>
            screen.GetComponentsInChildren<Button>(false).Single(b => b.name == "PLM_" + button).onClick.Invoke();

        protected static void Wheel(Component over, float y) =>
            over.GetComponent<IScrollHandler>().OnScroll(new PointerEventData { scrollDelta = new Vector2(0f, y) });

        /// <summary>The world corners of the element, or of its shown child of that name.</summary>
        protected static Vector3[] Corners(Component element, string child = null)
        {
            var corners = new Vector3[4];
            // Without a child name the first match is taken, which is the element's own
            // RectTransform; Unity fills the corners bottom-left, top-left, top-right,
            // bottom-right.
            element.GetComponentsInChildren<RectTransform>(false).First(r => child == null || r.name == child).GetWorldCorners(corners);
            return corners;
        }
    }
}

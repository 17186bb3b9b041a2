/*
 * Checks the plug-in's start-up against the config file the fixture wrote, then exercises the IL
 * helpers directly on hand-built instruction lists. ReplaceSix swaps the constant 6 for a call to
 * get_MaxPlayers where the given predicate accepts it, and warns when the number of matches
 * differs from the expected count. FeedsCall tells whether a constant is passed to a call whose
 * method has one of the listed names.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Xunit;

namespace PlayerLimitMod.Tests
{
    public class StartTests : GameTest
    {
        private readonly PluginFixture plugin;

        /// <summary>
        /// xUnit supplies the shared fixture, whose StartLog holds the start-up output.
        /// </summary>
        public StartTests(PluginFixture plugin) { this.plugin = plugin; }

        [Fact]
        public void StartReadsTheConfigFileAndAppliesEveryPatch()
        {
            Assert.Equal(8, PlayerLimitPlugin.MaxPlayers);
            Assert.Equal(4, PlayerLimitPlugin.PartySlotsPerPage);
            Assert.Equal(10f, PlayerLimitPlugin.ExtraEnemyPointsPerHero); // 25 in the file, clamped
            Assert.Equal(6, PlayerLimitPlugin.PortraitsPerPage); // not in the file: the default
            Assert.Contains("[Info   :Player Limit Mod] Patches applied: 22/22", plugin.StartLog);
            Assert.DoesNotContain("expected to replace", plugin.StartLog);
            Assert.DoesNotContain("[Warning", plugin.StartLog);
        }

        [Fact]
        public void ReplaceSixTakesOnlySixesThatFeedAComparisonAndWarnsOnAnotherCount()
        {
            var end = new Label();
            // Code() builds a new list on each call, so the two runs below do not share
            // instructions.
            List<CodeInstruction> Code() => new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldc_I4_6), new CodeInstruction(OpCodes.Clt),
                new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)6), new CodeInstruction(OpCodes.Stloc_0),
                new CodeInstruction(OpCodes.Ldc_I4, 6), new CodeInstruction(OpCodes.Bge_S, end),
                new CodeInstruction(OpCodes.Ldc_I4_6), new CodeInstruction(OpCodes.Bne_Un_S, end), // if (count == 6)
                new CodeInstruction(OpCodes.Ldc_I4_S, (sbyte)7), new CodeInstruction(OpCodes.Ceq),
                new CodeInstruction(OpCodes.Ldc_I4_6),
            };

            List<CodeInstruction> done = null;
            // Building the list inside Log keeps the whole rewrite within the captured output.
            string log = Log(() => done = new List<CodeInstruction>(Il.ReplaceSix(Code(), Il.FeedsComparison, 3, "Here")));
            // Of the eleven instructions, the sixes at 0, 4 and 6 feed clt, bge.s and bne.un.s and
            // become calls. The six at 2 feeds stloc.0, the 7 at 8 is not a six, and the six at 10
            // has nothing after it, so all three stay as they are.
            Assert.Equal(new[] { OpCodes.Call, OpCodes.Ldc_I4_S, OpCodes.Call, OpCodes.Call, OpCodes.Ldc_I4_S, OpCodes.Ldc_I4_6 },
                new[] { done[0].opcode, done[2].opcode, done[4].opcode, done[6].opcode, done[8].opcode, done[10].opcode });
            Assert.Equal("get_MaxPlayers", ((System.Reflection.MethodInfo)done[0].operand).Name);
            // The branch after a replaced six keeps its target label.
            Assert.Equal(end, done[5].operand);
            Assert.Equal("", log);

            // Expecting four against the same three matches produces the warning, naming the place
            // that was passed in.
            log = Log(() => Il.ReplaceSix(Code(), Il.FeedsComparison, 4, "Here"));
            Assert.Contains("[Warning:Player Limit Mod] Here: expected to replace 4 party-size constant(s) but found 3.", log);
        }

        [Fact]
        public void FeedsCallMatchesTheCalledMethodByName()
        {
            var code = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldc_I4_6), new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(UnityEngine.Mathf), "Min")),
                new CodeInstruction(OpCodes.Ldc_I4_6), new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(UnityEngine.Mathf), "Abs")),
                new CodeInstruction(OpCodes.Ldc_I4_6),
            };
            // The returned predicate takes the instruction list and the index of a constant.
            var feeds = Il.FeedsCall("Min", "Max");
            Assert.True(feeds(code, 0));
            // Index 2 feeds Abs, which is not a listed name, and index 4 is last with no call
            // after it.
            Assert.False(feeds(code, 2));
            Assert.False(feeds(code, 4));
        }
    }
}

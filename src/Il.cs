using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace PlayerLimitMod
{
    /// <summary>
    /// Small helpers for reading and editing IL in transpilers that swap the game's fixed party size of 6
    /// for the configured limit.
    /// </summary>
    internal static class Il
    {
        /// <summary>
        /// The getter every such edit points the constant at.
        /// </summary>
        private static readonly MethodInfo MaxPlayersGetter =
            AccessTools.PropertyGetter(typeof(PlayerLimitPlugin), nameof(PlayerLimitPlugin.MaxPlayers));

        /// <summary>Load the integer 6 (any of ldc.i4.6 / ldc.i4.s 6 / ldc.i4 6).</summary>
        public static bool IsSix(CodeInstruction ci)
        {
            // The short forms carry the value as an operand, so all three encodings must be
            // checked; ldc.i4.6 has no operand.
            return ci.opcode == OpCodes.Ldc_I4_6
                || ((ci.opcode == OpCodes.Ldc_I4_S || ci.opcode == OpCodes.Ldc_I4)
                    && Convert.ToInt32(ci.operand) == 6);
        }

        /// <summary>
        /// Only replace 6 where the next instruction compares it - <c>count &gt; 6</c>, <c>count == 6</c> -
        /// so other uses of the same literal are left alone.
        /// </summary>
        public static bool FeedsComparison(List<CodeInstruction> code, int i)
        {
            // Looking only one instruction ahead means a 6 that is stored, converted or loaded
            // before the compare is never matched.
            return i + 1 < code.Count && Comparisons.Contains(code[i + 1].opcode);
        }

        /// <summary>
        /// The constant is passed straight to a call of a method with one of these names
        /// (e.g. Mathf.Min(count, 6)).
        /// </summary>
        public static Func<List<CodeInstruction>, int, bool> FeedsCall(params string[] methodNames)
        {
            // Matches by name only, so any overload or same-named method on another type also
            // counts.
            return (code, i) => i + 1 < code.Count
                && code[i + 1].operand is MethodInfo m
                && methodNames.Contains(m.Name);
        }

        /// <summary>
        /// Rewrite "push 6" into "call MaxPlayers" wherever <paramref name="filter"/> says the value is used as
        /// the party size, and log if the count found is not the expected one - a signal that the game changed
        /// rather than a silent failure.
        /// </summary>
        public static IEnumerable<CodeInstruction> ReplaceSix(
            IEnumerable<CodeInstruction> instructions,
            Func<List<CodeInstruction>, int, bool> filter,
            int expected,
            string where)
        {
            // The list is materialised so the filter can look ahead at the following instruction.
            var code = instructions.ToList();
            int replaced = 0;

            for (int i = 0; i < code.Count; i++)
            {
                var ci = code[i];
                if (!IsSix(ci) || !filter(code, i))
                    continue;

                // The instruction object is edited in place rather than replaced, so labels and
                // exception blocks attached to it stay valid, and the stack still gets one int32.
                ci.opcode = OpCodes.Call;
                ci.operand = MaxPlayersGetter;
                replaced++;
            }

            // A count of zero is also reported, which happens when the game's code no longer has
            // the expected shape.
            if (replaced != expected)
            {
                PlayerLimitPlugin.Log.LogWarning(
                    $"{where}: expected to replace {expected} party-size constant(s) but found {replaced}. " +
                    $"The game may have changed.");
            }
            else
            {
                PlayerLimitPlugin.Debug($"{where}: replaced {replaced} party-size constant(s)");
            }
            return code;
        }

        /// <summary>
        /// An iterator method compiles into a nested state-machine type, and the method's own code - the thing a
        /// transpiler rewrites - lives in that type's MoveNext, not on the original.
        ///
        /// The compiler names the nested type "&lt;MethodName&gt;d__N", so it is found by that name prefix.
        /// </summary>
        public static MethodBase StateMachineMoveNext(Type owner, string sourceMethodName)
        {
            // Matching on "<Name>" alone means another iterator or lambda whose generated name
            // starts the same way could be picked first; returns null when nothing matches.
            Type stateMachine = owner.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(t => t.Name.StartsWith("<" + sourceMethodName + ">", StringComparison.Ordinal));
            return stateMachine != null ? AccessTools.Method(stateMachine, "MoveNext") : null;
        }

        /// <summary>The instructions that take a constant and compare it against something.</summary>
        private static readonly HashSet<OpCode> Comparisons = new HashSet<OpCode>
        {
            OpCodes.Cgt, OpCodes.Cgt_Un, OpCodes.Clt, OpCodes.Clt_Un, OpCodes.Ceq,
            OpCodes.Beq, OpCodes.Beq_S, OpCodes.Bne_Un, OpCodes.Bne_Un_S,
            OpCodes.Blt, OpCodes.Blt_S, OpCodes.Blt_Un, OpCodes.Blt_Un_S,
            OpCodes.Ble, OpCodes.Ble_S, OpCodes.Ble_Un, OpCodes.Ble_Un_S,
            OpCodes.Bgt, OpCodes.Bgt_S, OpCodes.Bgt_Un, OpCodes.Bgt_Un_S,
            OpCodes.Bge, OpCodes.Bge_S, OpCodes.Bge_Un, OpCodes.Bge_Un_S,
        };
    }
}

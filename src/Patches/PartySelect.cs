/*
 * Raises the party-selection limits to PlayerLimitPlugin.MaxPlayers. The private partyMax is
 * written through a cached FieldRef before Start, RefreshCharacters and ToggleSelectedCharacter
 * run. Update, the refresh coroutine and CharacterChoiceItem.MouseOver are passed through
 * Il.ReplaceSix as transpilers. PartyPager.Apply runs once the coroutine returns false,
 * CharacterLimit is raised, and UpdatePortraits is replaced by PortraitPager.Update.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace PlayerLimitMod.Patches
{
    static class PartySelect
    {
        internal static readonly AccessTools.FieldRef<CharacterChoiceManager, int> PartyMax =
            AccessTools.FieldRefAccess<CharacterChoiceManager, int>("partyMax");
        internal static readonly AccessTools.FieldRef<CharacterChoiceManager, List<CharacterChoiceItem>> PartySlots =
            AccessTools.FieldRefAccess<CharacterChoiceManager, List<CharacterChoiceItem>>("partySlots");
        internal static readonly AccessTools.FieldRef<CharacterChoiceManager, List<Character>> PartyChars =
            AccessTools.FieldRefAccess<CharacterChoiceManager, List<Character>>("partyChars");

        internal static void ApplyPartyMax(CharacterChoiceManager mgr)
        {
            // Writing before each of the three methods means they read the plugin value, even if
            // the game reset the field in between; a null manager is ignored.
            if (mgr != null) PartyMax(mgr) = PlayerLimitPlugin.MaxPlayers;
        }
    }

    [HarmonyPatch]
    static class PartySelect_PartyMax
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(CharacterChoiceManager), "Start");
            yield return AccessTools.Method(typeof(CharacterChoiceManager), "RefreshCharacters");
            yield return AccessTools.Method(typeof(CharacterChoiceManager), "ToggleSelectedCharacter");
        }

        static void Prefix(CharacterChoiceManager __instance) => PartySelect.ApplyPartyMax(__instance);
    }

    // The fixed party size compared in Update is replaced with the player limit.
    [HarmonyPatch(typeof(CharacterChoiceManager), nameof(CharacterChoiceManager.Update))]
    static class PartySelect_UpdateAcceptButton
    {
        static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> code) =>
            Il.ReplaceSix(code, Il.FeedsComparison, 1, "CharacterChoiceManager.Update");
    }

    // The refresh coroutine gets the same replacement, and the party pager is applied once it has finished.
    [HarmonyPatch]
    static class PartySelect_RefreshCoroutine
    {
        static MethodBase TargetMethod() =>
            Il.StateMachineMoveNext(typeof(CharacterChoiceManager), "ExecuteRefreshCharacters");

        static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> code) =>
            Il.ReplaceSix(code, Il.FeedsComparison, 2, "CharacterChoiceManager.ExecuteRefreshCharacters");

        /// <summary>
        /// Found from the runtime type of the instance, because that type is only known once the
        /// Postfix runs.
        /// </summary>
        static FieldInfo _thisField;

        static void Postfix(object __instance, bool __result)
        {
            if (__result) return; // coroutine still running
            // The lookup result is cached; if the field is absent it stays null, is looked up
            // again on each call, and no pager is applied.
            if (_thisField == null) _thisField = AccessTools.Field(__instance.GetType(), "<>4__this");
            var mgr = _thisField?.GetValue(__instance) as CharacterChoiceManager;
            if (mgr != null)
                PlayerLimitMod.UI.PartyPager.Apply(mgr);
        }
    }

    [HarmonyPatch(typeof(CharacterChoiceItem), nameof(CharacterChoiceItem.MouseOver))]
    static class PartySelect_MouseOverHint
    {
        static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> code) =>
            Il.ReplaceSix(code, Il.FeedsComparison, 1, "CharacterChoiceItem.MouseOver");
    }

    // The character limit is never below the player limit
    [HarmonyPatch(typeof(GlobalSettings), nameof(GlobalSettings.CharacterLimit), MethodType.Getter)]
    static class Roster_CharacterLimit
    {
        static void Postfix(ref int __result)
        {
            // Only raises: a game limit of 4 with MaxPlayers 8 gives 8, while a limit of 12 stays
            // 12.
            if (__result < PlayerLimitPlugin.MaxPlayers)
                __result = PlayerLimitPlugin.MaxPlayers;
        }
    }

    // Portrait updates are handed to the paging version
    [HarmonyPatch(typeof(PortraitManager), "UpdatePortraits")]
    static class Portraits_Update
    {
        internal static readonly AccessTools.FieldRef<PortraitManager, Portrait[]> Portraits =
            AccessTools.FieldRefAccess<PortraitManager, Portrait[]>("portraits");

        static bool Prefix(PortraitManager __instance)
        {
            var party = NetworkingManager.Instance?.PartyCharacters;
            // Without a party list the original method is skipped as well, so no portraits are
            // updated.
            if (party == null) return false;

            // The ref lets an array assigned by PortraitPager.Update be stored back into the
            // manager's private field.
            ref var portraits = ref Portraits(__instance);
            // Returning true runs the original UpdatePortraits when there is no portrait array to
            // page.
            if (portraits == null || portraits.Length == 0) return true;

            UI.PortraitPager.Update(__instance, ref portraits, party);
            return false;
        }
    }
}

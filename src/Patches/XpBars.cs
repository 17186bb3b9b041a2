using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerLimitMod.Patches
{
    internal static class XpBars
    {
        // Clones the last fixed XP bar once per controlled character, so each of them gets one. The horizontal /
        // vertical layout that runs right after these screens open then positions them. Returns true when any
        // bars were added.
        public static bool Ensure(Component root, string where)
        {
            // Controlled by a config entry; when it is off the game's fixed bars stay as they are.
            if (!PlayerLimitPlugin.ExtraRewardBarsEntry.Value) return false;
            if (!GameLogic.instance || !root) return false;

            int need = GameLogic.instance.ControlledCharacters?.Count() ?? 0;
            var have = root.GetComponentsInChildren<CharXpMeter>(true);
            // Needs at least one bar to clone, and nothing happens when there are already enough.
            if (have.Length == 0 || need <= have.Length) return false;

            var proto = have[have.Length - 1];
            var parent = proto.transform.parent;
            // Without a layout group the clones would sit on top of the prototype, so bars are
            // only added inside one.
            if (!parent || !parent.GetComponent<LayoutGroup>())
            {
                PlayerLimitPlugin.Debug($"{where}: XP bars are not in a layout group; leaving them alone");
                return false;
            }
            for (int i = have.Length; i < need; i++)
            {
                // The clone goes right after its prototype and the clones before it inside the layout group
                var clone = Object.Instantiate(proto.gameObject, parent);
                clone.name = proto.gameObject.name + " (PLM " + (i + 1) + ")";
                // Offset by how many clones already exist, so the clones stay in order right after
                // the prototype.
                clone.transform.SetSiblingIndex(proto.transform.GetSiblingIndex() + (i - have.Length) + 1);
            }
            PlayerLimitPlugin.Debug($"{where}: added {need - have.Length} XP bars");
            return true;
        }
    }

    [HarmonyPatch(typeof(AdventureRewards), nameof(AdventureRewards.ExecuteOpenAdventureRewards))]
    static class Rewards_ExtraXpBars
    {
        static void Prefix(AdventureRewards __instance) => XpBars.Ensure(__instance, "Adventure results");
    }

    [HarmonyPatch(typeof(PostBattleManager), "OpenPostBattleMenu")]
    static class PostBattle_ExtraXpBars
    {
        static readonly AccessTools.FieldRef<PostBattleManager, CharXpMeter[]> Meters =
            AccessTools.FieldRefAccess<PostBattleManager, CharXpMeter[]>("xpMeters");

        static void Prefix(PostBattleManager __instance)
        {
            if (XpBars.Ensure(__instance, "Post-battle"))
                Meters(__instance) = __instance.GetComponentsInChildren<CharXpMeter>(true);
        }
    }
}

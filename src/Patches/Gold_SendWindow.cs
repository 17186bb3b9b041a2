using System.Linq;
using HarmonyLib;
using PlayerLimitMod.UI;
using UnityEngine;

namespace PlayerLimitMod.Patches
{
    [HarmonyPatch(typeof(GoldSendManager), nameof(GoldSendManager.ShowGoldSendWindow))]
    static class Gold_SendWindow
    {
        static readonly AccessTools.FieldRef<GoldSendManager, GoldSendItem[]> Cache =
            AccessTools.FieldRefAccess<GoldSendManager, GoldSendItem[]>("_GoldSendItems");

        // Clone the end tile for the extra party members... (named " (PLM n)" so BagMod's clone-leak sweep,
        // which matches "(n)" at the end of the name, leaves them alone)
        static void Prefix(GoldSendManager __instance)
        {
            var have = __instance.GoldSendItems;
            // Nothing to clone from without at least one card, so an empty or missing list leaves
            // the window as it is.
            if (have == null || have.Length == 0) return;
            GoldPager.RememberPageSize(have.Length); // base card count on a window before we add the extras

            var sender = GameLogic.instance ? GameLogic.instance.CurrentlySelectedCharacter : null;
            // Every party member except the one sending gets a card; with no networking manager or
            // party this is 0 and nothing is grown.
            int need = NetworkingManager.Instance?.PartyCharacters?.Count(c => c != sender) ?? 0;
            if (need <= have.Length) return;

            // The last card is the prototype; clones are inserted right after it so they keep the
            // same order among siblings.
            var proto = have[have.Length - 1];
            var parent = proto.transform.parent;
            int sib = proto.transform.GetSiblingIndex() + 1;
            for (int i = have.Length; i < need; i++)
            {
                var clone = Object.Instantiate(proto.gameObject, parent);
                clone.name = proto.gameObject.name + " (PLM " + (i + 1) + ")";
                // Clones start hidden, and which of them show and for whom is left to the pager in
                // the postfix.
                clone.SetActive(false);
                clone.transform.SetSiblingIndex(sib++);
            }
            // Nulling the cached array makes the next read rebuild it from the children, so the
            // clones are picked up.
            Cache(__instance) = null; // re-resolve "GoldSendItems" against the child list we just grew
            PlayerLimitPlugin.Debug($"Gold recipient list grown {have.Length} -> {need}");
        }

        // ...then after the window has been shown, decide which party members get which card.
        static void Postfix(GoldSendManager __instance)
        {
            var sender = GameLogic.instance ? GameLogic.instance.CurrentlySelectedCharacter : null;
            int need = NetworkingManager.Instance?.PartyCharacters?.Count(c => c != sender) ?? 0;
            GoldPager.Open(__instance, need);
        }
    }
}

/*
 * Gives the item right-click menu one option slot per party character on top of the fixed entries,
 * then pulls the shown menu back onto the screen. The Prefix clones the last option, positions the
 * clones itself unless a layout group does it, and swaps in a longer Options array. The Postfix
 * passes the menu to OnScreen.Clamp, which turns a pixel overflow into a world-space shift.
 */
using System;
using HarmonyLib;
using PlayerLimitMod.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerLimitMod.Patches
{
    [HarmonyPatch(typeof(ItemRightClick), nameof(ItemRightClick.ShowRightClickTooltip),
        new[] { typeof(Character), typeof(ItemSlot) })]
    static class Inventory_RightClickMenu
    {
        const int FixedEntries = 6; // EQUIP, SEND TO, LOOT, USE ITEM, STACK, DESTROY

        static void Prefix(ItemRightClick __instance)
        {
            var options = __instance.Options;
            if (options == null || options.Length == 0) return;

            // With 4 party characters need is 10, so a 6-option menu gets clones at indexes 6 to
            // 9.
            int need = (NetworkingManager.Instance?.PartyCharacters?.Count ?? 0) + FixedEntries;
            if (options.Length >= need) return;

            var proto = options[options.Length - 1];
            var parent = proto.transform.parent;
            var layoutGroup = parent ? parent.GetComponent<LayoutGroup>() : null;

            var all = new ItemRightClickOption[need]; Array.Copy(options, all, options.Length);
            var first = ((RectTransform)proto.transform).anchoredPosition;
            // The gap between the last two options is repeated for each clone; with a single
            // option it falls back to one option height downward.
            var step = options.Length > 1
                ? ((RectTransform)proto.transform).anchoredPosition
                  - ((RectTransform)options[options.Length - 2].transform).anchoredPosition
                : new Vector2(0f, -((RectTransform)proto.transform).rect.height);
            int sib = proto.transform.GetSiblingIndex() + 1;

            for (int i = options.Length; i < need; i++)
            {
                var clone = UnityEngine.Object.Instantiate(proto.gameObject, parent);
                clone.name = proto.gameObject.name + " (PLM " + (i + 1) + ")";
                clone.SetActive(false);
                clone.transform.SetSiblingIndex(sib++);
                // Positions are set only when there is no LayoutGroup; the first clone lands one
                // step past the prototype, the next two steps, and so on.
                if (!layoutGroup) ((RectTransform)clone.transform).anchoredPosition =
                    first + step * (i - options.Length + 1);
                all[i] = clone.GetComponent<ItemRightClickOption>();
            }

            __instance.Options = all;
            PlayerLimitPlugin.Debug($"Item right-click menu grown {options.Length} -> {need} options");
        }

        // The menu grows with the party and can open below the screen, where the bottom entries
        // become impossible to click, so it is kept on screen.
        static void Postfix(ItemRightClick __instance) => OnScreen.Clamp((RectTransform)__instance.transform);
    }

    internal static class OnScreen
    {
        public static void Clamp(RectTransform rt)
        {
            if (!rt || !rt.gameObject.activeInHierarchy) return;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

            var canvas = rt.GetComponentInParent<Canvas>();
            var cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var lo = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
            var hi = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
            float w = hi.x - lo.x, h = hi.y - lo.y;
            if (w <= 0f || h <= 0f) return;

            float dx = 0f, dy = 0f;
            // A bottom overflow takes precedence over a top one, which keeps the lowest entries
            // reachable; sideways only the right edge is checked, each with an 8-pixel margin.
            if (lo.y < 8f) dy = 8f - lo.y;
            else if (hi.y > Screen.height - 8f) dy = Screen.height - 8f - hi.y;
            if (hi.x > Screen.width - 8f) dx = Screen.width - 8f - hi.x;
            if (dx == 0f && dy == 0f) return;

            // World units per screen pixel: a menu 2 units and 200 pixels wide gives 0.01, so a
            // 50-pixel shift moves it 0.5 units.
            float sx = (corners[2].x - corners[0].x) / w;
            float sy = (corners[2].y - corners[0].y) / h;
            rt.position += new Vector3(dx * sx, dy * sy, 0f);
        }
    }
}

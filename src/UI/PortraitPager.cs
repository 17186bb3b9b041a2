/*
 * Keeps the portrait column matched to the whole party from the manager's update. When the party
 * has more heroes than portraits, it grows the portrait array through the ref parameter. It also
 * moves to the page of a newly selected hero and assigns each portrait its character. Then it
 * shows only the current page and places a nav bar above the first portrait shown. Step only moves
 * the page number; the change takes effect, clamped, on the next Update. State is static and is
 * reset whenever a different PortraitManager calls in.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerLimitMod.UI
{
    /// <summary>
    /// Pages and clones the character portrait column.
    ///
    /// When the party is larger than the portrait array, the array is grown by cloning the first portrait,
    /// and the portraits are paged in the same way as the character-select slots.
    /// </summary>
    internal static class PortraitPager
    {
        private static PortraitManager _owner;
        private static NavBar _nav;
        private static int _page;
        /// <summary>
        /// -1 makes the first Update treat the party size as changed.
        /// </summary>
        private static int _lastPartyCount = -1;
        /// <summary>
        /// The follow-selection logic acts only when this differs from the current selection, so a
        /// manual page flip stays until the selection changes.
        /// </summary>
        private static Character _lastSelected;

        /// <summary>Called on PortraitManager.Update with the full party. Resizes, pages and sets assignments.</summary>
        public static void Update(PortraitManager mgr, ref Portrait[] portraits, List<Character> party)
        {
            // A different manager starts over, and dropping _nav makes a new bar get built under
            // this manager.
            if (_owner != mgr) Reset(mgr);

            int n = party.Count;

            // Replaces the caller's array through ref. For example, 6 portraits and 8 heroes give
            // an array of 8 with 2 clones.
            if (n > portraits.Length) portraits = Grow(portraits, n);

            int per = PlayerLimitPlugin.PortraitsPerPage;
            int pages = Mathf.Max(1, Mathf.CeilToInt(n / (float)per));

            if (n != _lastPartyCount)
            {
                _lastPartyCount = n;
                _page = Mathf.Clamp(_page, 0, pages - 1);
            }

            // Keep the hero you are looking at on the active page.
            if (PlayerLimitPlugin.PortraitFollowSelectionEntry.Value && GameLogic.instance)
            {
                var sel = GameLogic.instance.CurrentlySelectedCharacter;
                // For example, a selected hero at index 7 with 6 per page moves to page 1. A hero
                // not in the party gives index -1 and leaves the page alone.
                if (sel != null && sel != _lastSelected)
                {
                    int si = party.IndexOf(sel);
                    if (si >= 0) _page = si / per;
                }
                _lastSelected = sel;
            }
            // Clamped every call because Step only keeps the page at 0 or above, and selection can
            // change it as well.
            _page = Mathf.Clamp(_page, 0, pages - 1);

            int first = _page * per;
            Portrait shownFirst = null;

            for (int i = 0; i < portraits.Length; i++)
            {
                var p = portraits[i];
                if (!p) continue;

                bool inRange = i < n;
                // The character is assigned only when it differs, so an unchanged portrait is not
                // set again each update.
                if (inRange && p.Character != party[i]) p.Character = party[i];

                bool on = inRange && i >= first && i < first + per;
                if (p.gameObject.activeSelf != on) p.gameObject.SetActive(on);

                // The first active portrait by array order, which UpdateNav uses as the anchor for
                // the bar.
                if (on && !shownFirst) shownFirst = p;
            }

            UpdateNav(mgr, pages, shownFirst);
        }

        private static void Reset(PortraitManager mgr)
        {
            _owner = mgr;
            _page = 0;
            _lastSelected = null;
            _lastPartyCount = -1;
            _nav = null;
        }

        private static Portrait[] Grow(Portrait[] portraits, int needed)
        {
            // Clones copy the first portrait. If it is gone, the array is returned unchanged, and
            // heroes past its length get no portrait.
            var template = portraits[0];
            if (!template) return portraits;

            var parent = template.transform.parent;
            var resized = new Portrait[needed];
            Array.Copy(portraits, resized, portraits.Length);

            // Clones go after the last existing portrait when it exists. Otherwise they go at the
            // end of the parent.
            int insertAt = portraits[portraits.Length - 1]
                ? portraits[portraits.Length - 1].transform.GetSiblingIndex() + 1
                : parent.childCount;

            for (int i = portraits.Length; i < needed; i++)
            {
                var clone = UnityEngine.Object.Instantiate(template.gameObject, parent);
                clone.name = template.gameObject.name + " (PLM " + (i + 1) + ")";
                clone.SetActive(false);
                clone.transform.SetSiblingIndex(insertAt++);
                resized[i] = clone.GetComponent<Portrait>();
            }

            PlayerLimitPlugin.Debug($"Portrait column grown {portraits.Length} -> {needed}");
            return resized;
        }

        private static void Step(int delta)
        {
            // There is no upper bound here. For example, page 1 of 2 plus 1 gives 2, which the
            // next Update clamps back to 1.
            _page = Mathf.Max(0, _page + delta);
            // An explicit flip should win until the selection next changes.
            _lastSelected = GameLogic.instance ? GameLogic.instance.CurrentlySelectedCharacter : null;
        }

        private static void UpdateNav(PortraitManager mgr, int pages, Portrait firstShown)
        {
            if (pages > 1 && (_nav == null || !_nav.Alive))
            {
                _nav = new NavBar("PortraitNav", mgr.transform, mgr.transform, true, Step);

                // Scroll anywhere over the column.
                var pager = mgr.GetComponent<WheelPager>();
                if (!pager) pager = mgr.gameObject.AddComponent<WheelPager>();
                pager.OnStep = Step;

                PlayerLimitPlugin.Debug("Portrait nav bar created");
            }

            // Once the bar exists it still gets Show on a single page, but it is only repositioned
            // when there are several pages and a portrait is shown.
            if (_nav == null || !_nav.Alive) return;
            _nav.Show(_page, pages);

            // Sit just above the top-left corner of the first shown portrait.
            if (pages <= 1 || !firstShown) return;
            var rt = (RectTransform)firstShown.transform;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Corner 1 is top-left in GetWorldCorners order. The bottom-left pivot and the upward
            // offset put the bar just above that corner.
            _nav.PlaceAtWorld(corners[1],
                pivot: new Vector2(0f, 0f), offset: new Vector2(0f, 6f), scale: 0.55f);
        }
    }
}

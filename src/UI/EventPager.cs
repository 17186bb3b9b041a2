/*
 * Grows and pages the row of character tiles in a map-event window, keeping its state in static
 * fields, so only one row is tracked at a time. EnsureTiles clones the last portrait tile until
 * the row has enough tiles, and NewRow sets the hero count and returns to the first page. Apply
 * then turns on only the tiles for the current page and updates the nav bar. The nav buttons and
 * the mouse wheel call Step, which moves the page and calls Apply again on the remembered window.
 */
using HarmonyLib;
using UnityEngine;

namespace PlayerLimitMod.UI
{
    /// <summary>
    /// Pages the map-event character row.
    ///
    /// The row's tiles are EventCharacterPortrait objects in EventWindow.CharacterImageTileHolder. Missing
    /// tiles are cloned from the last existing one, and tiles that are not on the current page are deactivated.
    /// </summary>
    internal static class EventPager
    {
        /// <summary>
        /// Bound by field name to the window's private portrait array. EnsureTiles clears it
        /// through this reference.
        /// </summary>
        private static readonly AccessTools.FieldRef<EventWindow, EventCharacterPortrait[]> PortraitCache =
            AccessTools.FieldRefAccess<EventWindow, EventCharacterPortrait[]>("_EventCharacterPortraits");

        private static EventWindow _window;
        private static NavBar _nav;
        /// <summary>
        /// Set only by NewRow. Tiles at an index of _count or above stay hidden, even if they
        /// exist.
        /// </summary>
        private static int _count;
        private static int _page;

        /// <summary>Create the tiles a <paramref name="needed"/>-wide row needs; the arrays are re-read afterwards.</summary>
        public static void EnsureTiles(EventWindow window, int needed)
        {
            if (!window || !window.CharacterImageTileHolder) return;

            var holder = window.CharacterImageTileHolder.transform;

            // Counts only children that have EventCharacterPortrait. The last one found becomes
            // the template, so clones copy its current state.
            int have = 0;
            Transform template = null;
            for (int i = 0; i < holder.childCount; i++)
            {
                var child = holder.GetChild(i);
                if (!child.GetComponent<EventCharacterPortrait>()) continue;
                have++;
                template = child;
            }

            // With no template there is nothing to clone, and the row is never shrunk.
            if (template == null || needed <= have) return;

            // Clones go right after the last portrait, in order. For example, with 6 tiles and 8
            // needed, the clones are named "... (PLM 7)" and "... (PLM 8)" and sit next to each
            // other.
            int insertAt = template.GetSiblingIndex() + 1;
            for (int n = have; n < needed; n++)
            {
                var clone = Object.Instantiate(template.gameObject, holder);
                clone.name = template.gameObject.name + " (PLM " + (n + 1) + ")";
                // Inactive until the Apply pass picks it for the current page.
                clone.SetActive(false);
                clone.transform.SetSiblingIndex(insertAt++);
            }

            // Drop the window's cached portrait array so it is read again with the new tiles.
            PortraitCache(window) = null;
            PlayerLimitPlugin.Debug($"Event character row grown {have} -> {needed}");
        }

        public static void NewRow(int count)
        {
            _count = count;
            _page = 0;
        }

        public static void Apply(EventWindow window)
        {
            if (!window || !window.CharacterImageTileHolder) return;
            _window = window;

            var holder = window.CharacterImageTileHolder.transform;
            int per = PlayerLimitPlugin.EventPortraitsPerPage;
            // For example, _count 8 and per 6 give ceil(1.33) = 2 pages, and page 1 shows indexes
            // 6 and 7. A count of 0 still gives 1 page.
            int pages = Mathf.Max(1, Mathf.CeilToInt(_count / (float)per));
            // Clamped again because the count or the page size may have shrunk since the page was
            // last chosen.
            _page = Mathf.Clamp(_page, 0, pages - 1);
            int first = _page * per;

            int idx = 0;
            for (int i = 0; i < holder.childCount; i++)
            {
                var child = holder.GetChild(i);
                if (!child.GetComponent<EventCharacterPortrait>()) continue;

                // idx counts only portrait children, so other children of the holder do not shift
                // the paging.
                bool on = idx < _count && idx >= first && idx < first + per;
                if (child.gameObject.activeSelf != on) child.gameObject.SetActive(on);
                idx++;
            }

            UpdateNav(holder, pages);
        }

        /// <summary>
        /// Ignored when no window has been applied yet. At the first or last page the clamped value
        /// is unchanged, so Apply is skipped.
        /// </summary>
        private static void Step(int delta)
        {
            if (!_window) return;
            int per = PlayerLimitPlugin.EventPortraitsPerPage;
            int pages = Mathf.Max(1, Mathf.CeilToInt(_count / (float)per));
            int np = Mathf.Clamp(_page + delta, 0, pages - 1);
            if (np == _page) return;
            _page = np;
            Apply(_window);
        }

        private static void UpdateNav(Transform holder, int pages)
        {
            // The bar hangs off the holder's parent when there is one, so it is not counted among
            // the tiles.
            var host = holder.parent ? holder.parent : holder;

            if (pages > 1)
            {
                // The bar is rebuilt when it was destroyed or belongs to another host, for example
                // a new event window. The wheel pager is pointed at Step at the same time.
                if (_nav == null || !_nav.Alive || _nav.Root.parent != host)
                {
                    _nav = new NavBar("EventNav", host, holder, false, Step);
                    var pager = holder.GetComponent<WheelPager>();
                    if (!pager) pager = holder.gameObject.AddComponent<WheelPager>();
                    pager.OnStep = Step;
                    PlayerLimitPlugin.Debug("Event nav bar created");
                }
            }

            // Once created, the bar still gets Show when the row drops to one page, but it is not
            // repositioned then.
            if (_nav == null || !_nav.Alive) return;
            _nav.Show(_page, pages);

            // Centre it under the row's measured bottom edge.
            if (pages <= 1 || !(holder is RectTransform rt)) return;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // In GetWorldCorners order, 0 is bottom-left and 3 is bottom-right, so this is the
            // bottom centre of the row.
            Vector3 centre = (corners[0] + corners[3]) * 0.5f;
            _nav.PlaceAtWorld(centre,
                pivot: new Vector2(0.5f, 1f), offset: new Vector2(0f, -6f), scale: 0.55f);
        }
    }
}

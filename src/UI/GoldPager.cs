using UnityEngine;
using UnityEngine.UI;

namespace PlayerLimitMod.UI
{
    /// <summary>
    /// Pages the Give Gold screen's recipient rows.
    ///
    /// The page size is the number of rows the game itself provided. This pager only shows and hides the
    /// game's rows after the game has set them up.
    /// </summary>
    internal static class GoldPager
    {
        private static int _pageSize;
        private static GoldSendManager _mgr;
        private static NavBar _nav;
        private static int _count;
        private static int _page;

        /// <summary>Remember how many rows the game itself asked for, before we touch anything.</summary>
        public static void RememberPageSize(int vanillaSlots)
        {
            // Only the first call sets the size, so later calls, after pages have hidden rows,
            // cannot shrink it.
            if (_pageSize == 0) _pageSize = vanillaSlots;
        }

        public static void Open(GoldSendManager mgr, int recipients)
        {
            _mgr = mgr;
            _count = recipients;
            _page = 0;
            Apply();
        }

        private static void Step(int delta)
        {
            // Unity's overloaded bool test is false for destroyed managers, not only for null
            // ones.
            if (!_mgr) return;
            int pages = Pages();
            int np = Mathf.Clamp(_page + delta, 0, pages - 1);
            if (np == _page) return;
            _page = np;
            Apply();
        }

        private static int Pages()
        {
            // Example: 10 recipients with 4 rows give ceil(2.5) = 3 pages; an empty list still
            // counts as 1 page.
            return Mathf.Max(1, Mathf.CeilToInt(_count / (float)Mathf.Max(1, _pageSize)));
        }

        private static void Apply()
        {
            GoldSendItem[] items = _mgr ? _mgr.GoldSendItems : null;
            // Page size 0 means RememberPageSize never ran, so nothing can be paged.
            if (items == null || items.Length == 0 || _pageSize <= 0) return;

            int pages = Pages();
            _page = Mathf.Clamp(_page, 0, pages - 1);
            int first = _page * _pageSize;

            // EVERY pooled row must be examined, not just the ones this page wants: the pool is shared
            // and may still be holding rows this screen had before.
            for (int i = 0; i < items.Length; i++)
            {
                bool on = i < _count && i >= first && i < first + _pageSize;
                if (items[i].gameObject.activeSelf != on) items[i].gameObject.SetActive(on);
            }

            var holder = items[0].transform.parent;
            if (!holder) return;
            // The bar is parented one level above the grid so the grid's layout does not arrange
            // it as a row.
            var page = holder.parent ? holder.parent : holder;

            if (pages > 1)
            {
                // The bar is rebuilt when the old one is destroyed or the screen's hierarchy was
                // recreated.
                if (_nav == null || !_nav.Alive || _nav.Root.parent != page)
                {
                    _nav = new NavBar("GoldNav", page, holder, false, Step);
                    var wheel = holder.GetComponent<WheelPager>();
                    if (!wheel) wheel = holder.gameObject.AddComponent<WheelPager>();
                    wheel.OnStep = Step;
                }
            }

            if (_nav == null || !_nav.Alive) return;
            // Show runs even for one page, which lets the bar hide itself when paging is not
            // needed.
            _nav.Show(_page, pages);

            // Place the bar under the centre of the grid's measured bottom edge.
            if (pages <= 1 || !(holder is RectTransform rt)) return;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Corners 0 and 3 are bottom-left and bottom-right, so their midpoint is the bottom
            // centre.
            _nav.PlaceAtWorld((corners[0] + corners[3]) * 0.5f,
                pivot: new Vector2(0.5f, 1f), offset: new Vector2(0f, -6f), scale: 0.55f);
        }
    }
}

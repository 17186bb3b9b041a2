/*
 * Pages the party slots on the character-select screen and keeps a counter, a page label and
 * prev/next arrows in step with them. Apply reads the slots and heroes through PartySelect and
 * builds the UI once for each panel. It then shows only the slots on the current page and
 * refreshes the labels. The arrows and the mouse wheel call Step, which recounts, moves the page
 * and calls Apply again with the remembered manager. All state is static, so it follows whichever
 * manager was applied last.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PlayerLimitMod.Patches;

namespace PlayerLimitMod.UI
{
    /// <summary>
    /// Pages the character-select party slots and shows a "Party: n/max" counter.
    ///
    /// Slots that are not on the current page are deactivated.
    /// </summary>
    internal static class PartyPager
    {
        /// <summary>
        /// -1 means no earlier count, so the first Apply does not jump to the last page.
        /// </summary>
        private static int _lastCount = -1;

        private static CharacterChoiceManager _mgr;
        private static Transform _panel;
        private static TextMeshProUGUI _counter;
        private static TextMeshProUGUI _pageLabel;
        private static RectTransform _counterBox, _pageBox;
        private static Button _prev, _next;
        private static int _page;

        public static void Apply(CharacterChoiceManager mgr)
        {
            if (!mgr || !mgr.partyHolder) return;

            var slots = PartySelect.PartySlots(mgr);
            if (slots == null) return;

            _mgr = mgr;
            EnsureUi(mgr.partyHolder);

            // Capped at the slot count, so having more heroes than slots can never page past the
            // existing slots.
            int count = Mathf.Min(PartySelect.PartyChars(mgr)?.Count ?? 0, slots.Count);
            int per = PlayerLimitPlugin.PartySlotsPerPage;
            // For example, 7 heroes and 6 per page give 2 pages. An empty party still gives 1
            // page.
            int pages = Mathf.Max(1, Mathf.CeilToInt(count / (float)per));

            // Added a hero? Jump to the last page, where it was placed.
            if (_lastCount >= 0 && count > _lastCount) _page = pages - 1;
            _lastCount = count;

            // Handles removals. For example, on page 1 of 2, if the party drops to 6 heroes, there
            // is only 1 page and the page becomes 0.
            _page = Mathf.Clamp(_page, 0, pages - 1);
            int first = _page * per;

            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                if (!slot) continue;

                bool enabled = i < count && i >= first && i < first + per;

                if (slot.gameObject.activeSelf != enabled) slot.gameObject.SetActive(enabled);
            }

            UpdateUi(count, pages);
        }

        private static void Step(int delta)
        {
            if (!_mgr) return;

            // Recomputed the same way as in Apply, with null lists counting as 0, so a stale page
            // is still clamped.
            int count = Mathf.Min(PartySelect.PartyChars(_mgr)?.Count ?? 0, PartySelect.PartySlots(_mgr)?.Count ?? 0);
            int per = PlayerLimitPlugin.PartySlotsPerPage;
            int pages = Mathf.Max(1, Mathf.CeilToInt(count / (float)per));

            int np = Mathf.Clamp(_page + delta, 0, pages - 1);
            if (np == _page) return;
            _page = np;
            Apply(_mgr);
        }

        private static void EnsureUi(Transform partyHolder)
        {
            var panel = partyHolder.parent;
            // The UI is rebuilt when the panel changes or when the earlier counter or button has
            // been destroyed, since Unity's bool check is false for destroyed objects.
            if (!panel || (_panel == panel && _counter && _prev)) return;
            _panel = panel;

            _counter = UiKit.LabelBox("PartyCounter", panel, panel, out _counterBox);
            _counter.alignment = TextAlignmentOptions.Left;
            UiKit.Place(_counterBox, Vector2.up, Vector2.up, new Vector2(104f, 22f), new Vector2(5f, -2f));

            _pageLabel = UiKit.LabelBox("PartyPage", panel, panel, out _pageBox);
            _pageLabel.alignment = TextAlignmentOptions.Right;
            UiKit.Place(_pageBox, Vector2.one, Vector2.one, new Vector2(90f, 22f), new Vector2(-5f, -2f));

            // Both arrows go through Step, the same path as the mouse wheel.
            _prev = UiKit.ArrowButton("PartyPrev", panel, UiKit.LeftArrow, 0f,
                new Vector2(56f, 22f), () => Step(-1));
            UiKit.Place((RectTransform)_prev.transform, new Vector2(0.35f, 1f), Vector2.one,
                new Vector2(56f, 22f), new Vector2(-5f, -2f));

            _next = UiKit.ArrowButton("PartyNext", panel, UiKit.RightArrow, 0f,
                new Vector2(56f, 22f), () => Step(1));
            UiKit.Place((RectTransform)_next.transform, new Vector2(0.65f, 1f), Vector2.up,
                new Vector2(56f, 22f), new Vector2(5f, -2f));

            var wheel = partyHolder.GetComponent<WheelPager>();
            if (!wheel) wheel = partyHolder.gameObject.AddComponent<WheelPager>();
            wheel.OnStep = Step;

            PlayerLimitPlugin.Debug("Party pager UI created");
        }

        private static void UpdateUi(int count, int pages)
        {
            int max = PlayerLimitPlugin.MaxPlayers;

            if (_counter)
            {
                _counter.text = $"Party: {count}/{max}";
                // The counter switches to FullColor once the party reaches the limit.
                _counter.color = count >= max ? UiKit.FullColor : UiKit.TextColor;
            }

            // On a single page the page label and arrows are hidden. The counter stays visible.
            bool multi = pages > 1;
            if (_pageBox) _pageBox.gameObject.SetActive(multi);
            if (_pageLabel) _pageLabel.text = $"Page {_page + 1}/{pages}";
            // Each arrow is disabled at its end, so Prev is disabled on page 0 and Next on the
            // last page.
            if (_prev) { _prev.gameObject.SetActive(multi); _prev.interactable = _page > 0; }
            if (_next) { _next.gameObject.SetActive(multi); _next.interactable = _page < pages - 1; }
        }
    }
}

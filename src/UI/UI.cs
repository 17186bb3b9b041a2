/*
 * Builds small overlay controls in code: a page bar of previous button, label and next button,
 * plus the helpers that make its parts. UiKit creates named RectTransforms, label boxes and arrow
 * buttons; arrow sprites come from embedded PNG resources and are cached on first use, and the
 * font is taken from an existing text label and cached. NavBar is built once with a step callback
 * that its buttons and its WheelPager share; callers then call Show with the current page and
 * count, and may place it at a world point with PlaceAtWorld. Alive lets callers see whether the
 * bar's object still exists.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlayerLimitMod.UI
{
    internal static class UiKit
    {
        public static readonly Color BoxColor = new Color(0.08f, 0.07f, 0.06f, 0.85f);
        public static readonly Color TextColor = new Color(0.92f, 0.86f, 0.7f);
        public static readonly Color FullColor = new Color(0.95f, 0.45f, 0.35f);

        private static Sprite _left;
        private static Sprite _right;
        public static Sprite LeftArrow
        {
            // The sprite is loaded on first access; when loading fails the field stays null, so
            // every later access tries again.
            get { return _left ? _left : (_left = LoadSprite("arrow_left.png")); }
        }
        public static Sprite RightArrow
        {
            get { return _right ? _right : (_right = LoadSprite("arrow_right.png")); }
        }

        /// <summary>Borrows the font of the first label under the given root so every PLM label matches.</summary>
        private static TMP_FontAsset _font;
        public static TMP_FontAsset Font(Transform root)
        {
            // Once a font is found it is returned for any root, even null, so the first label
            // found fixes the font for all later labels; while no font is found each call searches
            // again.
            if (_font) return _font;
            if (!root) return null;
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
                if (text.font) { _font = text.font; break; }
            return _font;
        }

        private static Sprite LoadSprite(string resource)
        {
            try
            {
                using (System.IO.Stream stream = typeof(UiKit).Assembly.GetManifestResourceStream(resource))
                {
                    // A missing resource gives null rather than an exception, and ArrowButton then
                    // draws a plain box instead.
                    if (stream == null) return null;
                    byte[] png = new byte[stream.Length];
                    int read = 0;
                    while (read < png.Length) read += stream.Read(png, read, png.Length - read);
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // PNG's own dimensions.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    texture.filterMode = FilterMode.Bilinear;
                    ImageConversion.LoadImage(texture, png);
                    // Kept across scene loads, like the sprite below, so the cached sprite stays
                    // usable after a scene change.
                    UnityEngine.Object.DontDestroyOnLoad(texture);
                    // The whole texture with a centred pivot at 100 pixels per unit.
                    Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f), 100f);
                    UnityEngine.Object.DontDestroyOnLoad(sprite);
                    return sprite;
                }
            }
            catch (Exception ex)
            {
                PlayerLimitPlugin.Log.LogWarning("Could not load " + resource + ": " + ex.Message);
                return null;
            }
        }

        public static RectTransform Rect(string name, Transform parent)
        {
            GameObject go = new GameObject("PLM_" + name, typeof(RectTransform));
            // The new object takes the parent's layer, so cameras and raycasts treat it like its
            // parent.
            go.layer = parent.gameObject.layer;
            RectTransform rt = (RectTransform)go.transform;
            // Passing false keeps the default local position, rotation and scale instead of
            // compensating for the parent's transform.
            rt.SetParent(parent, false);
            return rt;
        }

        public static void Place(RectTransform rt, Vector2 anchor, Vector2 pivot, Vector2 size, Vector2 pos)
        {
            // Both anchors are set to one point, so sizeDelta is the real size and pos is an
            // offset from that point.
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
        }

        public static TextMeshProUGUI LabelBox(string name, Transform parent, Transform fontSource, out RectTransform box)
        {
            box = Rect(name, parent);
            Image bg = box.gameObject.AddComponent<Image>();
            bg.color = BoxColor;
            bg.raycastTarget = false;

            RectTransform textRt = Rect("Text", box);
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            // The text fills the box less 6 px at each side and 1 px at top and bottom.
            textRt.offsetMin = new Vector2(6f, 1f);
            textRt.offsetMax = new Vector2(-6f, -1f);
            TextMeshProUGUI text = textRt.gameObject.AddComponent<TextMeshProUGUI>();
            TMP_FontAsset font = Font(fontSource);
            if (font) text.font = font;
            text.fontSize = 13f;
            text.color = TextColor;
            text.alignment = TextAlignmentOptions.Center;
            // With no wrapping and overflow allowed, long text runs past the box instead of
            // breaking onto a new line.
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// A flat button showing the given arrow sprite, rotated when asked, or a plain
        /// box when there is no sprite.
        /// </summary>
        public static Button ArrowButton(string name, Transform parent, Sprite sprite, float rotationZ, Vector2 size, UnityEngine.Events.UnityAction onClick)
        {
            RectTransform rt = Rect(name, parent);
            rt.sizeDelta = size;
            Image img = rt.gameObject.AddComponent<Image>();
            if (sprite)
            {
                // The sprite keeps its natural proportions, whatever the button size says.
                img.sprite = sprite;
                img.preserveAspect = true;
            }
            else
            {
                img.color = BoxColor;
            }
            if (Math.Abs(rotationZ) > 0.01f)
            {
                RectTransform gfx = Rect("Gfx", rt);
                gfx.anchorMin = gfx.anchorMax = new Vector2(0.5f, 0.5f);
                // Width and height are swapped so that, once turned by 90 degrees, the child fills
                // the button: a 24x28 button gets a 28x24 child.
                gfx.sizeDelta = new Vector2(size.y, size.x);
                gfx.localRotation = Quaternion.Euler(0f, 0f, rotationZ);
                Image gimg = gfx.gameObject.AddComponent<Image>();
                gimg.sprite = img.sprite;
                gimg.preserveAspect = true;
                gimg.raycastTarget = false;
                // The button keeps the colors but loses its drawing, so the rotated
                // glyph is not fought over by two images.
                img.sprite = null;
                // The almost invisible colour leaves the image able to take raycasts, so the whole
                // button still catches clicks.
                img.color = new Color(0f, 0f, 0f, 0.001f);
                // The rotated child becomes the button's target graphic, so hover and press tints
                // show on the visible arrow.
                img = gimg;
            }
            Button button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = img;
            ColorBlock cb = button.colors;
            // A white normal tint leaves the sprite's own colours, or BoxColor for a plain box, as
            // they are.
            cb.normalColor = Color.white;
            cb.highlightedColor = new Color(1f, 0.9f, 0.7f);
            cb.pressedColor = new Color(0.7f, 0.6f, 0.4f);
            cb.disabledColor = new Color(0.45f, 0.45f, 0.45f, 0.6f);
            cb.fadeDuration = 0.08f;
            button.colors = cb;
            // Navigation is off, so keyboard or gamepad navigation does not select these buttons.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(onClick);
            return button;
        }
    }

    /// <summary>
    /// Page control: prev / label / next. The mouse wheel over the bar steps pages too.
    /// SetAsLastSibling keeps it drawn above its siblings.
    /// </summary>
    internal class NavBar
    {
        public RectTransform Root;
        private readonly Button _prev;
        private readonly Button _next;
        private readonly TextMeshProUGUI _label;
        private readonly bool _vertical;

        /// <summary>
        /// Uses Unity's null comparison, so this turns false once the bar's object is destroyed,
        /// not only when Root was never set.
        /// </summary>
        public bool Alive { get { return this.Root != null; } }

        public NavBar(string name, Transform parent, Transform fontSource, bool vertical, Action<int> step)
        {
            _vertical = vertical;
            Vector2 btn = vertical ? new Vector2(24f, 28f) : new Vector2(52f, 24f);
            float lab = vertical ? 44f : 84f;
            float gap = 4f;
            float h = vertical ? 32f : 30f;
            float margin = 6f;
            // Horizontal: 6 + 52 + 4 + 84 + 4 + 52 + 6 = 208 wide, 30 high; vertical: 6 + 24 + 4 +
            // 44 + 4 + 24 + 6 = 112 wide, 32 high, still laid out side by side.
            float w = margin + btn.x + gap + lab + gap + btn.x + margin;

            this.Root = UiKit.Rect(name, parent);
            // ignoreLayout stops a layout group on the parent from moving or resizing the bar.
            this.Root.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            this.Root.anchorMin = this.Root.anchorMax = new Vector2(0.5f, 0.5f);
            this.Root.sizeDelta = new Vector2(w, h);
            // Translucent dark background.
            Image bg = this.Root.gameObject.AddComponent<Image>();
            bg.color = new Color(0.06f, 0.05f, 0.04f, 0.92f);
            // The background takes raycasts so wheel events over the whole bar reach WheelPager
            // and clicks do not pass through to what lies behind.
            bg.raycastTarget = true;
            // A thin gold outline goes around the whole bar.
            Outline frame = this.Root.gameObject.AddComponent<Outline>();
            frame.effectColor = new Color(0.87f, 0.67f, 0.27f, 0.9f);
            frame.effectDistance = new Vector2(1.5f, -1.5f);

            // In the vertical bar, previous uses the right arrow turned 90 degrees
            // counterclockwise (pointing up) and next uses it turned -90 degrees (pointing down).
            _prev = UiKit.ArrowButton(name + "Prev", this.Root, vertical ? UiKit.RightArrow : UiKit.LeftArrow, vertical ? 90f : 0f, btn, delegate { step(-1); });
            UiKit.Place((RectTransform)_prev.transform, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), btn, new Vector2(margin, 0f));
            _next = UiKit.ArrowButton(name + "Next", this.Root, UiKit.RightArrow, vertical ? -90f : 0f, btn, delegate { step(1); });
            UiKit.Place((RectTransform)_next.transform, new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), btn, new Vector2(-margin, 0f));

            RectTransform labRt = UiKit.Rect(name + "Label", this.Root);
            UiKit.Place(labRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(lab, h), Vector2.zero);
            _label = labRt.gameObject.AddComponent<TextMeshProUGUI>();
            TMP_FontAsset font = UiKit.Font(fontSource);
            if (font) _label.font = font;
            _label.fontSize = 15f;
            _label.color = UiKit.TextColor;
            _label.alignment = TextAlignmentOptions.Center;
            _label.textWrappingMode = TextWrappingModes.NoWrap;
            _label.overflowMode = TextOverflowModes.Overflow;
            _label.raycastTarget = false;

            // The same callback as the buttons; it only receives -1 or +1, so the caller keeps the
            // page, clamps it and calls Show again.
            this.Root.gameObject.AddComponent<WheelPager>().OnStep = step;
        }

        public void Show(int page, int pages)
        {
            if (!this.Root) return;
            // With 0 or 1 pages the bar is hidden and the label and buttons are not touched.
            bool show = pages > 1;
            if (this.Root.gameObject.activeSelf != show) this.Root.gameObject.SetActive(show);
            if (!show) return;
            // page is zero based: page 0 of 3 reads "Page 1/3", or "1/3" on a vertical bar.
            _label.text = _vertical ? string.Format("{0}/{1}", page + 1, pages) : string.Format("Page {0}/{1}", page + 1, pages);
            // Previous is disabled on the first page and next on the last.
            _prev.interactable = page > 0;
            _next.interactable = page < pages - 1;
            this.Root.SetAsLastSibling();
        }

        // Places the bar at a world point with the given pivot and offset, then scales
        // it down (not below scale) and shifts it so that it stays on screen.
        public void PlaceAtWorld(Vector3 world, Vector2 pivot, Vector2 offset, float scale = 0.55f)
        {
            if (!this.Root || !this.Root.parent) return;
            this.Root.pivot = pivot;
            // Scale is reset before measuring so a shrink from an earlier placement does not carry
            // over.
            this.Root.localScale = Vector3.one;
            Vector3 local = this.Root.parent.InverseTransformPoint(world);
            this.Root.localPosition = new Vector3(local.x + offset.x, local.y + offset.y, 0f);
            FitOnScreen(scale);
        }

        private void FitOnScreen(float minScale)
        {
            Canvas canvas = this.Root.GetComponentInParent<Canvas>();
            // A screen space overlay canvas needs a null camera for WorldToScreenPoint.
            Camera cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Rect ScreenRect()
            {
                Vector3[] corners = new Vector3[4];
                this.Root.GetWorldCorners(corners);
                Vector2 a = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
                Vector2 b = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
                // Corner 0 is bottom left and corner 2 is top right, giving the bar's screen
                // rectangle in pixels.
                return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
            }
            Rect r = ScreenRect();
            if (r.height <= 0f || r.width <= 0f) return; // corners not live yet

            // The space between the screen edge and the anchor point, by pivot.
            float avail;
            // Example with pivot at the bottom: screen height 1080, bar bottom at 1000 and height
            // 120 gives avail 76 and scale 76 / 120 = 0.63, inside the 0.55 to 1 clamp.
            if (this.Root.pivot.y <= 0.01f) avail = Screen.height - 4f - r.yMin;      // floats above
            else if (this.Root.pivot.y >= 0.99f) avail = r.yMax - 4f;                 // hangs below
            else avail = Screen.height - 8f; // centred, either way counts
            // When the anchor already lies past the edge, avail is not positive and no scaling is
            // done; the shift below still runs.
            if (r.height > avail && avail > 0f)
            {
                float s = Mathf.Clamp(avail / r.height, minScale, 1f);
                this.Root.localScale = new Vector3(s, s, 1f);
                // The rectangle is measured again so the edge checks use the scaled size.
                r = ScreenRect();
            }

            // Keep the bar inside the screen edges.
            float dx = 0f, dy = 0f;
            // Horizontal shift: a bar starting at x = -10 moves right by 14 to keep a 4 px margin;
            // the left edge wins when both sides overflow.
            if (r.xMin < 4f) dx = 4f - r.xMin;
            else if (r.xMax > Screen.width - 4f) dx = (Screen.width - 4f) - r.xMax;
            // Vertically the top edge is checked first, so a bar taller than the screen is pushed
            // down from the top.
            if (r.yMax > Screen.height - 4f) dy = (Screen.height - 4f) - r.yMax;
            else if (r.yMin < 4f) dy = 4f - r.yMin;
            if (dx == 0f && dy == 0f) return;
            Vector3[] corners2 = new Vector3[4];
            this.Root.GetWorldCorners(corners2);
            // World units per screen pixel, from the new corners, turn the pixel shift into a
            // world position change.
            float perX = (corners2[2].x - corners2[0].x) / r.width;
            float perY = (corners2[2].y - corners2[0].y) / r.height;
            this.Root.position += new Vector3(dx * perX, dy * perY, 0f);
        }
    }

    /// <summary>Turns mouse wheel movement over its object into page steps.</summary>
    internal class WheelPager : MonoBehaviour, IScrollHandler
    {
        /// <summary>
        /// Set by NavBar to its step callback; with no callback, wheel movement does nothing.
        /// </summary>
        public Action<int> OnStep;

        public void OnScroll(PointerEventData eventData)
        {
            float delta = eventData.scrollDelta.y;
            if (Mathf.Abs(delta) < 0.01f) return;
            // Wheel up (positive y) steps back one page and wheel down steps forward, whatever the
            // size of the movement.
            OnStep?.Invoke(delta > 0f ? -1 : 1);
        }
    }
}

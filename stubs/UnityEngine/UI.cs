// Stand-in for Unity's UI, event and TextMeshPro types (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events, TMPro): components that hold their settings; no layout pass and no drawing.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 scrollDelta { get; set; }
    }

    public interface IScrollHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float fadeDuration;
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
        public Navigation navigation { get; set; }
    }

    public class Button : Selectable
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }

    /// <summary>Marks a parent whose children the engine lays out.</summary>
    public class LayoutGroup : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, so children keep whatever positions they were given; Unity lays out
        /// the children under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    public enum TextWrappingModes { NoWrap }

    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

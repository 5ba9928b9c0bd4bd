/*
 * Stand-in for TextMeshPro's UI text: a graphic that holds its text and the layout settings the
 * plugin sets. Nothing is drawn. Not TextMeshPro.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center, Bottom }

    public enum TextWrappingModes { Normal, NoWrap }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public bool richText { get; set; }
    }
}

// Stand-in for TextMesh Pro (TMPro), the engine's text package: a label holds what is set on it.
// Nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { BottomRight, Baseline }
    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }
}

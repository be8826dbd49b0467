// Stand-in of the Unity engine's TextMesh Pro package (namespace TMPro): texts, font assets and the
// dropdown hold their values; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16,
        SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    /// <summary>A TMP font asset; made from a Font with CreateFontAsset.</summary>
    public class TMP_FontAsset : UnityEngine.Object
    {
        private static TMP_FontAsset defaultAsset;

        public Font sourceFontFile { get; private set; }

        /// <summary>The asset a new text starts with (TMP's default "LiberationSans SDF").</summary>
        internal static TMP_FontAsset Default => defaultAsset != null
            ? defaultAsset
            : defaultAsset = new TMP_FontAsset { name = "LiberationSans SDF" };

        /// <summary>A dynamic asset drawing from the font; null for a null font.</summary>
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null) return null;
            return new TMP_FontAsset { sourceFontFile = font, name = font.name + " SDF" };
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = string.Empty;
        private TMP_FontAsset m_Font = TMP_FontAsset.Default;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public TMP_FontAsset font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        /// <summary>The older switch for textWrappingMode: on is Normal, off is NoWrap.</summary>
        public bool enableWordWrapping
        {
            get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public TMP_Text captionText { get; set; }
        public Graphic placeholder { get; set; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        /// <summary>
        /// The chosen option's index, kept within the options; -1 (no selection) is allowed only
        /// when a placeholder is set. Unchanged while there are no options.
        /// </summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0 || value == m_Value) return;
                m_Value = Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
                RefreshShownValue();
            }
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (string option in newOptions) options.Add(new OptionData(option));
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option in the caption, and the placeholder when nothing is chosen.</summary>
        public void RefreshShownValue()
        {
            bool chosen = m_Value >= 0 && m_Value < options.Count;
            if (captionText != null) captionText.text = chosen ? options[m_Value].text ?? string.Empty : string.Empty;
            if (placeholder != null) placeholder.enabled = !chosen;
        }
    }
}

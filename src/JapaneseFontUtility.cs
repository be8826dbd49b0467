using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds one Japanese font from the fonts installed on the machine and shares it with every text
/// of the session: a legacy Font for UnityEngine.UI.Text and a TMP font asset made from it.
/// </summary>
public static class JapaneseFontUtility
{
    // Family names in order of preference; the first ones installed are used.
    private static readonly string[] JapaneseFontNames =
    {
        "Noto Sans CJK JP",
        "Noto Sans JP",
        "Yu Gothic UI",
        "Yu Gothic",
        "Meiryo UI",
        "Meiryo",
        "MS Gothic",
        "MS PGothic",
        "Hiragino Sans",
        "Hiragino Kaku Gothic ProN",
        "Hiragino Kaku Gothic Pro",
        "IPAexGothic",
        "IPAGothic",
        "TakaoGothic"
    };

    private static Font legacyFont;
    private static TMP_FontAsset tmpFontAsset;
    private static Font tmpFontAssetSource;
    private static Font failedTmpFontAssetSource;

    /// <summary>
    /// The font is made on the first call and shared afterwards; size is only the dynamic font's
    /// default size, since a dynamic font renders at any text size. Never returns null: when no
    /// Japanese font is installed, the OS font lookup falls back to the engine's default font.
    /// </summary>
    public static Font GetLegacyFont(int size)
    {
        // A destroyed font compares equal to null, so it is made again.
        if (legacyFont != null)
        {
            return legacyFont;
        }

        string[] installedNames = GetInstalledJapaneseFontNames();
        string[] fontNames = installedNames.Length > 0 ? installedNames : JapaneseFontNames;
        legacyFont = Font.CreateDynamicFontFromOSFont(fontNames, Mathf.Max(1, size));
        if (installedNames.Length == 0)
        {
            Debug.LogWarning("No Japanese OS font found; the dynamic font falls back to the default font.");
        }

        return legacyFont;
    }

    /// <summary>
    /// The TMP asset is made once from the shared legacy font. It can still be null where TMP
    /// cannot build an asset from that font; ApplyTo then leaves texts as they are.
    /// </summary>
    public static TMP_FontAsset GetTmpFontAsset(int size)
    {
        Font font = GetLegacyFont(size);
        if (tmpFontAsset != null && tmpFontAssetSource == font)
        {
            return tmpFontAsset;
        }

        // One attempt per font, so a failed build is not retried for every text of the scene.
        if (font == null || failedTmpFontAssetSource == font)
        {
            return null;
        }

        tmpFontAssetSource = font;
        tmpFontAsset = TMP_FontAsset.CreateFontAsset(font);
        if (tmpFontAsset == null)
        {
            failedTmpFontAssetSource = font;
            Debug.LogWarning("Failed to create a TMP font asset from the Japanese font.");
            return null;
        }

        return tmpFontAsset;
    }

    /// <summary>
    /// Null texts are skipped, so callers can pass fields that the scene left empty.
    /// </summary>
    public static void ApplyTo(TMP_Text text)
    {
        if (text == null)
        {
            return;
        }

        TMP_FontAsset fontAsset = GetTmpFontAsset(Mathf.Max(1, Mathf.RoundToInt(text.fontSize)));
        if (fontAsset != null && text.font != fontAsset)
        {
            text.font = fontAsset;
        }
    }

    /// <summary>
    /// Inactive texts are included, so panels shown later (results, cards) already have the font.
    /// </summary>
    public static void ApplyToScene()
    {
        TMP_Text[] texts = Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < texts.Length; i++)
        {
            ApplyTo(texts[i]);
        }
    }

    private static string[] GetInstalledJapaneseFontNames()
    {
        string[] installedNames = Font.GetOSInstalledFontNames();
        List<string> matches = new List<string>();
        if (installedNames == null)
        {
            return matches.ToArray();
        }

        // Kept in the order of preference, not in the order the OS lists them. Names compare without
        // case, spaces, hyphens or underscores, and a family's styled names ("Noto Sans CJK JP
        // Bold", a file name such as "NotoSansJP-Regular") match it too, after its own name.
        for (int i = 0; i < JapaneseFontNames.Length; i++)
        {
            string familyKey = NormalizeFontName(JapaneseFontNames[i]);
            for (int pass = 0; pass < 2; pass++)
            {
                for (int j = 0; j < installedNames.Length; j++)
                {
                    string installedName = installedNames[j];
                    if (string.IsNullOrEmpty(installedName) || matches.Contains(installedName))
                    {
                        continue;
                    }

                    string installedKey = NormalizeFontName(installedName);
                    bool isMatch = pass == 0 ? installedKey == familyKey : installedKey.StartsWith(familyKey, System.StringComparison.Ordinal);
                    if (isMatch)
                    {
                        matches.Add(installedName);
                    }
                }
            }
        }

        return matches.ToArray();
    }

    private static string NormalizeFontName(string fontName)
    {
        return fontName.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty).ToLowerInvariant();
    }
}

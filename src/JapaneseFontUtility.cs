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
    /// The TMP asset is made once from the shared legacy font.
    /// </summary>
    public static TMP_FontAsset GetTmpFontAsset(int size)
    {
        if (tmpFontAsset == null)
        {
            tmpFontAsset = TMP_FontAsset.CreateFontAsset(GetLegacyFont(size));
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

    /// <summary>
    /// The installed Japanese fonts, in the order of preference of the list above.
    /// </summary>
    private static string[] GetInstalledJapaneseFontNames()
    {
        List<string> installedNames = new List<string>(Font.GetOSInstalledFontNames() ?? new string[0]);
        List<string> matches = new List<string>();
        foreach (string fontName in JapaneseFontNames)
        {
            if (installedNames.Exists(installed => string.Equals(installed, fontName, System.StringComparison.OrdinalIgnoreCase)))
            {
                matches.Add(fontName);
            }
        }

        return matches.ToArray();
    }
}

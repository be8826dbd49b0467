// Stand-in of the Unity engine: Font, the legacy dynamic font. It names the OS fonts it would draw with;
// nothing is rasterised.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        private static string[] installedNames;

        public Font() { }
        public Font(string name) { this.name = name; }

        /// <summary>The OS font names a dynamic font asks for, in order of preference.</summary>
        public string[] fontNames { get; set; } = Array.Empty<string>();
        public bool dynamic { get; private set; }
        public int fontSize { get; private set; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) =>
            CreateDynamicFontFromOSFont(new[] { fontname }, size);

        /// <summary>
        /// Makes a dynamic font that asks the OS for the given names in turn; never null (with none
        /// installed, the OS's default font would be drawn). Its name is the first installed name
        /// given, else the first name given.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            string[] names = fontnames ?? Array.Empty<string>();
            string[] installed = GetOSInstalledFontNames();
            string chosen = Array.Find(names, n => n != null && Array.IndexOf(installed, n) >= 0)
                ?? Array.Find(names, n => !string.IsNullOrEmpty(n)) ?? string.Empty;
            return new Font(chosen) { fontNames = (string[])names.Clone(), dynamic = true, fontSize = size };
        }

        /// <summary>
        /// The names of the fonts installed on this machine: the families that fc-list reports,
        /// else the file names (without extension) of the font files under the usual font folders;
        /// empty when there are none. Read once and kept.
        /// </summary>
        public static string[] GetOSInstalledFontNames()
        {
            if (installedNames == null)
            {
                List<string> names = ReadFcList() ?? ScanFontFolders();
                names.Sort(StringComparer.OrdinalIgnoreCase);
                installedNames = names.ToArray();
            }
            return (string[])installedNames.Clone();
        }

        private static List<string> ReadFcList()
        {
            try
            {
                var info = new ProcessStartInfo("fc-list", ": family")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using Process process = Process.Start(info);
                if (process == null) return null;
                process.ErrorDataReceived += (_, _) => { };
                process.BeginErrorReadLine();
                var reading = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(5000))
                {
                    try { process.Kill(); } catch (InvalidOperationException) { }
                    return null;
                }
                if (process.ExitCode != 0) return null;
                var names = new List<string>();
                foreach (string line in reading.Result.Split('\n'))
                {
                    // One font a line: its family names, comma-separated (commas inside a name are escaped).
                    foreach (string part in line.Replace("\\,", "\u0001").Split(','))
                    {
                        string family = part.Replace('\u0001', ',').Trim();
                        if (family.Length > 0 && !names.Contains(family)) names.Add(family);
                    }
                }
                return names;
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is IOException || e is InvalidOperationException)
            {
                return null;
            }
        }

        private static List<string> ScanFontFolders()
        {
            var folders = new List<string> { "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "/System/Library/Fonts" };
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (home.Length > 0) folders.AddRange(new[] { Path.Combine(home, ".fonts"), Path.Combine(home, ".local", "share", "fonts") });
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (windows.Length > 0) folders.Add(Path.Combine(windows, "Fonts"));
            var names = new List<string>();
            foreach (string folder in folders)
            {
                if (!Directory.Exists(folder)) continue;
                try
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string ext = Path.GetExtension(file).ToLowerInvariant();
                        if (ext != ".ttf" && ext != ".otf" && ext != ".ttc" && ext != ".otc") continue;
                        string fontName = Path.GetFileNameWithoutExtension(file);
                        if (!names.Contains(fontName)) names.Add(fontName);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                }
            }
            return names;
        }
    }
}

// The host's commands: input for the next frames, frames of 1/60 s, and a look at the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    public const float FrameSeconds = 1f / 60f;

    /// <summary>Runs one command line; returns what to print, or null.</summary>
    public static string Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        string name = string.Join(" ", words.Skip(1).Take(words.Length - (words[0] == "pick" ? 2 : 1)));
        switch (words[0])
        {
            case "move" when words.Length == 3 && TryFloat(words[1], out float x) && TryFloat(words[2], out float y):
                Move(x, y);
                return null;
            case "key" when words.Length == 2:
                return Key(words[1]);
            case "click" when words.Length >= 2:
                return Click(name);
            case "pick" when words.Length >= 3 && int.TryParse(words[words.Length - 1], out int n):
                return Pick(name, n);
            case "wait" when words.Length == 2 && TryFloat(words[1], out float seconds):
                Wait(seconds);
                return null;
            case "screen" when words.Length == 1:
                return Screen();
            default:
                return "unknown command: " + line.Trim() + " (move X Y, key NAME, click NAME, pick NAME N, wait SECONDS, screen)";
        }
    }

    /// <summary>Holds the horizontal and vertical axes until changed.</summary>
    public static void Move(float x, float y)
    {
        EngineHost.SetAxis("Horizontal", Mathf.Clamp(x, -1f, 1f));
        EngineHost.SetAxis("Vertical", Mathf.Clamp(y, -1f, 1f));
    }

    /// <summary>Presses a key (a KeyCode name) for one frame and plays that frame.</summary>
    public static string Key(string name)
    {
        if (!Enum.TryParse(name, true, out KeyCode key) || int.TryParse(name, out _)) return "no key named " + name;
        EngineHost.PressKey(key);
        Frame();
        return null;
    }

    /// <summary>
    /// Clicks the button of that object name as the event system would: only when it is active,
    /// enabled and interactable and no CanvasGroup on it or above it (up to one that ignores its
    /// parents) takes away interaction or raycasts. Then plays one frame.
    /// </summary>
    public static string Click(string name)
    {
        Button[] buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Where(b => b != null && b.gameObject.name == name).ToArray();
        if (buttons.Length == 0) return "no button named " + name;
        Button button = buttons.FirstOrDefault(b => b.gameObject.activeInHierarchy) ?? buttons[0];
        string why = !button.gameObject.activeInHierarchy ? "it is not active"
            : !button.enabled ? "its Button is disabled"
            : !button.interactable ? "it is not interactable"
            : null;
        for (Transform t = button.transform; why == null && t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group == null || !group.enabled) continue;
            if (!group.interactable || !group.blocksRaycasts) why = "the CanvasGroup on " + t.gameObject.name + " blocks it";
            if (group.ignoreParentGroups) break;
        }

        if (why != null) return "can't click " + name + ": " + why;
        button.onClick.Invoke();
        Frame();
        return null;
    }

    /// <summary>Chooses item n in the dropdown of that object name, then plays one frame.</summary>
    public static string Pick(string name, int n)
    {
        TMP_Dropdown dropdown = UnityEngine.Object.FindObjectsByType<TMP_Dropdown>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .FirstOrDefault(d => d != null && d.gameObject.name == name);
        if (dropdown == null) return "no dropdown named " + name;
        if (!dropdown.gameObject.activeInHierarchy) return "can't pick in " + name + ": it is not active";
        if (n < 0 || n >= dropdown.options.Count) return "no item " + n + " in " + name + " (0 to " + (dropdown.options.Count - 1) + ")";
        dropdown.value = n;
        Frame();
        return null;
    }

    /// <summary>Plays that many seconds of frames of 1/60 s.</summary>
    public static void Wait(float seconds)
    {
        for (int i = Mathf.RoundToInt(seconds / FrameSeconds); i > 0; i--) Frame();
    }

    public static void Frame() => EngineHost.Frame(FrameSeconds);

    /// <summary>
    /// The scene, time scale, player, the active root objects outside the canvases counted by
    /// name, the music playing, and every active text on the canvases with its object's name.
    /// </summary>
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene: " + SceneManager.GetActiveScene().name);
        sb.AppendLine("timeScale: " + Num(Time.timeScale));
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        PlayerStats stats = player != null ? player.GetComponent<PlayerStats>() : null;
        sb.AppendLine(player == null ? "player: none"
            : "player: at (" + Num(player.transform.position.x) + ", " + Num(player.transform.position.y) + ")"
              + (stats != null ? " HP " + Num(stats.currentHealth) + "/" + Num(stats.maxHealth) : string.Empty));

        SortedDictionary<string, int> counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
        List<Transform> canvases = new List<Transform>();
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (t == null || t.parent != null || !t.gameObject.activeInHierarchy) continue;
            if (t.GetComponent<Canvas>() != null || t is RectTransform)
            {
                canvases.Add(t);
                continue;
            }

            string kind = t.gameObject.name.Replace("(Clone)", string.Empty).Trim();
            counts[kind] = counts.TryGetValue(kind, out int count) ? count + 1 : 1;
        }

        sb.AppendLine("objects: " + (counts.Count == 0 ? "none" : string.Join(", ", counts.Select(c => c.Key + " x" + c.Value))));
        AudioSource music = AudioManager.TryGetExistingInstance(out AudioManager audio) ? StageScene.GetField<AudioSource>(audio, "bgmSource") : null;
        sb.AppendLine("music: " + (music != null && music.isPlaying && music.clip != null ? music.clip.name : "none"));
        sb.AppendLine("texts:");
        foreach (Transform canvas in canvases) AppendTexts(canvas, sb);
        return sb.ToString().TrimEnd();
    }

    static void AppendTexts(Transform t, StringBuilder sb)
    {
        if (!t.gameObject.activeSelf) return;
        TMP_Text tmp = t.GetComponent<TMP_Text>();
        if (tmp != null && tmp.enabled) sb.AppendLine("  " + t.gameObject.name + ": " + Escape(tmp.text));
        Text text = t.GetComponent<Text>();
        if (text != null && text.enabled) sb.AppendLine("  " + t.gameObject.name + ": " + Escape(text.text));
        for (int i = 0; i < t.childCount; i++) AppendTexts(t.GetChild(i), sb);
    }

    static string Escape(string text) => (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n");

    static string Num(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    static bool TryFloat(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}

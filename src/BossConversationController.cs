using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the scene's boss conversation: play stops, each line shows in a box on the Canvas until a
/// key or click, then the box goes away and play resumes. The spawner runs PlayConversation inside
/// its own coroutine, so an inactive controller can still play.
/// </summary>
public class BossConversationController : MonoBehaviour
{
    // Filled by the scene, one entry per box; blank entries are skipped.
    public List<string> lines = new List<string>();

    private static readonly Vector2 BoxSize = new Vector2(1400f, 260f);
    private static readonly Color BoxColor = new Color(0f, 0f, 0f, 0.8f);
    private const float BoxBottomMargin = 60f;
    private const int LineFontSize = 40;

    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Blank lines are not shown, so a list of only blank lines has nothing to say.
    /// </summary>
    public bool HasConversationContent
    {
        get
        {
            if (lines == null)
            {
                return false;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(lines[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The scene's controller, inactive ones included; without one, a new empty controller is made,
    /// which has nothing to say.
    /// </summary>
    public static BossConversationController FindOrCreate()
    {
        BossConversationController existing = FindFirstObjectByType<BossConversationController>(FindObjectsInactive.Include);
        if (existing != null)
        {
            return existing;
        }

        GameObject controllerObject = new GameObject("BossConversationController");
        return controllerObject.AddComponent<BossConversationController>();
    }

    /// <summary>
    /// Ends at once when already playing or with nothing to say. The waits are plain frames, which
    /// still come while timeScale is 0.
    /// </summary>
    public IEnumerator PlayConversation()
    {
        if (IsPlaying || !HasConversationContent)
        {
            yield break;
        }

        IsPlaying = true;
        float resumeTimeScale = Time.timeScale;
        Time.timeScale = 0f;

        GameObject box = CreateBox(out Text lineText);
        for (int i = 0; i < lines.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
            {
                continue;
            }

            if (lineText != null)
            {
                lineText.text = lines[i];
            }

            // One frame passes before input is read, so the press that closed the previous line
            // does not also close this one.
            do
            {
                yield return null;
                // Something that set its own scale meanwhile (a hit stop ending, the upgrade cards
                // closing) is what play resumes at; play itself stays stopped.
                if (Time.timeScale != 0f)
                {
                    resumeTimeScale = Time.timeScale;
                    Time.timeScale = 0f;
                }
            }
            while (!(Input.anyKeyDown || Input.GetMouseButtonDown(0)));
        }

        if (box != null)
        {
            Destroy(box);
        }

        // A stage that ended meanwhile keeps the timeScale that its end set.
        if (GameManager.Instance == null || !GameManager.Instance.IsGameOver)
        {
            Time.timeScale = resumeTimeScale;
        }

        IsPlaying = false;
    }

    private GameObject CreateBox(out Text lineText)
    {
        // Without a Canvas the lines are not shown, but the conversation still waits for them.
        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            lineText = null;
            return null;
        }

        GameObject box = new GameObject("BossConversationBox", typeof(RectTransform));
        box.transform.SetParent(canvas.transform, false);
        // Last sibling draws over the HUD.
        box.transform.SetAsLastSibling();
        RectTransform boxRect = box.GetComponent<RectTransform>();
        boxRect.anchorMin = new Vector2(0.5f, 0f);
        boxRect.anchorMax = new Vector2(0.5f, 0f);
        boxRect.pivot = new Vector2(0.5f, 0f);
        boxRect.anchoredPosition = new Vector2(0f, BoxBottomMargin);
        boxRect.sizeDelta = BoxSize;

        Image background = box.AddComponent<Image>();
        background.color = BoxColor;

        GameObject textObject = new GameObject("LineText", typeof(RectTransform));
        textObject.transform.SetParent(box.transform, false);
        RectTransform textRect = textObject.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(40f, 28f);
        textRect.offsetMax = new Vector2(-40f, -28f);

        lineText = textObject.AddComponent<Text>();
        lineText.font = JapaneseFontUtility.GetLegacyFont(LineFontSize);
        lineText.fontSize = LineFontSize;
        lineText.alignment = TextAnchor.MiddleLeft;
        lineText.color = Color.white;
        lineText.horizontalOverflow = HorizontalWrapMode.Wrap;
        lineText.verticalOverflow = VerticalWrapMode.Overflow;
        lineText.raycastTarget = false;
        lineText.text = string.Empty;
        return box;
    }
}

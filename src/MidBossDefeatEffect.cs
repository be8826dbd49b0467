/*
 * Plays a defeat effect for the two mid-boss kinds. A component on the enemy stops a second play
 * and forwards to a single runner kept across scene loads. The runner shakes the CameraFollow
 * camera and, for EnemyF, flashes the screen white. It then drops Time.timeScale to 0.05 for a
 * short real-time hit stop and restores it. A static flag makes any defeat arriving during a
 * running hit stop skip its whole effect, shake included.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public enum MidBossDefeatKind
{
    EnemyE,
    EnemyF
}

public class MidBossDefeatEffect : MonoBehaviour
{
    [SerializeField] private MidBossDefeatKind defeatKind = MidBossDefeatKind.EnemyE;
    [SerializeField] private bool enableDebugLog = true;

    private bool effectPlayed;

    public string DebugName => defeatKind.ToString();

    /// <summary>
    /// Also resets effectPlayed, so a reconfigured component can play again.
    /// </summary>
    public void Configure(MidBossDefeatKind kind, bool debugLog)
    {
        defeatKind = kind;
        enableDebugLog = debugLog;
        effectPlayed = false;
    }

    /// <summary>
    /// Plays at most once per Configure; repeat calls only log.
    /// </summary>
    public void PlayDefeatEffect()
    {
        if (effectPlayed)
        {
            if (enableDebugLog)
            {
                Debug.Log("MidBossDefeatEffect already played, skip");
            }
            return;
        }

        effectPlayed = true;
        if (enableDebugLog)
        {
            Debug.Log("MidBossDefeatEffect Play: " + defeatKind);
        }

        MidBossDefeatEffectRunner.Play(defeatKind, enableDebugLog);
    }
}

class MidBossDefeatEffectRunner : MonoBehaviour
{
    /// <summary>
    /// Created on first use; DontDestroyOnLoad lets its coroutines keep running through a scene
    /// change.
    /// </summary>
    private static MidBossDefeatEffectRunner instance;
    /// <summary>
    /// Static and shared by all calls; it stays set for the whole of PlayRoutine.
    /// </summary>
    private static bool isHitStopping;

    private Image flashImage;

    public static void Play(MidBossDefeatKind kind, bool enableDebugLog)
    {
        MidBossDefeatEffectRunner runner = GetOrCreateInstance();
        runner.StartCoroutine(runner.PlayRoutine(kind, enableDebugLog));
    }

    static MidBossDefeatEffectRunner GetOrCreateInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject runnerObject = new GameObject("MidBossDefeatEffectRunner");
        DontDestroyOnLoad(runnerObject);
        instance = runnerObject.AddComponent<MidBossDefeatEffectRunner>();
        return instance;
    }

    IEnumerator PlayRoutine(MidBossDefeatKind kind, bool enableDebugLog)
    {
        if (isHitStopping)
        {
            if (enableDebugLog)
            {
                Debug.Log("HitStop skipped because already running");
            }
            yield break;
        }

        isHitStopping = true;

        // EnemyF versus EnemyE: hit stop 0.08 vs 0.05 s real time, shake 0.2 vs 0.15 s, strength
        // 0.18 vs 0.12.
        bool larger = kind == MidBossDefeatKind.EnemyF;
        var hitStopDuration = larger ? 0.08f : 0.05f;
        var shakeDuration = larger ? 0.2f : 0.15f;
        var shakeStrength = larger ? 0.18f : 0.12f;

        if (enableDebugLog)
        {
            Debug.Log("MidBoss Defeated: " + kind);
            Debug.Log("Hit Stop Start");
            Debug.Log("Camera Shake Start");
        }

        CameraFollow cameraFollow = FindFirstObjectByType<CameraFollow>();
        if (cameraFollow != null)
        {
            cameraFollow.Shake(shakeDuration, shakeStrength);
        }

        if (larger)
        {
            StartCoroutine(PlayWhiteFlash());
        }

        // A time scale of 0 skips the hit stop. A game over at the start, or during the wait,
        // leaves the time scale untouched. The restore writes back the value seen before the stop,
        // overwriting any change made during it.
        float previousTimeScale = Time.timeScale;
        if (previousTimeScale > 0f)
        {
            if (GameManager.Instance == null || !GameManager.Instance.IsGameOver)
            {
                Time.timeScale = 0.05f;
                // A realtime wait is needed because a scaled wait at 0.05 would last twenty times
                // longer.
                yield return new WaitForSecondsRealtime(hitStopDuration);

                if (GameManager.Instance == null || !GameManager.Instance.IsGameOver)
                {
                    Time.timeScale = previousTimeScale;
                }
            }
        }

        if (enableDebugLog)
        {
            Debug.Log("HitStop End");
        }

        isHitStopping = false;
    }

    /// <summary>
    /// Fades up to alpha 0.2 over 0.03 s and back to 0 over 0.08 s, moved last among its siblings
    /// so it draws above them.
    /// </summary>
    IEnumerator PlayWhiteFlash()
    {
        Image image = GetOrCreateFlashImage();
        if (image == null)
        {
            yield break;
        }

        image.gameObject.SetActive(true);
        image.transform.SetAsLastSibling();

        yield return LerpFlashAlpha(0f, 0.2f, 0.03f);
        yield return LerpFlashAlpha(0.2f, 0f, 0.08f);

        // The canvas, and the image with it, may be gone by now, e.g. after a scene change.
        if (image != null)
        {
            image.gameObject.SetActive(false);
        }
    }

    IEnumerator LerpFlashAlpha(float from, float to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Unscaled time keeps the flash at its real length while the hit stop slows the game.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / Mathf.Max(0.001f, duration));
            SetFlashAlpha(Mathf.Lerp(from, to, t));
            yield return null;
        }

        // Covers a zero or negative duration, where the loop never runs.
        SetFlashAlpha(to);
    }

    Image GetOrCreateFlashImage()
    {
        if (flashImage != null)
        {
            return flashImage;
        }

        // An existing canvas is reused; a new overlay canvas with sorting order 5000 is created
        // when none exists or the first one found is in the world, where it would not cover the
        // screen.
        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
        {
            GameObject canvasObject = new GameObject("MidBossFlashCanvas");
            canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 5000;
            canvasObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }

        GameObject flashObject = new GameObject("MidBossWhiteFlash");
        flashObject.transform.SetParent(canvas.transform, false);
        flashImage = flashObject.AddComponent<Image>();
        // Not a raycast target, so it never blocks clicks on the UI beneath it.
        flashImage.raycastTarget = false;

        RectTransform rectTransform = flashImage.rectTransform;
        // Stretches over the whole canvas with no margins.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;

        SetFlashAlpha(0f);
        // Starts hidden at alpha 0 and is cached; once destroyed, the Unity null check makes the
        // next call build a new one.
        flashObject.SetActive(false);

        return flashImage;
    }

    void SetFlashAlpha(float alpha)
    {
        if (flashImage != null)
        {
            flashImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha));
        }
    }
}

/*
 * Keeps one persistent audio player that maps string keys to clips for background music, sound
 * effects and looping voice, and plays them on its own audio sources. Callers reach it through
 * Instance, which finds or creates the object on demand, and Awake makes sure that only the first
 * instance stays alive across scene loads. Play calls rebuild the key tables from the serialized
 * lists each time, so entries edited at runtime take effect at once. Volumes are read from
 * SaveDataManager on each get and written to it on each set. One frame after startup and after
 * each scene load, every Button found, inactive ones included, gets a ButtonAudioFeedback
 * configured with a click sound key inferred from its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Pairs a music key with its clip. An entry with a blank key or no clip is skipped when the lookup
/// is built, and a later entry with the same key replaces an earlier one.
/// </summary>
[Serializable]
public class BGMEntry
{
    public string key;
    public AudioClip clip;
}

/// <summary>
/// Pairs a sound effect or voice key with its clip, filtered the same way as BGMEntry when the
/// lookups are built.
/// </summary>
[Serializable]
public class AudioEntry
{
    public string key;
    public AudioClip clip;
}

public class AudioManager : MonoBehaviour
{
    public const string BGMVolumeKey = "BGMVolume";
    public const string SEVolumeKey = "SEVolume";
    public const string VoiceVolumeKey = "VoiceVolume";
    public const float DefaultBGMVolume = 0.3f;
    public const float DefaultSEVolume = 0.3f;
    public const float DefaultVoiceVolume = 1f;

    /// <summary>
    /// Cached singleton, set by Awake or filled lazily by Instance and TryGetExistingInstance.
    /// </summary>
    private static AudioManager instance;

    [Header("BGM Entries")]
    [SerializeField] private List<BGMEntry> bgmEntries = new List<BGMEntry>();

    [Header("SE Entries")]
    [SerializeField] private List<AudioEntry> seEntries = new List<AudioEntry>();

    [Header("Voice Entries")]
    [SerializeField] private List<AudioEntry> voiceEntries = new List<AudioEntry>();

    [Header("Audio Sources")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource seSource;
    [SerializeField] private AudioSource voiceSource;

    /// <summary>
    /// Key-to-clip tables refilled by RebuildLookups from the serialized lists before each play
    /// call.
    /// </summary>
    private readonly Dictionary<string, AudioClip> bgmLookup = new Dictionary<string, AudioClip>();
    private readonly Dictionary<string, AudioClip> seLookup = new Dictionary<string, AudioClip>();
    private readonly Dictionary<string, AudioClip> voiceLookup = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Unscaled time at which each key last passed the cooldown check in PlayLimitedSE.
    /// </summary>
    private readonly Dictionary<string, float> limitedSELastPlayTimes = new Dictionary<string, float>();
    /// <summary>
    /// One dedicated looping source per loop SE key. It is created on the first StartLoopSE for
    /// that key and reused afterwards, and stopping a loop keeps its entry.
    /// </summary>
    private readonly Dictionary<string, AudioSource> loopSESources = new Dictionary<string, AudioSource>();
    /// <summary>
    /// Scale last passed to StartLoopSE for each key, so SetSEVolume can recompute each loop's
    /// volume as the SE volume times this scale.
    /// </summary>
    private readonly Dictionary<string, float> loopSEVolumeScales = new Dictionary<string, float>();
    /// <summary>
    /// The running fade-in or fade-out. A new fade stops it first, so two fades never drive the BGM
    /// volume at the same time.
    /// </summary>
    private Coroutine bgmFadeCoroutine;
    private Coroutine attachButtonFeedbackCoroutine;
    /// <summary>
    /// Clip PlayBGM last switched to, used to tell whether a request is for the track already
    /// playing.
    /// </summary>
    private AudioClip currentBGMClip;
    /// <summary>
    /// Voice key now looping, compared in PlayVoiceLoop so that a repeated request does not restart
    /// the clip.
    /// </summary>
    private string currentVoiceKey;

    public static AudioManager Instance
    {
        // Returns the cached instance, otherwise the first one in the scene, otherwise a new
        // GameObject with a fresh AudioManager. The new component's Awake runs during
        // AddComponent, so it registers itself and survives scene loads, but its entry lists start
        // empty, so every key it is asked for logs a warning.
        get
        {
            if (instance != null)
            {
                return instance;
            }

            instance = FindFirstObjectByType<AudioManager>();
            if (instance != null)
            {
                return instance;
            }

            GameObject audioManagerObject = new GameObject("AudioManager");
            instance = audioManagerObject.AddComponent<AudioManager>();
            return instance;
        }
    }

    /// <summary>
    /// Unlike Instance, this never creates an object and returns false when none exists in the
    /// scene.
    /// </summary>
    public static bool TryGetExistingInstance(out AudioManager audioManager)
    {
        if (instance == null)
        {
            instance = FindFirstObjectByType<AudioManager>();
        }

        audioManager = instance;
        return audioManager != null;
    }

    private void Awake()
    {
        // A duplicate, such as a second copy placed in a reloaded scene, destroys its whole
        // GameObject and leaves the first instance in charge.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        // Sources must exist before ApplySavedVolumes writes their volumes.
        AssignMissingAudioEntries();
        EnsureAudioSources();
        RebuildLookups();
        ApplySavedVolumes();
        // Covers the buttons of the scene already open at startup. Later scenes are handled by
        // OnSceneLoaded.
        attachButtonFeedbackCoroutine = StartCoroutine(AttachButtonFeedbackAfterSceneLoad());
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void PlayBGM(string bgmKey, float fadeDuration = 0.5f)
    {
        if (string.IsNullOrWhiteSpace(bgmKey))
        {
            return;
        }

        // Rebuilt on every call, so a key added to bgmEntries at runtime is found.
        RebuildLookups();

        if (!bgmLookup.TryGetValue(bgmKey, out AudioClip clip) || clip == null)
        {
            Debug.LogWarning("BGM key is not registered: " + bgmKey);
            return;
        }

        PlayBGM(clip, fadeDuration);
    }

    public void PlayBGM(AudioClip clip, float fadeDuration = 0.5f)
    {
        EnsureAudioSources();

        if (clip == null || bgmSource == null)
        {
            return;
        }

        // A request for the track already playing only refreshes its volume instead of restarting
        // it. currentBGMClip is null during a fade-out, so asking again for a track that is fading
        // out restarts it with a new fade.
        if (currentBGMClip == clip && bgmSource.clip == clip && bgmSource.isPlaying)
        {
            bgmSource.volume = GetBGMVolume();
            return;
        }

        if (bgmFadeCoroutine != null)
        {
            StopCoroutine(bgmFadeCoroutine);
        }

        // A negative duration becomes 0, which FadeVolume treats as an instant change.
        bgmFadeCoroutine = StartCoroutine(FadeToBGM(clip, Mathf.Max(0f, fadeDuration)));
    }

    public void StopBGM(float fadeDuration = 0.5f)
    {
        FadeOutBGM(fadeDuration);
    }

    public void FadeOutBGM(float fadeDuration)
    {
        EnsureAudioSources();

        if (bgmSource == null)
        {
            return;
        }

        if (bgmFadeCoroutine != null)
        {
            StopCoroutine(bgmFadeCoroutine);
        }

        bgmFadeCoroutine = StartCoroutine(FadeOutCurrentBGM(Mathf.Max(0f, fadeDuration)));
    }

    public void PlaySE(string key)
    {
        PlaySE(key, 1f);
    }

    /// <summary>
    /// PlayOneShot lets clips overlap on the shared SE source. The result is the source volume (the
    /// saved SE volume) times the clamped scale, so an SE volume of 0.3 and a scale of 0.5 give
    /// 0.15.
    /// </summary>
    public void PlaySE(string key, float volumeScale)
    {
        EnsureAudioSources();
        RebuildLookups();

        if (seSource == null || string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (!seLookup.TryGetValue(key, out AudioClip clip) || clip == null)
        {
            Debug.LogWarning("SE key is not registered: " + key);
            return;
        }

        seSource.PlayOneShot(clip, Mathf.Clamp01(volumeScale));
    }

    /// <summary>
    /// Drops a request when the same key played less than cooldown seconds ago, measured in
    /// unscaled time, so it still works while timeScale is 0. With a cooldown of 0.1, calls at 1.00
    /// and 1.05 play once, and a call at 1.12 plays again. The time is recorded before PlaySE, so a
    /// key that fails to play still starts its cooldown.
    /// </summary>
    public void PlayLimitedSE(string key, float cooldown)
    {
        float safeCooldown = Mathf.Max(0f, cooldown);
        if (limitedSELastPlayTimes.TryGetValue(key, out var lastPlayedTime) &&
            Time.unscaledTime - lastPlayedTime < safeCooldown)
        {
            return;
        }

        limitedSELastPlayTimes[key] = Time.unscaledTime;
        PlaySE(key);
    }

    public void StartLoopSE(string key)
    {
        StartLoopSE(key, 1f);
    }

    public void StartLoopSE(string key, float volumeScale)
    {
        EnsureAudioSources();
        RebuildLookups();

        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (!seLookup.TryGetValue(key, out AudioClip clip) || clip == null)
        {
            Debug.LogWarning("Loop SE key is not registered: " + key);
            return;
        }

        // A source destroyed elsewhere reads as null and is replaced with a new one.
        if (!loopSESources.TryGetValue(key, out AudioSource source) || source == null)
        {
            source = CreateAudioSource("LoopSE_" + key);
            source.loop = true;
            source.playOnAwake = false;
            loopSESources[key] = source;
        }

        float safeVolumeScale = Mathf.Clamp01(volumeScale);
        loopSEVolumeScales[key] = safeVolumeScale;
        source.clip = clip;
        // The volume and saved scale are updated on every call. Play is skipped when the loop is
        // already running.
        source.volume = GetSEVolume() * safeVolumeScale;

        if (!source.isPlaying)
        {
            source.Play();
        }
    }

    /// <summary>
    /// Stops the loop and clears its clip but keeps the source and its saved scale for a later
    /// StartLoopSE.
    /// </summary>
    public void StopLoopSE(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (loopSESources.TryGetValue(key, out AudioSource source) && source != null)
        {
            source.Stop();
            source.clip = null;
        }
    }

    public void StopAllLoopSE()
    {
        foreach (AudioSource source in loopSESources.Values)
        {
            if (source == null)
            {
                continue;
            }

            source.Stop();
            source.clip = null;
        }
    }

    /// <summary>
    /// A repeat of the current key while it is playing only refreshes the volume. Any other key
    /// stops the current voice and loops the new clip.
    /// </summary>
    public void PlayVoiceLoop(string key)
    {
        EnsureAudioSources();
        RebuildLookups();

        if (voiceSource == null || string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (currentVoiceKey == key && voiceSource.isPlaying)
        {
            voiceSource.volume = GetVoiceVolume();
            return;
        }

        if (!voiceLookup.TryGetValue(key, out AudioClip clip) || clip == null)
        {
            Debug.LogWarning("Voice key is not registered: " + key);
            return;
        }

        voiceSource.Stop();
        voiceSource.clip = clip;
        voiceSource.loop = true;
        voiceSource.volume = GetVoiceVolume();
        currentVoiceKey = key;
        voiceSource.Play();
    }

    public void StopVoice()
    {
        if (voiceSource != null)
        {
            voiceSource.Stop();
            voiceSource.clip = null;
        }

        // Clearing the key makes a later PlayVoiceLoop with the same key start fresh instead of
        // being treated as already playing.
        currentVoiceKey = string.Empty;
    }

    /// <summary>
    /// Read on each call, with DefaultBGMVolume passed as the fallback.
    /// </summary>
    public float GetBGMVolume()
    {
        return SaveDataManager.GetFloat(BGMVolumeKey, DefaultBGMVolume);
    }

    /// <summary>
    /// Clamps the value to 0..1, stores it and saves immediately, then applies it to bgmSource.
    /// </summary>
    public void SetBGMVolume(float value)
    {
        SaveDataManager.SetFloat(BGMVolumeKey, Mathf.Clamp01(value));
        SaveDataManager.SaveNow();

        if (bgmSource != null)
        {
            bgmSource.volume = GetBGMVolume();
        }
    }

    public float GetSEVolume()
    {
        return SaveDataManager.GetFloat(SEVolumeKey, DefaultSEVolume);
    }

    /// <summary>
    /// Also rescales every loop source by its saved scale: an SE volume of 0.8 with a scale of 0.5
    /// gives 0.4.
    /// </summary>
    public void SetSEVolume(float value)
    {
        SaveDataManager.SetFloat(SEVolumeKey, Mathf.Clamp01(value));
        SaveDataManager.SaveNow();

        if (seSource != null)
        {
            seSource.volume = GetSEVolume();
        }

        foreach (var loopSource in loopSESources)
        {
            if (loopSource.Value == null)
            {
                continue;
            }

            // A key with no saved scale counts as 1.
            float volumeScale = loopSEVolumeScales.TryGetValue(loopSource.Key, out var savedVolumeScale)
                ? savedVolumeScale
                : 1f;
            loopSource.Value.volume = GetSEVolume() * volumeScale;
        }
    }

    public float GetVoiceVolume()
    {
        return SaveDataManager.GetFloat(VoiceVolumeKey, DefaultVoiceVolume);
    }

    public void SetVoiceVolume(float value)
    {
        SaveDataManager.SetFloat(VoiceVolumeKey, Mathf.Clamp01(value));
        SaveDataManager.SaveNow();

        if (voiceSource != null)
        {
            voiceSource.volume = GetVoiceVolume();
        }
    }

    [ContextMenu("Reset Voice Volume To Default")]
    public void ResetVoiceVolumeToDefault()
    {
        SetVoiceVolume(DefaultVoiceVolume);
    }

    /// <summary>
    /// Each setter saves separately, so this saves three times before logging the result.
    /// </summary>
    [ContextMenu("Reset Audio Settings To Default")]
    public void ResetAudioSettings()
    {
        SetBGMVolume(DefaultBGMVolume);
        SetSEVolume(DefaultSEVolume);
        SetVoiceVolume(DefaultVoiceVolume);
        LogLoadedAudioSettings();
    }

    /// <summary>
    /// Fades the current track out, swaps in the new clip at volume 0, and fades it in over the
    /// same duration, so a switch can take up to twice fadeDuration. When nothing is playing, the
    /// fade-out is skipped.
    /// </summary>
    private IEnumerator FadeToBGM(AudioClip nextClip, float fadeDuration)
    {
        float targetVolume = GetBGMVolume();

        if (bgmSource.isPlaying && bgmSource.clip != null)
        {
            yield return FadeVolume(bgmSource.volume, 0f, fadeDuration);
        }

        bgmSource.Stop();
        bgmSource.clip = nextClip;
        bgmSource.loop = true;
        bgmSource.volume = 0f;
        currentBGMClip = nextClip;
        bgmSource.Play();

        yield return FadeVolume(0f, targetVolume, fadeDuration);
        bgmSource.volume = targetVolume;
        // Cleared only when the fade finishes. A coroutine stopped early leaves the reference set,
        // and PlayBGM or FadeOutBGM then stop it again and overwrite it.
        bgmFadeCoroutine = null;
    }

    private IEnumerator FadeOutCurrentBGM(float fadeDuration)
    {
        // The track stops being the current one as its fade-out begins, so asking for it again
        // meanwhile starts it anew instead of leaving this fade to stop it.
        currentBGMClip = null;
        if (bgmSource.isPlaying)
        {
            yield return FadeVolume(bgmSource.volume, 0f, fadeDuration);
        }

        bgmSource.Stop();
        bgmSource.clip = null;
        bgmFadeCoroutine = null;
    }

    /// <summary>
    /// Uses unscaled time, so fades run while timeScale is 0. For example, going from 0.3 to 0 over
    /// 0.5 s with 0.1 s frames gives 0.24, 0.18, 0.12, 0.06 and 0, because the last step clamps t
    /// to 1.
    /// </summary>
    private IEnumerator FadeVolume(float from, float to, float duration)
    {
        if (bgmSource == null)
        {
            yield break;
        }

        if (duration <= 0f)
        {
            bgmSource.volume = to;
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            bgmSource.volume = Mathf.Lerp(from, to, t);
            yield return null;
        }

        bgmSource.volume = to;
    }

    /// <summary>
    /// Creates any missing source as a child and reapplies loop and playOnAwake on each call, so
    /// sources assigned in the Inspector get these settings too. BGM and voice loop, and SE does
    /// not.
    /// </summary>
    private void EnsureAudioSources()
    {
        if (bgmSource == null)
        {
            bgmSource = CreateAudioSource("BGMSource");
        }

        if (seSource == null)
        {
            seSource = CreateAudioSource("SESource");
        }

        if (voiceSource == null)
        {
            voiceSource = CreateAudioSource("VoiceSource");
        }

        bgmSource.loop = true;
        bgmSource.playOnAwake = false;
        seSource.playOnAwake = false;
        voiceSource.playOnAwake = false;
        voiceSource.loop = true;
    }

    /// <summary>
    /// Parented to the manager, so the sources share its DontDestroyOnLoad lifetime.
    /// </summary>
    private AudioSource CreateAudioSource(string sourceName)
    {
        GameObject sourceObject = new GameObject(sourceName);
        sourceObject.transform.SetParent(transform, false);
        return sourceObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Clears and refills all three tables, skipping null entries, blank keys and missing clips.
    /// For duplicate keys, the last entry in the list wins.
    /// </summary>
    private void RebuildLookups()
    {
        bgmLookup.Clear();
        for (int i = 0; i < bgmEntries.Count; i++)
        {
            BGMEntry entry = bgmEntries[i];
            if (entry != null && !string.IsNullOrWhiteSpace(entry.key) && entry.clip != null)
            {
                bgmLookup[entry.key] = entry.clip;
            }
        }

        seLookup.Clear();
        for (int i = 0; i < seEntries.Count; i++)
        {
            AudioEntry entry = seEntries[i];
            if (entry != null && !string.IsNullOrWhiteSpace(entry.key) && entry.clip != null)
            {
                seLookup[entry.key] = entry.clip;
            }
        }

        voiceLookup.Clear();
        for (int i = 0; i < voiceEntries.Count; i++)
        {
            AudioEntry entry = voiceEntries[i];
            if (entry != null && !string.IsNullOrWhiteSpace(entry.key) && entry.clip != null)
            {
                voiceLookup[entry.key] = entry.clip;
            }
        }
    }

    private void ApplySavedVolumes()
    {
        if (bgmSource != null)
        {
            bgmSource.volume = GetBGMVolume();
        }

        if (seSource != null)
        {
            seSource.volume = GetSEVolume();
        }

        if (voiceSource != null)
        {
            voiceSource.volume = GetVoiceVolume();
        }

        LogLoadedAudioSettings();
    }

    private void LogLoadedAudioSettings()
    {
        Debug.Log(
            $"Loaded Audio Settings\n" +
            $"BGM: {GetBGMVolume():0.###}\n" +
            $"SE: {GetSEVolume():0.###}\n" +
            $"Voice: {GetVoiceVolume():0.###}");
    }

    /// <summary>
    /// Cancels an attach still pending from the previous load and schedules a fresh one for the new
    /// scene.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (attachButtonFeedbackCoroutine != null)
        {
            StopCoroutine(attachButtonFeedbackCoroutine);
        }

        attachButtonFeedbackCoroutine = StartCoroutine(AttachButtonFeedbackAfterSceneLoad());
    }

    private IEnumerator AttachButtonFeedbackAfterSceneLoad()
    {
        // Waits one frame, so objects created during the new scene's first frame are included in
        // the search.
        yield return null;
        AttachButtonFeedbackToSceneButtons();
        attachButtonFeedbackCoroutine = null;
    }

    private void AttachButtonFeedbackToSceneButtons()
    {
        // Inactive buttons are included, so hidden menus get feedback too. A button that already
        // has the component is reconfigured instead of getting a second one.
        Button[] buttons = FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null)
            {
                continue;
            }

            ButtonAudioFeedback feedback = button.GetComponent<ButtonAudioFeedback>();
            if (feedback == null)
            {
                feedback = button.gameObject.AddComponent<ButtonAudioFeedback>();
            }

            feedback.Configure(InferButtonClickSE(button), true, true);
        }
    }

    /// <summary>
    /// The word checks run on the lowercased name, so "BackButton", "ReturnToTitle" and "Playback"
    /// all give cancel. The regex runs on the original name, so "NoButton" and "btn_no" give
    /// cancel, while "Normal" and "Info" fall through to ok.
    /// </summary>
    private string InferButtonClickSE(Button button)
    {
        string buttonName = button != null ? button.gameObject.name.ToLowerInvariant() : string.Empty;
        // "No" counts only as a word of its own, as in "NoButton" or "btn_no", so names such as
        // "Normal" or "Info" keep the confirm sound.
        if (buttonName.Contains("cancel") || buttonName.Contains("back") ||
            buttonName.Contains("return") ||
            (button != null && Regex.IsMatch(button.gameObject.name, "No(?![a-z])|(?<![A-Za-z])no(?![a-z])")))
        {
            return "cancel";
        }

        return "ok";
    }

    private void AssignMissingAudioEntries()
    {
    }
}

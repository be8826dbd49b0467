/*
 * Asks AudioManager to play the configured track on Start, fading over fadeDuration, and does
 * nothing when the key is blank.
 */
using UnityEngine;

public class BGMScenePlayer : MonoBehaviour
{
    [SerializeField] private string bgmKey;
    [SerializeField] private float fadeDuration = 0.5f;

    private void Start()
    {
        Play();
    }

    public void Play()
    {
        if (string.IsNullOrWhiteSpace(bgmKey))
        {
            return;
        }

        AudioManager.Instance.PlayBGM(bgmKey, fadeDuration);
    }
}

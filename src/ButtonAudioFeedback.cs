using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a sound effect through AudioManager when its Button is clicked. AudioManager adds one to
/// every button of each loaded scene with an inferred key; a button's owner can configure it
/// explicitly instead, and the automatic pass then leaves that configuration alone.
/// </summary>
public class ButtonAudioFeedback : MonoBehaviour
{
    [SerializeField] private string clickSEKey = string.Empty;
    [SerializeField] private bool playOnClick = true;

    // True while the key came from AudioManager's inference (or the inspector default); an
    // explicit Configure turns it off for good.
    private bool isAutoAssigned = true;
    private Button button;
    private bool listenerAdded;

    private void Awake()
    {
        EnsureListener();
    }

    /// <summary>
    /// autoAssigned is true for AudioManager's inferred key, which it applies again at every
    /// scene load; it never replaces a configuration made with autoAssigned false, such as the
    /// upgrade cards' empty key, whose clicks must play only the sound that ApplyChoice plays.
    /// An empty key or playOnClick false plays nothing.
    /// </summary>
    public void Configure(string clickSEKey, bool autoAssigned, bool playOnClick)
    {
        if (autoAssigned && !isAutoAssigned)
        {
            EnsureListener();
            return;
        }

        this.clickSEKey = clickSEKey ?? string.Empty;
        this.playOnClick = playOnClick;
        isAutoAssigned = autoAssigned;
        // Hooked here as well as in Awake, because an inactive button gets no Awake until it is
        // first shown.
        EnsureListener();
    }

    private void EnsureListener()
    {
        if (listenerAdded)
        {
            return;
        }

        if (button == null)
        {
            button = GetComponent<Button>();
        }

        if (button == null)
        {
            return;
        }

        // Added once per component, so reconfiguring at every scene load never stacks sounds.
        button.onClick.AddListener(OnButtonClicked);
        listenerAdded = true;
    }

    private void OnButtonClicked()
    {
        // PlaySE ignores an empty key.
        if (playOnClick)
        {
            AudioManager.Instance.PlaySE(clickSEKey);
        }
    }
}

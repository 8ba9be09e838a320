/*
 * Adds a click sound to a Button: initialization finds the button and hooks its onClick to the
 * SoundManager button sound.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonSound : MonoBehaviour, IInitializableUI
{
    [SerializeField]
    private UISoundId soundId;

    private Button button;

    private int uiLayer;

    private AudioSource _UIAudioSource;

    private AudioSource UIAudioSource
    {
        get
        {
            if (_UIAudioSource == null)
                _UIAudioSource = FindObjectsOfType<AudioSource>().First(x =>
                    x.gameObject.layer == uiLayer);
            return _UIAudioSource;
        }
    }

    public void OnInitializeUI()
    {
        uiLayer = LayerMask.NameToLayer("UI");
        // The search includes inactive objects and this object itself, so the button is found even
        // when disabled.
        button = GetComponentInChildren<Button>(true);
        button.onClick.AddListener(PlaySound);
    }

    private void OnDestroy()
    {
        // This clears every onClick listener, not only PlaySound, and is skipped if initialization
        // never ran.
        if (button != null)
            button.onClick.RemoveAllListeners();
    }

    private void PlaySound()
    {
        ManagerBase<SoundManager>.Instance.PlayButtonSound();
    }
}

/*
 * Hands the slider and toggle to the AudioManager singleton at Start; if none exists, nothing is
 * bound.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsUI : MonoBehaviour
{
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private Toggle muteToggle;

    void Start()
    {
        AudioManager.Instance?.BindUI(volumeSlider, muteToggle);
    }
}

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DropdownSoundPlayer : MonoBehaviour
{
    private TMP_Dropdown dropdown;

    void Awake()
    {
        dropdown = GetComponent<TMP_Dropdown>();
        dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
    }

    /// <summary>
    /// Plays a sound when an option is clicked
    /// </summary>
    /// <param name="index">index of the option selected</param>
    void OnDropdownValueChanged(int index)
    {
        AudioManager.Instance.PlayDropdownOptionClickSound(); // Play sound on option click
    }

    /// <summary>
    /// Plays a sound when an UI is clicked
    /// </summary>
    public void PlayDropdownClickSound()
    {
        AudioManager.Instance.PlayDropdownClickSound(); // Play sound when dropdown is clicked
    }
}

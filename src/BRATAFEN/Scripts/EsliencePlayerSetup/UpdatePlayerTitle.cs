/*
 * Sends the text of the option picked in this object's TMP_Dropdown to the launcher as the
 * player's role; the listener fires only on changes, so the starting value is never sent.
 */
using Com.garraro.esilience;
using TMPro;
using UnityEngine;

public class UpdatePlayerTitle : MonoBehaviour
{
    [SerializeField] Launcher_MP launcher;

    // Start is called before the first frame update
    void Start()
    {
        var input = gameObject.GetComponent<TMP_Dropdown>();
        input.onValueChanged.AddListener(delegate { DropdownValueChanged(input); });
    }

    void DropdownValueChanged(TMP_Dropdown change)
    {
        launcher.SetPlayerRole(change.options[change.value].text);
    }
}

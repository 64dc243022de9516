/*
 * Drives one measure button whose measure (solar panels, battery or thermostat) is chosen only by
 * its GameObject name. A click flips isOn, and ToggleValueChanged then recolours the background,
 * swaps child icons, shows the dropdown and pushes the selection to UpdateObjectData. Switching
 * off pushes 0 or false. On switch-on, the dropdown is refilled from the selected object's
 * options. The _suppressDropdown flag and the removal of the listener stop that refill from being
 * handled as a user choice. ResetMeasureUI rebuilds the visuals and dropdown selection from stored
 * values without calling UpdateObjectData's update methods.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class MeasureToggle : MonoBehaviour
{
    /// <summary>
    /// Receives every measure change and supplies the option lists (Labels and Waarden) for the
    /// solar and battery dropdowns.
    /// </summary>
    [SerializeField] private UpdateObjectData updateObjectData;
    private UI_ShowObjectInfo showObjectInfo;
    private Button button;
    /// <summary>
    /// Flipped by clicks and also set directly by ResetMeasureUI, so it always matches the state
    /// last shown.
    /// </summary>
    public bool isOn;
    /// <summary>
    /// True while the dropdown options are being rebuilt, so OnDropdownChanged ignores value events
    /// raised during that work.
    /// </summary>
    private bool _suppressDropdown;
    TMP_Dropdown dropdown;

    Image background;
    /// <summary>
    /// Background colour captured in Awake and restored whenever the measure is shown as off.
    /// </summary>
    Color startColor;

    private void Awake()
    {
        // Throws if no active object tagged ObjectPanel exists when this Awake runs.
        showObjectInfo = GameObject.FindWithTag("ObjectPanel").GetComponent<UI_ShowObjectInfo>();
        button = GetComponent<Button>();
        // The search includes inactive children because the dropdown is hidden in Start and
        // whenever the measure is off.
        dropdown = GetComponentInChildren<TMP_Dropdown>(true); // true = ook inactive

        background = GetComponent<Image>();
        startColor = background.color;

    }

    private void Start()
    {
        // Runs after Awake, so the dropdown reference is found before the dropdown is hidden.
        dropdown.gameObject.SetActive(false);
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable as a pair, so a disabled toggle reacts to
    /// neither the button nor the dropdown.
    /// </summary>
    void OnEnable()
    {
        button.onClick.AddListener(OnButtonClicked);
        dropdown.onValueChanged.AddListener(OnDropdownChanged);
    }

    void OnDisable()
    {
        button.onClick.RemoveListener(OnButtonClicked);
        dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
    }

    void OnButtonClicked()
    {
        isOn = !isOn;
        ToggleValueChanged(isOn);
    }

    /// <summary>
    /// The index is passed straight to UpdateObjectData as an option index with the second argument
    /// false. On the thermostat measure the method does nothing.
    /// </summary>
    void OnDropdownChanged(int index)
    {
        // Genegeerd tijdens het vullen via UpdateDropdownInInventory
        if (_suppressDropdown) return;
        if (isOn == false) return;

        // Names must match the GameObject names exactly, or none of the branches run.
        if (transform.name == "Maatregel_Tech_Batterij")
        {
            updateObjectData.UpdateBatterijCapaciteit(index, false);
        }
        else if (transform.name == "Maatregel_Tech_Zon")
        {
            updateObjectData.UpdateAantalZonnepanelen(index, false);
        }
    }

    /// <summary>
    /// The parameter hides the field with the same name, so callers pass the new state explicitly.
    /// </summary>
    public void ToggleValueChanged(bool isOn)
    {

        // The thermostat measure has no dropdown to show, so the dropdown is left as it is.
        if (transform.name != "Maatregel_Gedrag_Verwarming") dropdown.transform.gameObject.SetActive(isOn);

        if (isOn)
        {
            // Fixed colour for the on state. ResetMeasureUI uses the same colour.
            background.color = new Color(0.643f, 0.710f, 0.396f, 1f);
            // Index 0 of GetComponentsInChildren is this object's own Image, so 1 to 3 are the
            // next images in hierarchy order. Images on inactive children are skipped, so changing
            // the children or their active state changes which icons swap.
            GetComponentsInChildren<Image>()[1].enabled = false;
            GetComponentsInChildren<Image>()[2].enabled = true;
            GetComponentsInChildren<Image>()[3].enabled = true;
            if (transform.name == "Maatregel_Tech_Zon")
            {
                // The rebuild sets the value to 0 without notifying, so turning the measure on
                // always applies the first option. If no options exist, index 0 of the "Niet
                // beschikbaar" fallback is still sent.
                UpdateDropdownInInventory(dropdown);
                updateObjectData.UpdateAantalZonnepanelen(dropdown.value, false);
                updateObjectData.TriggerBuildingUpgradeAnimation(BuildingUpgradeEffect.UpgradeType.Solar);
            }
            else if (transform.name == "Maatregel_Tech_Batterij")
            {
                UpdateDropdownInInventory(dropdown);
                updateObjectData.UpdateBatterijCapaciteit(dropdown.value, false);
                updateObjectData.TriggerBuildingUpgradeAnimation(BuildingUpgradeEffect.UpgradeType.Battery);
            }
            else if (transform.name == "Maatregel_Gedrag_Verwarming")
            {
                updateObjectData.UpdateGedragThermostaat(true);
                updateObjectData.TriggerBuildingUpgradeAnimation(BuildingUpgradeEffect.UpgradeType.Thermostat);
            }

        }
        else
        {
            background.color = startColor;
            GetComponentsInChildren<Image>()[1].enabled = true;
            GetComponentsInChildren<Image>()[2].enabled = false;
            GetComponentsInChildren<Image>()[3].enabled = false;

            if (transform.name == "Maatregel_Tech_Zon")
            {
                // Turning off sends index 0 with the second argument true, unlike the false used
                // when a value is chosen.
                updateObjectData.UpdateAantalZonnepanelen(0, true);
            }
            else if (transform.name == "Maatregel_Tech_Batterij")
            {
                updateObjectData.UpdateBatterijCapaciteit(0, true);
            }
            else if (transform.name == "Maatregel_Gedrag_Verwarming")
            {
                updateObjectData.UpdateGedragThermostaat(false);
            }
        }

    }

    /// <summary>
    /// Only the solar and battery names refill the dropdown. For any other name it clears and
    /// restores the suppress flag without touching the dropdown.
    /// </summary>
    private void UpdateDropdownInInventory(TMP_Dropdown dropdown)
    {
        _suppressDropdown = true;

        if (transform.name == "Maatregel_Tech_Zon")
        {

            // Removing the listener while clearing and refilling keeps value changes from those
            // calls out of OnDropdownChanged. It is re-added once the dropdown is filled.
            dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
            dropdown.ClearOptions();

            if (updateObjectData.TryGetZonOptiesForSelectedObject(out var zonOpties))
            {
                dropdown.AddOptions(zonOpties.Labels.ToList());
                dropdown.interactable = true;
                // SetValueWithoutNotify selects the first option without raising onValueChanged.
                // RefreshShownValue then updates the caption to that option.
                dropdown.SetValueWithoutNotify(0);
                dropdown.RefreshShownValue();
            }
            else
            {
                // fallback
                dropdown.AddOptions(new List<string>{ "Niet beschikbaar" });
                dropdown.interactable = false; // optioneel
                dropdown.SetValueWithoutNotify(0);
                dropdown.RefreshShownValue();
            }

            dropdown.onValueChanged.AddListener(OnDropdownChanged);
        }
        else if (transform.name == "Maatregel_Tech_Batterij")
        {
            dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
            dropdown.ClearOptions();

            if (updateObjectData.TryGetBatterijOptiesForSelectedObject(out var bOpties))
            {
                dropdown.AddOptions(bOpties.Labels.ToList());
                dropdown.interactable = true;
                dropdown.SetValueWithoutNotify(0);
                dropdown.RefreshShownValue();
            }
            else
            {
                dropdown.AddOptions(new List<string>{ "Niet beschikbaar" });
                dropdown.interactable = false;
                dropdown.SetValueWithoutNotify(0);
                dropdown.RefreshShownValue();
            }

            dropdown.onValueChanged.AddListener(OnDropdownChanged);

        }
        _suppressDropdown = false;

    }

    /// <summary>
    /// Restores the UI state for a measure from stored values. It sets isOn and the visuals
    /// directly, calling no update methods on UpdateObjectData and starting no animations. Names
    /// that match no case fall to default and change nothing.
    /// </summary>
    public void ResetMeasureUI(string maatregelNaam, int aantalPanelen, int b_capaciteit, bool graadjeLager)
    {
        _suppressDropdown = true;
        switch (maatregelNaam)
        {
            case "Maatregel_Tech_Zon":
                // Any positive panel count means on. A count of 0 or less shows the measure as off
                // and hides the dropdown.
                if (aantalPanelen > 0)
                {
                    isOn = true;
                    background.color = new Color(0.643f, 0.710f, 0.396f, 1f);
                    GetComponentsInChildren<Image>()[1].enabled = false;
                    GetComponentsInChildren<Image>()[2].enabled = true;
                    GetComponentsInChildren<Image>()[3].enabled = true;
                    dropdown.gameObject.SetActive(true);
                    dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
                    dropdown.ClearOptions();
                    if (updateObjectData.TryGetZonOptiesForSelectedObject(out var zonOpties))
                    {

                        dropdown.AddOptions(zonOpties.Labels.ToList());

                        // Kies de optie die overeenkomt met dit aantal panelen (bijv. 3 -> index van "3 panelen")
                        int targetIndex = 0;
                        // Finds the first option whose value equals the stored count. For example,
                        // with Waarden {0, 4, 8} and 8 panels, targetIndex becomes 2. With no
                        // match it stays 0. The Waarden index is used as the dropdown index, so
                        // Labels and Waarden must be in the same order.
                        for (int i = 0; i < zonOpties.Waarden.Length; i++)
                        {
                            if (zonOpties.Waarden[i] == aantalPanelen)
                            {
                                targetIndex = i;
                                break;
                            }
                        }
                        dropdown.SetValueWithoutNotify(targetIndex);
                        dropdown.RefreshShownValue();
                        dropdown.interactable = true;
                    }
                    else
                    {
                        // fallback
                        dropdown.AddOptions(new List<string> { "Niet beschikbaar" });
                        dropdown.interactable = false;       // optioneel
                        dropdown.SetValueWithoutNotify(0);
                        dropdown.RefreshShownValue();
                    }
                    dropdown.onValueChanged.AddListener(OnDropdownChanged);
                }
                else
                {
                    isOn = false;
                    dropdown.transform.gameObject.SetActive(false);
                    background.color = startColor;
                    GetComponentsInChildren<Image>()[1].enabled = true;
                    GetComponentsInChildren<Image>()[2].enabled = false;
                    GetComponentsInChildren<Image>()[3].enabled = false;
                }
                break;

            case "Maatregel_Tech_Batterij":
                // Same handling as the solar case, matched against the stored battery capacity
                // instead of the panel count.
                if (b_capaciteit > 0)
                {
                    isOn = true;
                    background.color = new Color(0.643f, 0.710f, 0.396f, 1f);
                    GetComponentsInChildren<Image>()[1].enabled = false;
                    GetComponentsInChildren<Image>()[2].enabled = true;
                    GetComponentsInChildren<Image>()[3].enabled = true;
                    dropdown.gameObject.SetActive(true);
                    dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
                    dropdown.ClearOptions();
                    if (updateObjectData.TryGetBatterijOptiesForSelectedObject(out var bOpties))
                    {

                        dropdown.AddOptions(bOpties.Labels.ToList());
                        
                        // Kies de optie die overeenkomt met deze batterijcapaciteit
                        int targetIndex = 0;
                        // As in the solar case, the first exact match wins, and an unmatched
                        // capacity leaves the first option selected.
                        for (int i = 0; i < bOpties.Waarden.Length; i++)
                        {
                            if (bOpties.Waarden[i] == b_capaciteit)
                            {
                                targetIndex = i;
                                break;
                            }
                        }
                        dropdown.SetValueWithoutNotify(targetIndex);
                        dropdown.RefreshShownValue();
                        dropdown.interactable = true;
                    }
                    else
                    {
                        // fallback
                        dropdown.AddOptions(new List<string> { "Niet beschikbaar" });
                        dropdown.interactable = false;       // optioneel
                        dropdown.SetValueWithoutNotify(0);
                        dropdown.RefreshShownValue();
                    }
                    dropdown.onValueChanged.AddListener(OnDropdownChanged);
                }
                else
                {
                    isOn = false;
                    dropdown.transform.gameObject.SetActive(false);
                    background.color = startColor;
                    GetComponentsInChildren<Image>()[1].enabled = true;
                    GetComponentsInChildren<Image>()[2].enabled = false;
                    GetComponentsInChildren<Image>()[3].enabled = false;
                }
                break;

            case "Maatregel_Gedrag_Verwarming":
                // The thermostat measure never shows a dropdown, whatever graadjeLager is.
                dropdown.transform.gameObject.SetActive(false); 
                if (graadjeLager)
                {
                    isOn = true;
                    background.color = new Color(0.643f, 0.710f, 0.396f, 1f);
                    GetComponentsInChildren<Image>()[1].enabled = false;
                    GetComponentsInChildren<Image>()[2].enabled = true;
                    GetComponentsInChildren<Image>()[3].enabled = true;
                }
                else
                {
                    isOn = false;
                    background.color = startColor;
                    GetComponentsInChildren<Image>()[1].enabled = true;
                    GetComponentsInChildren<Image>()[2].enabled = false;
                    GetComponentsInChildren<Image>()[3].enabled = false;
                }
                break;

            default:
                break;
        }
        // Cleared on every path, including default, so later user changes in the dropdown reach
        // OnDropdownChanged again.
        _suppressDropdown = false;

    }

}

/*
 * Turns a button into an on/off switch for a measure, showing the state by tinting its background
 * and swapping child icons. A click flips isOn and passes the new value to ToggleValueChanged,
 * which, only on the object named Maatregel_Curtailment, also informs the HolonManager found on
 * the DataManager object. ResetMeasureUI redraws the same visuals from outside values without
 * calling the manager. Awake runs before Start, so Start can cache the background's current colour
 * as the "off" colour.
 */
using DataBank;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;





public class MeasureToggleGebied : MonoBehaviour
{
    HolonManager holonManager;
    private Button button;
    public bool isOn;
    private GameObject dropdown;
    private GameObject inputField;
    private Image background;

    /// <summary>
    /// The background colour captured in Start, restored whenever the measure is shown as off.
    /// </summary>
    private Color startColor;

    private void Awake()
    {
        background = GetComponent<Image>();
        button = GetComponent<Button>();
    }

    private void Start()
    {
        try
        {
            // With no TMP_Dropdown child, GetComponentInChildren gives null and .gameObject
            // throws, so the catch stores null instead.
            dropdown = GetComponentInChildren<TMP_Dropdown>().gameObject;
            dropdown.transform.gameObject.SetActive(false);
        }
        catch (Exception e)
        {
            Debug.LogWarning("No dropdown found in " + transform.name + ": " + e.Message);
            dropdown = null;
        }

        try
        {
            inputField = GetComponentInChildren<TMP_InputField>().gameObject;
            inputField.transform.gameObject.SetActive(false);
        }
        catch
        {
            Debug.LogWarning("No input field found in " + transform.name);
            inputField = null;
        }
        
        // Requires a scene object named DataManager that carries a HolonManager.
        holonManager = GameObject.Find("DataManager").GetComponent<HolonManager>();
        startColor = background.color;
        // The field is flipped first, so ToggleValueChanged receives the state after the click.
        button.onClick.AddListener(delegate { isOn = !isOn; ToggleValueChanged(isOn); });
    }

    public void ToggleValueChanged(bool isOn)
    {
        // Storing the argument lets callers set the state directly, so the next click flips from
        // that value.
        this.isOn = isOn;
        if (isOn)
        {
            // On any other object name, isOn still changes but nothing visible or in the manager
            // does.
            if (transform.name == "Maatregel_Curtailment")
            {
                holonManager.OnCurtailmentChanged(true);
                background.color = new Color(0.643f, 0.71f, 0.396f);
                // GetComponentsInChildren also returns this object's own Image, so index 0 is the
                // background and indexes 1 to 3 are child icons: 1 is enabled while off, 2 and 3
                // while on.
                GetComponentsInChildren<Image>()[1].enabled = false;
                GetComponentsInChildren<Image>()[2].enabled = true;
                GetComponentsInChildren<Image>()[3].enabled = true;
            }
        }
        else if(transform.name == "Maatregel_Curtailment")
        {
            holonManager.OnCurtailmentChanged(false);
            background.color = startColor;
            GetComponentsInChildren<Image>()[1].enabled = true;
            GetComponentsInChildren<Image>()[2].enabled = false;
            GetComponentsInChildren<Image>()[3].enabled = false;
        }
    }

    /// <summary>
    /// Only the two names below are handled, and any other leaves the UI as it is; b_capaciteit is
    /// read only for the battery measure and curtailment only for the curtailment measure.
    /// </summary>
    public void ResetMeasureUI(string maatregelNaam, int b_capaciteit, bool curtailment)
    {
        if (maatregelNaam == "Maatregel_Tech_Buurtbatterij")
        {
            if (b_capaciteit > 0)
            {
                background.color = new Color(0.643f, 0.71f, 0.396f);
                GetComponentsInChildren<Image>()[1].enabled = false;
                GetComponentsInChildren<Image>()[2].enabled = true;
                GetComponentsInChildren<Image>()[3].enabled = true;
                // A positive capacity, e.g. 250, shows the field with the text "250" and with its
                // onEndEdit listeners cleared.
                inputField.transform.gameObject.SetActive(true);
                inputField.GetComponent<TMP_InputField>().onEndEdit.RemoveAllListeners();
                inputField.GetComponent<TMP_InputField>().text = b_capaciteit.ToString();
            }
            else
            {
                if (inputField != null) inputField.transform.gameObject.SetActive(false);
                background.color = startColor;
                GetComponentsInChildren<Image>()[1].enabled = true;
                GetComponentsInChildren<Image>()[2].enabled = false;
                GetComponentsInChildren<Image>()[3].enabled = false;
            }
        }
        else if (maatregelNaam == "Maatregel_Curtailment")
        {
            // The curtailment dropdown is hidden whether the measure is on or off.
            if (dropdown != null) dropdown.transform.gameObject.SetActive(false);
            if (curtailment)
            {
                background.color = new Color(0.643f, 0.71f, 0.396f);
                GetComponentsInChildren<Image>()[1].enabled = false;
                GetComponentsInChildren<Image>()[2].enabled = true;
                GetComponentsInChildren<Image>()[3].enabled = true;
            }
            else
            {
                background.color = startColor;
                GetComponentsInChildren<Image>()[1].enabled = true;
                GetComponentsInChildren<Image>()[2].enabled = false;
                GetComponentsInChildren<Image>()[3].enabled = false;
            }
        }
    }
}

using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI controller for the Buurtbatterij capacity slider.
/// Snaps the slider value to fixed steps ranging from 100 kWh to 50,000 kWh.
/// Attach this to the same GameObject as the Slider component.
/// </summary>
public class UI_BuurtbatterijSlider : MonoBehaviour, IPointerUpHandler
{
    private Slider slider;

    [SerializeField] private UpdateObjectData updateObjectData;
    [SerializeField] private GameFlowManager gameFlowManager;

    [Header("Slider Settings")]
    public int finalValue; //this is the currently set value for the capacity and battery count values in the UI. Do not use this to set the message
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private TextMeshProUGUI nBatteriesText;

    // Beheermodus
    [SerializeField] private GameObject regimeToggle;
    [SerializeField] private TextMeshProUGUI regimeTextLabel;

    private const int MinValue = 100;
    private const int MaxValue = 50000;
    private const int Step = 250;


    private CultureInfo culture = CultureInfo.GetCultureInfo("nl-NL");
    private int _lastAppliedValue = -1; // sentinel so first change always fires

    void Awake()
    {
        slider = GetComponent<Slider>();

        // Good default
        valueText.text = "Capaciteit: 50.000 kWh";
        nBatteriesText.text = "Aantal zeecontainers: 40";

        // Sanity defaults / safety
        slider.minValue = MinValue;
        slider.maxValue = MaxValue;
        slider.wholeNumbers = false; // you will snap manually
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    void Start()
    {
        // Define slider range
        slider.minValue = MinValue;
        slider.maxValue = MaxValue;

        // Allow continuous dragging, snapping happens on release
        slider.wholeNumbers = false;
    }

    public void UpdateValueOnOpen(int capaciteit)
    {
        valueText.text = $"Capaciteit: {capaciteit.ToString("N0", culture)} kWh";
        nBatteriesText.text = $"Aantal zeecontainers: {Mathf.CeilToInt(capaciteit / 1250f)}";

        SetSliderValue(capaciteit);
    }
    public void UpdateTextOnValueChanged()
    {
    }

    /// <summary>
    /// Fires on every OnValueChanged (when the user drags). Snaps to the nearest
    /// step and updates the label. Skips redundant updates with the same value.
    /// Does NOT commit the value – that happens in OnPointerUp.
    /// </summary>
    void OnSliderValueChanged(float raw)
    {
        int snapped = Mathf.RoundToInt(raw / Step) * Step;
        snapped = Mathf.Clamp(snapped, MinValue, MaxValue);

        if (snapped == _lastAppliedValue) return; // no change, skip

        _lastAppliedValue = snapped;
        finalValue = snapped;

        valueText.text = $"Capaciteit: {finalValue.ToString("N0", culture)} kWh";
        nBatteriesText.text = $"Aantal zeecontainers: {Mathf.CeilToInt(finalValue / 1250f)}";

        // SetValueWithoutNotify avoids re‑firing this same callback.
        slider.SetValueWithoutNotify(snapped);
    }
    #region POINTER EVENT

    /// <summary>
    /// Fires when the user releases the mouse / stops dragging.
    /// Applies the finalised value and passes the capacity on to UpdateObjectData.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        int snapped = Mathf.RoundToInt(slider.value / Step) * Step;
        snapped = Mathf.Clamp(snapped, MinValue, MaxValue);
        slider.value = snapped;   // triggers the one final OnValueChanged (no‑op if unchanged)

        finalValue = snapped;

        valueText.text = $"Capaciteit: {finalValue.ToString("N0", culture)} kWh";
        nBatteriesText.text = $"Aantal zeecontainers: {Mathf.CeilToInt(finalValue / 1250f)}";

        updateObjectData.UpdateBuurtBatterijCapaciteit(finalValue);

        #endregion

    }


    /// <summary>
    /// Sets the slider position and updates the value display.
    /// </summary>
    public void SetSliderValue(int newValue)
    {
        ApplySnapping(newValue);
    }

    /// <summary>
    /// Snaps a raw float value to the nearest valid step.
    /// </summary>
    void ApplySnapping(float rawValue)
    {
        int snapped = Mathf.RoundToInt(rawValue / Step) * Step;
        snapped = Mathf.Clamp(snapped, MinValue, MaxValue);

        slider.value = snapped;
        finalValue = snapped;
    }

    #region REGIME TOGGLE EVENTS
    //CALLED FROM UNITY INSPECTOR
    public void ActivateRegimeToggle_backgroundMode(bool active)
    {
        regimeToggle.GetComponent<Toggle>().isOn = active;
    }

    public void ActivateRegimeToggle(bool active)
    {
        regimeToggle.SetActive(active);
        regimeToggle.GetComponent<Toggle>().interactable = active;
    }

    public void OnRegimeChanged_Label(bool isOn)
    {
        if (isOn)
        {
            regimeTextLabel.text = "BENUT NETBUDGET OPTIMAAL";
            regimeTextLabel.color = new Color32(240,187,120,255);
        }
        else
        {
            regimeTextLabel.text = "MAXIMALISEER EIGEN VERBRUIK";
            regimeTextLabel.color = new Color32(255, 255, 255, 75);
        }
    }
    #endregion
}

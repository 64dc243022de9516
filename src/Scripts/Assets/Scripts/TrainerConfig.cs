/*
 * Binds the trainer input fields to stored settings. On start, each field shows its value from
 * SessionSettings, or from PlayerPrefs behind it. After that, edits are written back to
 * PlayerPrefs only. Text that doesn't parse as the field's number type is not saved.
 */
using UnityEngine;
using TMPro;

public class TrainerConfig : MonoBehaviour
{
    [Header("Basis instellingen")]

    [SerializeField] private TMP_InputField projectNaamField;
    [SerializeField] private TMP_InputField targetEnergyPrice1Field;
    [SerializeField] private TMP_InputField targetEnergyPrice2Field;
    [SerializeField] private TMP_InputField aantalSecLaatsteMissie;
    [SerializeField] private TMP_InputField bandbreedteAfnameField;
    [SerializeField] private TMP_InputField bandbreedteTerugleveringField;

    private void Start()
    {
        // Loading runs before the listeners are attached, so filling the fields doesn't fire
        // onValueChanged and write the loaded values back into PlayerPrefs.
        LoadPlayerPrefs();

        AttachListeners();
    }

    private void LoadPlayerPrefs()
    {
        //basis instellingen
        projectNaamField.text = SessionSettings.Instance.GetString("projectNaam", "");
        aantalSecLaatsteMissie.text = SessionSettings.Instance.GetInt("aantalSecLaatsteMissie", 0).ToString();
        // Shown with two decimals, for example 1.5 becomes "1.50".
        targetEnergyPrice1Field.text = SessionSettings.Instance.GetFloat("energyPriceThreshold1", 0f).ToString("F2");
        targetEnergyPrice2Field.text = SessionSettings.Instance.GetFloat("energyPriceThreshold2", 0f).ToString("F2");
        bandbreedteAfnameField.text = SessionSettings.Instance.GetInt("bandbreedteAfname", 0).ToString();
        bandbreedteTerugleveringField.text = SessionSettings.Instance.GetInt("bandbreedteTeruglevering", 0).ToString();

    }

    private void AttachListeners()
    {
        // Writes go to PlayerPrefs, not SessionSettings. While session values are loaded, the
        // getters keep returning those, so an edit made here is not what LoadPlayerPrefs shows
        // next time.
        projectNaamField.onValueChanged.AddListener(val => PlayerPrefs.SetString("projectNaam", val));
        aantalSecLaatsteMissie.onValueChanged.AddListener(val =>
        {
            if (int.TryParse(val, out int aantalSecLaatsteMiss)) PlayerPrefs.SetInt("aantalSecLaatsteMissie", aantalSecLaatsteMiss);
            print("aantalSecLaatsteMissie updated to: " + aantalSecLaatsteMiss);
        });
        targetEnergyPrice1Field.onValueChanged.AddListener(val =>
        {
            if (float.TryParse(val, out float price)) PlayerPrefs.SetFloat("energyPriceThreshold1", price);
            print("prijs updated to: " + price);
        });
        targetEnergyPrice2Field.onValueChanged.AddListener(val =>
        {
            if (float.TryParse(val, out float price)) PlayerPrefs.SetFloat("energyPriceThreshold2", price);
        });
        bandbreedteAfnameField.onValueChanged.AddListener(val => { if (int.TryParse(val, out int afname)) PlayerPrefs.SetInt("bandbreedteAfname", afname); });
        bandbreedteTerugleveringField.onValueChanged.AddListener(val => { if (int.TryParse(val, out int teruglevering)) PlayerPrefs.SetInt("bandbreedteTeruglevering", teruglevering); });

    }

    public void ResetTrainerPrefs()
    {
        // DeleteAll clears every PlayerPrefs key, not only the ones used here. The listeners are
        // already attached by this point, so refilling a field with different text fires its
        // listener and stores the shown default or session value back into PlayerPrefs.
        PlayerPrefs.DeleteAll();
        LoadPlayerPrefs();
    }
}

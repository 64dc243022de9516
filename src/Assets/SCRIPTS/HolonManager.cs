/*
 * Totals the per-asset energy data of the active inventory into holons, then refreshes the holon
 * panel and dashboard. CalculateHolons resets every holon and adds each asset's costs and hourly
 * profiles to the holon picked by its holonID. It then runs the neighbourhood battery and optional
 * curtailment over each holon's net profile, charges battery and curtailment investment to the
 * first holon, and totals yearly costs. OnCurtailmentChanged and OnBattRegimeChanged change holon
 * flags and can trigger that recalculation. Start must run before CalculateHolons, because
 * CalculateHolons uses the references Start looks up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HolonManager : MonoBehaviour
{
    [SerializeField] private InventoryObject activeInventory;
    [SerializeField] private HolonObject holonInventory;
    [SerializeField] private EnergyProfileData energyProfileData;
    [SerializeField] private UI_BuurtbatterijSlider buurtbatterijSlider;
    [SerializeField] private GameFlowManager gameFlowManager;
    private UI_ShowHolonInfo holonInfo;
    private DataManager dataManager;
    public int buurtbatterijCapaciteit;
    [SerializeField] Toggle buurtBatterijRegimeNetbudget;
    [SerializeField] TMP_InputField holonNameInput;

    [SerializeField] private TextMeshProUGUI curtailmentValue;

    CultureInfo culture;

    /// <summary>
    /// Runs when Unity creates the component and sets the current thread culture to Dutch, so later
    /// number formatting and parsing on that thread use a comma as the decimal separator.
    /// </summary>
    public HolonManager()
    {
        CultureInfo dutchCulture = CultureInfo.GetCultureInfo("nl-NL");
        CultureInfo.CurrentCulture = dutchCulture;
        culture = dutchCulture;
    }

    private void Start() 
    {
        // Both lookups need objects tagged HolonPanel and DataManager in the scene, and
        // CalculateHolons uses these references at its end.
        holonInfo = GameObject.FindWithTag("HolonPanel").GetComponent<UI_ShowHolonInfo>();
        dataManager = GameObject.FindWithTag("DataManager").GetComponent<DataManager>();

        // In game mode 1 the regime toggle is hidden and the method returns before the listener is
        // attached, so toggle changes in that mode do not reach OnBattRegimeChanged.
        if(gameFlowManager.gameModeActive == 1)
        {
            buurtbatterijSlider.ActivateRegimeToggle(false);
            buurtbatterijSlider.ActivateRegimeToggle_backgroundMode(false);
            return;
        }

        buurtBatterijRegimeNetbudget.onValueChanged.AddListener(OnBattRegimeChanged);
        buurtbatterijSlider.OnRegimeChanged_Label(false);
    }

    public void CalculateHolons()
    {
        // Every holon is reset first so that repeated calls do not add the same assets twice; each
        // dictionary is sized for 8760 entries, one per hour of a non-leap year.
        for(int i = 0; i < holonInventory.Container.Count; i++) 
        {
            holonInventory.Container[i].totaleInvestering = 0;
            holonInventory.Container[i].totaalOnderhoudPerJaar = 0;
            holonInventory.Container[i].jaarlijkseVerbruikTotaal = 0;
            holonInventory.Container[i].jaarlijkseOpwekTotaal = 0;
            holonInventory.Container[i].totaalVermogen = 0;
            holonInventory.Container[i].totaalVerbruikPerUur = new Dictionary<DateTime, double>(8760);
            holonInventory.Container[i].totaalOpwekPerUur = new Dictionary<DateTime, double>(8760);
            holonInventory.Container[i].totaalNettoPerUur = new Dictionary<DateTime, double>(8760);
            holonInventory.Container[i].bb_lading = new Dictionary<DateTime, double>(8760);
            // Battery charge and curtailment surplus are given a profile from
            // GenerateEmptyProfile, while the three total profiles start empty and are built up by
            // SumDictionaries below.
            holonInventory.Container[i].bb_lading = energyProfileData.GenerateEmptyProfile(holonInventory.Container[i].bb_lading);
            holonInventory.Container[i].curtailment_overschotPerUur = new Dictionary<DateTime, double>(8760);
            holonInventory.Container[i].curtailment_overschotPerUur = energyProfileData.GenerateEmptyProfile(holonInventory.Container[i].curtailment_overschotPerUur);
            holonInventory.Container[i].curtailment_overschotPerJaar = 0;
        }

        for(int i = 0; i < activeInventory.Container.Count; i++) 
        {
            // holonID is used directly as an index into holonInventory, so every asset's holonID
            // must be between 0 and the holon count minus one, or the lookup throws.
            int holonID = activeInventory.Container[i].holonID;
            var targetHolon = holonInventory.Container[holonID];
            var sourceHolon = activeInventory.Container[i];

            targetHolon.totaleInvestering += sourceHolon.totaleInvestering;
            targetHolon.totaalOnderhoudPerJaar += sourceHolon.totaalOnderhoudPerJaar;
            targetHolon.jaarlijkseVerbruikTotaal += sourceHolon.jaarlijkseVerbruikTotaal;
            targetHolon.jaarlijkseOpwekTotaal += sourceHolon.jaarlijkseOpwekTotaal;
            targetHolon.totaalVermogen += sourceHolon.maxVerbruik;

            targetHolon.totaalVerbruikPerUur = energyProfileData.SumDictionaries(new List<Dictionary<DateTime, double>> { targetHolon.totaalVerbruikPerUur, sourceHolon.totaalVerbruikPerUur });
            targetHolon.totaalOpwekPerUur = energyProfileData.SumDictionaries(new List<Dictionary<DateTime, double>> { targetHolon.totaalOpwekPerUur, sourceHolon.totaalOpwekPerUur });
            targetHolon.totaalNettoPerUur = energyProfileData.SumDictionaries(new List<Dictionary<DateTime, double>> { targetHolon.totaalNettoPerUur, sourceHolon.totaalNettoPerUur });
        }  

        for(int i = 0; i < holonInventory.Container.Count	; i++) 
        {
            var targetHolon = holonInventory.Container[i];
            // The net profile is negated before the battery step, and the result overwrites
            // totaalNettoPerUur, so the battery and curtailment steps always start from the
            // freshly summed asset profiles.
            var totaalNegatiefNettoPerUur = energyProfileData.MultiplyData(targetHolon.totaalNettoPerUur, -1);

            if (targetHolon.buurtbatterij_regime)
            {
                buurtbatterijSlider.ActivateRegimeToggle_backgroundMode(targetHolon.buurtbatterij_regime);

                if(gameFlowManager.gameModeActive == 0)
                {
                    buurtbatterijSlider.OnRegimeChanged_Label(targetHolon.buurtbatterij_regime);
                }
            }
            
            (targetHolon.totaalNettoPerUur, targetHolon.bb_lading) = energyProfileData.NetElectricityCalculationBB(totaalNegatiefNettoPerUur, buurtbatterijCapaciteit, gameFlowManager.bandbreedteAfname, targetHolon.buurtbatterij_regime);

            // Curtailment takes the net profile left after the battery and returns the curtailed
            // surplus together with the remaining net profile. The yearly figure flips the sign of
            // the hourly sum: hourly values totalling -120 give 120.
            if(targetHolon.curtailmentIsOn)
            {
                (targetHolon.curtailment_overschotPerUur, targetHolon.totaalNettoPerUur) = energyProfileData.CalcCurtailment(targetHolon.totaalNettoPerUur);
                targetHolon.curtailment_overschotPerJaar = targetHolon.curtailment_overschotPerUur.Values.Sum() * -1;
            }
        }

        // The loop runs only for index 0, so battery and curtailment investment and maintenance
        // are charged to the first holon alone, using the single shared buurtbatterijCapaciteit.
        for(int i = 0; i < 1; i++)
        {
            var (investering, onderhoud) = energyProfileData.CalcBuurtBatterijInvestering(buurtbatterijCapaciteit);
            double curtailmentInvestering = 0;
            double curtailmentOnderhoud = 0;

            if(holonInventory.Container[i].curtailmentIsOn)
            {
                (curtailmentInvestering, curtailmentOnderhoud) = energyProfileData.CalcCurtailmentInvestering();
            }
            else
            {
                curtailmentInvestering = 0;
                curtailmentOnderhoud = 0;
            }

            holonInventory.Container[i].totaleInvestering = holonInventory.Container[i].totaleInvestering + investering + curtailmentInvestering;
            holonInventory.Container[i].totaalOnderhoudPerJaar = holonInventory.Container[i].totaalOnderhoudPerJaar + onderhoud + curtailmentOnderhoud;

            holonInventory.Container[i].buurtbatterij_onderhoud = onderhoud;
            holonInventory.Container[i].buurtbatterij_investering = investering;

            holonInventory.Container[i].curtailment_investering = curtailmentInvestering;
            holonInventory.Container[i].curtailment_onderhoud = curtailmentOnderhoud;
            
        }
        
        for (int i = 0; i < holonInventory.Container.Count	; i++) 
        {
            // Yearly cost is rebuilt from zero on each call: the costs of assets whose holonID
            // equals i, plus straight-line depreciation and maintenance. For example, a battery
            // investment of 50000 with a term of 20 and maintenance of 1000 adds 2500 + 1000 =
            // 3500.
            holonInventory.Container[i].jaarlijkseKosten = 0;
            
            // Sum individual asset costs
            for(int j = 0; j < activeInventory.Container.Count; j++) 
            {
                if(activeInventory.Container[j].holonID == i) 
                {
                    holonInventory.Container[i].jaarlijkseKosten += activeInventory.Container[j].jaarlijkseKosten;
                }    
            }

            // Add battery depreciation and maintenance
            holonInventory.Container[i].jaarlijkseKosten += (holonInventory.Container[i].buurtbatterij_investering / energyProfileData.buurtBatterij_Afschrijvingstermijn) + holonInventory.Container[i].buurtbatterij_onderhoud;

            // Add curtailment depreciation and maintenance
            holonInventory.Container[i].jaarlijkseKosten += (holonInventory.Container[i].curtailment_investering / energyProfileData.curtailment_Afschrijvingstermijn) + holonInventory.Container[i].curtailment_onderhoud; 
        }

        // The panel and dashboard are refreshed only after all holon totals are final.
        holonInfo.ShowInfo();
        dataManager.UpdateDashboardData();

    }

    /// <summary>
    /// Curtailment is switched for every holon at once, but CalculateHolons still charges its
    /// investment only to the first holon.
    /// </summary>
    public void OnCurtailmentChanged(bool isOn)
    {
        for(int id = 0; id < holonInventory.Container.Count; id++)
        {
            holonInventory.Container[id].curtailmentIsOn = isOn;
        }

        CalculateHolons();
    }

    /// <summary>
    /// The regime is stored on the first holon only. In game mode 0 the label is updated and
    /// everything is recalculated at once; in other modes the new regime takes effect at the next
    /// CalculateHolons call.
    /// </summary>
    public void OnBattRegimeChanged(bool isOn)
    {
        if(gameFlowManager.gameModeActive == 0)
        {
            buurtbatterijSlider.OnRegimeChanged_Label(isOn);
            holonInventory.Container[0].buurtbatterij_regime = isOn;
            CalculateHolons();
            return;
        }

        holonInventory.Container[0].buurtbatterij_regime = isOn;
    }
}

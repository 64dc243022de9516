/*
 * Gathers hourly energy data from holons and placed objects into dashboard totals, yearly peaks,
 * zero-balance figures and monthly chart series, then passes them to the dashboard UI and to the
 * mission-progress state in gameFlow. Start rebuilds the holon inventory and schedules the
 * gameLoaded flag, whose setter starts time management. UpdateDashboardData first sums the holon
 * data into shared fields. It then calls MoMChart, which reads those fields, and starts
 * ReturnGameFlowResults, which after a short wait counts houses and sets mission flags. The JSON
 * converter lets DateTime-keyed hourly series be stored with string keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// JSON object keys must be strings, so DateTime keys are written with the round-trip "o" format
/// and parsed back on read.
/// </summary>
public class DictionaryDateTimeConverter : Newtonsoft.Json.JsonConverter
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        var dictionary = value as Dictionary<DateTime, double>;
        if (dictionary != null)
        {
            // The "o" format keeps full precision and the DateTime kind, so a key written here
            // parses back to the same instant in ReadJson.
            var serializableDictionary = dictionary.ToDictionary(kvp => kvp.Key.ToString("o"), kvp => kvp.Value);
            serializer.Serialize(writer, serializableDictionary);
        }
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        var serializableDictionary = serializer.Deserialize<Dictionary<string, double>>(reader);
        // DateTime.Parse throws FormatException on a key it cannot read. If two strings parse to
        // the same DateTime, ToDictionary throws ArgumentException.
        return serializableDictionary.ToDictionary(kvp => DateTime.Parse(kvp.Key), kvp => kvp.Value);
    }

    /// <summary>
    /// Matches only this exact closed generic type, so other key or value types fall back to the
    /// serializer's default handling.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<DateTime, double>);
    }
}

public class DataManager : MonoBehaviour
{
    [SerializeField]
    private GameFlowManager gameFlow;
    [SerializeField]
    private TimeManagement timeManagement;
    [SerializeField]
    private UpdateObjectData updateObjectData;
    [SerializeField]
    private SunPosition sunPosition;

    // Inventory objects
    [SerializeField]
    private InventoryObject activeInventory;
    [SerializeField]
    private HolonObject holonInventory;

    // Scripts from objects
    EnergyProfileData energyProfileData;
    UI_UpdateDashboard UI_UpdateDashboard;

    // Dashboard values
    double totaleConsumptie;
    double totaleProductie;
    /// <summary>
    /// Most negative hourly net value (surplus peak), clamped to at most 0 in UpdateDashboardData.
    /// </summary>
    double jaarpiekOverschot;
    /// <summary>
    /// Most positive hourly net value (shortage peak), clamped to at least 0.
    /// </summary>
    double jaarpiekTekort;
    double gebruikteBandbreedteAfname;
    double gebruikteBandbreedteTeruglevering;
    double totaleInvestering;
    double totaalOnderhoudPerJaar;
    double totaalJaarlijkseKosten;

    //Per system investment values
    double investeringZonnepanelen;
    double onderhoudZonnepanelen;
    double investeringThuisbatterij;
    double onderhoudThuisbatterij;
    double investeringWindmolen;
    double onderhoudWindmolen;
    double investeringBuurtbatterij;
    double onderhoudBuurtbatterij;
    double investeringCurtailment;
    double onderhoudCurtailment;
    double investeringZonneparkT;
    double onderhoudZonneparkT;
    double investeringZonneparkNI;
    double onderhoudZonneparkNI;
    double investeringWarmtenet;
    double onderhoudWarmtenet;

    /// <summary>
    /// Shared hourly series. UpdateDashboardData fills this from holon data and DoDChart overwrites
    /// it with active-object data, so whichever ran last decides what MoMChart reads.
    /// </summary>
    Dictionary<DateTime, double> totaalVerbruikPerUur;
    Dictionary<DateTime, double> totaalOpwekPerUur;
    Dictionary<DateTime, double> totaalOpwekPerUurZon;
    Dictionary<DateTime, double> totaalOpwekPerUurWind;
    Dictionary<DateTime, double> totaalNettoPerUur;
    public double zeroOnBalance;
    /// <summary>
    /// Null until UpdateDashboardData first runs; MoMChart passes it to the chart as is.
    /// </summary>
    List<double> zeroBalancePerMonth;
    public double energiekostenPerKwh;

    private int aantalHolonen;

    private bool _gameLoaded;
    /// <summary>
    /// Setting true restarts the time manager with startTime set to now, on every true assignment
    /// and not only the first. Setting false only stores the value.
    /// </summary>
    public bool gameLoaded
    {
        get { return _gameLoaded; }
        set
        {
            _gameLoaded = value;
            if (gameLoaded)
            {
                timeManagement.startTime = System.DateTime.Now;
                timeManagement.SetTimeAtStartup();
                timeManagement.StartTimeManager();
            }
        }
    }

    public enum Season { Spring, Summer, Autumn, Winter }

    public bool gamePaused;

    // Function that is called at the beginning of the game
    void Start()
    {
        gamePaused = false;

        if (PlayerPrefs.GetInt("aantalHolonen") != 0)
            aantalHolonen = 1;
        else
            aantalHolonen = 1;

        UI_UpdateDashboard = GameObject.FindWithTag("GUIManager").GetComponent<UI_UpdateDashboard>();
        energyProfileData = this.GetComponent<EnergyProfileData>();

        // Both containers are emptied first, so the holon slots built below always start at index
        // 0 and are named "Holon 1", "Holon 2", and so on.
        activeInventory.Container.Clear();
        holonInventory.Container.Clear();
        
        // Create inventory for each holon
        for (int i = 0; i < aantalHolonen; i++)
        {
            holonInventory.Container.Add(new HolonSlot());
            holonInventory.Container[i].holonName = "Holon " + (i + 1).ToString();
        }

        // WaitForSeconds uses scaled time, so gameLoaded becomes true one game-second later and
        // waits longer while Time.timeScale is reduced.
        StartCoroutine(GameLoadedDelay(1f));
    }

    // Method to set delay for gameLoaded trigger
    public void TriggerGameLoadDelay(float delay)
    {
        // Each call starts its own coroutine, so repeated calls each set gameLoaded and each
        // restart the time manager.
        StartCoroutine(GameLoadedDelay(delay));
    }

    /// <summary>
    /// Deferring the flag gives other components a frame budget to initialise before the time
    /// manager is started.
    /// </summary>
    private IEnumerator GameLoadedDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameLoaded = true;
    }

    /// <summary>
    /// Recomputes every dashboard figure from scratch. The accumulators below use += across the
    /// loops, so they must be zeroed first or values would grow with each call.
    /// </summary>
    public void UpdateDashboardData()
    {
        // Reset total consumption and production values
        totaleConsumptie = 0;
        totaleProductie = 0;
        totaleInvestering = 0;
        totaalOnderhoudPerJaar = 0;

        //Reset investment dict values
        investeringZonnepanelen = 0;
        onderhoudZonnepanelen = 0;
        investeringThuisbatterij = 0;
        onderhoudThuisbatterij = 0;
        investeringWindmolen = 0;
        onderhoudWindmolen = 0;
        investeringBuurtbatterij = 0;
        onderhoudBuurtbatterij = 0;
        investeringCurtailment = 0;
        onderhoudCurtailment = 0;
        investeringZonneparkT = 0;
        onderhoudZonneparkT = 0;
        investeringZonneparkNI = 0;
        onderhoudZonneparkNI = 0;
        investeringWarmtenet = 0;
        onderhoudWarmtenet = 0;
        totaalJaarlijkseKosten = 0;

        // One hourly series per holon is collected here and merged later by SumDictionaries into
        // the shared per-hour fields.
        List<Dictionary<DateTime, double>> totaalVerbruikPerUurList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalOpwekPerUurList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalNettoPerUurList = new List<Dictionary<DateTime, double>>();

        // Loop through items in inventory and add their consumption, production and investment value to total.
        for (int i = 0; i < holonInventory.Container.Count; i++)
        {
            totaalVerbruikPerUurList.Add(holonInventory.Container[i].totaalVerbruikPerUur);
            totaalOpwekPerUurList.Add(holonInventory.Container[i].totaalOpwekPerUur);
            totaalNettoPerUurList.Add(holonInventory.Container[i].totaalNettoPerUur);

            totaleConsumptie += holonInventory.Container[i].jaarlijkseVerbruikTotaal;
            totaleProductie += holonInventory.Container[i].jaarlijkseOpwekTotaal;
            totaleInvestering += holonInventory.Container[i].totaleInvestering;
            totaalOnderhoudPerJaar += holonInventory.Container[i].totaalOnderhoudPerJaar;

            totaalJaarlijkseKosten += holonInventory.Container[i].jaarlijkseKosten;

            //Energieprijs per kWh
            energiekostenPerKwh = totaleConsumptie != 0 ? totaalJaarlijkseKosten / totaleConsumptie : 0;
        }

        totaalVerbruikPerUur = energyProfileData.SumDictionaries(totaalVerbruikPerUurList);
        totaalOpwekPerUur = energyProfileData.SumDictionaries(totaalOpwekPerUurList);
        totaalNettoPerUur = energyProfileData.SumDictionaries(totaalNettoPerUurList);

        // Positive net means a shortage and negative means a surplus. Min and Max throw on an
        // empty sequence, hence this guard. Values {-3, 2, 5} give a surplus peak of -3 and a
        // shortage peak of 5. Values {1, 4} give a surplus peak of 0 and a shortage peak of 4.
        if (totaalNettoPerUur.Count != 0)
        {
            jaarpiekOverschot = totaalNettoPerUur.Values.Min();
            if(jaarpiekOverschot > 0)
            {
                jaarpiekOverschot = 0;
            }

            jaarpiekTekort = totaalNettoPerUur.Values.Max();
            if(jaarpiekTekort < 0)
            {
                jaarpiekTekort = 0;
            }
        }
        else
        {
            jaarpiekOverschot = 0;
            jaarpiekTekort = 0;
        }

        // Both zero-balance results are taken from the combined net series just built. MoMChart
        // reads the monthly list, so these calls must come before it.
        zeroOnBalance = energyProfileData.CalculateZeroBalance(totaalNettoPerUur);
        zeroBalancePerMonth = energyProfileData.CalculateZeroBalancePerMonth(totaalNettoPerUur);

        // Solar totals include the plain solar fields plus both park fields of each object, and
        // wind combines the K and G fields.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            investeringZonnepanelen = investeringZonnepanelen + activeInventory.Container[i].zonneEnergie_investering + activeInventory.Container[i].zonneparkT_investering + activeInventory.Container[i].zonneparkNI_investering;
            onderhoudZonnepanelen = onderhoudZonnepanelen + activeInventory.Container[i].zonneEnergie_onderhoud + activeInventory.Container[i].zonneparkT_onderhoud + activeInventory.Container[i].zonneparkNI_onderhoud;

            investeringThuisbatterij += activeInventory.Container[i].thuisbatterij_investering;
            onderhoudThuisbatterij += activeInventory.Container[i].thuisbatterij_onderhoud;

            investeringWindmolen = investeringWindmolen + activeInventory.Container[i].windmolenK_investering + activeInventory.Container[i].windmolenG_investering;
            onderhoudWindmolen = onderhoudWindmolen + activeInventory.Container[i].windmolenK_onderhoud + activeInventory.Container[i].windmolenG_onderhoud;
        }

        // Neighbourhood-battery and curtailment costs are stored on holons, not on placed objects,
        // so they come from the holon inventory.
        for (int i = 0; i < holonInventory.Container.Count; i++)
        {
            investeringBuurtbatterij += holonInventory.Container[i].buurtbatterij_investering;
            onderhoudBuurtbatterij += holonInventory.Container[i].buurtbatterij_onderhoud;

            investeringCurtailment += holonInventory.Container[i].curtailment_investering;
            onderhoudCurtailment += holonInventory.Container[i].curtailment_onderhoud;
        }

        // Arguments are positional and must match the UpdateDashboard signature. Note that the
        // shortage peak is passed before the surplus peak.
        UI_UpdateDashboard.UpdateDashboard(totaleConsumptie, totaleProductie, totaleInvestering, totaalOnderhoudPerJaar,
                                            investeringZonnepanelen, onderhoudZonnepanelen, investeringThuisbatterij, onderhoudThuisbatterij, investeringWindmolen, onderhoudWindmolen,
                                            investeringBuurtbatterij, onderhoudBuurtbatterij, investeringCurtailment, onderhoudCurtailment,
                                            zeroOnBalance, energiekostenPerKwh, totaalJaarlijkseKosten, jaarpiekTekort, jaarpiekOverschot);

        // Must run after the per-hour fields and zeroBalancePerMonth above are set, since MoMChart
        // reads them.
        MoMChart();

        StartCoroutine(ReturnGameFlowResults());
    }

    /// <summary>
    /// Waits 0.2 game-seconds, then derives the mission-related counts and flags from the active
    /// objects and writes them into gameFlow.
    /// </summary>
    private IEnumerator ReturnGameFlowResults()
    {
        yield return new WaitForSeconds(0.2f);

        var (huisAantal, rijtjesHuisAantal, appartAantal) = CountHousesBuilt();

        gameFlow.rijtjesWoningenCount = rijtjesHuisAantal;
        gameFlow.appartementCount = appartAantal;
        gameFlow.housesBuiltCount = huisAantal;

        int ratioProdConsPositiveCount = 0;
        int netPositiveAprSepCount = 0;

        // Only the four dwelling types count. A dwelling scores for production/consumption when
        // its yearly hourly production sum is at least its consumption sum.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            objectType type = activeInventory.Container[i].objectType;
            if (type != objectType.Tussenwoning && type != objectType.TweeOnderEenKap && type != objectType.Vrijstaand && type != objectType.AppartementenComplex)
                continue;

            if (activeInventory.Container[i].totaalOpwekPerUur.Values.Sum() >= activeInventory.Container[i].totaalVerbruikPerUur.Values.Sum())
            {
                ratioProdConsPositiveCount++;
            }

            if (IsNettoBelowZeroSpringSummer(activeInventory.Container[i].totaalNettoPerUur))
            {
                netPositiveAprSepCount++;
            }
        }

        // Counts inventory entries, not units, and does not filter on ID. This differs from
        // CountHousesBuilt, which sums aantalEenheden.
        int activeInventoryHouseCount = activeInventory.Container.Count(x => x.objectType == objectType.Tussenwoning || x.objectType == objectType.TweeOnderEenKap || x.objectType == objectType.Vrijstaand || x.objectType == objectType.AppartementenComplex);
        if (activeInventoryHouseCount > gameFlow.aantalWoonObjecten && gameFlow.missionsCompleted.Sum() == 0 && gameFlow.gameModeActive == 1)
        {
            gameFlow.UpdateMissionProgressLabel(true);
        }

        gameFlow.aantalWoonObjecten = activeInventoryHouseCount;


        // All-or-nothing: 1 only when every dwelling qualifies. With zero dwellings, 0 == 0 also
        // yields 1.
        if (ratioProdConsPositiveCount == activeInventoryHouseCount)
        {
            gameFlow.ratioProdCons = 1;
        }
        else
        {
            gameFlow.ratioProdCons = 0;
        }

        if (netPositiveAprSepCount == activeInventoryHouseCount)
        {
            gameFlow.netPositiveAprSep = 1;
        }
        else
        {
            gameFlow.netPositiveAprSep = 0;
        }

        double gekocht = PlayerPrefs.GetInt("bandbreedteAfnameRuntime", 20);
        double teruggeleverd = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime", 20) * -1;

        double overschotRatio = Math.Abs(jaarpiekOverschot / teruggeleverd * 100);
        double tekortRatio = Math.Abs(jaarpiekTekort / gekocht * 100);

        gameFlow.energyPrice = energiekostenPerKwh;
        // bbAfn receives the shortage peak (0 or more) and bbTerug receives the surplus peak (0 or
        // less).
        gameFlow.bbAfn = jaarpiekTekort;
        gameFlow.bbTerug = jaarpiekOverschot;

        // Previous counts are kept before overwriting so the branch below can detect an increase
        // since the last run.
        var lastRatioProdConsCount = gameFlow.ratioProdConsPositiveCount;
        gameFlow.ratioProdConsPositiveCount = ratioProdConsPositiveCount;

        var lastNetPositiveAprSepCount = gameFlow.netPositiveAprSepCount;
        gameFlow.netPositiveAprSepCount = netPositiveAprSepCount;

        // Which count matters depends on how many missions are completed: at 2 the spring/summer
        // net count, at 1 the production/consumption count. Only the first matching branch runs.
        if (netPositiveAprSepCount > lastNetPositiveAprSepCount && gameFlow.missionsCompleted.Sum() == 2)
        {
            gameFlow.UpdateMissionProgressLabel(true);
        }
        else if (ratioProdConsPositiveCount > lastRatioProdConsCount && gameFlow.missionsCompleted.Sum() == 1)
        {
            gameFlow.UpdateMissionProgressLabel(true);
        }
        else
        {
            gameFlow.UpdateMissionProgressLabel(false);
        }

        UI_UpdateDashboard.UpdateGebiedlabel(huisAantal);
    }

    /// <summary>
    /// Sums aantalEenheden per dwelling type and skips entries with ID 0. The total includes all
    /// four types. For example, a Tussenwoning with 6 units plus an apartment complex with 20 gives
    /// (26, 6, 20).
    /// </summary>
    private (int huisAantal, int rijtjesHuisAantal, int appartAantal) CountHousesBuilt()
    {
        int huisAantal = 0;
        int rijtjesHuisAantal = 0;
        int appartAantal = 0;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].ID != 0)
            {
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning)
                {
                    rijtjesHuisAantal += activeInventory.Container[i].aantalEenheden;
                    huisAantal += activeInventory.Container[i].aantalEenheden;
                }
                if (activeInventory.Container[i].objectType == objectType.TweeOnderEenKap || activeInventory.Container[i].objectType == objectType.Vrijstaand)
                {
                    huisAantal += activeInventory.Container[i].aantalEenheden;
                }
                if (activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    appartAantal += activeInventory.Container[i].aantalEenheden;
                    huisAantal += activeInventory.Container[i].aantalEenheden;
                }
            }
        }

        return (huisAantal, rijtjesHuisAantal, appartAantal);
    }

    /// <summary>
    /// Winter spans the year boundary (weeks 51 to 11), so wrapsYear is set and callers must treat
    /// it as week ≥ 51 or week ≤ 11. The default branch only applies to values outside the enum's
    /// named members.
    /// </summary>
    private static void GetSeasonWeekRange(Season season, out int startWeek, out int endWeek, out bool wrapsYear)
    {
        wrapsYear = false;
        switch (season)
        {
            case Season.Spring:
                startWeek = 12; endWeek = 24; break;
            case Season.Summer:
                startWeek = 25; endWeek = 37; break;
            case Season.Autumn:
                startWeek = 38; endWeek = 50; break;
            case Season.Winter:
                startWeek = 51; endWeek = 11; wrapsYear = true; break;
            default:
                startWeek = 1; endWeek = 52; break;
        }
    }

    /// <summary>
    /// True only when at least one hourly entry falls inside the fixed window and none of those
    /// entries is above zero; zero itself passes. An empty series, or one with no hours in the
    /// window, returns false.
    /// </summary>
    public bool IsNettoBelowZeroSpringSummer(Dictionary<DateTime, double> nettoPerUur)
    {
        // The window is tied to a single calendar year, so keys from any other year never match.
        DateTime startSpring = new DateTime(2024, 3, 21);
        DateTime endSummer = new DateTime(2024, 8, 20, 23, 59, 59);

        bool hasData = false;
        foreach (var kvp in nettoPerUur)
        {
            DateTime dt = kvp.Key;
            double nettoValue = kvp.Value;

            if (dt >= startSpring && dt <= endSummer)
            {
                hasData = true;

                // Exits on the first positive hour, so later entries are not examined.
                if (nettoValue > 0)
                {
                    return false;
                }
            }
        }

        return hasData;
    }

    /// <summary>
    /// Wind production is gathered from active objects of the two windmill types. Monthly
    /// consumption and production are taken from the shared fields last written by
    /// UpdateDashboardData or DoDChart.
    /// </summary>
    public void MoMChart()
    {
        List<Dictionary<DateTime, double>> totaalVerbruikPerUurList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalOpwekPerUurList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalOpwekPerUurWindList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalNettoPerUurList = new List<Dictionary<DateTime, double>>();

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            totaalVerbruikPerUurList.Add(activeInventory.Container[i].totaalVerbruikPerUur);
            totaalOpwekPerUurList.Add(activeInventory.Container[i].totaalOpwekPerUur);
            
            if (activeInventory.Container[i].objectType == objectType.WindmolenKlein || activeInventory.Container[i].objectType == objectType.WindmolenGroot)
            {
                totaalOpwekPerUurWindList.Add(activeInventory.Container[i].totaalOpwekPerUur);
            }

            totaalNettoPerUurList.Add(activeInventory.Container[i].totaalNettoPerUur);
        }

        // With no windmills the list is empty, and the result depends on how SumDictionaries
        // handles an empty list.
        totaalOpwekPerUurWind = energyProfileData.SumDictionaries(totaalOpwekPerUurWindList);

        List<double> monthlyConsumption = energyProfileData.GetMonthlySums(totaalVerbruikPerUur);
        List<double> monthlyProduction = energyProfileData.GetMonthlySums(totaalOpwekPerUur);
        List<double> monthlyWindProduction = energyProfileData.GetMonthlySums(totaalOpwekPerUurWind);

        UI_UpdateDashboard.UpdateMoMGrafiek(monthlyConsumption, monthlyProduction, monthlyWindProduction, zeroBalancePerMonth);
    }

    /// <summary>
    /// Overwrites the shared consumption field with the sum over active objects, which changes what
    /// a later MoMChart call reads until UpdateDashboardData runs again.
    /// </summary>
    public void DoDChart()
    {
        List<Dictionary<DateTime, double>> totaalVerbruikPerUurList = new List<Dictionary<DateTime, double>>();
        List<Dictionary<DateTime, double>> totaalOpwekPerUurList = new List<Dictionary<DateTime, double>>();

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            totaalVerbruikPerUurList.Add(activeInventory.Container[i].totaalVerbruikPerUur);
            totaalOpwekPerUurList.Add(activeInventory.Container[i].totaalOpwekPerUur);
        }

        totaalVerbruikPerUur = energyProfileData.SumDictionaries(totaalVerbruikPerUurList);
        totaalOpwekPerUurZon = energyProfileData.SumDictionaries(totaalOpwekPerUurList);

        List<double> dailyConsumption = energyProfileData.GetMonthlySums(totaalVerbruikPerUur);
        List<double> dailyProduction = energyProfileData.GetMonthlySums(totaalOpwekPerUurZon);

        // Only the consumption series is passed on, together with the fixed argument 14.
        UI_UpdateDashboard.UpdateDoDGrafiek(dailyConsumption, 14);
    }
    
    /// <summary>
    /// Only stores the flag and logs it. Start resets it to false, and nothing in this class reads
    /// it.
    /// </summary>
    public void SetGamePause(bool paused)
    {
        gamePaused = paused;
        print($"Game pause set to {gamePaused}");
    }
}

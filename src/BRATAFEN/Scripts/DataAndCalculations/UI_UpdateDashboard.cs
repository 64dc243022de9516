/*
 * Pushes simulation results into the dashboard UI: it formats costs, energy totals and grid
 * bandwidth use as Dutch-style text, drives two bandwidth gauges and two line charts, and pulses a
 * red emissive glow on a pylon material when grid use goes over its limits. Start reads the
 * project name, the bandwidth limits and the pylon material, so it must run before
 * UpdateDashboard. UpdateDashboard turns usage into percentages of those limits and passes them to
 * StartPulseAlarm. StartPulseAlarm keeps at most one PulseAlarm coroutine alive through
 * _alarmCoroutine.
 */
using ChartAndGraph;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_UpdateDashboard : MonoBehaviour
{
    /// <summary>
    /// Its gameModeActive and missionsCompleted decide whether the points panel is shown and
    /// whether the alarm may run.
    /// </summary>
    [SerializeField] private GameFlowManager gameFlowManager;
    //Top Panel
    [SerializeField] private TextMeshProUGUI gebiedLabel;
    [SerializeField] private TextMeshProUGUI gamePunten;
    [SerializeField] private TextMeshProUGUI gamePunten_MissiePanel;

    /// <summary>
    /// Grid limits in kW, read from PlayerPrefs. The feed-in limit is stored negated, so a saved 20
    /// becomes -20.
    /// </summary>
    private int bandbreedteAfname;
    private int bandbreedteTeruglevering;

    //Grid Usage Panel
    [SerializeField] private TextMeshProUGUI gebruikteBandbreedteAfname;
    [SerializeField] private TextMeshProUGUI gebruikteBandbreedteTeruglevering;

    [SerializeField] private MeshRenderer hoogspanningsmast; // assign the material
    /// <summary>
    /// Taken from the renderer's materials array in Start, which gives this renderer its own
    /// instance; PulseAlarm writes its _EmissiveColor.
    /// </summary>
    private Material hoogspanningsmastMat;
    /// <summary>
    /// Kept so that a new update can stop the previous pulse before starting another.
    /// </summary>
    private Coroutine _alarmCoroutine;

    [SerializeField] private TextMeshProUGUI doelAfname;
    [SerializeField] private TextMeshProUGUI doelTeruglevering;

    [SerializeField] private BandwidthGauge afnameGauge;
    [SerializeField] private BandwidthGauge terugleverGauge;

    //Financial KPI
    [SerializeField] private TextMeshProUGUI energiekostenKPI;
    [SerializeField] private TextMeshProUGUI energiekostenKPIDoel;
    [SerializeField] private TextMeshProUGUI energiekostenInTabel;
    [SerializeField] private TextMeshProUGUI jaarlijkseKosten;

    //Quickviews
    [SerializeField] private TextMeshProUGUI consumptie;
    [SerializeField] private TextMeshProUGUI productie;

    [SerializeField] private TextMeshProUGUI consumptie_Quickview;
    [SerializeField] private TextMeshProUGUI productie_Quickview;

    [SerializeField] private TextMeshProUGUI investering;
    [SerializeField] private TextMeshProUGUI onderhoud;

    [SerializeField] private TextMeshProUGUI jaarlijksVerbruikFinView;

    //Panel 1. Opbouw Nieuwbouwplan
    //Zonnepaneel
    [SerializeField] private TextMeshProUGUI zonnepanelen_Investering;
    [SerializeField] private TextMeshProUGUI zonnepanelen_Onderhoud;

    //Thuis Batterij
    [SerializeField] private TextMeshProUGUI thuisBatterij_Investering;
    [SerializeField] private TextMeshProUGUI thuisBatterij_Onderhoud;

    //Windmolen
    [SerializeField] private TextMeshProUGUI windmolen_Investering;
    [SerializeField] private TextMeshProUGUI windmolen_Onderhoud;

    //Grote Batterij
    [SerializeField] private TextMeshProUGUI buurtbatterij_Investering;
    [SerializeField] private TextMeshProUGUI buurtbatterij_Onderhoud;

    //Curtailment
    [SerializeField] private TextMeshProUGUI curtailment_Investering;
    [SerializeField] private TextMeshProUGUI curtailment_Onderhoud;
    //############################################################

    //time and date
    [SerializeField] private TextMeshProUGUI time_hour;
    [SerializeField] private TextMeshProUGUI time_nthDay;
    [SerializeField] private TextMeshProUGUI time_season;


    //Format in nederlands
    CultureInfo culture;

    /// <summary>
    /// Sets the current thread's culture to nl-NL as well as the field, so formatting elsewhere
    /// without an explicit culture also uses Dutch separators, e.g. 1234.5 with N2 gives 1.234,50.
    /// </summary>
    public UI_UpdateDashboard()
    {
        var myCI = CultureInfo.GetCultureInfo("nl-NL");
        CultureInfo.CurrentCulture = myCI;
        culture = myCI;
    }

    void Start()
    {
        // The session store wins even when it returns an empty name. The label is left unchanged
        // only when there is no session and PlayerPrefs holds nothing.
        if (SessionSettings.Instance != null)
        {
            gebiedLabel.text = SessionSettings.Instance.GetString("projectNaam", "");
        }
        else if (PlayerPrefs.GetString("projectNaam") != "")
        {
            gebiedLabel.text = PlayerPrefs.GetString("projectNaam");
        }


        // The 20 kW defaults apply only here; UpdateDashboard rereads the same keys without
        // defaults.
        bandbreedteAfname = PlayerPrefs.GetInt("bandbreedteAfnameRuntime", 20);
        bandbreedteTeruglevering = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime", 20) * -1;

        hoogspanningsmastMat = hoogspanningsmast.materials[0];
        hoogspanningsmastMat.EnableKeyword("_EmissiveColor");

        //Check of gamePunten wel aanstaan
        if (gameFlowManager.gameModeActive == 0)
        {
            // Hides the whole points container, which is the label's parent, when no game mode is
            // active.
            gamePunten.transform.parent.gameObject.SetActive(false);
        }

    }

    public void UpdateGamePunten(int punten)
    {
        gamePunten.text = punten.ToString();
        // Requires a PulseRingEffect on the same GameObject as the points label; the burst plays
        // on every call.
        gamePunten.gameObject.GetComponent<PulseRingEffect>().TriggerBurst(1);
        gamePunten_MissiePanel.text = punten.ToString();
    }

    public void UpdateGebiedlabel(int aantalWoningen)
    {
        string projectName;
        if (SessionSettings.Instance != null)
        {
            projectName = SessionSettings.Instance.GetString("projectNaam", "");
        }
        else
        {
            projectName = PlayerPrefs.GetString("projectNaam");
        }
        // An empty name falls back to "Gebied", e.g. 120 homes gives "Gebied - 120 woningen".
        if (projectName == "")
        {
            projectName = "Gebied";
        }
        gebiedLabel.text = $"{projectName} - {aantalWoningen} woningen";
    }
    public void UpdateEnergieprijsDoel(double prijs)
    {
        energiekostenKPIDoel.text = "Doel: €" + prijs.ToString("N2", culture) + "/kWh";
    }

    /// <summary>
    /// Rewrites every cost, energy and grid label from one result set, then recomputes the
    /// bandwidth percentages from bbAfn and bbTerug and restarts the overload alarm.
    /// </summary>
    public void UpdateDashboard(double consumptieInput, double productieInput, double investeringInput, double onderhoudInput,
        //What you spent
        double zp_inv, double zp_o, double tb_inv, double tb_o, double wk_inv, double wk_o, double bb_inv, double bb_o, double c_inv, double c_o, 
        double zeroBalance, double energiekosten, double jrKosten, double bbAfn, double bbTerug
        )
    {
        //getting them runtime to make sure the are updated when the user makes an update to it
        bandbreedteAfname = PlayerPrefs.GetInt("bandbreedteAfnameRuntime");
        // Missing keys now read as 0, which sends the percentage calculation below into its
        // divide-by-1 branch.
        bandbreedteTeruglevering = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime") * -1;

        //Quickview
        consumptie_Quickview.text = consumptieInput.ToString("N0", culture) + " kWh";
        productie_Quickview.text = productieInput.ToString("N0", culture) + " kWh";

        investering.text = "€" + investeringInput.ToString("N0", culture);
        onderhoud.text = "€" + onderhoudInput.ToString("N0", culture);

        //Main PAnel
        //1. zonnepaneel
        zonnepanelen_Investering.text = "€" + zp_inv.ToString("N0", culture);
        zonnepanelen_Onderhoud.text = "€" + zp_o.ToString("N0", culture);

        //2. thuis batterij
        thuisBatterij_Investering.text = "€" + tb_inv.ToString("N0", culture);
        thuisBatterij_Onderhoud.text = "€" + tb_o.ToString("N0", culture);

        //3. windmill
        windmolen_Investering.text = "€" + wk_inv.ToString("N0", culture);
        windmolen_Onderhoud.text = "€" + wk_o.ToString("N0", culture);

        //4. buurt batterij
        buurtbatterij_Investering.text = "€" + bb_inv.ToString("N0", culture);
        buurtbatterij_Onderhoud.text = "€" + bb_o.ToString("N0", culture);

        //5. curtailment
        curtailment_Investering.text = "€" + c_inv.ToString("N0", culture);
        curtailment_Onderhoud.text = "€" + c_o.ToString("N0", culture);

        //Grid Usage Panel
        double relatieveAfname;
        if (bandbreedteAfname != 0)
        {
            // Example: a limit of 20 kW and bbAfn of 30 gives 30 / 20 * 100 = 150%. Math.Abs keeps
            // the result positive whatever the signs.
            relatieveAfname = Math.Abs(bbAfn / bandbreedteAfname * 100);
        }
        else
        {
            // With no limit, the raw value times 100 is used, so any use above 1 kW reads as more
            // than 100%.
            relatieveAfname = Math.Abs(bbAfn / 1 * 100);
        }

        double relatiefOverschot;
        if (bandbreedteTeruglevering != 0)
        {
            // The negated limit and a negative feed-in cancel in sign, e.g. -30 / -20 * 100 =
            // 150%.
            relatiefOverschot = Math.Abs(bbTerug / bandbreedteTeruglevering * 100);
        }
        else
        {
            relatiefOverschot = Math.Abs(bbTerug / 1 * 100);
        }

        gebruikteBandbreedteAfname.text = bbAfn.ToString("N0", culture) + " kW";
        gebruikteBandbreedteTeruglevering.text = bbTerug.ToString("N0", culture) + " kW";

        doelAfname.text = bandbreedteAfname.ToString("N0", culture) + " kW";
        // Shows the negated limit, so a stored 20 appears as -20 kW.
        doelTeruglevering.text = bandbreedteTeruglevering.ToString("N0", culture) + " kW";

        if (relatieveAfname == Double.NaN)
        {
            print("Not a number");
            if (afnameGauge != null)
            {
                afnameGauge.SetPercent(0);
            }
        }
        else if(afnameGauge != null)
        {
            // Each gauge is optional and is skipped when unassigned.
            afnameGauge.SetPercent((float)relatieveAfname);
        }

        if (relatiefOverschot == Double.NaN)
        {
            if (terugleverGauge != null)
            {
                terugleverGauge.SetPercent(0);
            }
        }
        else if (terugleverGauge != null)
        {
            terugleverGauge.SetPercent((float)relatiefOverschot);
        }

        //Stop running the coroutine
        if (_alarmCoroutine != null) StopCoroutine(_alarmCoroutine);

        //Check if user is in way to many woningen - no gamePunten
        if (gameFlowManager.gameModeActive == 0 || (gameFlowManager.gameModeActive == 1 && gameFlowManager.missionsCompleted.Sum() >= 2))
        {
            StartPulseAlarm(relatieveAfname, relatiefOverschot);
        }

        //Financial KPI
        energiekosten = System.Math.Round(energiekosten, 2, System.MidpointRounding.AwayFromZero);

        energiekostenKPI.text = "€" + energiekosten.ToString("N2", culture) + "/kWh";
        energiekostenInTabel.text = "€" + energiekosten.ToString("N2", culture);
        jaarlijkseKosten.text = "€" + jrKosten.ToString("N0", culture);

        //Finance KPI quickview
        jaarlijksVerbruikFinView.text = consumptieInput.ToString("N0", culture) + " kWh";
    }

    public void UpdateTimeAndDay(int day, int hour, int season)
    {
        time_hour.text = "" + hour + ":00";
    }

    //Grafiek (column with axis)
    public GraphChart MoMGraphChart_Quikview;
    public GraphChart DoDGraphChart;
    public BarChart barChart; //Donut/cylinder chart

    public Material barMaterialSun;
    public Material barMaterialWind;

    /// <summary>
    /// The larger of the peaks of the consumption and dataOpwek series after scaling; it sets the
    /// height of the month chart's axis.
    /// </summary>
    private double maxValueData;

    /// <summary>
    /// Divides every input by 1000 before plotting, e.g. 45000 becomes 45. The loop indexes the
    /// production lists by the consumption count, so they need at least as many entries, and empty
    /// lists make Max throw. The wind series is plotted but does not count toward the axis maximum.
    /// </summary>
    public void UpdateMoMGrafiek(List<double> dataVerbruik, List<double> dataOpwek, List<double> dataOpwekWind, List<double> zeroBalancePerMonth)
    {
        dataVerbruik = dataVerbruik.Select(x => x / 1000).ToList();
        dataOpwek = dataOpwek.Select(x => x / 1000).ToList();
        dataOpwekWind = dataOpwekWind.Select(x => x / 1000).ToList();

        maxValueData = dataVerbruik.Max();
        if(maxValueData < dataOpwek.Max())
        {
            maxValueData = dataOpwek.Max();
        }

        MoMGraphChart_Quikview.DataSource.StartBatch();
        MoMGraphChart_Quikview.DataSource.ClearCategory("Verbruik");
        MoMGraphChart_Quikview.DataSource.ClearCategory("OpwekZonWind");
        MoMGraphChart_Quikview.DataSource.ClearCategory("OpwekWind");

        for (int i = 0; i < dataVerbruik.Count; i++)
        {
            MoMGraphChart_Quikview.DataSource.AddPointToCategory("OpwekZonWind", (double)i, dataOpwek[i]);
            MoMGraphChart_Quikview.DataSource.AddPointToCategory("OpwekWind", (double)i, dataOpwekWind[i]);
            MoMGraphChart_Quikview.DataSource.AddPointToCategory("Verbruik", (double)i, dataVerbruik[i]);
        }

        MoMGraphChart_Quikview.DataSource.EndBatch();

        MoMGraphChart_Quikview.DataSource.VerticalViewOrigin = 0;
        // Adds 20% headroom, e.g. a peak of 50 gives an axis from 0 to 60.
        MoMGraphChart_Quikview.DataSource.VerticalViewSize = maxValueData * 1.2;
    }

    /// <summary>
    /// Replaces the household series with one point per entry, with the index as x. The axis top
    /// equals the largest value with no headroom, and an empty list makes Max throw.
    /// </summary>
    public void UpdateDoDGrafiek(List<double> weeklyData, int weekNumber)
    {
        //Day over day - week chart
        DoDGraphChart.DataSource.StartBatch();

        DoDGraphChart.DataSource.ClearCategory("Energie Huishouden");
        DoDGraphChart.DataSource.ClearCategory("Player 1"); //Future use, get x amount of players
        DoDGraphChart.DataSource.ClearCategory("Player 2"); //Future use, get x amount of players

        for (int i = 0; i < weeklyData.Count; i++)
        {
            DoDGraphChart.DataSource.AddPointToCategory("Energie Huishouden", (double) i, weeklyData[i]);
        }

        DoDGraphChart.DataSource.EndBatch();

        DoDGraphChart.DataSource.VerticalViewOrigin = 0;
        DoDGraphChart.DataSource.VerticalViewSize = weeklyData.Max();
    }

    /// <summary>
    /// Stopping first means two coroutines never write the colour at the same time.
    /// </summary>
    public void StartPulseAlarm(double relatieveAfname, double relatiefOverschot)
    {
        if (_alarmCoroutine != null)
        {
            StopCoroutine(_alarmCoroutine);
            _alarmCoroutine = null;
        }
        _alarmCoroutine = StartCoroutine(PulseAlarm(relatieveAfname, relatiefOverschot));
    }

    /// <summary>
    /// Turns the emission black and ends when either value is NaN or infinite, or when both are at
    /// most 100.01%. Otherwise it pulses until it is stopped from outside.
    /// </summary>
    IEnumerator PulseAlarm(double relatieveAfname, double relatiefOverschot)
    {
        // If beide waarden onder 100 gaan dan stop de emissive
        if (double.IsNaN(relatieveAfname)
            || double.IsNaN(relatiefOverschot)
            || double.IsInfinity(relatieveAfname)
            || double.IsInfinity(relatiefOverschot)
            || (relatieveAfname <= 100.01 && relatiefOverschot <= 100.01))
        {
            hoogspanningsmastMat.SetColor("_EmissiveColor", Color.black);
            yield break;
        }

        // Kies de agressievere van de twee als drijfveer
        float driver = Mathf.Max((float)relatieveAfname, (float)relatiefOverschot);

        // Normaliseer train: vanaf 100% (waarschuwingsgrens) tot 400% (max overtypen)
        float t = Mathf.Clamp01((driver - 100f) / 300f);

        // Hoelang 1 complete hartslag duurt: 10s bij 100%, 3s bij 400%
        float interval = Mathf.Lerp(10f, 3f, t);

        // Hoeveel intensiteit bij pieken
        float peakAlpha = Mathf.Lerp(0.1f, 0.7f, t);

        // Beveilig tegen 0 deling
        interval = Mathf.Max(interval, 0.1f);

        // Each inner pass is one beat lasting interval seconds. Example: a driver of 250% gives t
        // = 0.5 and an interval of 6.5 s; 400% or more clamps to 3 s.
        while (true)
        {
            float elapsed = 0f;
            while (elapsed < interval)
            {
                // The -π/2 shift starts each beat at its low point: at elapsed 0, wave is -1,
                // normalized is 0 and intensity is -10, while half an interval in gives +10.
                float wave = Mathf.Sin(elapsed * (2f * Mathf.PI / interval) - Mathf.PI / 2f);
                float normalized = 0.5f * (1f + wave);
                float emissionIntensity = Mathf.Lerp(-10f, 10f, normalized);

                hoogspanningsmastMat.SetColor("_EmissiveColor", Color.red * emissionIntensity);

                // Advances by frame time and yields once per frame, so the colour updates every
                // frame while the beat runs.
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
    }
}

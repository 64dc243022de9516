/*
 * Draws one week of hourly energy data for a selected grid slot as a line chart, and picks that
 * week from the season chosen in a dropdown. A holon or season change goes to UpdateSeizoen.
 * UpdateSeizoen finds the in-season timestamp with the highest positive net value and takes its
 * ISO week. It then updates the week label and calls UpdateGrafiek. UpdateGrafiek copies that week
 * out of three timestamped dictionaries into reused buffers and plots them. The same week and
 * season are pushed to ui_ShowObjectInfo so both panels stay in step, and pause events toggle a
 * canvas group's interactivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using ChartAndGraph;
using TMPro;
using UnityEngine.Playables;
using System.Globalization;

public class UI_ShowHolonInfo : MonoBehaviour
{
    [SerializeField] private InventoryObject activeInventory;
    /// <summary>
    /// Container is indexed by selectedHolonID for the data, but the chart's vertical scale always
    /// comes from Container[0].
    /// </summary>
    [SerializeField] private HolonObject holonInventory;
    [SerializeField] private GameFlowManager gameFlowManager;
    [SerializeField] private UI_ShowObjectInfo ui_ShowObjectInfo;

    private HolonManager holonManager;
    private CanvasGroup _measuresCG;

    /// <summary>
    /// Set straight from the holon dropdown's index, so the dropdown order must match the order of
    /// holonInventory.Container.
    /// </summary>
    public int selectedHolonID = 0;

    // ✅ allocation-vrije buffers
    private readonly List<double> _weeklyData = new List<double>(168);
    /// <summary>
    /// Each buffer is cleared and refilled on every redraw; the capacity of 168 is 7 days × 24
    /// hours, one value per hour.
    /// </summary>
    private readonly List<double> _weeklyBbData = new List<double>(168);
    private readonly List<double> _weeklyCurtailmentData = new List<double>(168);
    private readonly List<double> _scanWeek = new List<double>(168);
    private static readonly List<double> _weeklyBuffer = new List<double>(168);

    private CultureInfo culture;

    public enum Season { Spring, Summer, Autumn, Winter }

    public GraphChart graphChartPI;
    Animator animator;

    private double viewMax_TotaalVermogen = 0;
    private int dropdownValue = 0;
    [SerializeField] private TMP_Dropdown seizoenSelectieDropDownPI;

    [SerializeField] public Toggle autoSearchToggle = null;
    [SerializeField] private TextMeshProUGUI autoSearchTextLabel;
    [SerializeField] private TMP_Text selectedWeekText;

    /// <summary>
    /// An ISO week number that is always read against the year 2024 when extracting data and
    /// building the label.
    /// </summary>
    private int _weekToShow = 1;
    public int weekToShow
    {
        get => _weekToShow;
        set => _weekToShow = value;
    }

    private bool _suppressDropdownCallback = false;

    /// <summary>
    /// Read here once at startup, then read again from PlayerPrefs on every redraw so runtime
    /// changes show up.
    /// </summary>
    private int bandbreedteAfnInt;
    private int bandbreedteTerugInt;

    private void Awake()
    {
        weekToShow = 1;
    }

    void Start()
    {
        animator = GetComponent<Animator>();

        // Needs a GameObject tagged "DataManager" that carries a HolonManager; without one this
        // line throws and the component never finishes starting.
        holonManager = GameObject.FindWithTag("DataManager").GetComponent<HolonManager>();

        // The listener ignores its argument and reads the dropdown again, so programmatic
        // SetValueWithoutNotify calls never reach UpdateSeizoen.
        seizoenSelectieDropDownPI.onValueChanged.AddListener(a => {
            UpdateSeizoen(seizoenSelectieDropDownPI.value);
        });

        // Puts the season dropdown on index 0 (Spring) without firing the listener.
        RefreshDropdownValue(0);

        bandbreedteAfnInt = PlayerPrefs.GetInt("bandbreedteAfnameRuntime", 0);
        bandbreedteTerugInt = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime", 0);
    }

    public void ChangedHolonSelection(TMP_Dropdown dropdown)
    {
        selectedHolonID = dropdown.value;
        ShowInfo();
    }

    public void ShowInfo()
    {
        UpdateSeizoen(seizoenSelectieDropDownPI.value);
    }

    /// <summary>
    /// Point i on the x-axis is the i-th entry found in the week while enumerating each dictionary.
    /// The battery and curtailment buffers are indexed up to the count of the main buffer, so they
    /// must hold at least as many entries for that week.
    /// </summary>
    public void UpdateGrafiek(
        Dictionary<DateTime, double> data,
        Dictionary<DateTime, double> bb_data,
        Dictionary<DateTime, double> curtailment_data,
        int weekNumber)
    {
        // ✅ fill buffers (geen List<> allocs)
        GetWeeklyDataNonAlloc(data, 2024, weekNumber, _weeklyData);
        GetWeeklyDataNonAlloc(bb_data, 2024, weekNumber, _weeklyBbData);
        GetWeeklyDataNonAlloc(curtailment_data, 2024, weekNumber, _weeklyCurtailmentData);

        // batterij aanwezig?
        bool batteryPresent = false;
        {
            // Counts the battery as present when the week's values sum to something nonzero; a
            // week of all zeros leaves the battery line out.
            double sumBb = 0;
            for (int i = 0; i < _weeklyBbData.Count; i++) sumBb += _weeklyBbData[i];
            if (sumBb != 0) batteryPresent = true;
        }

        int hourCount = _weeklyData.Count;

        // ---- values + limits ----
        bandbreedteAfnInt = PlayerPrefs.GetInt("bandbreedteAfnameRuntime");
        // Without a default, GetInt returns 0 for a missing key, which puts the bandwidth line at
        // zero.
        bandbreedteTerugInt = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime");

        // Withdrawal is drawn above zero and feed-in below it: stored values 300 and 200 give
        // horizontal lines at +300 and -200.
        double afnInt = Math.Abs(bandbreedteAfnInt);
        double terugInt = -Math.Abs(bandbreedteTerugInt);

        double bbCapMax = holonManager.buurtbatterijCapaciteit;
        // Keeps the division below away from zero; with no capacity, raw charge values are clamped
        // to 0..1 instead.
        if (bbCapMax <= 1e-6) bbCapMax = 1.0;

        // Every category is cleared inside one batch, so the chart refreshes once; the early
        // return still closes the batch so an empty week leaves an empty chart.
        graphChartPI.DataSource.StartBatch();
        graphChartPI.DataSource.ClearCategory("Energie Huishouden");
        graphChartPI.DataSource.ClearCategory("Buurtbatterij");
        graphChartPI.DataSource.ClearCategory("Curtailment");
        graphChartPI.DataSource.ClearCategory("Player 1");
        graphChartPI.DataSource.ClearCategory("Player 2");
        graphChartPI.DataSource.ClearCategory("Bandbreedte netbudget afname");
        graphChartPI.DataSource.ClearCategory("Bandbreedte netbudget teruglevering");
        if (hourCount <= 0) { graphChartPI.DataSource.EndBatch(); return; }

        double maxOfData_part = 0.0;
        double maxAbsEnergiehuishouden = 0.0;
        for (int i = 0; i < hourCount; i++)
        {
            double v = Math.Abs(_weeklyData[i]);
            if (v > maxOfData_part) maxOfData_part = v;
            if (v > maxAbsEnergiehuishouden) maxAbsEnergiehuishouden = v;

            double c = Math.Abs(_weeklyCurtailmentData[i]);
            if (c > maxAbsEnergiehuishouden) maxAbsEnergiehuishouden = c;
        }

        double absAfnInt = Math.Abs(afnInt);
        if (absAfnInt > maxAbsEnergiehuishouden) maxAbsEnergiehuishouden = absAfnInt;

        double absTerugInt = Math.Abs(terugInt);
        if (absTerugInt > maxAbsEnergiehuishouden) maxAbsEnergiehuishouden = absTerugInt;

        if (maxOfData_part <= 1e-6) maxOfData_part = 1.0;
        if (maxAbsEnergiehuishouden <= 1e-6) maxAbsEnergiehuishouden = 1.0;

        double totaalVermogenTrans = holonInventory.Container[0].totaalVermogen;
        if (totaalVermogenTrans <= 1e-6) totaalVermogenTrans = 1.0;

        double totaalVermogenSchaal = totaalVermogenTrans;

        double viewMax = maxAbsEnergiehuishouden;

        for (int i = 0; i < hourCount; i++)
        {
            double bbNormalized = _weeklyBbData[i] / bbCapMax; // 0..1
            if (bbNormalized < 0) bbNormalized = 0;
            if (bbNormalized > 1) bbNormalized = 1;

            double bbScaledToTotaalVermogen = bbNormalized * totaalVermogenSchaal;
            if (bbScaledToTotaalVermogen > viewMax) viewMax = bbScaledToTotaalVermogen;
        }

        // The vertical view runs symmetric around zero to 5% past the total power: totaalVermogen
        // 400 gives yMax 420, an origin at -420 and a size of 840.
        double yMax = holonInventory.Container[0].totaalVermogen * 1.05;
        if (yMax <= 1e-6) yMax = 1.0;
        graphChartPI.DataSource.VerticalViewSize = yMax * 2;
        graphChartPI.DataSource.VerticalViewOrigin = -yMax;

        // Punten toevoegen
        for (int i = 0; i < hourCount; i++)
        {
            double valueAfname = _weeklyData[i];
            double curtailValue = _weeklyCurtailmentData[i];

            // Battery charge becomes a fraction of capacity, clamped to 0..1, then scaled to total
            // power: 50 of 200 with totaalVermogen 400 plots at 0.25 × 400 = 100.
            double bbScaled = _weeklyBbData[i] / bbCapMax;
            if (bbScaled < 0) bbScaled = 0;
            if (bbScaled > 1) bbScaled = 1;
            bbScaled = bbScaled * totaalVermogenSchaal;

            graphChartPI.DataSource.AddPointToCategory("Energie Huishouden", i, valueAfname);
            if (batteryPresent)
                graphChartPI.DataSource.AddPointToCategory("Buurtbatterij", i, bbScaled);
            graphChartPI.DataSource.AddPointToCategory("Curtailment", i, curtailValue);

            // Both bandwidth lines always show when gameModeActive is 0. Otherwise withdrawal
            // shows at 4 or 5 completed missions, feed-in only at exactly 5, and neither from 6
            // on.
            if (gameFlowManager.gameModeActive == 0 || (gameFlowManager.missionsCompleted.Sum() >= 4 && gameFlowManager.missionsCompleted.Sum() < 6))
                graphChartPI.DataSource.AddPointToCategory("Bandbreedte netbudget afname", i,afnInt);

            if (gameFlowManager.gameModeActive == 0 || (gameFlowManager.missionsCompleted.Sum() >= 5 && gameFlowManager.missionsCompleted.Sum() < 6))
                graphChartPI.DataSource.AddPointToCategory("Bandbreedte netbudget teruglevering", i, terugInt);
        }

        graphChartPI.DataSource.EndBatch();
    }

    /// <summary>
    /// The dropdown index is cast straight to Season, so entries 0..3 must be in the order Spring,
    /// Summer, Autumn, Winter.
    /// </summary>
    public void UpdateSeizoen(int value)
    {
        var gridSlot = holonInventory.Container[selectedHolonID];
        var season = (Season)value;

        // Default mid-season per seizoen
        int defaultWeek = season switch
        {
            Season.Spring => 14,
            Season.Summer => 27,
            Season.Autumn => 41,
            Season.Winter => 3,
            _ => 14
        };

        weekToShow = FindBestPositiveWeekInSeason(gridSlot.totaalNettoPerUur, season, defaultWeek, _scanWeek);

        UpdateSelectedWeekLabel(weekToShow);
        UpdateGrafiek(gridSlot.totaalNettoPerUur, gridSlot.bb_lading, gridSlot.curtailment_overschotPerUur, weekToShow);

        // Hands the chosen week and season to the object panel; RefreshDropdownValue there and
        // here sets the dropdowns without firing callbacks, which would otherwise call back into
        // this method.
        ui_ShowObjectInfo.UpdateSeizoenExt(weekToShow);
        ui_ShowObjectInfo.RefreshDropdownValue(value);

        RefreshDropdownValue(value);
    }

    // ✅ helper zo GC aware mogelijk en is niet meer nodig om allocs van een Enumerable.method() te dragen. Ik heet het GetWeeklyDataNonAlloc omdat het dus geen nieuwe list returned
    public static void GetWeeklyDataNonAlloc(
        Dictionary<DateTime, double> data,
        int year,
        int weekNumber,
        List<double> buffer)
    {
        buffer.Clear();
        // The window runs from Monday 00:00 up to, but not including, the next Monday. Since 1 Jan
        // 2024 is a Monday, week 1 spans 1–7 January. A week outside 1..52 makes
        // ISOWeek.ToDateTime throw for 2024.
        DateTime monday = ISOWeek.ToDateTime(year, weekNumber, DayOfWeek.Monday);
        DateTime nextMonday = monday.AddDays(7);

        // dictionary-iteratie is allocation-vrij
        foreach (var kvp in data)
        {
            DateTime t = kvp.Key;
            if (t >= monday && t < nextMonday)
            {
                buffer.Add(kvp.Value);
            }
        }
    }

    public void OpenPanel()
    {
        // Only refreshes the contents when the panel goes from closed to open; a second open call
        // does nothing.
        var isOpen = animator.GetBool("open");
        if (!isOpen)
        {
            animator.SetBool("open", !isOpen);
            ShowInfo();
        }
    }

    public void ClosePanel()
    {
        var isOpen = animator.GetBool("open");
        if (isOpen) animator.SetBool("open", !isOpen);
    }

    private void OnEnable()
    {
        PauseManager.OnPaused += HandlePaused;
        PauseManager.OnResumed += HandleResumed;
    }

    private void OnDisable()
    {
        PauseManager.OnPaused -= HandlePaused;
        PauseManager.OnResumed -= HandleResumed;
    }

    private void HandlePaused()
    {
        // When the group reference is null, SetCanvasGroupInteractable returns without doing
        // anything.
        UIUtils.SetCanvasGroupInteractable(_measuresCG, false);
    }

    private void HandleResumed()
    {
        UIUtils.SetCanvasGroupInteractable(_measuresCG, true);
    }

    // ✅ helpers voor auto-search (allocation-vrij)
    private static bool WeekHasAnyPositive(Dictionary<DateTime, double> data, int weekNumber, List<double> buffer)
    {
        GetWeeklyDataNonAlloc(data, 2024, weekNumber, buffer);
        for (int i = 0; i < buffer.Count; i++)
            if (buffer[i] > 0) return true;
        return false;
    }

    /// <summary>
    /// Returns negative infinity for a week with no entries, and the largest value even if it is
    /// not positive.
    /// </summary>
    private static double WeekMaxPositive(Dictionary<DateTime, double> data, int weekNumber, List<double> buffer)
    {
        GetWeeklyDataNonAlloc(data, 2024, weekNumber, buffer);
        double max = double.NegativeInfinity;
        for (int i = 0; i < buffer.Count; i++)
            if (buffer[i] > max) max = buffer[i];
        return max;
    }

    /// <summary>
    /// Uses fixed calendar boundaries, with each end at 23:59:59 of its last day. Winter starts on
    /// 21 December of the previous year, so for 2024 it runs from 2023-12-21 to 2024-03-20.
    /// </summary>
    private static void GetSeasonDateRange(Season season, int year, out DateTime seasonStart, out DateTime seasonEnd)
    {
        switch (season)
        {
            case Season.Spring:
                seasonStart = new DateTime(year, 3, 21);
                seasonEnd = new DateTime(year, 6, 20, 23, 59, 59);
                break;

            case Season.Summer:
                seasonStart = new DateTime(year, 6, 21);
                seasonEnd = new DateTime(year, 9, 22, 23, 59, 59);
                break;

            case Season.Autumn:
                seasonStart = new DateTime(year, 9, 23);
                seasonEnd = new DateTime(year, 12, 20, 23, 59, 59);
                break;

            case Season.Winter:
                seasonStart = new DateTime(year - 1, 12, 21);
                seasonEnd = new DateTime(year, 3, 20, 23, 59, 59);
                break;

            default:
                seasonStart = new DateTime(year, 1, 1);
                seasonEnd = new DateTime(year, 12, 31, 23, 59, 59);
                break;
        }
    }

    /// <summary>
    /// Winter's start week is greater than its end week, and wrapsYear tells callers to count
    /// through the new year.
    /// </summary>
    private static void GetSeasonWeekRange(Season season, out int startWeek, out int endWeek, out bool wrapsYear)
    {
        wrapsYear = false;

        switch (season)
        {
            case Season.Spring:  // 21 Mar (12) tot 20 Jun (24)
                startWeek = 12;
                endWeek = 24;
                break;

            case Season.Summer:  // 21 Jun (25) tot 22 Sep (38)
                startWeek = 25;
                endWeek = 37; // 22 Sep = week 38, dus endWeek = 37
                break;

            case Season.Autumn:  // 23 Sep (38) tot 20 Dec (50)
                startWeek = 38;
                endWeek = 50;
                break;

            case Season.Winter:   // 21 Dec (51 of 52) tot 20 Mar (12), wrapt over jaar
                startWeek = 51;
                endWeek = 11; // 20 Mar = week 12, dus endWeek = 11
                wrapsYear = true;
                break;

            default:
                startWeek = 1;
                endWeek = 52;
                break;
        }
    }

    /// <summary>
    /// Takes the year from the latest timestamp and keeps the single timestamp with the highest
    /// positive value inside the season. On ties, the first one enumerated wins. The result is that
    /// timestamp's ISO week, or fallbackWeek when nothing qualifies.
    /// </summary>
    public int FindBestPositiveWeekInSeason(
        Dictionary<DateTime, double> data,
        Season season,
        int fallbackWeek,
        List<double> weekBuffer)
    {
        // Zonder profiel (lege stad) blijft de standaardweek staan
        if (data.Count == 0) return fallbackWeek;

        // Detecteer jaar
        int year = data.Keys.Max().Year;

        // Bereken seizoenenbereik in DateTime
        GetSeasonDateRange(season, year, out DateTime seasonStart, out DateTime seasonEnd);

        // Totaal maximum over hele dict
        var maxPair = data
            .Aggregate((a, b) => a.Value > b.Value ? a : b);

        // Start zoeken
        int resultWeek = fallbackWeek;
        double bestPositive = double.NegativeInfinity;
        DateTime foundTimestamp = DateTime.MinValue;

        foreach (var kvp in data)
        {
            DateTime ts = kvp.Key;
            double value = kvp.Value;

            // Alleen tijdstippen binnen seizoen (winter telt ook vanaf 21 december van het datajaar)
            if ((ts < seasonStart || ts > seasonEnd) && !(season == Season.Winter && ts >= seasonStart.AddYears(1))) continue;

            // Alleen positieve waarden
            if (value <= 0) continue;

            // Kijk of hoger dan bestPositive
            if (value > bestPositive)
            {
                bestPositive = value;
                foundTimestamp = ts;
            }
        }

        // Converteer timestamp -> weeknummer
        if (foundTimestamp != DateTime.MinValue)
        {
            resultWeek = ISOWeek.GetWeekOfYear(foundTimestamp);

            DateTime weekStartDate = ISOWeek.ToDateTime(foundTimestamp.Year, resultWeek, DayOfWeek.Monday);
            DateTime weekEndDate = weekStartDate.AddDays(6);
        }

        return resultWeek;
    }

    // ✅ helper zo GC aware mogelijk en is niet meer nodig om allocs van een Enumerable.method() te dragen
    private static int FindBestPositiveWeek_AprilToSeptember(
        Dictionary<DateTime, double> data,
        int fallbackWeek,
        List<double> weekBuffer)
    {
        int year = 2024;
        DateTime aprilStart = new DateTime(year, 4, 1);
        DateTime septEnd = new DateTime(year, 9, 30, 23, 59, 59);

        int bestWeek = fallbackWeek;
        double bestOverall = double.NegativeInfinity;

        for (int week = 0; week <= 52; week++)
        {
            DateTime weekStart = new DateTime(year, 1, 1).AddDays(week * 7);
            DateTime weekEnd = weekStart.AddDays(6).AddHours(23).AddMinutes(59).AddSeconds(59);

            if (weekStart < aprilStart || weekEnd > septEnd) continue;

            GetWeeklyDataNonAlloc(data, year, week, weekBuffer);

            double max = double.NegativeInfinity;
            bool found = false;

            for (int i = 0; i < weekBuffer.Count; i++)
            {
                double v = weekBuffer[i];
                if (v > 0)
                {
                    found = true;
                    if (v > max) max = v;
                }
            }

            if (found && max > bestOverall)
            {
                bestOverall = max;
                bestWeek = week;
            }
        }

        return bestWeek;
    }

    private static int FindWorstWeekInYear(Dictionary<DateTime, double> data, int fallbackWeek, List<double> weekBuffer)
    {
        int year = 2024;
        int worstWeek = fallbackWeek;
        double worstValue = double.NegativeInfinity;

        // Weeks with no positive value keep a maximum of negative infinity and never win, so
        // fallbackWeek is returned when the whole year lacks positive values.
        for (int week = 1; week <= 52; week++)
        {
            DateTime weekStart = new DateTime(year, 1, 1).AddDays(week * 7);
            DateTime weekEnd = weekStart.AddDays(6);

            GetWeeklyDataNonAlloc(data, year, week, weekBuffer);

            double max = double.NegativeInfinity;
            for (int i = 0; i < weekBuffer.Count; i++)
            {
                double v = weekBuffer[i];
                if (v > 0 && v > max) max = v;
            }

            if (max > worstValue)
            {
                worstValue = max;
                worstWeek = week;
            }
        }

        return worstWeek;
    }

    private static Season SeasonFromWeekNumber(int weekNumber)
    {
        // Seasons follow the month of 1 Jan 2024 plus 7 × weekNumber days: week 10 lands on 11
        // March (2024 is a leap year), giving Spring.
        DateTime weekStart = new DateTime(2024, 1, 1).AddDays(weekNumber * 7);

        int month = weekStart.Month;
        if (month == 12 || month == 1 || month == 2) return Season.Winter;
        if (month >= 3 && month <= 5) return Season.Spring;
        if (month >= 6 && month <= 8) return Season.Summer;
        return Season.Autumn;
    }

    private void UpdateSelectedWeekLabel(int weekNumber)
    {
        if (selectedWeekText == null) return;

        DateTime start = ISOWeek.ToDateTime(2024, weekNumber, DayOfWeek.Monday);
        DateTime end = start.AddDays(6);

        // Dutch month names regardless of device culture: week 27 shows "WEEK 27 - 01 juli tot 07
        // juli".
        selectedWeekText.text = $"WEEK {weekNumber} - {start.ToString("dd MMMM", new CultureInfo("nl-NL"))} tot {end.ToString("dd MMMM", new CultureInfo("nl-NL"))}";
    }

    public void RefreshDropdownValue(int value)
    {
        // Maps -1, the "nothing selected" index, to the first season.
        if (value == -1) value = 0;
        seizoenSelectieDropDownPI.SetValueWithoutNotify(value);
    }

    public static class UIUtils
    {
        public static void SetCanvasGroupInteractable(CanvasGroup cg, bool interactable)
        {
            if (!cg) return;
            // Alpha is forced to 1 in both states, so a paused group stays visible while refusing
            // clicks and raycasts.
            cg.alpha = 1f;
            cg.interactable = interactable;
            cg.blocksRaycasts = interactable;
        }
    }

    /// <summary>
    /// Setting CultureInfo.CurrentCulture changes the current thread's culture, so all later
    /// culture-sensitive parsing and formatting on that thread uses nl-NL, not just this component.
    /// </summary>
    public UI_ShowHolonInfo()
    {
        // CLR: probeer expliciet een specifieke cultuur te forceren
        var ci = CultureInfo.GetCultureInfo("nl-NL");
        CultureInfo.CurrentCulture = ci;
        this.culture = ci;
    }
}

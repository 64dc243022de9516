/*
 * Plots one month of hourly values for a chosen year: a household energy series plus an optional
 * neighborhood battery series, with month-by-month navigation. InitMonthlyHourly turns each
 * full-year dataset into twelve dictionaries keyed by hour start, filling absent hours with 0, and
 * must run before NextMonth or PrevMonth have anything to draw. Each render turns the current
 * month's dictionary into a time-ordered list with one value per hour, replaces the chart's points
 * and centers the vertical view on zero so positive and negative values share one scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MonthlyHourGraph : MonoBehaviour
{
    [Header("Graph")]
    [SerializeField] private GraphChart graphChart;          // your GraphChart component

    [Header("State (read-only)")]
    [SerializeField] private int currentYear;
    [SerializeField] private int currentMonthIndex;          // 0..11 (Jan..Dec)
    [SerializeField] private TextMeshProUGUI maandTitel;

    // Month dictionaries: index 0 = Jan ... 11 = Dec
    private List<Dictionary<DateTime, double>> monthsA;
    /// <summary>
    /// Stays null when no second dataset is given, and the second series is then left empty.
    /// </summary>
    private List<Dictionary<DateTime, double>> monthsB;

    /// <summary>
    /// Provide full-year datasets (hour start timestamps). This normalizes to hour resolution,
    /// groups by month, and renders the start month.
    /// </summary>
    public void InitMonthlyHourly(
        Dictionary<DateTime, double> dataA,
        Dictionary<DateTime, double> dataB,
        int yearToShow,
        int startMonthIndex = 0
    )
    {
        currentYear = yearToShow;
        monthsA = BuildMonthlyHourlyDictionaries(dataA, currentYear, true);
        monthsB = dataB != null ? BuildMonthlyHourlyDictionaries(dataB, currentYear, true) : null;

        // Out-of-range start months are clamped, e.g. 15 becomes 11 (December).
        currentMonthIndex = Mathf.Clamp(startMonthIndex, 0, 11);
        RenderCurrentMonth();
        maandTitel.text = CurrentMonthTitle;
    }

    public void NextMonth()
    {
        currentMonthIndex = (currentMonthIndex + 1) % 12;
        RenderCurrentMonth();
        maandTitel.text = CurrentMonthTitle;
    }

    public void PrevMonth()
    {
        // Adding 11 instead of subtracting 1 keeps the index non-negative: from January (0) it
        // gives 11, December.
        currentMonthIndex = (currentMonthIndex + 11) % 12;
        RenderCurrentMonth();
        maandTitel.text = CurrentMonthTitle;
    }

    /// <summary>Month name of the current month (e.g., "januari").</summary>
    public string CurrentMonthTitle
    {
        get
        {
            var firstOfMonth = new DateTime(currentYear, currentMonthIndex + 1, 1);
            // The name comes from the current culture, so its language follows the device
            // settings.
            return firstOfMonth.ToString("MMMM");
        }
    }

    /// <summary>
    /// Renders every hour of the current month as one point on the X axis.
    /// Missing hours are filled with 0.
    /// </summary>
    private void RenderCurrentMonth()
    {
        // Returns without drawing when no chart is assigned or before InitMonthlyHourly has built
        // the month data.
        if (graphChart == null || monthsA == null) return;

        // One value per hour of the month
        var yA = MonthDictToHourlyList(monthsA[currentMonthIndex], currentYear, currentMonthIndex);
        List<double> yB = monthsB != null ? MonthDictToHourlyList(monthsB[currentMonthIndex], currentYear, currentMonthIndex) : null;

        graphChart.DataSource.StartBatch();

        // All four category names are cleared so no earlier points remain; only the first two are
        // filled below.
        graphChart.DataSource.ClearCategory("Energie Huishouden");
        graphChart.DataSource.ClearCategory("Buurtbatterij");

        graphChart.DataSource.ClearCategory("Player 1");
        graphChart.DataSource.ClearCategory("Player 2");

        // Energie Huishouden
        for (int i = 0; i < yA.Count; i++)
        {
            // X is the hour index within the month, so January gets points 0 to 743.
            graphChart.DataSource.AddPointToCategory("Energie Huishouden", i, yA[i]);
        }

        // Buurtbatterij
        for (int i = 0; yB != null && i < yB.Count; i++)
        {
            graphChart.DataSource.AddPointToCategory("Buurtbatterij", i, yB[i]);
        }

        // axis
        double maxA = 0;
        // maxA is the largest magnitude on either side of zero, e.g. values from -3 to 2 give 3, a
        // view size of 6.6 and an origin of -3.3, so the axis runs from -3.3 to 3.3.
        if (yA.Count > 0) maxA = Math.Max(Math.Abs(yA.Min()), yA.Max());

        if (yB != null && yB.Count > 0) maxA = Math.Max(maxA, Math.Max(Math.Abs(yB.Min()), yB.Max()));
        // An all-zero month would give a zero-height view, so it falls back to 1.
        if (maxA <= 0) maxA = 1;

        // Make the viewport show from -maxA to +maxA with a little padding
        graphChart.DataSource.VerticalViewSize = maxA * 2.2;
        graphChart.DataSource.VerticalViewOrigin = graphChart.DataSource.VerticalViewSize * -0.5;

        graphChart.DataSource.EndBatch();
    }

    // ----------------- helpers -----------------

    private static List<Dictionary<DateTime, double>> BuildMonthlyHourlyDictionaries(
        Dictionary<DateTime, double> raw,
        int year,
        bool fillMissingHoursWithZero)
    {
        // hour-truncate and dedupe (last-wins)
        var hourDict = raw
            .Where(kv => kv.Key.Year == year)
            .GroupBy(kv => TruncateToHour(kv.Key))
            .ToDictionary(g => g.Key, g => g.Last().Value);

        // hourDict holds only the requested year, one value per hour start. When several
        // timestamps fall in the same hour, the last one in the input's enumeration order wins,
        // e.g. 14:05 and 14:40 both map to 14:00. The list always gets twelve entries, one per
        // month.
        var months = new List<Dictionary<DateTime, double>>(12);
        for (int m = 1; m <= 12; m++)
        {
            var monthDict = new Dictionary<DateTime, double>();
            var monthStart = new DateTime(year, m, 1, 0, 0, 0, DateTimeKind.Unspecified);
            var monthEnd = monthStart.AddMonths(1);

            if (fillMissingHoursWithZero)
            {
                // Stepping one hour at a time gives days times 24 keys, e.g. 744 for January;
                // DateTime equality compares ticks only, so input keys of any Kind still match
                // these Unspecified keys.
                for (var dt = monthStart; dt < monthEnd; dt = dt.AddHours(1))
                {
                    var key = dt;
                    if (hourDict.TryGetValue(key, out var v))
                        monthDict[key] = v;
                    else
                        monthDict[key] = 0.0;
                }
            }
            else
            {
                // Without filling, only the hours present in the input are kept for the month.
                foreach (var kv in hourDict)
                {
                    if (kv.Key >= monthStart && kv.Key < monthEnd)
                        monthDict[kv.Key] = kv.Value;
                }
            }

            months.Add(monthDict);
        }

        return months;
    }

    private static List<double> MonthDictToHourlyList(
    Dictionary<DateTime, double> monthDict,
    int year,
    int monthIndex)
    {
        var list = new List<double>();

        var monthStart = new DateTime(year, monthIndex + 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
        var monthEnd = monthStart.AddMonths(1);

        // The list is built by walking the clock rather than reading the dictionary, so values
        // come out in time order and any hour missing from the dictionary becomes 0.
        for (var dt = monthStart; dt < monthEnd; dt = dt.AddHours(1))
        {
            if (monthDict.TryGetValue(dt, out var v))
            {
                list.Add(v);
            }
            else
            {
                list.Add(0);
            }
        }

        return list;
    }

    /// <summary>
    /// Drops minutes, seconds and smaller units but keeps Kind, e.g. 14:37:12 becomes 14:00:00.
    /// </summary>
    private static DateTime TruncateToHour(DateTime dt)
        => new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, dt.Kind);
}

/*
 * Drives a CityScene, or a single component built with Make and Wire, through clicks, button
 * presses, dropdown choices and slider or toggle changes, then checks what the panels around the
 * city show. Covered are the holon (PI) panel's week graph and season choice, the month graph, the
 * graph switcher, the household and curtailment measures, the neighbourhood battery slider, the
 * budget gauges, the sliding panels' animator bools and the building titles. Most facts build a
 * whole city and place buildings by type name and grid cell. Theories build one component on a
 * bare GameObject so one rule can be checked against several inputs. Several facts end by
 * requiring CityScene.Errors() to be empty after the whole flow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>Panels around the city: the PI (area) panel and its graphs, measures, the battery slider, gauges, sliding panels, titles.</summary>
public class PanelTests : GameTest
{
    /// <summary>
    /// The colour an active measure button's own image is expected to take; the solar panel and
    /// curtailment checks compare against it.
    /// </summary>
    static readonly Color Green = new Color(0.643f, 0.710f, 0.396f, 1f);
    /// <summary>
    /// Reads a non-public TMP_Text field of the owner by its name and returns the text it currently
    /// shows.
    /// </summary>
    static string Text(Component owner, string field) => Read<TMP_Text>(owner, field).text;
    // a measure button's three state images (after its own background image)
    static bool[] Icons(Component measure) => measure.GetComponentsInChildren<Image>().Skip(1).Take(3).Select(i => i.enabled).ToArray();
    /// <summary>
    /// Calls the click listeners of the Button on the same GameObject directly, with no pointer or
    /// event system involved.
    /// </summary>
    static void Press(Component c) => c.GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void The_PI_panel_shows_the_holon_week_of_the_season_s_highest_draw_and_the_object_panel_follows()
    {
        var city = new CityScene();
        ObjectStats homes = city.Place("Tussenwoning", 0, 0);
        city.Place("WindmolenKlein", 2, 0);
        // Selecting the homes opens the object panel, whose season dropdown and graph are later
        // checked to follow the PI panel's choice.
        city.Click(homes);
        UI_ShowHolonInfo pi = city.HolonPanel;
        GraphData graph = pi.graphChartPI.DataSource;
        HolonSlot holon = city.Holons.Container[0];

        // Index 1 is summer, the same value the week theory passes as season 1.
        Read<TMP_Dropdown>(pi, "seizoenSelectieDropDownPI").Choose(1);

        // Recomputes the expected week independently: summer runs from 21 June up to, not
        // including, 23 September, and only positive hours (net draw) count.
        var summer = holon.totaalNettoPerUur.Where(p => p.Key >= new DateTime(2024, 6, 21) && p.Key < new DateTime(2024, 9, 23) && p.Value > 0);
        Assert.Equal(38, ISOWeek.GetWeekOfYear(summer.MaxBy(p => p.Value).Key));
        Assert.Equal(38, pi.weekToShow);
        // ISO week 38 of 2024 runs from Monday 16 September to Sunday 22 September, which the
        // title spells out.
        Assert.Equal("WEEK 38 - 16 september tot 22 september", Text(pi, "selectedWeekText"));
        DateTime monday = new DateTime(2024, 9, 16);
        // 168 points are 7 days × 24 hours, read hour by hour from Monday 00:00 of the chosen
        // week.
        Assert.Equal(Enumerable.Range(0, 168).Select(h => holon.totaalNettoPerUur[monday.AddHours(h)]), graph.Points("Energie Huishouden").Select(p => p.y));
        Assert.Equal(Enumerable.Repeat(0.0, 168), graph.Points("Curtailment").Select(p => p.y));
        Assert.Empty(graph.Points("Buurtbatterij"));
        // Outside a mission game the budget lines sit at +20 for draw and -20 for feed-in.
        Assert.Equal((20.0, -20.0), (graph.Points("Bandbreedte netbudget afname")[0].y, graph.Points("Bandbreedte netbudget teruglevering")[0].y));
        Assert.Equal(1, city.ObjectPanel.seizoenSelectieDropDown.value);
        Assert.Equal(city.Slot(homes.ID).totaalNettoPerUur[monday], city.ObjectPanel.graphChart.DataSource.Points("Energie Huishouden")[0].y);

        // Placing a neighbourhood battery fills its series with one value per hour of the shown
        // week.
        city.Place("Buurtbatterij", 4, 0);
        Assert.Equal(168, graph.Points("Buurtbatterij").Count);
        city.GameFlow.gameModeActive = 1;   // a mission game shows the budget lines from mission 4 on
        // Redraws with the new game mode; the draw budget series is then empty.
        pi.ShowInfo();
        Assert.Empty(graph.Points("Bandbreedte netbudget afname"));

        // OpenPanel and ClosePanel set and clear the panel animator's "open" bool.
        pi.OpenPanel();
        Assert.True(pi.GetComponent<Animator>().GetBool("open"));
        pi.ClosePanel();
        Assert.False(pi.GetComponent<Animator>().GetBool("open"));
        Assert.Empty(CityScene.Errors());
    }

    [Theory]
    [InlineData(1, "2024-07-10 13:00", 5.0, 28)]   // the highest beats the earlier 2.0 of 25 June
    [InlineData(0, "2024-05-10 13:00", 5.0, 19)]
    [InlineData(3, "2024-02-29 18:00", 5.0, 9)]    // winter: 21 December of the year before to 20 March
    [InlineData(2, "2024-07-10 13:00", 5.0, 41)]   // no positive hour in autumn: its middle week
    [InlineData(3, null, 0.0, 3)]                  // an empty profile (the last building removed)
    public void The_PI_week_is_the_ISO_week_of_the_season_s_highest_positive_hour(int season, string peakHour, double peak, int week)
    {
        // Each non-null case fills every hour of 2024 with -1, then plants a 2.0 at noon on 25
        // June and the peak, so only those hours are positive.
        var profile = new Dictionary<DateTime, double>();
        if (peakHour != null)
        {
            // The loop stops when the hour rolls into 2025, so all 8784 hours of the leap year get
            // -1.
            for (DateTime t = new DateTime(2024, 1, 1); t.Year == 2024; t = t.AddHours(1)) profile[t] = -1;
            profile[new DateTime(2024, 6, 25, 12, 0, 0)] = 2.0;
            profile[DateTime.Parse(peakHour, CultureInfo.InvariantCulture)] = peak;
        }
        // The fallback week per season value: spring 14, summer 27, autumn 41, winter 3; with no
        // positive hour in the season the method returns this, as the autumn and empty cases show.
        int[] middle = { 14, 27, 41, 3 };

        int chosen = Make<UI_ShowHolonInfo>("HolonPanel").FindBestPositiveWeekInSeason(profile, (UI_ShowHolonInfo.Season)season, middle[season], new List<double>());

        Assert.Equal(week, chosen);
    }

    [Fact]
    public void The_month_graph_shows_every_hour_of_the_month_and_pages_round_the_year()
    {
        var city = new CityScene();
        city.Place("Tussenwoning", 0, 0);
        Dictionary<DateTime, double> netto = city.Holons.Container[0].totaalNettoPerUur;
        GraphChart chart = Make<GraphChart>("MaandGrafiek");
        var month = chart.gameObject.AddComponent<MonthlyHourGraph>();
        TextMeshProUGUI title = Make<TextMeshProUGUI>("maandTitel", chart.transform);
        Wire(month, "graphChart", chart);
        Wire(month, "maandTitel", title);

        // The graph starts at January of the given year.
        month.InitMonthlyHourly(netto, null, 2024);

        IReadOnlyList<DoubleVector2> hours = chart.DataSource.Points("Energie Huishouden");
        // January has 31 × 24 = 744 hours.
        Assert.Equal(("januari", 744), (title.text, hours.Count));
        // Points are hour offsets from the start of the month, so 3 January 17:00 is index 2 × 24
        // + 17 = 65.
        Assert.Equal(netto[new DateTime(2024, 1, 3, 17, 0, 0)], hours[2 * 24 + 17].y);
        double max = hours.Max(p => Math.Abs(p.y));
        // The vertical view spans 2.2 times the largest absolute value, starting at -1.1 times it,
        // so zero sits in the middle with a 10 % margin each side; a maximum of 3 gives size 6.6
        // and origin -3.3.
        Assert.Equal(2.2 * max, chart.DataSource.VerticalViewSize, 9);
        Assert.Equal(-1.1 * max, chart.DataSource.VerticalViewOrigin, 9);
        month.NextMonth();
        // February 2024 has 29 days, so 696 hours.
        Assert.Equal(("februari", 696), (title.text, chart.DataSource.Points("Energie Huishouden").Count));
        month.PrevMonth();
        // Paging back from January wraps to December, and forward from December wraps back to
        // January.
        month.PrevMonth();
        Assert.Equal("december", title.text);
        month.NextMonth();
        Assert.Equal("januari", title.text);
    }

    [Fact]
    public void The_demo_chart_draws_a_smoothed_day_curve_and_shows_its_volatility()
    {
        GraphChart chart = Make<GraphChart>("Grafiek");
        var feed = chart.gameObject.AddComponent<GraphFeedChart>();
        TextMeshProUGUI volatility = Make<TextMeshProUGUI>("Volatiliteit");
        Wire(feed, "volatilityText", volatility);
        Button button = Make<Button>("Genereer");
        // The button is wired by hand here, so one click runs GenerateChart once.
        button.onClick.AddListener(feed.GenerateChart);

        button.onClick.Invoke();

        GraphCategoryData e = chart.DataSource.Category("E");
        // One point per hour of a day, and a curve of the same length.
        Assert.Equal((24, 24), (e.points.Count, e.curve.Count));
        Assert.Equal((new DoubleVector2(0, 1), new DoubleVector2(23, 2)), (e.curve[0], e.curve[23]));
        Assert.True(e.isCurve && e.smooth && e.animationTime == 1f && !chart.Scrollable);
        Assert.Equal("Energievraag -en aanbod", chart.HorizontalValueToStringMap[0.0]);
        Assert.Equal("4", volatility.text);
    }

    [Fact]
    public void The_graph_switch_stays_hidden_in_a_mission_game_until_shown_switches_week_and_year_and_darkens_only_on_hover()
    {
        // The preference is set before the scene is built, so the scene starts as a mission game
        // and the switch stays hidden.
        PlayerPrefs.SetInt("gameModeActive", 1);
        var city = new CityScene();
        var switcher = Read<GraphSwitcher>(city.GameFlow, "graphSwitcher");
        // The switch is wired by hand, so an onClick invoke calls OnValueChanged once.
        switcher.switchButton.onClick.AddListener(switcher.OnValueChanged);
        Image image = switcher.switchButtonImage;
        Assert.False(image.gameObject.activeSelf);

        switcher.ShowWeek();   // as the game flow does after mission 2
        switcher.ShowButton();
        Assert.True(image.gameObject.activeSelf && switcher.weekPanel.activeSelf && !switcher.jaarPanel.activeSelf);
        Assert.Equal("Weekoverzicht", switcher.switchButton.GetComponentInChildren<TextMeshProUGUI>().text);

        // A click moves from the week panel to the year panel and relabels the button.
        switcher.switchButton.onClick.Invoke();
        Assert.True(switcher.jaarPanel.activeSelf && !switcher.weekPanel.activeSelf);
        Assert.Equal("Jaaroverzicht", switcher.switchButton.GetComponentInChildren<TextMeshProUGUI>().text);

        // Hover enter paints the hover colour; hover exit must restore whatever colour was there
        // before.
        Color before = image.color;
        switcher.OnHoverEnter();
        Assert.Equal(switcher.hoverColor, image.color);
        switcher.OnHoverExit();
        Assert.Equal(before, image.color);
    }

    [Fact]
    public void Household_measures_set_panels_battery_and_thermostat_and_show_again_on_reselection()
    {
        var city = new CityScene();
        ObjectStats homes = city.Place("Tussenwoning", 0, 0), other = city.Place("Vrijstaand", 2, 0);
        city.Click(homes);
        // Taken before any measure, so adding panels and removing them again can be compared with
        // it.
        double production = city.Slot(homes.ID).jaarlijkseOpwekTotaal;
        TMP_Dropdown panels = city.Zon.GetComponentInChildren<TMP_Dropdown>(true);

        // Switching solar panels on picks the first option, 5 panels per dwelling, and raises the
        // yearly production.
        Press(city.Zon);

        Assert.Equal(new[] { "5", "10", "15" }, panels.options.Select(o => o.text));
        Assert.Equal(5, city.Slot(homes.ID).aantalPanelenPerWooneenheid);
        Assert.True(city.Slot(homes.ID).jaarlijkseOpwekTotaal > production);
        Assert.Equal(Green, city.Zon.GetComponent<Image>().color);
        // An active measure hides its first state image and shows the other two; an inactive one
        // shows only the first.
        Assert.Equal(new[] { false, true, true }, Icons(city.Zon));
        panels.Choose(1);
        Press(city.Batterij);
        Press(city.Thermostaat);
        // Option 1 gives 10 panels, the battery sets a capacity of 5 and the thermostat sets the
        // behaviour flag.
        Assert.Equal((10, 5, true), (city.Slot(homes.ID).aantalPanelenPerWooneenheid, city.Slot(homes.ID).thuisbatterijCapaciteit, city.Slot(homes.ID).gedrag_thermostaat));

        city.Click(other);
        // Another building without measures clears the toggles and hides the panel dropdown.
        Assert.False(city.Zon.isOn || panels.gameObject.activeSelf);
        city.Click(homes);
        // Reselecting restores every toggle and the dropdown from the values stored in the
        // building's slot.
        Assert.True(city.Zon.isOn && city.Batterij.isOn && city.Thermostaat.isOn && panels.gameObject.activeSelf);
        Assert.Equal("10", panels.options[panels.value].text);
        Assert.Equal(new[] { false, true, true }, Icons(city.Thermostaat));

        Press(city.Zon);
        // Pressing again removes the panels, and production returns to its earlier value within
        // two decimals.
        Assert.Equal(0, city.Slot(homes.ID).aantalPanelenPerWooneenheid);
        Assert.Equal(production, city.Slot(homes.ID).jaarlijkseOpwekTotaal, 2);
        Assert.Equal(new[] { true, false, false }, Icons(city.Zon));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Curtailment_on_the_Energiehuis_caps_feed_in_costs_5000_and_goes_off_with_the_Energiehuis()
    {
        var city = new CityScene();
        city.Place("WindmolenKlein", 0, 0);
        // Curtailment is switched on the Energiehuis, so that building is placed and selected
        // first.
        city.Click(city.Place("Energiehuis", 2, 0));
        HolonSlot holon = city.Holons.Container[0];

        Press(city.Curtailment);

        Assert.True(holon.curtailmentIsOn);
        Assert.Equal(5000.0, holon.curtailment_investering);
        // Every point of the Curtailment series lies at or below -20, the feed-in budget line.
        Assert.All(city.HolonPanel.graphChartPI.DataSource.Points("Curtailment"), p => Assert.True(p.y <= -20));
        Assert.Equal(Green, city.Curtailment.GetComponent<Image>().color);
        Press(city.Curtailment);
        Assert.False(holon.curtailmentIsOn);
        Assert.Equal(0.0, holon.curtailment_investering);
        Assert.Equal(new[] { true, false, false }, Icons(city.Curtailment));

        // On again, then the selected Energiehuis is removed, which must also switch curtailment
        // off.
        Press(city.Curtailment);
        city.RemoveButton.onClick.Invoke();
        Assert.False(holon.curtailmentIsOn || city.Curtailment.isOn);
        // A new Energiehuis can switch curtailment on again, so the removal left nothing stuck.
        city.Click(city.Place("Energiehuis", 4, 0));
        Press(city.Curtailment);
        Assert.True(holon.curtailmentIsOn);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_neighbourhood_battery_slider_snaps_while_dragging_and_sets_the_capacity_on_release()
    {
        var city = new CityScene();
        city.Place("WindmolenKlein", 0, 0);
        ObjectStats battery = city.Place("Buurtbatterij", 2, 0);
        city.Click(battery);
        UI_BuurtbatterijSlider ui = city.BatterySlider;
        Slider slider = ui.GetComponent<Slider>();
        HolonSlot holon = city.Holons.Container[0];
        // The slider opens at the slot's current capacity of 1000.
        Assert.Equal(1000f, slider.value);

        // While dragging, only the texts follow the snapped value; the slot keeps 1000 until the
        // pointer is released.
        slider.value = 12345f;

        // 12345 snaps to 49 × 250 = 12250, shown with a dot as thousands separator.
        Assert.Equal(("Capaciteit: 12.250 kWh", "Aantal zeecontainers: 10"), (Text(ui, "valueText"), Text(ui, "nBatteriesText")));
        Assert.Equal(1000, city.Slot(battery.ID).thuisbatterijCapaciteit);
        // Release commits the capacity to the slot and the holon manager, and the investment is
        // recomputed for it.
        ui.OnPointerUp(new PointerEventData(EventSystem.current));
        Assert.Equal((12250, 12250), (city.Slot(battery.ID).thuisbatterijCapaciteit, city.HolonManager.buurtbatterijCapaciteit));
        Assert.Equal(city.Profiles.CalcBuurtBatterijInvestering(12250).Item1, holon.buurtbatterij_investering);

        Toggle regime = Read<GameObject>(ui, "regimeToggle").GetComponent<Toggle>();
        // The regime toggle both relabels the slider and sets the holon's regime flag.
        regime.isOn = true;
        Assert.Equal("BENUT NETBUDGET OPTIMAAL", Text(ui, "regimeTextLabel"));
        Assert.True(holon.buurtbatterij_regime);
        regime.isOn = false;
        Assert.Equal("MAXIMALISEER EIGEN VERBRUIK", Text(ui, "regimeTextLabel"));
        Assert.Empty(CityScene.Errors());
    }

    [Theory]
    [InlineData(12345f, "12.250", 10)]
    [InlineData(10f, "100", 1)]          // the slider stops at its minimum
    [InlineData(99999f, "50.000", 40)]   // and at its maximum
    public void The_battery_slider_snaps_to_steps_of_250_from_100_to_50000_kWh(float dragged, string capacity, int containers)
    {
        var go = new GameObject("measures_BuurtbatterijSlider");
        // Built inactive so the text fields are wired before the component's Awake and OnEnable
        // run on activation.
        go.SetActive(false);
        Slider slider = go.AddComponent<Slider>();
        var ui = go.AddComponent<UI_BuurtbatterijSlider>();
        Wire(ui, "valueText", Make<TextMeshProUGUI>("valueText", go.transform));
        Wire(ui, "nBatteriesText", Make<TextMeshProUGUI>("nBatteriesText", go.transform));
        go.SetActive(true);
        ui.UpdateValueOnOpen(1000);   // as the object panel opens it

        slider.value = dragged;

        Assert.Equal(($"Capaciteit: {capacity} kWh", $"Aantal zeecontainers: {containers}"), (Text(ui, "valueText"), Text(ui, "nBatteriesText")));
        // The slider value itself snaps too: "12.250" becomes 12250 once the dot is removed.
        Assert.Equal(float.Parse(capacity.Replace(".", "")), slider.value);
    }

    static BandwidthGauge Gauge(Component dashboard, string field)
    {
        // A gauge needs its fill image and safe-zone rect wired; on a dashboard it is also stored
        // in the dashboard field of the same name.
        var gauge = Make<BandwidthGauge>(field, dashboard.transform);
        Wire(gauge, "fillImage", Make<Image>("Fill", gauge.transform));
        Wire(gauge, "safeZoneRect", new GameObject("SafeZone", typeof(RectTransform)).GetComponent<RectTransform>());
        if (dashboard is UI_UpdateDashboard) Wire(dashboard, field, gauge);
        return gauge;
    }

    [Fact]
    public void The_dashboard_fills_the_budget_gauges_with_the_yearly_peaks_as_share_of_the_budgets()
    {
        var city = new CityScene();
        BandwidthGauge draw = Gauge(city.Dashboard, "afnameGauge"), feedIn = Gauge(city.Dashboard, "terugleverGauge");
        city.Place("Tussenwoning", 0, 0);
        double peak = city.Holons.Container[0].totaalNettoPerUur.Values.Max();
        Image drawFill = Read<Image>(draw, "fillImage");
        // Fill is the yearly peak as a percentage of the draw budget of 20, on a gauge that spans
        // 200 %; a peak of 10 gives 50 % and a fill of 0.25.
        Assert.Equal(peak / 20 * 100 / 200, drawFill.fillAmount, 4);
        // Homes alone never feed in, so the feed-in gauge stays empty.
        Assert.Equal(0f, Read<Image>(feedIn, "fillImage").fillAmount);

        PlayerPrefs.SetInt("bandbreedteAfnameRuntime", (int)Math.Ceiling(peak * 2 / 3));   // a budget the peak exceeds by under 100 %
        // Rereads the budget from preferences and refills the gauges.
        city.DataManager.UpdateDashboardData();

        Assert.Equal(peak / Math.Ceiling(peak * 2 / 3) * 100 / 200, drawFill.fillAmount, 4);
        // The peak now exceeds the budget, so the fill turns red.
        Assert.Equal(new Color(0.9f, 0.2f, 0.2f), drawFill.color);
        // The safe zone ends halfway across, which is 100 % on a 200 % gauge.
        Assert.Equal(new Vector2(0.5f, 1f), Read<RectTransform>(draw, "safeZoneRect").anchorMax);
    }

    [Fact]
    public void A_producer_only_city_draws_nothing_and_an_emptied_city_uses_no_budget()
    {
        var city = new CityScene();
        BandwidthGauge draw = Gauge(city.Dashboard, "afnameGauge"), feedIn = Gauge(city.Dashboard, "terugleverGauge");
        Image drawFill = Read<Image>(draw, "fillImage"), feedInFill = Read<Image>(feedIn, "fillImage");
        ObjectStats windmill = city.Place("WindmolenGroot", 0, 0);
        // A producer-only city has a negative net value in every hour.
        Assert.True(city.Holons.Container[0].totaalNettoPerUur.Values.Max() < 0);

        // No positive hour means no draw: an empty, green gauge.
        Assert.Equal(0f, drawFill.fillAmount);
        Assert.Equal(new Color(0.2f, 0.8f, 0.3f), drawFill.color);
        Assert.True(feedInFill.fillAmount > 0);

        city.Click(windmill);
        city.RemoveButton.onClick.Invoke();
        // One frame after the removal both gauges show no use at all.
        Host.Step();
        Assert.Equal((0f, 0f), (drawFill.fillAmount, feedInFill.fillAmount));
    }

    [Theory]
    [InlineData(150f, 0.75f, true)]
    [InlineData(50f, 0.25f, false)]
    [InlineData(100f, 0.5f, false)]   // the budget itself is still safe
    [InlineData(400f, 1f, true)]      // above 200 % the gauge stretches to the use
    public void A_gauge_shows_up_to_200_percent_and_turns_red_above_the_budget(float percent, float fill, bool red)
    {
        var gauge = Gauge(Make<RectTransform>("KPIPanel"), "gauge");

        // Fill is the percentage divided by 200, capped at 1; red only strictly above 100, so
        // exactly 100 stays green.
        gauge.SetPercent(percent);

        Image image = Read<Image>(gauge, "fillImage");
        Assert.Equal(fill, image.fillAmount, 4);
        Assert.Equal(red ? new Color(0.9f, 0.2f, 0.2f) : new Color(0.2f, 0.8f, 0.3f), image.color);
        Assert.Equal((Vector2.zero, new Vector2(0.5f, 1f)), (Read<RectTransform>(gauge, "safeZoneRect").anchorMin, Read<RectTransform>(gauge, "safeZoneRect").anchorMax));
    }

    [Fact]
    public void The_playground_opens_the_KPI_panel_at_the_start_and_its_buttons_slide_it()
    {
        var city = new CityScene();
        var kpi = Read<UI_UitklappenKPIPanel>(city.GameFlow, "ui_UitklappenKPIPanel");
        Animator animator = kpi.GetComponent<Animator>();
        // In a playground game the KPI panel starts open through its "openSpeeltuin" bool.
        Assert.True(animator.GetBool("openSpeeltuin"));

        // Each button sets its own animator bool, so all three can be true at once.
        kpi.OpenClosePanel();
        kpi.OpenPanelHalf();
        kpi.OpenPanel3Q();
        Assert.True(animator.GetBool("open") && animator.GetBool("openHalf") && animator.GetBool("open3Q"));
        kpi.OpenClosePanel();
        kpi.OpenClosePanelSpeeltuin();
        Assert.False(animator.GetBool("open") || animator.GetBool("openSpeeltuin"));
    }

    [Theory]
    [InlineData("OpenClosePanel", "open", true)]
    [InlineData("OpenClosePanel OpenClosePanel", "open", false)]
    [InlineData("OpenClosePanelSpeeltuin OpenClosePanelSpeeltuin", "openSpeeltuin", false)]
    [InlineData("OpenPanel OpenPanel", "open", true)]
    [InlineData("OpenPanel ClosePanel", "open", false)]
    [InlineData("ClosePanel", "open", false)]
    public void The_KPI_panel_toggles_opens_and_closes_as_the_PI_panel_does(string presses, string parameter, bool open)
    {
        var go = new GameObject("KPIPanel");
        Animator animator = go.AddComponent<Animator>();
        var kpi = go.AddComponent<UI_UitklappenKPIPanel>();

        // Each word names a public parameterless method, called by reflection in the given order.
        foreach (string press in presses.Split(' ')) typeof(UI_UitklappenKPIPanel).GetMethod(press).Invoke(kpi, null);

        Assert.Equal(open, animator.GetBool(parameter));
    }

    [Fact]
    public void The_PI_panel_is_hidden_in_a_mission_game_until_activated_and_its_arrow_slides_it()
    {
        PlayerPrefs.SetInt("gameModeActive", 1);
        var city = new CityScene();
        var pi = Read<UI_UitklappenPIPanel>(city.GameFlow, "ui_UitklappenPIPanel");
        // Two distinct sprites, so the check can tell which arrow the panel shows.
        Sprite left = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), right = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        Wire(pi, "arrowLeft", left);
        Wire(pi, "arrowRight", right);
        Image arrow = Read<Image>(pi, "arrow");
        Animator animator = pi.GetComponent<Animator>();
        Assert.False(pi.gameObject.activeSelf);

        pi.ActivatePanel();   // as the game flow does from mission 2 on
        pi.OpenPanel();
        Assert.True(pi.gameObject.activeSelf && animator.GetBool("open"));
        // The open panel shows the left arrow; closing switches to the right one.
        Assert.Same(left, arrow.sprite);

        pi.OpenClosePanel();
        Assert.False(animator.GetBool("open"));
        Assert.Same(right, arrow.sprite);
    }

    [Fact]
    public void The_build_button_opens_the_object_menu_swaps_its_icons_and_closing_hides_the_removal_hint()
    {
        var city = new CityScene();
        GameObject buildButton = city.BuildButton.gameObject;
        var menu = buildButton.GetComponent<UI_UitklappenMenu>();
        Animator objectMenu = Read<Animator>(menu, "animator_objectpanel");
        // The first image belongs to the container; images 1 and 2 are the two icons that swap.
        Image[] icons = buildButton.transform.GetChild(0).GetComponentsInChildren<Image>();

        city.BuildButton.onClick.Invoke();
        Assert.True(objectMenu.GetBool("open"));
        Assert.Equal((true, false), (icons[1].enabled, icons[2].enabled));

        // Forcing select mode closes the object menu and hides the removal hint.
        city.BaseGame.ForceSelectMode();
        Assert.False(objectMenu.GetBool("open") || Read<GameObject>(menu, "removalTextInfo").activeSelf);
        Assert.Equal((false, true), (icons[1].enabled, icons[2].enabled));

        // OpenPanel toggles this menu's own animator, so a second call closes it.
        menu.OpenPanel();
        Assert.True(Read<Animator>(menu, "animator").GetBool("open"));
        menu.OpenPanel();
        Assert.False(Read<Animator>(menu, "animator").GetBool("open"));
    }

    [Fact]
    public void Toggle_panels_flip_their_animator_and_button_panels_set_it()
    {
        foreach (Type type in new[] { typeof(ObjectPanel), typeof(ObjectSelectionPanel) })
        {
            var root = new GameObject(type.Name);
            // Built inactive so the toggle and panel are wired before the component activates; the
            // stepped frame lets its start-up run.
            root.SetActive(false);
            Toggle toggle = Make<Toggle>("Toggle", root.transform);
            Animator animator = Make<Animator>("Animator", Make<RectTransform>("Panel", root.transform));
            Component panel = root.AddComponent(type);
            Wire(panel, "toggleButton", toggle);
            Wire(panel, "panel", animator.transform.parent.gameObject);
            root.SetActive(true);
            Host.Step();

            // Both panel types open their animator with the toggle on and close it with the toggle
            // off.
            toggle.isOn = true;
            Assert.True(animator.GetBool("open"));
            toggle.isOn = false;
            Assert.False(animator.GetBool("open"));
        }

        var setter = Make<AnimatorBoolSetter>("Sluiten");
        setter.animator = setter.gameObject.AddComponent<Animator>();
        setter.SetBoolTrue();
        Assert.True(setter.animator.GetBool("open"));
        setter.SetBoolFalse();
        Assert.False(setter.animator.GetBool("open"));
    }

    [Fact]
    public void Building_titles_face_the_camera_each_frame()
    {
        var city = new CityScene();
        // The title is the ObjectCanvas child of the placed building, facing the camera from the
        // start.
        Transform title = city.Place("Tussenwoning", 0, 0).transform.Find("ObjectCanvas");
        Assert.Equal(city.Camera.transform.rotation, title.rotation);

        city.Camera.transform.rotation = Quaternion.Euler(60, 45, 0);
        // After one frame the title has copied the camera's new rotation.
        Host.Step();

        Assert.Equal(city.Camera.transform.rotation, title.rotation);
    }
}

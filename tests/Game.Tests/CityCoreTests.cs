using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>The city core: profiles, placing buildings, holon totals, the KPI dashboard and the object panel.</summary>
public class CityCoreTests : GameTest
{
    static string Text(Component owner, string field) => Read<TMP_Text>(owner, field).text;

    [Fact]
    public void Profiles_load_8760_hours_from_the_shipped_csv_and_the_feed_in_budget_sets_the_curtailment_threshold()
    {
        PlayerPrefs.SetInt("bandbreedteTeruglevering", 30);
        EnergyProfileData p = new CityScene().Profiles;

        foreach (var profile in new[] { p.windmolenFracties, p.woningVerbruikFracties, p.woningWarmtepompFracties })
        {
            Assert.Equal(8760, profile.Count);
            Assert.Equal(1.0, profile.Values.Sum(), 6);
        }
        Assert.Equal(new DateTime(2024, 1, 1), p.zonneEnergieFracties.Keys.Min());
        Assert.Equal(new DateTime(2024, 12, 30, 23, 0, 0), p.zonneEnergieFracties.Keys.Max());
        Assert.Equal(0.9, p.zonneEnergieFracties.Values.Sum(), 3);
        Assert.Equal(0.0, p.zonneEnergieFracties[new DateTime(2024, 6, 21, 1, 0, 0)]);
        Assert.True(p.zonneEnergieFracties[new DateTime(2024, 6, 21, 13, 0, 0)] > p.zonneEnergieFracties[new DateTime(2024, 12, 21, 13, 0, 0)]);
        Assert.Equal(-30, p.curtailmentThreshold);
    }

    [Fact]
    public void The_city_starts_empty_with_one_holon_and_is_loaded_after_a_second()
    {
        var city = new CityScene();

        Assert.Empty(city.ActiveInventory.Container);
        Assert.Equal("Holon 1", Assert.Single(city.Holons.Container).holonName);
        Host.Run(0.9f);
        Assert.False(city.DataManager.gameLoaded);
        Host.Run(0.2f);
        Assert.True(city.DataManager.gameLoaded);
        Assert.NotEqual(default, city.TimeManagement.startTime);
        Assert.Matches(@"^\d+:00$", Text(city.Dashboard, "time_hour"));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_placed_building_gets_the_next_ID_its_catalogue_data_hourly_profiles_and_totals()
    {
        var city = new CityScene();

        ObjectStats homes = city.Place("Tussenwoning", 0, 0);
        ObjectStats windmill = city.Place("WindmolenKlein", 2, 0);
        city.Place("Buurtbatterij", 4, 0);
        ObjectStats energiehuis = city.Place("Energiehuis", 6, 0);

        Assert.Equal(new[] { 1, 2, 3, 4 }, city.ActiveInventory.Container.Select(s => s.ID));
        Assert.Equal(new[] { 1, 2, 4 }, new[] { homes, windmill, energiehuis }.Select(b => b.ID));
        InventorySlot block = city.Slot(1);
        Assert.Equal(objectType.Tussenwoning, block.objectType);
        Assert.Equal(city.Catalogue.Container[0].beschrijving, block.beschrijving);
        Assert.Equal(6, block.aantalEenheden);
        Assert.Equal(8760, block.totaalVerbruikPerUur.Count);
        Assert.Equal(4000.0 * 6, block.jaarlijkseVerbruikTotaal, 2);
        Assert.Equal(41454.0, city.Slot(2).jaarlijkseOpwekTotaal, 2);
        Assert.Equal(135000.0, city.Slot(2).windmolenK_investering, 2);
        Assert.Equal(1000, city.HolonManager.buurtbatterijCapaciteit);
        Assert.True(city.UpdateObjectData.energiehuisPlaced);
        Assert.DoesNotContain(city.Types["Energiehuis"], city.Grid.buildableGridObjectTypeSOList);
        Assert.True(city.Registry.TryGet(2, out ObjectStats found) && found == windmill);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_holon_sums_its_buildings_and_a_neighbourhood_battery_adds_its_cost_and_evens_the_net_profile()
    {
        var city = new CityScene();
        city.Place("Tussenwoning", 0, 0);
        city.Place("WindmolenKlein", 2, 0);
        HolonSlot holon = city.Holons.Container[0];
        double drawWithout = holon.totaalNettoPerUur.Values.Where(v => v > 0).Sum();

        Assert.Equal(24000.0, holon.jaarlijkseVerbruikTotaal, 2);
        Assert.Equal(41454.0, holon.jaarlijkseOpwekTotaal, 2);
        Assert.Equal(135000.0, holon.totaleInvestering, 2);
        Assert.Equal(675.0, holon.totaalOnderhoudPerJaar, 2);
        Assert.Equal(135000.0 / 15 + 675, holon.jaarlijkseKosten, 2);

        city.Place("Buurtbatterij", 4, 0);

        Assert.Equal(285000.0, holon.totaleInvestering, 2);
        Assert.Equal(675.0 + 2250, holon.totaalOnderhoudPerJaar, 2);
        Assert.Equal(135000.0 / 15 + 675 + 150000.0 / 15 + 2250, holon.jaarlijkseKosten, 2);
        Assert.True(holon.bb_lading.Values.Max() > 0);
        Assert.True(holon.totaalNettoPerUur.Values.Where(v => v > 0).Sum() < drawWithout);
    }

    [Fact]
    public void Every_change_updates_the_dashboard_and_a_moment_later_the_game_flow_and_area_label()
    {
        var city = new CityScene();

        city.Place("Tussenwoning", 0, 0);

        Assert.Equal("24.000 kWh", Text(city.Dashboard, "consumptie_Quickview"));
        Assert.Equal("24.000 kWh", Text(city.Dashboard, "jaarlijksVerbruikFinView"));
        Assert.Equal("€0,00/kWh", Text(city.Dashboard, "energiekostenKPI"));
        var chart = city.Dashboard.MoMGraphChart_Quikview.DataSource;
        Assert.Equal(12, chart.Points("Verbruik").Count);
        Assert.Equal(24.0, chart.Points("Verbruik").Sum(p => p.y), 3);
        Assert.Equal("", Text(city.Dashboard, "gebiedLabel"));

        city.Place("WindmolenKlein", 2, 0);
        Host.Run(0.25f);

        Assert.Equal("€135.000", Text(city.Dashboard, "windmolen_Investering"));
        Assert.Equal("41.454 kWh", Text(city.Dashboard, "productie_Quickview"));
        Assert.Equal(12, chart.Points("OpwekWind").Count);
        HolonSlot holon = city.Holons.Container[0];
        Assert.Equal((6, 6, 0), (city.GameFlow.housesBuiltCount, city.GameFlow.rijtjesWoningenCount, city.GameFlow.appartementCount));
        Assert.Equal(Math.Round(holon.jaarlijkseKosten / 24000, 2), city.GameFlow.energyPrice);
        Assert.Equal(holon.totaalNettoPerUur.Values.Max(), city.GameFlow.bbAfn);
        Assert.Equal(holon.totaalNettoPerUur.Values.Min(), city.GameFlow.bbTerug);
        Assert.Equal("Gebied - 6 woningen", Text(city.Dashboard, "gebiedLabel"));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_click_on_a_building_opens_the_object_panel_with_its_data_measures_and_week_graph()
    {
        var city = new CityScene();
        ObjectStats homes = city.Place("Tussenwoning", 0, 0), battery = city.Place("Buurtbatterij", 2, 0), energiehuis = city.Place("Energiehuis", 4, 0);
        UI_ShowObjectInfo panel = city.ObjectPanel;

        city.Click(homes);

        Assert.Equal(homes.ID, panel.selectedObjectID);
        Assert.True(panel.GetComponent<Animator>().GetBool("open"));
        Assert.Equal(("Tussenwoning", "", city.Slot(1).beschrijving), (Text(panel, "objectSubtitle"), city.NameInput.text, Text(panel, "objectDescription")));
        Assert.Equal("€ 0", Read<GameObject>(panel, "financeKPI").GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Assert.Equal(("24.000 kWh", "0 kWh"), (Text(panel, "verbruikKPI"), Text(panel, "opwekKPI")));
        Assert.True(Read<GameObject>(panel, "measures").activeSelf && city.Zon.GetComponent<Button>().interactable && city.Thermostaat.GetComponent<Button>().interactable);
        Assert.Equal(168, panel.graphChart.DataSource.Points("Energie Huishouden").Count);

        city.Click(battery);
        Assert.False(Read<GameObject>(panel, "measures").activeSelf);
        Assert.True(city.BatterySlider.gameObject.activeSelf);
        Assert.Equal("Capaciteit: 1.000 kWh", Text(city.BatterySlider, "valueText"));

        city.Click(energiehuis);
        Assert.True(Read<GameObject>(panel, "measures_Energiehuis").activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Typing_a_name_names_the_building_and_shows_its_label()
    {
        var city = new CityScene();
        ObjectStats homes = city.Place("Tussenwoning", 0, 0);
        city.Click(homes);

        city.NameInput.Type("Zonnehof");

        Assert.Equal("Zonnehof", city.Slot(homes.ID).givenObjectName);
        Assert.Equal("Zonnehof", homes.Label.text);
        Assert.True(homes.Label.transform.parent.gameObject.activeInHierarchy);
    }

    [Fact]
    public void Changing_the_homes_of_a_block_updates_its_totals_panel_holon_and_dashboard()
    {
        var city = new CityScene();
        city.Click(city.Place("Tussenwoning", 0, 0));

        city.HomesInput.Type("10");
        Host.Run(0.25f);

        Assert.Equal(10, city.Slot(1).aantalEenheden);
        Assert.Equal(40000.0, city.Slot(1).jaarlijkseVerbruikTotaal, 2);
        Assert.Equal("40.000 kWh", Text(city.ObjectPanel, "verbruikKPI"));
        Assert.Equal(40000.0, city.Holons.Container[0].jaarlijkseVerbruikTotaal, 2);
        Assert.Equal("40.000 kWh", Text(city.Dashboard, "consumptie_Quickview"));
        Assert.Equal("Gebied - 10 woningen", Text(city.Dashboard, "gebiedLabel"));
    }

    [Fact]
    public void Measures_of_the_selected_block_apply_to_all_blocks_of_its_type()
    {
        var city = new CityScene();
        ObjectStats a = city.Place("Tussenwoning", 0, 0);
        city.Place("Tussenwoning", 2, 0);
        city.Place("Vrijstaand", 4, 0);
        city.Click(a);
        foreach (MeasureToggle m in new[] { city.Zon, city.Batterij, city.Thermostaat }) m.GetComponent<Button>().onClick.Invoke();

        city.ApplyToAllButton.onClick.Invoke();

        InventorySlot first = city.Slot(1), second = city.Slot(2);
        Assert.Equal((5, 5, true), (second.aantalPanelenPerWooneenheid, second.thuisbatterijCapaciteit, second.gedrag_thermostaat));
        Assert.Equal((first.jaarlijkseOpwekTotaal, first.jaarlijkseVerbruikTotaal, first.totaleInvestering), (second.jaarlijkseOpwekTotaal, second.jaarlijkseVerbruikTotaal, second.totaleInvestering));
        Assert.True(second.jaarlijkseOpwekTotaal > 0);
        Assert.Equal((0, 0, false), (city.Slot(3).aantalPanelenPerWooneenheid, city.Slot(3).thuisbatterijCapaciteit, city.Slot(3).gedrag_thermostaat));
        Assert.Equal(2 * first.jaarlijkseOpwekTotaal, city.Holons.Container[0].jaarlijkseOpwekTotaal, 2);
    }

    [Fact]
    public void Choosing_a_holon_moves_the_building_there_and_colours_its_image()
    {
        var city = new CityScene();
        for (int i = 2; i <= 4; i++) city.Holons.Container.Add(new HolonSlot { holonName = "Holon " + i });   // as a loaded save holds them
        ObjectStats homes = city.Place("Tussenwoning", 0, 0);
        city.Click(homes);

        city.HolonDropdown.Choose(1);

        Assert.Equal(1, city.Slot(homes.ID).holonID);
        Assert.Equal(new Color(0.941f, 0.743f, 0.47f, 1f), homes.transform.Find("ObjectCanvas/HolonIcon").GetComponent<Image>().color);
        Assert.Equal((0.0, 24000.0), (city.Holons.Container[0].jaarlijkseVerbruikTotaal, Math.Round(city.Holons.Container[1].jaarlijkseVerbruikTotaal, 2)));
    }

    [Fact]
    public void Removing_buildings_destroys_and_forgets_them_and_the_totals_drop()
    {
        var city = new CityScene();
        ObjectStats homes = city.Place("Tussenwoning", 0, 0), battery = city.Place("Buurtbatterij", 2, 0), energiehuis = city.Place("Energiehuis", 4, 0);

        city.Click(battery);
        city.RemoveButton.onClick.Invoke();
        Host.Step();

        Assert.True(battery == null);
        Assert.False(city.Registry.TryGet(2, out _));
        Assert.Null(city.Slot(2));
        Assert.Equal(0, city.HolonManager.buurtbatterijCapaciteit);
        Assert.Equal(0.0, city.Holons.Container[0].totaleInvestering);

        city.Click(energiehuis);
        city.RemoveButton.onClick.Invoke();
        Assert.False(city.UpdateObjectData.energiehuisPlaced);
        Assert.Contains(city.Types["Energiehuis"], city.Grid.buildableGridObjectTypeSOList);

        city.Click(homes);
        city.RemoveButton.onClick.Invoke();
        Host.Step();
        Assert.Empty(city.ActiveInventory.Container);
        Assert.Equal("0 kWh", Text(city.Dashboard, "consumptie_Quickview"));
        Assert.Empty(CityScene.Errors());
    }

    // ---- rules ----

    [Fact]
    public void The_csv_skips_its_header_short_and_non_numeric_rows_reads_decimal_commas_and_takes_unparsable_values_as_zero()
    {
        Resources.SetHostAsset("ProfielenLocalEnergyGame", new TextAsset("1;9;9;9;9\r\n2;0,5;0,25;1,5;2\n\n3;0,1;0,2\nx;1;1;1;1\r\n4;abc;1,0;1e-3;1\n"));
        var p = Make<EnergyProfileData>("Profiles");
        Host.Step();

        DateTime hour2 = new DateTime(2024, 1, 1, 1, 0, 0), hour4 = hour2.AddHours(2);
        Assert.Equal(new[] { hour2, hour4 }, p.woningVerbruikFracties.Keys);
        Assert.Equal((0.5, 0.25, 1.5, 2.0), (p.zonneEnergieFracties[hour2], p.windmolenFracties[hour2], p.woningVerbruikFracties[hour2], p.woningWarmtepompFracties[hour2]));
        Assert.Equal((0.0, 1.0, 0.001), (p.zonneEnergieFracties[hour4], p.windmolenFracties[hour4], p.woningVerbruikFracties[hour4]));
        Assert.Contains("Failed to parse: abc", Host.Messages(LogType.Warning));
    }

    [Theory]
    [InlineData("Tussenwoning", false, 4000)]
    [InlineData("TweeOnderEenKap", false, 5100)]
    [InlineData("Vrijstaand", false, 6000)]
    [InlineData("AppartementenComplex", false, 4000)]
    [InlineData("TweeOnderEenKap", true, 3500 + 1600 * 0.93)]
    [InlineData("Vrijstaand", true, 4000 + 2000 * 0.93)]
    public void A_home_uses_its_type_s_yearly_energy_and_the_thermostat_lowers_the_heat_pump(string type, bool thermostat, double perHome)
    {
        var city = new CityScene();
        ObjectStats home = city.Place(type, 0, 0);
        city.Click(home);
        if (thermostat) city.Thermostaat.GetComponent<Button>().onClick.Invoke();

        InventorySlot slot = city.Slot(home.ID);
        Assert.Equal(perHome, slot.jaarlijkseVerbruikPerHuishouden, 2);
        Assert.Equal(perHome * slot.aantalEenheden, slot.jaarlijkseVerbruikTotaal, 2);
        Assert.True(Read<GameObject>(city.ObjectPanel, "measures").activeSelf);
        Assert.Equal(168, city.ObjectPanel.graphChart.DataSource.Points("Energie Huishouden").Count);
    }

    [Theory]
    [InlineData("ZonneparkT", 3000, 3000 * 450 * 0.3)]
    [InlineData("ZonneparkNI", 1000, 1000 * 450 * 0.5)]
    public void Both_solar_parks_produce_one_hectare_of_panels(string type, double panels, double investment)
    {
        var city = new CityScene();
        ObjectStats park = city.Place(type, 0, 0);

        InventorySlot slot = city.Slot(park.ID);
        Assert.Equal(panels * 450 * 0.96 * city.Profiles.zonneEnergieFracties.Values.Sum(), slot.jaarlijkseOpwekTotaal, 2);
        Assert.Equal(investment, slot.totaleInvestering, 0);
        Assert.Equal(slot.jaarlijkseOpwekTotaal, city.Holons.Container[0].jaarlijkseOpwekTotaal, 2);
    }

    [Fact]
    public void Terraced_homes_count_as_rijtjeswoningen_and_every_home_type_as_homes()
    {
        var city = new CityScene();
        foreach (var (type, x) in new[] { ("Tussenwoning", 0), ("TweeOnderEenKap", 2), ("Vrijstaand", 4), ("AppartementenComplex", 6), ("WindmolenKlein", 8) }) city.Place(type, x, 0);
        Host.Run(0.25f);

        Assert.Equal((32, 6, 20, 4), (city.GameFlow.housesBuiltCount, city.GameFlow.rijtjesWoningenCount, city.GameFlow.appartementCount, city.GameFlow.aantalWoonObjecten));
        Assert.Equal("Gebied - 32 woningen", Text(city.Dashboard, "gebiedLabel"));
    }

    [Fact]
    public void Only_home_blocks_count_toward_the_blocks_that_produce_enough_or_stay_below_zero()
    {
        var city = new CityScene();
        city.Place("Tussenwoning", 0, 0);
        city.Place("WindmolenKlein", 2, 0);
        Host.Run(0.25f);

        GameFlowManager f = city.GameFlow;
        Assert.Equal((0, 0, 1), (f.ratioProdConsPositiveCount, f.netPositiveAprSepCount, f.aantalWoonObjecten));
        Assert.Equal((0, 0), (f.ratioProdCons, f.netPositiveAprSep));
    }

    [Fact]
    public void A_building_placed_without_a_build_condition_keeps_ID_0_and_is_not_registered()
    {
        var city = new CityScene();
        city.Types["WindmolenKlein"].enableBuildCondition = false;

        ObjectStats built = city.Place("WindmolenKlein", 0, 0);

        Assert.Equal(0, built.ID);
        Assert.Empty(city.ActiveInventory.Container);
        Assert.False(city.Registry.TryGet(0, out _));
        Assert.Contains("[Registry] Not registering ID=0", Host.Messages(LogType.Warning));
    }

    [Fact]
    public void In_a_room_the_builder_stores_the_building_once()
    {
        var city = new CityScene();
        PhotonNetwork.ConnectUsingSettings();
        Host.Step();
        PhotonNetwork.JoinOrCreateRoom("Buurt", new RoomOptions(), TypedLobby.Default);
        Host.Step();
        Assert.True(PhotonNetwork.InRoom);

        city.Place("Tussenwoning", 0, 0);

        Assert.Single(city.ActiveInventory.Container);
    }
}

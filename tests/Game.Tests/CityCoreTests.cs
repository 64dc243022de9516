using System;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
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
}

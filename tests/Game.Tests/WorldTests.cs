using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>World and time: the game clock, sun, day/night look, weather and seasons.</summary>
public class WorldTests : GameTest
{
    internal sealed class City
    {
        public DataManager data; public TimeManagement time; public SunPosition sun; public WeatherManagement weather;
        public DayNightVolumeSwitcher look; public Volume volume; public CloudDecalPanner clouds; public Camera cam;
        public GameObject sky, sunObj, moon; public TextMeshProUGUI hour; public Image icon; public AudioSource night;
        public float Vignette => volume.profile.components.OfType<Vignette>().Single().intensity.value;
        public bool Effect(int child) => weather.transform.GetChild(child).gameObject.activeSelf;
    }

    /// <summary>An inactive GameObject: components added to it get their fields wired before Awake, as in a scene.</summary>
    internal static GameObject Off(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    internal static UI_UpdateDashboard Dashboard(out TextMeshProUGUI hour)
    {
        GameObject go = Off("GUIManager");
        go.tag = "GUIManager";
        var dash = go.AddComponent<UI_UpdateDashboard>();
        var mast = Make<MeshRenderer>("Hoogspanningsmast");
        mast.sharedMaterial = new Material(Shader.Find("Lit"));
        var flow = Off("GameFlow").AddComponent<GameFlowManager>();
        flow.gameModeActive = 1;
        hour = Make<TextMeshProUGUI>("Hour");
        Wire(dash, "hoogspanningsmast", mast); Wire(dash, "gameFlowManager", flow); Wire(dash, "time_hour", hour);
        go.SetActive(true);
        return dash;
    }

    /// <summary>The scene objects the clock, sun and weather join: DataManager + TimeManagement, sky, weather, clouds, audio.</summary>
    internal static City Build(int rainyDays = 0, int sunPercent = 100)
    {
        var c = new City();
        GameObject audio = Off("AudioManager");
        var am = audio.AddComponent<AudioManager>();
        c.night = audio.AddComponent<AudioSource>();
        Wire(am, "nightAmbienceSource", c.night); Wire(am, "dayAmbienceSource", audio.AddComponent<AudioSource>());
        UI_UpdateDashboard dash = Dashboard(out c.hour);
        c.cam = Make<Camera>("Main Camera"); c.cam.tag = "MainCamera";
        c.sunObj = Make<Light>("Sun").gameObject; c.moon = new GameObject("MoonLight");
        GameObject weather = Off("Weather");
        foreach (string n in new[] { "Dust", "Leaves", "AutumnLeaves", "Snow", "Butterflies", "Fireflies", "Rain" })
            new GameObject(n).transform.SetParent(weather.transform, false);
        c.weather = weather.AddComponent<WeatherManagement>();
        c.icon = Make<Image>("WeatherIcon");
        Wire(c.weather, "nRainyDaysEachMonth", Enumerable.Repeat(rainyDays, 12).ToList());
        Wire(c.weather, "sunPercentEachMonth", Enumerable.Repeat(sunPercent, 12).ToList());
        GameObject clouds = Off("Clouds");
        c.clouds = clouds.AddComponent<CloudDecalPanner>();
        Wire(c.clouds, "decalGraphMat", new Material(Shader.Find("DecalGraph")));
        c.sky = Off("Sky");
        c.sun = c.sky.AddComponent<SunPosition>(); c.look = c.sky.AddComponent<DayNightVolumeSwitcher>();
        c.volume = Make<Volume>("Global Volume");
        Wire(c.look, "volume", c.volume); Wire(c.look, "urpAsset", ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>());
        Wire(c.look, "nightSkybox", new Material(Shader.Find("Skybox")) { name = "NightSky" });
        Wire(c.look, "mainDirectionalLight", c.sunObj.GetComponent<Light>());
        GameObject dm = Off("DataManager");
        c.data = dm.AddComponent<DataManager>(); c.time = dm.AddComponent<TimeManagement>();
        Wire(c.data, "activeInventory", ScriptableObject.CreateInstance<InventoryObject>());
        Wire(c.data, "holonInventory", ScriptableObject.CreateInstance<HolonObject>());
        foreach (var (target, field, value) in new (object, string, object)[] {
            (c.data, "timeManagement", c.time), (c.time, "dataManager", c.data), (c.time, "sunPosition", c.sun),
            (c.time, "weatherManagement", c.weather), (c.time, "UI_UpdateDashboard", dash), (c.weather, "timeManagement", c.time),
            (c.weather, "weatherIcon", c.icon), (c.sun, "cam", c.cam), (c.sun, "sunObject", c.sunObj), (c.sun, "moonLightObject", c.moon),
            (c.sun, "dataManager", c.data), (c.sun, "weatherManagement", c.weather), (c.sun, "cloudDecalPanner", c.clouds) })
            Wire(target, field, value);
        foreach (GameObject go in new[] { audio, weather, clouds, c.sky, dm }) go.SetActive(true);
        return c;
    }

    static void SunFollowsTheDate(City c) => Assert.True(Quaternion.Angle(c.sunObj.transform.localRotation,
        Quaternion.Euler(c.sun.CalculateSunPosition(c.sun.gameTime, 52.2, 4.5))) < 0.5f);

    [Fact]
    public void Clock_starts_on_1_April_at_5_and_counts_a_game_hour_per_10_seconds_and_a_day_once()
    {
        City c = Build();
        Host.Run(1.1f, 0.05f);                    // DataManager.Start sets gameLoaded after 1 s
        Assert.Equal("5:00", c.hour.text);
        Assert.Equal((4, 1), (c.time.currentMonth, c.time.currentSeason));
        int day = c.time.nthDay, month = Read<int>(c.sun, "month");

        c.time.startTime -= TimeSpan.FromSeconds(10);
        Host.Run(5.1f, 0.05f);
        Assert.Equal("6:00", c.hour.text);

        c.time.startTime -= TimeSpan.FromSeconds(185);   // just past the next midnight: hour 1 of day 2
        Host.Run(10.1f, 0.05f);                            // two ticks inside that hour
        Assert.Equal("1:00", c.hour.text);
        Assert.Equal(day + 1, c.time.nthDay);
        Assert.Equal(month + 1, Read<int>(c.sun, "month"));
        Assert.Equal(1, c.time.currentSeason);
    }

    [Fact]
    public void Sun_follows_the_clock_and_switches_day_and_night_with_weather_clouds_fireflies_and_look()
    {
        City c = Build(rainyDays: 0, sunPercent: 100);
        Host.Run(1.1f, 0.05f);
        c.time.startTime -= TimeSpan.FromSeconds(75);      // 13:00
        Host.Run(11f, 0.05f);
        SunFollowsTheDate(c);
        Assert.True(c.sun.isDay && c.sunObj.activeSelf && !c.moon.activeSelf && !c.clouds.isNight);
        Assert.Equal("sunny", c.icon.sprite.name);
        Assert.Equal(new Color(0.92f, 0.95f, 0.81f), c.cam.backgroundColor);

        c.time.startTime -= TimeSpan.FromSeconds(90);      // 22:00
        Host.Run(13f, 0.05f);
        Assert.True(!c.sun.isDay && !c.sunObj.activeSelf && c.moon.activeSelf && c.clouds.isNight);
        Assert.Equal(new Color(0.44f, 0.45f, 0.39f), c.cam.backgroundColor);
        Assert.Equal("nightMoon", c.icon.sprite.name);
        Assert.True(c.Effect(5), "fireflies");
        Assert.True(c.night.isPlaying, "night ambience");
        Assert.Equal(0.18f, c.Vignette, 3);                 // DayNightVolumeSwitcher.SetNight on the same object
        Assert.Equal(0.008f, RenderSettings.fogDensity, 4);
    }

    [Fact]
    public void Sky_at_startup_is_day_exactly_when_the_sun_stands_above_about_5_degrees()
    {
        City c = Build();
        Host.Step();
        c.time.SetTimeAtStartup();   // as DataManager_myGarden does before it
        int days = 0, nights = 0;
        for (int hour = 0; hour < 24; hour++)
        {
            c.sun.UpdatingSkyAtStartup(6, hour);
            float altitude = c.sun.CalculateSunPosition(c.sun.gameTime, 52.2, 4.5).x;
            if (Mathf.Abs(altitude - 4.81f) < 0.1f) continue;
            bool day = altitude > 4.81f;
            Assert.Equal(day, c.sun.isDay);
            Assert.Equal(day, c.sunObj.activeSelf);
            Assert.Equal(!day, c.moon.activeSelf);
            if (day) days++; else nights++;
        }
        Assert.True(days > 10 && nights > 4);
    }

    [Theory]
    [InlineData(0, 0, true, "cloudy", false)]
    [InlineData(0, 0, false, "nightCloudy", false)]
    [InlineData(30, 0, true, "rainy", true)]
    [InlineData(30, 100, false, "rainy", true)]
    [InlineData(0, 100, true, "sunny", false)]
    [InlineData(0, 100, false, "nightMoon", false)]
    public void Weather_icon_and_rain_follow_the_month_tables(int rainyDays, int sunPercent, bool isDay, string icon, bool rain)
    {
        City c = Build(rainyDays, sunPercent);
        Host.Step();
        Assert.Equal("nightCloudy", c.icon.sprite.name);
        c.time.currentMonth = 4;
        c.weather.CheckWeather(isDay);
        Assert.Equal(icon, c.icon.sprite.name);
        Assert.Equal(rain, c.Effect(6));
    }

    [Fact]
    public void Seasons_follow_the_game_month_with_dust_butterflies_leaves_and_snow_every_10_seconds()
    {
        City c = Build();
        Host.Run(1.1f, 0.1f);
        string[] shown = { "1000", "1100", "0010", "0001" };   // dust, butterflies, autumn leaves, snow (children 0, 4, 2, 3)
        for (int season = 1; season <= 4; season++)
        {
            Wire(c.time, "gameMonth", season * 3);             // March, June, September, December
            Host.Run(11f, 0.1f);
            Assert.Equal(season, c.time.currentSeason);
            Assert.Equal(shown[season - 1], string.Concat(new[] { 0, 4, 2, 3 }.Select(i => c.Effect(i) ? "1" : "0")));
        }
    }

    [Theory]
    [InlineData(4, 17, 20, false)]   // 13 dry April days, then rain
    [InlineData(4, 16, 20, true)]    // 14 dry days
    [InlineData(3, 25, 19, true)]    // rain, then 14 dry days at the end
    [InlineData(6, 29, 2, false)]    // one heat day
    [InlineData(6, 29, 3, true)]     // two heat days at the end
    public void Extreme_drought_needs_14_dry_days_or_2_heat_days_in_a_row(int startMonth, int startDay, int missedDays, bool drought)
    {
        City c = Build(rainyDays: 30);
        List(c.weather, "nRainyDaysEachMonth")[3] = 0;      // April never rains
        Wire(c.weather, "nExtremeHeatDaysInSummer", 100);    // July-September always hot
        Assert.Equal(drought, c.weather.WasExtremeDrought(missedDays, startDay, startMonth).Result);
    }

    static System.Collections.Generic.List<int> List(object o, string field) => Read<System.Collections.Generic.List<int>>(o, field);

    [Fact]
    public void Look_switches_instantly_or_blends_in_2_seconds_with_skybox_ambient_and_sun()
    {
        City c = Build();
        c.look.SetDay(true);
        Assert.Equal(0.05f, c.Vignette, 3);
        Assert.Equal(0.002f, RenderSettings.fogDensity, 4);

        c.look.SetNight();
        Host.Run(1f, 0.05f);
        Assert.InRange(c.Vignette, 0.06f, 0.17f);
        Host.Run(1.1f, 0.05f);
        Assert.Equal(0.18f, c.Vignette, 3);
        Assert.Equal(0.008f, RenderSettings.fogDensity, 4);
        Assert.Equal(-15f, c.volume.profile.components.OfType<WhiteBalance>().Single().temperature.value, 3);
        Assert.Equal("NightSky", RenderSettings.skybox.name);
        Assert.Equal((0.5f, 0.2f), (RenderSettings.ambientIntensity, c.sunObj.GetComponent<Light>().intensity));
    }
}

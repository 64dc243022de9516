/*
 * Tests for the game clock, sun, day/night look, weather, seasons and clouds working together in
 * one small scene. Build creates that scene: it wires each script's serialized fields while their
 * objects are inactive, then activates them all, so no Awake or Start runs with an unset field.
 * Tests move the clock forward by shifting TimeManagement.startTime back, where 10 real seconds
 * are one game hour. They then run frames with Host.Run or Host.RunUntil and check the sun
 * rotation, icons, active weather effects, ambience, volume overrides and RenderSettings. Some
 * tests disable DataManager so that only the calls made by the test change the sky.
 */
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
    /// <summary>
    /// Holds the objects Build creates, so tests can drive and inspect them.
    /// </summary>
    internal sealed class City
    {
        public DataManager data; public TimeManagement time; public SunPosition sun; public WeatherManagement weather;
        public DayNightVolumeSwitcher look; public Volume volume; public CloudDecalPanner clouds; public Camera cam;
        public GameObject sky, sunObj, moon; public TextMeshProUGUI hour; public Image icon; public AudioSource night;
        /// <summary>
        /// Reads the intensity of the single Vignette override in the volume profile.
        /// </summary>
        public float Vignette => volume.profile.components.OfType<Vignette>().Single().intensity.value;
        /// <summary>
        /// Reports whether a weather child is shown. Children are created in the order Dust 0,
        /// Leaves 1, AutumnLeaves 2, Snow 3, Butterflies 4, Fireflies 5, Rain 6.
        /// </summary>
        public bool Effect(int child) => weather.transform.GetChild(child).gameObject.activeSelf;
    }

    /// <summary>An inactive GameObject: components added to it get their fields wired before Awake, as in a scene.</summary>
    internal static GameObject Off(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    /// <summary>
    /// Builds the tagged GUIManager with its dashboard, a mast renderer, a game flow with mission
    /// mode on and an hour text. It is activated only after the three fields are wired.
    /// </summary>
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

    /// <summary>
    /// Adds the look switcher and a global volume to the given object. When no asset is passed, a
    /// fresh URP asset is created so tests do not share one.
    /// </summary>
    static DayNightVolumeSwitcher Switcher(GameObject go, out Volume volume, UniversalRenderPipelineAsset urp = null)
    {
        var look = go.AddComponent<DayNightVolumeSwitcher>();
        volume = Make<Volume>("Global Volume");
        Wire(look, "volume", volume); Wire(look, "urpAsset", urp ?? ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>());
        return look;
    }

    /// <summary>The scene objects the clock, sun and weather join: DataManager + TimeManagement, sky, weather, clouds, audio.</summary>
    internal static City Build(int rainyDays = 0, int sunPercent = 100)
    {
        // Each month gets the same rainy-day count and sun percentage, so whatever month the clock
        // is in gives the same weather.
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
        c.sun = c.sky.AddComponent<SunPosition>();
        c.look = Switcher(c.sky, out c.volume);
        Wire(c.look, "nightSkybox", new Material(Shader.Find("Skybox")) { name = "NightSky" });
        Wire(c.look, "daySkybox", new Material(Shader.Find("Skybox")) { name = "DaySky" });
        Wire(c.look, "mainDirectionalLight", c.sunObj.GetComponent<Light>());
        GameObject dm = Off("DataManager");
        c.data = dm.AddComponent<DataManager>(); c.time = dm.AddComponent<TimeManagement>();
        Wire(c.data, "activeInventory", ScriptableObject.CreateInstance<InventoryObject>());
        Wire(c.data, "holonInventory", ScriptableObject.CreateInstance<HolonObject>());
        // Cross-references between the scripts, such as DataManager and TimeManagement pointing at
        // each other, are wired before anything is activated.
        foreach (var (target, field, value) in new (object, string, object)[] {
            (c.data, "timeManagement", c.time), (c.time, "dataManager", c.data), (c.time, "sunPosition", c.sun),
            (c.time, "weatherManagement", c.weather), (c.time, "UI_UpdateDashboard", dash), (c.weather, "timeManagement", c.time),
            (c.weather, "weatherIcon", c.icon), (c.sun, "cam", c.cam), (c.sun, "sunObject", c.sunObj), (c.sun, "moonLightObject", c.moon),
            (c.sun, "dataManager", c.data), (c.sun, "weatherManagement", c.weather), (c.sun, "cloudDecalPanner", c.clouds) })
            Wire(target, field, value);
        // Activation comes last, after every field on all five objects is set.
        foreach (GameObject go in new[] { audio, weather, clouds, c.sky, dm }) go.SetActive(true);
        return c;
    }

    /// <summary>
    /// True when the sun's local rotation is within 0.5 degrees of the rotation
    /// CalculateSunPosition gives for the current game time at latitude 52.2 and longitude 4.5.
    /// </summary>
    static bool SunAtDate(City c) => Quaternion.Angle(c.sunObj.transform.localRotation,
        Quaternion.Euler(c.sun.CalculateSunPosition(c.sun.gameTime, 52.2, 4.5))) < 0.5f;

    [Fact]
    public void Clock_starts_on_1_April_at_5_and_counts_a_game_hour_per_10_seconds_and_a_day_once()
    {
        City c = Build();
        Host.Run(1.1f, 0.05f);                    // DataManager.Start sets gameLoaded after 1 s
        Assert.Equal("5:00", c.hour.text);
        Assert.Equal((4, 1), (c.time.currentMonth, c.time.currentSeason));
        // The sun's own month field is read with Read, and the test expects it to be 3 while
        // currentMonth is 4.
        int day = c.time.nthDay, month = Read<int>(c.sun, "month");
        Assert.Equal((0, 3), (day, month));       // the start reads the new start time, not the year 1

        // Moving startTime back by 10 s jumps the clock one game hour ahead, and the next 5 s tick
        // shows it.
        c.time.startTime -= TimeSpan.FromSeconds(10);
        Host.Run(5.1f, 0.05f);
        Assert.Equal("6:00", c.hour.text);

        c.time.startTime -= TimeSpan.FromSeconds(185);   // just past the next midnight: hour 1 of day 2
        Host.Run(10.1f, 0.05f);                            // two ticks inside that hour
        Assert.Equal("1:00", c.hour.text);
        Assert.Equal(day + 1, c.time.nthDay);
        // Crossing midnight moves the day count and the sun's month field on by exactly one each,
        // and the season stays 1.
        Assert.Equal(month + 1, Read<int>(c.sun, "month"));
        Assert.Equal(1, c.time.currentSeason);
    }

    [Fact]
    public void Sun_follows_the_clock_and_switches_day_and_night_with_weather_clouds_fireflies_and_look()
    {
        City c = Build(rainyDays: 0, sunPercent: 100);
        Host.Run(1.1f, 0.05f);
        c.time.startTime -= TimeSpan.FromSeconds(75);      // 13:00; each 5 s tick eases the sun over 5 s
        // RunUntil allows up to 20 s, because the sun eases toward each new position instead of
        // jumping.
        Assert.True(Host.RunUntil(() => SunAtDate(c) && c.sun.isDay, 20f, 0.05f));
        Assert.True(c.sunObj.activeSelf && !c.moon.activeSelf && !c.clouds.isNight);
        Assert.Equal("sunny", c.icon.sprite.name);
        // In daylight with full sun the camera background is a pale yellow-green.
        Assert.Equal(new Color(0.92f, 0.95f, 0.81f), c.cam.backgroundColor);

        c.time.startTime -= TimeSpan.FromSeconds(90);      // 22:00
        Assert.True(Host.RunUntil(() => SunAtDate(c) && !c.sun.isDay, 20f, 0.05f));
        Host.Run(2.1f, 0.05f);                              // the 2 s blend to the night look
        Assert.True(!c.sun.isDay && !c.sunObj.activeSelf && c.moon.activeSelf && c.clouds.isNight);
        Assert.Equal(new Color(0.44f, 0.45f, 0.39f), c.cam.backgroundColor);
        Assert.Equal("nightMoon", c.icon.sprite.name);
        // Child 5 is Fireflies, shown only at night.
        Assert.True(c.Effect(5), "fireflies");
        Assert.True(c.night.isPlaying, "night ambience");
        // The night vignette of 0.18 and fog density of 0.008 match the values the look test
        // checks.
        Assert.Equal(0.18f, c.Vignette, 3);                 // DayNightVolumeSwitcher.SetNight on the same object
        Assert.Equal(0.008f, RenderSettings.fogDensity, 4);
    }

    [Fact]
    public void Night_ambience_fades_in_again_to_its_own_volume_after_a_day()
    {
        City c = Build();
        // DataManager is switched off so the running clock cannot call ActivateNightMode on top of
        // the test's calls.
        c.data.enabled = false;
        Host.Step();
        foreach (bool day in new[] { false, true, false })
        {
            // The argument goes false, true, false, and each call is followed by time for the 2 s
            // crossfade.
            c.weather.ActivateNightMode(day);
            Host.Run(2.1f, 0.05f);                          // the 2 s crossfade
        }
        Assert.True(c.night.isPlaying);
        // After a night, a day and a second night, the night source plays again at full volume 1.
        Assert.Equal(1f, c.night.volume);
    }

    [Fact]
    public void Sky_at_startup_is_day_exactly_when_the_sun_stands_above_about_5_degrees()
    {
        City c = Build();
        Host.Step();
        // Startup time is set first, as DataManager_myGarden does, so UpdatingSkyAtStartup has a
        // game time to work from.
        c.time.SetTimeAtStartup();   // as DataManager_myGarden does before it
        int days = 0, nights = 0;
        for (int hour = 0; hour < 24; hour++)
        {
            c.sun.UpdatingSkyAtStartup(6, hour);
            float altitude = c.sun.CalculateSunPosition(c.sun.gameTime, 52.2, 4.5).x;
            // Hours whose sun altitude is within 0.1 degree of the 4.81 threshold are skipped,
            // since rounding could put them on either side.
            if (Mathf.Abs(altitude - 4.81f) < 0.1f) continue;
            bool day = altitude > 4.81f;
            Assert.Equal(day, c.sun.isDay);
            Assert.Equal(day, c.sunObj.activeSelf);
            Assert.Equal(!day, c.moon.activeSelf);
            if (day) days++; else nights++;
        }
        // The June hours must include more than ten days and more than four nights, so both
        // branches are checked.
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
        // Before any weather check the icon is nightCloudy.
        Assert.Equal("nightCloudy", c.icon.sprite.name);
        c.time.currentMonth = 4;
        // With 30 rainy days the rain child (6) shows and the icon is rainy whatever the sun share
        // or time of day. With no rain, 0 % sun gives cloudy icons and 100 % gives sunny or moon
        // icons.
        c.weather.CheckWeather(isDay);
        Assert.Equal(icon, c.icon.sprite.name);
        Assert.Equal(rain, c.Effect(6));
    }

    [Fact]
    public void Seasons_follow_the_game_month_with_dust_butterflies_leaves_and_snow_every_10_seconds()
    {
        City c = Build();
        // 1.1 s lets the clock start. Each season then gets 11 s, enough for one 10 s season
        // check.
        Host.Run(1.1f, 0.1f);
        string[] shown = { "1000", "1100", "0010", "0001" };   // dust, butterflies, autumn leaves, snow (children 0, 4, 2, 3)
        for (int season = 1; season <= 4; season++)
        {
            // gameMonth is written directly to 3, 6, 9 or 12, which are expected to map to seasons
            // 1 to 4.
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
        // Every month has 30 rainy days except April, which is set to 0 below, so drought can only
        // come from dry April days or from summer heat.
        City c = Build(rainyDays: 30);
        List(c.weather, "nRainyDaysEachMonth")[3] = 0;      // April never rains
        Wire(c.weather, "nExtremeHeatDaysInSummer", 100);    // July-September always hot
        // WasExtremeDrought returns a task, and Result blocks until it finishes. Its arguments are
        // the number of missed days, the start day and the start month.
        Assert.Equal(drought, c.weather.WasExtremeDrought(missedDays, startDay, startMonth).Result);
    }

    /// <summary>
    /// Returns the list stored in the field itself, so changing an element changes what the script
    /// reads.
    /// </summary>
    static System.Collections.Generic.List<int> List(object o, string field) => Read<System.Collections.Generic.List<int>>(o, field);

    [Fact]
    public void Look_switches_instantly_or_blends_in_2_seconds_with_skybox_ambient_and_sun()
    {
        City c = Build();
        // SetDay(true) applies the day look at once: vignette 0.05 and fog 0.002.
        c.look.SetDay(true);
        Assert.Equal(0.05f, c.Vignette, 3);
        Assert.Equal(0.002f, RenderSettings.fogDensity, 4);

        c.look.SetNight();
        Host.Run(1f, 0.05f);
        // Halfway through the 2 s blend the vignette is strictly between its day and night values.
        Assert.InRange(c.Vignette, 0.06f, 0.17f);
        Host.Run(1.1f, 0.05f);
        Assert.Equal(0.18f, c.Vignette, 3);
        Assert.Equal(0.008f, RenderSettings.fogDensity, 4);
        Assert.Equal(-15f, c.volume.profile.components.OfType<WhiteBalance>().Single().temperature.value, 3);
        Assert.Equal("NightSky", RenderSettings.skybox.name);
        // The finished night look also sets white balance to -15, the NightSky skybox, ambient
        // intensity 0.5 and sun intensity 0.2.
        Assert.Equal((0.5f, 0.2f), (RenderSettings.ambientIntensity, c.sunObj.GetComponent<Light>().intensity));

        c.look.SetDay(true);
        // The instant day switch restores the DaySky skybox, ambient intensity 1 and sun intensity
        // 1.2.
        Assert.Equal(("DaySky", 1f, 1.2f), (RenderSettings.skybox.name, RenderSettings.ambientIntensity, c.sunObj.GetComponent<Light>().intensity));
        c.look.SetNight();
        Host.Run(0.2f, 0.05f);
        // Switching to day 0.2 s into a night blend must win, so 2.1 s later the vignette and
        // skybox are still the day values.
        c.look.SetDay(true);                                // while the blend to night runs
        Host.Run(2.1f, 0.05f);
        Assert.Equal((0.05f, "DaySky"), (c.Vignette, RenderSettings.skybox.name));
    }

    [Theory]
    [InlineData(1f / 30f, 1, false)]
    [InlineData(1f / 60f, 2, true)]
    [InlineData(1f / 100f, 4, true)]
    public void Performance_preset_follows_the_frame_rate_measured_after_1_second(float frameTime, int msaa, bool bloomOn)
    {
        var urp = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        GameObject sky = Off("Sky");
        Switcher(sky, out Volume volume, urp);
        sky.SetActive(true);
        // The switcher measures for 1 s. The 122 extra frames give it time to apply the preset at
        // the chosen frame time.
        Host.Run(1f + 122 * frameTime, frameTime);
        Bloom b = volume.profile.components.OfType<Bloom>().Single();
        // About 30 fps gives MSAA 1 with bloom off, 60 fps gives MSAA 2 and 100 fps gives MSAA 4,
        // both with bloom on.
        Assert.Equal((msaa, bloomOn), (urp.msaaSampleCount, b.active));
        float exposure = volume.profile.components.OfType<ColorAdjustments>().Single().postExposure.value;
        // The preset leaves the night bloom intensity of 0.3 and exposure of -0.7 unchanged, and
        // vSync is off.
        Assert.Equal((0.3f, -0.7f), (b.intensity.value, exposure));   // the night look it starts in stays
        Assert.Equal(0, QualitySettings.vSyncCount);
    }

    [Fact]
    public void Vignette_event_peaks_holds_and_returns_and_the_tension_loops_until_stopped()
    {
        GameObject sky = Off("Sky");
        var look = Switcher(sky, out Volume volume);
        sky.SetActive(true);
        Vignette vig = volume.profile.components.OfType<Vignette>().Single();
        look.TriggerVignetteEvent(DayNightVolumeSwitcher.VignetteEventType.MissionAccomplished);
        Host.Run(0.4f, 0.05f);
        // MissionAccomplished raises the vignette from its base of 0.18 by 0.38 within 0.4 s.
        Assert.Equal(0.18f + 0.38f, vig.intensity.value, 3);
        Host.Run(2f, 0.05f);
        // About 2.4 s after the trigger the intensity is back at 0.18 and the colour at black.
        Assert.Equal((0.18f, Color.black), (vig.intensity.value, vig.color.value));
        look.TriggerVignetteEvent(DayNightVolumeSwitcher.VignetteEventType.MissionAccomplished);
        Host.Run(0.4f, 0.05f);
        // Triggering again at the peak does not stack, so 2.4 s later the vignette is back at
        // base.
        look.TriggerVignetteEvent(DayNightVolumeSwitcher.VignetteEventType.MissionAccomplished);   // again at the peak
        Host.Run(2.4f, 0.05f);
        Assert.Equal(0.18f, vig.intensity.value, 3);

        look.TriggerVignetteEvent(DayNightVolumeSwitcher.VignetteEventType.FinalMissionTension);
        Host.Run(1f, 0.05f);
        // FinalMissionTension pulses to 0.68 after 1 s and falls back to 0.18 by 3 s.
        Assert.Equal(0.68f, vig.intensity.value, 3);
        Host.Run(2f, 0.05f);
        Assert.Equal(0.18f, vig.intensity.value, 3);
        Host.Run(2.9f, 0.05f);                       // the next pulse after 2.5 s
        // The pulse repeats on its own: 2.9 s later it is at 0.68 again.
        Assert.Equal(0.68f, vig.intensity.value, 3);
        look.StopVignetteEvent();
        Host.Run(10f, 0.05f);
        // Ten seconds after StopVignetteEvent the intensity settles at 0.17.
        Assert.Equal(0.17f, vig.intensity.value, 3);
    }

    [Fact]
    public void Clouds_pan_in_unscaled_time_and_are_stronger_at_night()
    {
        GameObject go = Off("Clouds");
        var clouds = go.AddComponent<CloudDecalPanner>();
        Wire(clouds, "decalGraphMat", new Material(Shader.Find("DecalGraph")));
        go.SetActive(true);
        // With timeScale at 0 the offset still moves, which shows the panning uses unscaled time.
        Time.timeScale = 0f;
        Host.Run(2f, 0.1f);
        Material m = go.GetComponent<DecalProjector>().material;
        Assert.Equal((new Vector4(0.2f, 0.2f, 0, 0), 1.5f), (m.GetVector("_Tiling"), m.GetFloat("_Strength")));
        // Two seconds of panning gives an offset of (0.01, 0.003), so x moves 0.005 and y 0.0015
        // per unscaled second.
        Assert.Equal((0.01f, 0.003f), ((float)Math.Round(m.GetVector("_Offset").x, 4), (float)Math.Round(m.GetVector("_Offset").y, 4)));
        clouds.isNight = true;
        Host.Step();
        // Setting isNight raises the decal strength from 1.5 to 2.5 on the next frame.
        Assert.Equal(2.5f, m.GetFloat("_Strength"));
    }

    [Fact]
    public void Sun_position_check_shows_the_hour_and_redraws_the_sky_for_the_chosen_season_and_side()
    {
        City c = Build();
        c.data.enabled = false;                        // this test scene has no running clock
        GameObject go = Off("SunPositionCheck");
        var check = go.AddComponent<SunPositionCheck>();
        TMP_Dropdown Dropdown(string name) { var d = Make<TMP_Dropdown>(name); d.AddOptions(new System.Collections.Generic.List<string> { "a", "b", "c", "d" }); return d; }
        TMP_Dropdown side = Dropdown("Position"), season = Dropdown("Season");
        var label = Make<TextMeshProUGUI>("Time");
        var parent = new GameObject("SunParent");
        foreach (var (f, v) in new (string, object)[] { ("sun", c.sun), ("sunParent", parent), ("positionDropdown", side), ("seasonDropdown", season), ("timeValueDisplay", label) })
            Wire(check, f, v);
        go.SetActive(true);
        Host.Step();
        // The check starts by showing 14:00.
        Assert.Equal("14:00", label.text);

        check.AddHour();
        Assert.Equal("15:00", label.text);
        season.Choose(1);
        // Choosing season index 1 redraws the sky for June at the current hour. The 5.1 s run lets
        // the sun finish easing so SunAtDate holds.
        Host.Run(5.1f, 0.05f);
        Assert.Equal((6, 15), (c.sun.gameTime.Month, c.sun.gameTime.Hour));
        Assert.True(SunAtDate(c));
        side.Choose(1);
        // Position index 1 turns the sun parent to 90 degrees about y.
        Assert.Equal(90f, parent.transform.eulerAngles.y, 3);
        check.ReduceHour();
        Assert.Equal("14:00", label.text);
        Assert.Equal(14, c.sun.gameTime.Hour);
        // Eleven hours from 14:00 wrap past midnight to 1:00, and two steps back wrap to 23:00, in
        // both the label and the sun's game time.
        for (int i = 0; i < 11; i++) check.AddHour();   // past midnight
        Assert.Equal(("1:00", 1), (label.text, c.sun.gameTime.Hour));
        check.ReduceHour(); check.ReduceHour();
        Assert.Equal(("23:00", 23), (label.text, c.sun.gameTime.Hour));
    }

    [Fact]
    public void Failed_tryout_sets_the_sky_at_startup_and_switches_with_hysteresis_each_second()
    {
        City c = Build();
        c.data.enabled = false;
        var f = c.sky.AddComponent<SunPosition_failedtryout>();
        foreach (var (field, v) in new (string, object)[] { ("cam", c.cam), ("sunObject", c.sunObj), ("moonLightObject", c.moon), ("dataManager", c.data), ("weatherManagement", c.weather), ("cloudDecalPanner", c.clouds) })
            Wire(f, field, v);
        Host.Step();
        // At 13:00 in June the startup call gives the full day state and the day vignette of 0.05.
        f.UpdatingSkyAtStartup(6, 13);
        Assert.True(f.isDay && c.sunObj.activeSelf && !c.moon.activeSelf && !c.clouds.isNight);
        Assert.Equal(0.05f, c.Vignette, 3);

        // an hour with the sun between -2 and 2 degrees keeps whichever state came before it
        int year = DateTime.Now.Year;
        // Finds the first month and hour, on the 1st of a month in the current year, where the sun
        // is within 1.5 degrees of the horizon.
        var dusk = (from m in Enumerable.Range(1, 12) from h in Enumerable.Range(0, 24)
                    let alt = f.CalculateSunPosition(new DateTime(year, m, 1, h, 0, 0), 52.2, 4.5).x
                    where Mathf.Abs(alt) < 1.5f select (m, h)).First();
        f.UpdatingSky(dusk.m, dusk.h);
        // At that dusk hour the earlier day state is kept: isDay stays true.
        Host.Run(1.1f, 0.05f);
        Assert.True(f.isDay);
        f.UpdatingSky(6, 23);
        Host.Run(2.1f, 0.05f);
        // 23:00 in June switches to night, including the moon, night clouds and the 0.18 vignette,
        // after the 2 s blend.
        Assert.True(!f.isDay && !c.sunObj.activeSelf && c.moon.activeSelf && c.clouds.isNight);
        Assert.Equal(0.18f, c.Vignette, 3);
        f.UpdatingSky(dusk.m, dusk.h);
        Host.Run(1.1f, 0.05f);
        // Back at the dusk hour, night is kept this time, so the result depends on the state
        // before it.
        Assert.False(f.isDay);
        f.UpdatingSky(6, 13);
        Host.Run(1.1f, 0.05f);
        Assert.True(f.isDay && c.sunObj.activeSelf);
    }
}

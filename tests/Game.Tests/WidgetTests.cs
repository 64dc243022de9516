/*
 * Tests for small UI widgets. They cover a number that animates when rewritten, dots and a click
 * when the points rise, dropdown click sounds, a dropdown value logger, a shine sweep on a button,
 * and two frame-rate readouts. Each test builds its objects with GameTest helpers (Make, Wire,
 * Read), advances frames with Host.Step or Host.Run, and checks text, colour, transforms, played
 * clips or logged messages. Scripts whose serialized fields must be set before Awake are built
 * inactive, wired, then switched on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>Small widgets: animated numbers, points feedback, dropdown sounds and tracer, the shiny button, FPS readouts.</summary>
public class WidgetTests : GameTest
{
    /// <summary>
    /// Builds a text with AnimatedValueText and steps one frame, so the component has already taken
    /// the starting text before a test rewrites it.
    /// </summary>
    static TextMeshProUGUI Number(string text)
    {
        TextMeshProUGUI tmp = Make<TextMeshProUGUI>("consumptie_Quickview");
        tmp.text = text;
        tmp.gameObject.AddComponent<AnimatedValueText>();
        Host.Step();
        return tmp;
    }

    // a script of the scene, built inactive so its serialized fields are wired before Awake
    static T Inactive<T>(string name, Transform parent, Action<T> wire) where T : Component
    {
        // The object starts inactive so the component added next does not wake until wire has set
        // its fields.
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        // worldPositionStays is false, so the object keeps its local layout under the parent
        // instead of its world position.
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        wire(c);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void A_rewritten_number_counts_up_with_a_flash_and_settles_on_the_new_value()
    {
        TextMeshProUGUI text = Number("10");

        text.text = "20";   // a script writes the new value
        Host.Step();

        // One frame after the rewrite the number is already flashing: scaled above 1 and tinted so
        // green outweighs red and blue is below full.
        Assert.True(text.transform.localScale.x > 1f);
        Assert.True(text.color.g > text.color.r && text.color.b < 1f);
        Host.Run(0.2f);
        // Partway through, the shown text is an integer strictly between the old 10 and the new
        // 20.
        Assert.InRange(int.Parse(text.text), 11, 19);
        Host.Run(0.3f);
        Assert.Equal("20", text.text);
        // Once settled, both the tint and the scale are back to their resting values.
        Assert.Equal((Color.white, Vector3.one), (text.color, text.transform.localScale));
    }

    [Theory]
    [InlineData("0,10", "0,35")]
    [InlineData("1.000,00", "1.234,56")]
    public void An_animated_number_ends_on_the_text_its_writer_wrote(string before, string after)
    {
        // The cases use comma decimals and dot thousands ("1.000,00" to "1.234,56"), and the final
        // text must match the written string exactly, not a reformatted number.
        TextMeshProUGUI text = Number(before);

        text.text = after;
        Host.Run(0.5f);

        Assert.Equal(after, text.text);
    }

    // the points show in a mission game
    static TextMeshProUGUI GamePoints(out CityScene city)
    {
        // The game-mode preference is set before the scene is built, so the points panel is the
        // mission version.
        PlayerPrefs.SetInt("gameModeActive", 1);
        city = new CityScene();
        return Read<TextMeshProUGUI>(city.Dashboard, "gamePunten");
    }

    [Fact]
    public void Rising_points_send_eight_dots_round_the_points_panel_for_1_4_seconds()
    {
        TextMeshProUGUI points = GamePoints(out CityScene city);
        // The effect is parented beside the points text and gets a dot sprite before it wakes.
        EnergyChaseParticlesUI chase = Inactive<EnergyChaseParticlesUI>("PuntenFX", points.transform.parent, c =>
        {
            c.pointsText = points;
            c.dotSprite = Sprite.Create(null, new Rect(0, 0, 8, 8), Vector2.zero);
        });
        // Lists the effect's children whose names start with "Electron_", which are the chase
        // dots.
        Transform[] Dots() => chase.transform.Cast<Transform>().Where(t => t.name.StartsWith("Electron_")).ToArray();

        city.GameFlow.gamePunten = 10;
        Host.Step();

        // A rise from the starting points spawns exactly eight dots, named Electron_0 to
        // Electron_7.
        Assert.Equal(Enumerable.Range(0, 8).Select(i => "Electron_" + i), Dots().Select(d => d.name));
        Host.Step();
        // After one more frame each dot sits 52 units from the centre on x or y, so it lies on the
        // edge of a square around the panel.
        Assert.All(Dots(), d => Assert.True(Math.Abs(Math.Abs(d.localPosition.x) - 52f) < 1e-3 || Math.Abs(Math.Abs(d.localPosition.y) - 52f) < 1e-3));
        city.GameFlow.gamePunten = 20;   // within the cooldown
        Host.Step();
        // A second rise during the cooldown adds no dots, so the count stays at eight.
        Assert.Equal(8, Dots().Length);
        Host.Run(1.2f);
        Assert.Equal(8, Dots().Length);
        Host.Run(0.2f);
        // By about 1.4 s after the spawn (two steps plus 1.2 s plus 0.2 s) every dot is gone.
        Assert.Empty(Dots());

        city.GameFlow.gamePunten = 5;
        Host.Step();
        // A fall in points spawns nothing and the scene logs no errors.
        Assert.Empty(Dots());
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Rising_points_click_once_per_rise_but_not_on_a_fall_or_within_80_ms()
    {
        TextMeshProUGUI points = GamePoints(out CityScene city);
        // A 480-sample clip at 48 kHz lasts 10 ms.
        AudioClip click = AudioClip.Create("click", 480, 1, 48000, false);
        PointsIncreaseClickSFX sfx = Inactive<PointsIncreaseClickSFX>("PuntenKlik", points.transform.parent, c => { c.pointsText = points; c.clickClip = click; });
        AudioSource source = sfx.GetComponent<AudioSource>();

        city.GameFlow.gamePunten = 10;
        Host.Step();
        // The first rise plays the click clip once as a one-shot on the AudioSource next to the
        // component.
        Assert.Equal(new[] { click }, source.OneShots);

        // This rise comes one frame after the first click, inside the 80 ms gap, so it plays
        // nothing.
        city.GameFlow.gamePunten = 11;
        Host.Step();
        Host.Run(0.1f);
        city.GameFlow.gamePunten = 12;
        Host.Step();
        Host.Run(0.1f);
        // A fall to 3 plays nothing, which leaves only the clicks for 10 and 12.
        city.GameFlow.gamePunten = 3;
        Host.Step();

        Assert.Equal(2, source.OneShots.Count);
    }

    [Fact]
    public void Dropdowns_play_the_click_sounds_at_the_camera_and_stay_silent_without_a_clip()
    {
        // The list of clips played at a point is static, so it is cleared before counting.
        AudioSource.ClipsPlayedAtPoint.Clear();
        Camera camera = Make<Camera>("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(5, 40, 5);
        var audio = Make<AudioManager>("AudioManager");
        AudioClip click = AudioClip.Create("click", 480, 1, 48000, false), option = AudioClip.Create("option", 480, 1, 48000, false);
        Wire(audio, "dropdownClickSound", click);
        Wire(audio, "dropdownOptionClickSound", option);
        TMP_Dropdown dropdown = Make<TMP_Dropdown>("seizoenSelectieDropDown");
        dropdown.AddOptions(new List<string> { "Lente", "Zomer" });
        var player = dropdown.gameObject.AddComponent<DropdownSoundPlayer>();

        player.PlayDropdownClickSound();   // the dropdown opens
        // Choosing an option plays the option clip, also at the camera position.
        dropdown.Choose(1);
        Wire(audio, "dropdownOptionClickSound", null);
        // With the option clip cleared, this choice adds no entry.
        dropdown.Choose(0);

        Assert.Equal(new[] { (click, camera.transform.position), (option, camera.transform.position) }, AudioSource.ClipsPlayedAtPoint);

        try
        {
            // The static manager has only the dropdown click clip set. It adds one clip and the
            // option call adds none, giving three entries in all.
            UI_DropdownSoundManager.DropdownClickSound = click;
            UI_DropdownSoundManager.PlayDropdownClickSound();
            UI_DropdownSoundManager.PlayDropdownOptionClickSound();
            Assert.Equal(3, AudioSource.ClipsPlayedAtPoint.Count);
        }
        finally { UI_DropdownSoundManager.DropdownClickSound = null; }
    }

    [Fact]
    public void The_dropdown_tracer_logs_each_change_with_its_stack_trace_unless_switched_off()
    {
        TMP_Dropdown dropdown = Make<TMP_Dropdown>("HolonDropdown");
        dropdown.AddOptions(new List<string> { "Holon 1", "Holon 2", "Holon 3" });
        // The tracer is wired to the dropdown before it wakes, on an object named Debug, so each
        // log line starts with "Debug.HolonDropdown".
        DropdownValueTracer tracer = Inactive<DropdownValueTracer>("Debug", null, t => Wire(t, "dropdown", dropdown));

        dropdown.Choose(2);

        string logged = Host.Messages(LogType.Log).Last();
        // The log line names the old and new index, then a newline and a stack trace that passes
        // through OnChanged.
        Assert.StartsWith("Debug.HolonDropdown value changed 0 -> 2\n", logged);
        Assert.Contains("DropdownValueTracer.OnChanged", logged);
        Wire(tracer, "includeStackTrace", false);
        dropdown.Choose(1);
        // With includeStackTrace turned off, the line ends right after the value change.
        Assert.Equal("Debug.HolonDropdown value changed 2 -> 1", Host.Messages(LogType.Log).Last());
    }

    [Fact]
    public void The_shiny_button_sweeps_the_shine_over_its_own_material_copy_after_3_to_7_seconds()
    {
        // A fixed random seed makes the 3 to 7 s wait before the shine the same on every run.
        UnityEngine.Random.InitState(7);
        Image image = Inactive<Image>("StartButton", null, i => i.gameObject.AddComponent<ShinyButtonUI>());
        Material shared = image.defaultMaterial, copy = image.material;
        var shine = new List<(float time, float pos)>();

        // 540 frames, nine seconds at 60 frames per second, cover the longest wait plus the sweep.
        for (int i = 0; i < 9 * 60; i++)
        {
            Host.Step();
            shine.Add((Time.unscaledTime, copy.GetFloat("_ShinePos")));
        }

        Assert.NotSame(shared, copy);
        // The sweep starts when _ShinePos first rises above -0.2 and ends when it first reaches
        // 1.2.
        int start = shine.FindIndex(s => s.pos > -0.2f), end = shine.FindIndex(s => s.pos == 1.2f);
        Assert.InRange(shine[start].time, 3f, 7.05f);
        // Going from -0.2 to 1.2 takes about 1.2 s of unscaled time.
        Assert.InRange(shine[end].time - shine[start].time, 1.15f, 1.22f);
        // _ShinePos never decreases from one frame to the next during the sweep.
        Assert.True(shine.Skip(start).Take(end - start).Zip(shine.Skip(start + 1)).All(p => p.First.pos <= p.Second.pos));
        // The shared material keeps _ShinePos at 0, so only the image's own copy is animated.
        Assert.Equal(0f, shared.GetFloat("_ShinePos"));
    }

    [Fact]
    public void The_FPS_counter_shows_the_frame_rate_four_times_a_second_and_the_tracker_once_a_second()
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("nl-NL");   // as the game's managers set it
        TextMeshProUGUI counter = Make<TextMeshProUGUI>("FPS");
        counter.gameObject.AddComponent<FPSCounter>();
        TextMeshProUGUI trackerText = Make<TextMeshProUGUI>("fpsText");
        Inactive<FPSTracker>("FPSTracker", null, t => Wire(t, "fpsText", trackerText));

        // 0.25 s of 1/64 s frames gives the counter one update. It shows one decimal with a Dutch
        // comma in green, while the once-a-second tracker has not written yet.
        Host.Run(0.25f, 1f / 64);
        Assert.Equal(("64,0 FPS", Color.green, ""), (counter.text, counter.color, trackerText.text));
        Host.Run(0.8f, 1f / 64);
        // At about 1.05 s the tracker has written a whole number with no decimals.
        Assert.Equal("64 FPS", trackerText.text);
        Host.Run(1f, 1f / 32);
        Assert.Equal("32 FPS", trackerText.text);
    }

    [Theory]
    [InlineData(32, "32,0 FPS", "yellow")]
    [InlineData(16, "16,0 FPS", "red")]
    public void The_FPS_counter_turns_yellow_under_50_and_red_under_30(int fps, string shown, string colour)
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("nl-NL");
        TextMeshProUGUI counter = Make<TextMeshProUGUI>("FPS");
        counter.gameObject.AddComponent<FPSCounter>();

        // 0.3 s is enough for one 0.25 s counter update at the given frame time.
        Host.Run(0.3f, 1f / fps);

        Assert.Equal((shown, colour == "red" ? Color.red : Color.yellow), (counter.text, counter.color));
    }
}

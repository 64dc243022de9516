/*
 * Drives the mission mode of the city game through a simulated host and checks what the player
 * sees and what the game state holds. Scenes come from MissionScene, time moves only through
 * Host.Step and Host.Run, and private fields are read or set through Read and Wire. Each scenario
 * builds a fresh scene. Helpers such as Started, BuildMission1, After and Feed bring a scene to a
 * known mission state before the assertions. Most scenarios end by checking that CityScene.Errors
 * stayed empty, so a logged error fails a scenario even when its visible results look right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>Mission mode: start by mode, the mayor's dialogue, the mission log, detection, completion, unlocks, quizzes, the final countdown, tour, residents and pause.</summary>
public class MissionTests : GameTest
{
    /// <summary>
    /// Collects every text under the mission list in hierarchy order; the assertions below treat
    /// even indices as mission descriptions and odd indices as their point values.
    /// </summary>
    static string[] Rows(MissionScene s) => s.MissionList.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
    /// <summary>
    /// Clicks the completed window's second button, the one that moves on; the first button, at
    /// index 0, starts a tour.
    /// </summary>
    static void Continue(MissionScene s) => s.CompletedWindow.GetComponentsInChildren<Button>()[1].onClick.Invoke();
    /// <summary>
    /// Reads the outside button's second text, which holds its caption, such as "Missie 1
    /// voltooid!", or nothing during a tour between missions.
    /// </summary>
    static string OutsideText(MissionScene s) => s.OutsideButton.GetComponentsInChildren<TextMeshProUGUI>()[1].text;
    static string Shown(GameObject window, string child) => window.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Names of the types the main grid currently offers, in list order, so the assertions also
    /// check ordering.
    /// </summary>
    static string[] Buildable(CityScene c) => c.Grid.buildableGridObjectTypeSOList.Select(t => t.name).ToArray();

    [Fact]
    public void Missions_open_the_welcome_panel_with_homes_to_build_and_the_sandbox_has_everything()
    {
        // The stored setting is read at scene start and mirrored into the "Runtime" key checked
        // below.
        PlayerPrefs.SetInt("bandbreedteAfname", 30);
        var s = new MissionScene();

        Assert.True(s.Welcome.activeSelf);
        Assert.Equal(new[] { "Tussenwoning", "TweeOnderEenKap", "Vrijstaand", "AppartementenComplex" }, Buildable(s.City));
        Assert.True(s.Flow.IsUnlocked("woning") && s.Flow.IsUnlocked("weg") && !s.Flow.IsUnlocked("zonOpDak"));
        string[] rows = Rows(s);
        Assert.StartsWith("Bouw minimaal 200 woningen", rows[0]);
        // Fourteen rows: six of the seven descriptions are longer than 40 characters, and the
        // seventh, at index 12, is hidden as "???" until the last mission comes up.
        Assert.Equal(6, rows.Where((t, i) => i % 2 == 0 && t.Length > 40).Count());
        Assert.Equal("???", rows[12]);
        // Points per mission in row order; they add up to 92.
        Assert.Equal(new[] { "7", "10", "10", "5", "15", "5", "40" }, rows.Where((t, i) => i % 2 == 1));
        // Teruglevering was never set, so its runtime copy shows the value 20 that the scene falls
        // back on.
        Assert.Equal((30, 20), (PlayerPrefs.GetInt("bandbreedteAfnameRuntime"), PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime")));
        Assert.Empty(CityScene.Errors());

        Host.Reset();   // the sandbox: no advisor, missions button or mission label; everything buildable
        // Set before the scene is built so that the runtime copy checked below takes 40.
        PlayerPrefs.SetInt("bandbreedteTeruglevering", 40);
        s = new MissionScene(missions: false);

        Assert.False(s.Welcome.activeSelf || s.Advisor.gameObject.activeSelf || Read<GameObject>(s.Flow, "missionsButton").activeSelf);
        Assert.False(Read<TextMeshProUGUI>(s.Flow, "missionLabel").transform.parent.gameObject.activeSelf);
        Assert.Equal(CityScene.TypeNames, Buildable(s.City));
        Assert.True(new[] { "woning", "zonOpDak", "thuisbatterij", "buurtbatterij", "windmolen", "zonnepark", "graadjeLager", "energiehuis", "weg" }.All(s.Flow.IsUnlocked));
        Assert.Equal(40, PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime"));
        Assert.Empty(CityScene.Errors());

        Host.Reset();   // a player who joined a session plays the missions
        var join = Make<PlayerJoinManager>("PlayerJoinManager");
        // The token is set through reflection; together with a GameModeManager it marks a player
        // who joined a session.
        typeof(PlayerJoinManager).GetProperty("PlayerToken").SetValue(join, "token");
        Make<GameModeManager>("GameModeManager");
        // Even with missions turned off, a joined player gets the welcome panel.
        Assert.True(new MissionScene(missions: false).Welcome.activeSelf);
    }

    [Fact]
    public void The_start_button_lets_the_mayor_speak_line_by_line_then_opens_the_log()
    {
        var s = new MissionScene();

        s.WelcomeStart.onClick.Invoke();

        Assert.False(s.Welcome.activeSelf);
        Assert.True(s.Advisor.dialogueBox.activeSelf && s.Advisor.background.activeSelf);
        Assert.Equal("Burgemeester van de buurgemeente", s.Advisor.characterNameText.text);
        Assert.NotNull(s.Advisor.characterPortrait.sprite);
        Assert.Equal("advisor_geirriteerd", Assert.Single(s.Voice.OneShots).name);
        // Typing starts at once with the first character of the mayor's first line.
        Assert.Equal("O", s.Advisor.dialogueText.text);
        for (int i = 0; i < 30; i++) { Host.Step(); Assert.DoesNotMatch("<[^>]*$", s.Advisor.dialogueText.text); }   // tags come whole
        Assert.StartsWith("Oh oh oh, wat een <b>drama</b>! Nieuwe", s.Advisor.dialogueText.text);
        // A click while a line is typing completes that line, and the next click advances, as the
        // next three assertions show.
        MissionScene.ClickScreen();
        Assert.EndsWith("kunnen maken?", s.Advisor.dialogueText.text);
        MissionScene.ClickScreen();
        Assert.Equal("En", s.Advisor.dialogueText.text);   // the next line starts typing
        Assert.False(s.MissionWindow.activeSelf);

        s.ClickThroughDialogue();

        Assert.False(s.Advisor.dialogueBox.activeSelf);
        Assert.True(s.MissionWindow.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    /// <summary>
    /// Row colours: Focus marks the current mission, Done a completed one, Inactive one not yet
    /// reached; they are compared exactly.
    /// </summary>
    static readonly Color Focus = new Color(0.9411f, 0.733f, 0.47f, 1f), Done = new Color(0.643f, 0.7058f, 0.396f, 1f), Inactive = new Color(0.34f, 0.34f, 0.34f, 1f);

    // welcome start, the mayor's first round clicked through: the mission log is open
    static MissionScene Started()
    {
        // Shared starting point: the welcome panel passed and the mayor's opening lines clicked
        // through.
        var s = new MissionScene();
        s.WelcomeStart.onClick.Invoke();
        s.ClickThroughDialogue();
        return s;
    }

    // a player's homes for mission 1: a terraced block of 120 homes and an apartment complex of 80 (typed in the object panel)
    static ObjectStats BuildMission1(MissionScene s)
    {
        // Placed three cells apart so the two buildings do not overlap.
        ObjectStats block = s.City.Place("Tussenwoning", 0, 0), flats = s.City.Place("AppartementenComplex", 3, 0);
        s.City.Click(block);
        s.City.HomesInput.Type("120");
        s.City.Click(flats);
        s.City.HomesInput.Type("80");
        // Gives the recalculation time to update the mission counters before the caller checks
        // them.
        Host.Run(0.3f);
        // The flats are returned so a caller can remove them and drop the total from 200 to 120,
        // below the target.
        return flats;
    }

    [Fact]
    public void The_mission_log_shows_progress_and_the_current_row_whose_click_starts_that_mission()
    {
        var s = Started();

        // Nothing is completed yet, so 0 of 7 is shown as 0%.
        Assert.Equal("0%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.Equal(Focus, s.Row(1).GetComponent<Image>().color);
        Assert.Equal(Inactive, s.Row(2).GetComponent<Image>().color);

        // Clicking the focused row starts mission 1 and shows its onboarding explanation instead
        // of the log.
        s.Row(1).onClick.Invoke();

        Assert.False(s.MissionWindow.activeSelf);
        Assert.True(Read<GameObject>(s.Flow, "onboardingUitleg_Missie1").activeSelf && Read<GameObject>(s.Flow, "onboardingUitleg_bg").activeSelf);
        Assert.StartsWith("Missie 1: Bouw minimaal 200 woningen", s.Text(s.Flow, "missionLabel"));
        Assert.Equal("Woningen gebouwd: <b><size=21>0</size></b>\nDoel: <b><size=21>200</size></b>", s.Text(s.Flow, "progressLabel"));

        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 1, 0 };   // later, six of seven done: the missions button
        s.Flow.ShowMissionWindow();

        // Six of seven completed is 85.7%, shown rounded as 86%.
        Assert.Equal("86%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.All(Enumerable.Range(1, 6), i => Assert.Equal(Done, s.Row(i).GetComponent<Image>().color));
        Assert.Equal(Focus, s.Row(7).GetComponent<Image>().color);
        // With mission 7 current, its description replaces the "???" placeholder.
        Assert.StartsWith("Het centrale wordt aangevallen", Rows(s)[12]);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Meeting_mission_1_shows_a_pulsing_completed_button_that_hides_when_lost()
    {
        var s = Started();
        s.Row(1).onClick.Invoke();

        ObjectStats flats = BuildMission1(s);

        // 120 terraced homes plus 80 flats make the 200 homes the mission asks for, with both
        // counters kept apart.
        Assert.Equal((200, 120, 80), (s.Flow.housesBuiltCount, s.Flow.rijtjesWoningenCount, s.Flow.appartementCount));
        Assert.True(s.OutsideButton.activeSelf);
        Assert.Equal("Missie 1 voltooid!", OutsideText(s));
        // The pulse effect's private flag shows that the ring keeps pulsing until the button is
        // used.
        Assert.True(Read<bool>(s.OutsideButton.GetComponent<PulseRingEffect>(), "_isPersistentRunning"));
        Assert.True(s.MissionSound.isPlaying);
        Assert.StartsWith("Woningen gebouwd: <b><size=21>200<", s.Text(s.Flow, "progressLabel"));

        s.City.Click(flats);
        s.City.RemoveButton.onClick.Invoke();
        // Removing the flats leaves 120 homes; after the recalculation the completed button hides
        // again.
        Host.Run(0.3f);

        Assert.False(s.OutsideButton.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Completing_mission_1_earns_points_unlocks_solar_roofs_and_leads_to_the_mayor()
    {
        var s = Started();
        s.Row(1).onClick.Invoke();
        BuildMission1(s);

        // Clicking the outside button completes the mission rather than only showing the window.
        s.OutsideButton.GetComponent<Button>().onClick.Invoke();

        Assert.False(s.OutsideButton.activeSelf);
        Assert.True(s.CompletedWindow.activeSelf);
        Assert.Equal("Missie 1 afgerond!", s.CompletedWindow.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Assert.StartsWith("Goed gedaan. De eerste gebouwen staan.", s.Text(s.Flow, "missionCompletedToelichting_text"));
        // The completion is recorded in the first slot only, and mission 1's 7 points reach the
        // dashboard.
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0 }, s.Flow.missionsCompleted);
        Assert.Equal("7", s.Text(s.City.Dashboard, "gamePunten"));
        Assert.True(s.Flow.IsUnlocked("zonOpDak"));

        Continue(s);

        Assert.False(s.CompletedWindow.activeSelf);
        // The completed window hands over to the mayor, whose next round starts on a click.
        MissionScene.ClickScreen();
        Assert.StartsWith("OK, je hebt in ieder geval", s.Advisor.dialogueText.text);
        s.ClickThroughDialogue();
        Assert.True(s.MissionWindow.activeSelf);
        // One of seven done is 14.3%, shown as 14%.
        Assert.Equal("14%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.Equal(Focus, s.Row(2).GetComponent<Image>().color);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Grids_offer_just_unlocked_buildables_and_a_placed_energiehuis_leaves_the_list()
    {
        var s = new MissionScene();
        // With five missions done every type is unlocked, including the Energiehuis.
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 0, 0 };

        s.Flow.UpdateUnlockables();
        Assert.Equal(CityScene.TypeNames, Buildable(s.City));
        ObjectStats energiehuis = s.City.Place("Energiehuis", 0, 0);
        // A placed Energiehuis is taken off the list, and removing it puts it back, so at most one
        // stands at a time.
        Assert.DoesNotContain("Energiehuis", Buildable(s.City));
        s.City.Click(energiehuis);
        s.City.RemoveButton.onClick.Invoke();
        Assert.Contains("Energiehuis", Buildable(s.City));

        // the unlock script (no caller in src) rebuilds every grid's list, a second grid's too
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 0, 0, 0, 0 };
        s.Flow.UpdateUnlockablesOnStart();
        s.Flow.UpdateUnlockables();
        var second = new GameObject("Grid2").AddComponent<SoulGames.EasyGridBuilderPro.EasyGridBuilderPro>();
        // The second grid starts with every type, so the result shows it was filtered and not
        // merely kept as it was.
        second.buildableGridObjectTypeSOList.AddRange(s.City.Types.Values);
        var unlocks = new GameObject("Unlocks").AddComponent<SimpleBuildableUnlocks>();
        unlocks.gameFlow = s.Flow;
        unlocks.entries = Read<List<GameFlowManager.BuildableMapEntry>>(s.Flow, "buildableMap")
            .Select(e => new SimpleBuildableUnlocks.Entry { so = e.so, key = e.key }).ToList();
        // Emptying the main grid's list shows that ApplyEverywhere rebuilds it from the entries
        // rather than trimming what was there.
        s.City.Grid.buildableGridObjectTypeSOList.Clear();

        unlocks.ApplyEverywhere();

        // The first four type names are the home types, the same list the unlocks theory expects
        // for three completed missions.
        var expected = CityScene.TypeNames.Take(4).Append("Buurtbatterij");
        Assert.Equal(expected, Buildable(s.City));
        Assert.Equal(expected, second.buildableGridObjectTypeSOList.Select(t => t.name));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_quiz_counts_down_blinks_and_a_right_answer_adds_ten_points()
    {
        var s = new MissionScene();
        QuizManager q = s.Quiz;

        // Quiz 1 opens with a 60-second countdown.
        s.Flow.TriggerQuiz(1);

        Assert.True(q.panelRoot.activeSelf && q.questionsRoot.activeSelf);
        Assert.StartsWith("Welk probleem zie je", q.questionTMP.text);
        Assert.Equal("C  Het net kan er door overbelast raken (netcongestie)", q.answerTMPs[2].text);
        Assert.Equal("60", q.countdownTMP.text);
        // 54.5 seconds of 60 leave 5.5, shown as "6"; another half second brings it to "5".
        Host.Run(54.5f, 0.25f);
        Assert.Equal("6", q.countdownTMP.text);
        Host.Run(0.5f, 0.25f);
        Assert.Equal("5", q.countdownTMP.text);
        // Twelve steps of 0.05 seconds cover 0.6 seconds, enough to see the background swap
        // between exactly two colours once five seconds or fewer remain.
        var seen = Enumerable.Range(0, 12).Select(_ => { Host.Step(0.05f); return q.backgroundImage.color; }).Distinct().ToList();
        Assert.Equal(new[] { q.normalBGColor, q.blinkColor }.OrderBy(c => c.r), seen.OrderBy(c => c.r));

        q.answerButtons[2].onClick.Invoke();

        // After any answer every button locks, so a second click cannot score again.
        Assert.All(q.answerButtons, b => Assert.False(b.interactable));
        Assert.True(q.goodAnswerObject.activeSelf && !q.badAnswerObject.activeSelf && !q.questionsRoot.activeSelf);
        Assert.StartsWith("Het juiste antwoord is C", q.goodExplanationTMP.text);
        // Answering stops the blinking and restores the normal background.
        Assert.Equal(q.normalBGColor, q.backgroundImage.color);
        Host.Run(1.2f);
        // The 10 points arrive with a delay: still 0 after 1.2 seconds, on the dashboard by 1.3.
        Assert.Equal(0, s.Flow.gamePunten);
        Host.Run(0.1f);
        Assert.Equal("10", s.Text(s.City.Dashboard, "gamePunten"));

        // Continuing after quiz 1 opens quiz 2 at once, with its buttons unlocked again.
        q.goodContinueButton.onClick.Invoke();

        Assert.True(q.panelRoot.activeSelf);   // quiz 1 leads to quiz 2
        Assert.StartsWith("De grilligheid van duurzame energie", q.questionTMP.text);
        Assert.True(q.answerButtons[0].interactable && q.questionsRoot.activeSelf && !q.goodAnswerObject.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_event_window_zeroes_the_budget_and_the_countdown_runs_to_game_over()
    {
        // The threshold is shown in the event message in Dutch format, 2.5 as €2,50.
        PlayerPrefs.SetFloat("energyPriceThreshold2", 2.5f);
        // Base seconds for the last mission's countdown, to which points are added.
        PlayerPrefs.SetInt("aantalSecLaatsteMissie", 30);
        var s = new MissionScene();
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 0, 0 };
        s.Flow.gamePunten = 57;   // 47 from missions 1 to 5, 10 from quizzes
        // Mission 6's completed window leads to the event after Continue.
        s.Flow.ShowMissionCompletedWindow(6);

        Continue(s);

        // The event message appears between 5.9 and 6.1 seconds after continuing.
        Host.Run(5.9f);
        Assert.False(s.MessageBox.activeSelf);
        Host.Run(0.2f);
        Assert.True(s.MessageBox.activeSelf && s.MessageBox.GetComponent<AudioSource>().isPlaying);
        Assert.Contains("maximale energieprijs van €2,50 per kWh", s.MessageBox.GetComponentsInChildren<TextMeshProUGUI>()[2].text);
        // The -1 default tells a missing key apart from a stored zero; the event sets both runtime
        // bandwidths and the flow's own value to 0.
        Assert.Equal((0, 0, 0), (PlayerPrefs.GetInt("bandbreedteAfnameRuntime", -1), PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime", -1), s.Flow.bandbreedteAfname));

        s.EventStart.onClick.Invoke();
        MissionScene.ClickScreen();
        Assert.StartsWith("Ok, met zo'n gekke deur", s.Advisor.dialogueText.text);
        s.ClickThroughDialogue();
        Assert.StartsWith("Het centrale wordt aangevallen", Rows(s)[12]);
        s.Row(7).onClick.Invoke();

        Assert.True(s.Countdown.isRunning);
        Assert.Equal("01:30", s.Countdown.countdownText.text);   // 30 s and 6 s for each of the 10 quiz points
        // Stepping the full 90 seconds in quarter steps runs the clock out without a mission 7
        // completion, which ends in GAME OVER.
        Host.Run(90f, 0.25f);
        Assert.Equal("00:00", s.Countdown.countdownText.text);
        Assert.True(s.Countdown.closingWindow.activeSelf && !s.Countdown.isRunning);
        Assert.Equal("GAME OVER", s.Countdown.closingWindowTitle.text);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_tour_loops_the_cinematic_camera_along_its_shots_and_stopping_restores_all()
    {
        // The project name is shown as the city title during the tour.
        PlayerPrefs.SetString("projectNaam", "Zonnedorp");
        var s = new MissionScene();
        CinematicTourManager t = s.Tour;
        // Markers are looked up by id to compare the camera with each shot's position and field of
        // view.
        var markers = Object.FindObjectsOfType<CinematicMarker>().ToDictionary(m => m.id);
        Vector3 At(string id) => markers[id].transform.position;

        s.TourToggle.isOn = true;

        // The tour swaps the city camera for the cinema camera and hides the build button.
        Assert.True(t.running && s.CinemaCam.enabled && !s.City.Camera.enabled);
        Assert.False(s.City.BuildButton.gameObject.activeSelf);
        Assert.True(s.CinemaTrack.isPlaying && t.cinematicVolumeGO.activeSelf);
        Assert.Equal("Zonnedorp", t.cityTitle.text);
        Assert.Equal(At("Overzicht"), s.CinemaCam.transform.position);
        // 300 steps of 0.1 seconds record 30 seconds of camera position and field of view.
        var path = Enumerable.Range(0, 300).Select(_ => { Host.Step(0.1f); return (s.CinemaCam.transform.position, s.CinemaCam.fieldOfView); }).ToList();
        // Finds the first recorded frame from the given index on where the camera sits exactly on
        // that marker's shot.
        int Reach(string id, int from) => path.FindIndex(from, p => p == (At(id), markers[id].fov));
        int wijk = Reach("Woonwijk", 0), wind = Reach("Windpark", wijk + 1), back = Reach("Overzicht", wind + 1);
        Assert.True(wijk > 50 && wind > wijk + 50 && back > wind + 70 && Reach("Woonwijk", back + 1) > back);   // each shot over its duration, then again
        // While touring the title shows, the game UI is faded out, the top letterbox bar is 80
        // high and the post-processing volume is at full weight.
        Assert.Equal((1f, 0f, 80f, 1f), (t.cityTitleGroup.alpha, t.uiRoot.alpha, t.topBar.sizeDelta.y, t.cinematicVolumeGO.GetComponent<UnityEngine.Rendering.Volume>().weight));
        // The toggle's second image is shown and the first hidden while the tour runs.
        Assert.True(s.TourToggle.GetComponentsInChildren<Image>()[1].enabled && !s.TourToggle.GetComponentsInChildren<Image>()[0].enabled);

        s.TourToggle.isOn = false;
        // One second lets the fade-out and letterbox animations finish before the restored values
        // are checked.
        Host.Run(1f);

        Assert.False(t.running || s.CinemaCam.enabled || s.CinemaTrack.isPlaying || t.cinematicVolumeGO.activeSelf);
        Assert.True(s.City.Camera.enabled && s.City.BuildButton.gameObject.activeSelf);
        Assert.Equal((0f, 1f, 0f, 0f), (t.cityTitleGroup.alpha, t.uiRoot.alpha, t.topBar.sizeDelta.y, t.bottomBar.sizeDelta.y));

        // the mission-completed window's pause button tours; the outside button stops and reopens the window
        s.Flow.ShowMissionCompletedWindow(1);
        // Index 0 is the completed window's pause button; the outside button appears so the player
        // can leave the tour.
        s.CompletedWindow.GetComponentsInChildren<Button>()[0].onClick.Invoke();
        Assert.True(t.running && s.OutsideButton.activeSelf && !s.CompletedWindow.activeSelf);
        s.OutsideButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(!t.running && !s.OutsideButton.activeSelf && s.CompletedWindow.activeSelf);
        s.Flow.StartPauseCinemaNoMission();   // a tour between missions
        // A tour between missions shows the outside button with an empty caption.
        Assert.True(t.running && s.OutsideButton.activeSelf && OutsideText(s) == "");
        s.OutsideButton.GetComponent<Button>().onClick.Invoke();
        Assert.False(t.running || s.OutsideButton.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_tour_whose_markers_are_missing_from_the_scene_stops_instead_of_freezing_the_game()
    {
        var s = new MissionScene();
        foreach (CinematicMarker m in Object.FindObjectsOfType<CinematicMarker>()) Object.Destroy(m.gameObject);
        // Destroy is deferred to the end of a frame, so one step removes the markers before the
        // tour starts.
        Host.Step();

        // The toggle is set on a worker task with a ten-second limit, so a tour that blocks fails
        // this check instead of stalling the whole run.
        var start = System.Threading.Tasks.Task.Run(() => { s.TourToggle.isOn = true; Host.Step(); });
        Assert.True(start.Wait(TimeSpan.FromSeconds(10)), "the tour froze the game");

        // Without markers the tour ends itself and also switches the toggle back off.
        Assert.False(s.Tour.running || s.TourToggle.isOn);
        Assert.True(s.City.Camera.enabled && s.City.BuildButton.gameObject.activeSelf);
    }

    [Fact]
    public void From_mission_3_resident_bubbles_open_their_story_and_vanish()
    {
        var s = new MissionScene();
        ObjectStats[] homes = { s.City.Place("Tussenwoning", 0, 0), s.City.Place("Vrijstaand", 3, 0), s.City.Place("TweeOnderEenKap", 6, 0) };
        s.Flow.missionsCompleted = new[] { 1, 1, 0, 0, 0, 0, 0 };
        // Two missions done: mission 3 is current, but resident feedback waits until its row is
        // clicked.
        s.Flow.ShowMissionWindow();
        Assert.False(s.Feedback.isActive);

        s.Row(3).onClick.Invoke();
        // Seeded after the click so that the bubble draws that follow are repeatable.
        Random.InitState(SeedAll);

        Assert.True(s.Feedback.isActive);
        // No bubble before 4.9 seconds; by 5.5 seconds every home has one.
        Host.Run(4.9f);
        Assert.Empty(Bubbles());
        Host.Run(0.6f);
        GameObject[] bubbles = Bubbles();
        // Each bubble floats at a fixed offset of (3, 9, -10) from its home, in the order the
        // homes were placed.
        Assert.Equal(homes.Select(h => h.transform.position + new Vector3(3, 9, -10)), bubbles.Select(b => b.transform.position));
        Assert.Equal(new Vector3(0.1f, 0.1f, 0.1f), bubbles[0].transform.localScale);
        Assert.Same(s.City.Camera, bubbles[0].GetComponent<Canvas>().worldCamera);   // a world-space bubble
        Assert.Equal("StarEyes", bubbles[0].transform.Find("Icon").GetComponent<Image>().sprite.texture.name);

        // Clicking a bubble opens the feedback window with the resident's story.
        bubbles[1].GetComponent<Button>().onClick.Invoke();

        Assert.True(s.FeedbackWindow.activeSelf);
        Assert.Equal("Nieuw huis", Shown(s.FeedbackWindow, "Title"));
        Assert.Equal("Oh, wat fijn om in ons nieuwe huis te wonen!", Shown(s.FeedbackWindow, "Description"));
        // The bubbles are gone within 8 seconds.
        Host.Run(8f);
        Assert.Empty(Bubbles());
        Assert.Empty(CityScene.Errors());
    }

    /// <summary>
    /// Finds resident bubbles by their canvas name prefix.
    /// </summary>
    static GameObject[] Bubbles() => Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).Where(g => g.name.StartsWith("ThoughtBubble")).ToArray();

    /// <summary>
    /// A pause-aware component that records the last pause state it was handed.
    /// </summary>
    sealed class Water : MonoBehaviour, IPausable
    {
        public bool paused;
        public void OnPauseChanged(bool paused) => this.paused = paused;
    }

    [Fact]
    public void The_pause_button_freezes_the_game_and_a_second_press_resumes_it()
    {
        var s = new MissionScene();
        s.City.Click(s.City.Place("Tussenwoning", 0, 0));
        var go = new GameObject("PauseManager");
        // The object stays inactive while the component is added, so the private lists are wired
        // before the component is enabled.
        go.SetActive(false);
        var pm = go.AddComponent<PauseManager>();
        var smoke = Make<ParticleSystem>("Smoke");
        Animator blades = Make<Animator>("Blades"), menu = Make<Animator>("Menu");
        var water = Make<Water>("Water");
        Wire(pm, "worldParticles", new List<ParticleSystem> { smoke });
        Wire(pm, "worldAnimators", new List<Animator> { blades });
        Wire(pm, "uiAnimatorsUnscaled", new List<Animator> { menu });
        Wire(pm, "pauseAwareScripts", new List<MonoBehaviour> { water });
        go.SetActive(true);
        var pause = Make<Button>("PauseButton");
        pause.onClick.AddListener(pm.TogglePause);
        smoke.Play();
        // A speed other than 1 shows that resuming restores the speed from before the pause.
        Time.timeScale = 2f;
        s.Flow.TriggerQuiz(1);
        // The object panel's measures group should lock while paused.
        CanvasGroup measures = Read<GameObject>(s.City.ObjectPanel, "measures").GetComponent<CanvasGroup>();

        pause.onClick.Invoke();
        pm.PauseGame();   // a second pause keeps the earlier speed

        Assert.True(PauseManager.IsPaused && AudioListener.pause && smoke.isPaused && water.paused);
        Assert.Equal((0f, 0f, AnimatorUpdateMode.UnscaledTime), (Time.timeScale, blades.speed, menu.updateMode));
        Assert.False(measures.interactable);
        // Three seconds of stepping while paused leave the quiz clock at "60", so scaled time
        // stands still.
        Host.Run(3f);
        Assert.Equal("60", s.Quiz.countdownTMP.text);
        // Real time passes while paused so the paused span recorded by the time management reaches
        // at least 20 ms.
        System.Threading.Thread.Sleep(20);

        pause.onClick.Invoke();

        Assert.False(PauseManager.IsPaused || AudioListener.pause || water.paused);
        Assert.True(smoke.isPlaying && measures.interactable);
        Assert.Equal((2f, 1f), (Time.timeScale, blades.speed));
        Assert.True(Read<TimeSpan>(s.City.TimeManagement, "_totalPaused").TotalMilliseconds >= 20);
        Host.Run(0.5f);
        // After resuming, half a second brings the quiz clock to "59".
        Assert.Equal("59", s.Quiz.countdownTMP.text);
        Assert.Empty(CityScene.Errors());
    }

    const int SeedAll = 62;   // the first three 1-in-5 draws hit

    // ---- rules ----

    // mission state as DataManager hands it over after a recalculation, in its order
    static void Feed(GameFlowManager f, int houses, int rijtjes, int flats, int ratio, int net, double price, double afn, double terug)
    {
        // The theories assert straight after this with no other call, so these assignments
        // themselves make the flow check the mission.
        f.rijtjesWoningenCount = rijtjes; f.appartementCount = flats; f.housesBuiltCount = houses;
        f.ratioProdCons = ratio; f.netPositiveAprSep = net; f.energyPrice = price; f.bbAfn = afn; f.bbTerug = terug;
    }

    static MissionScene After(int missions)
    {
        // Fixed price thresholds for missions 5 and 7, so the price rows below have known limits.
        PlayerPrefs.SetFloat("energyPriceThreshold1", 0.30f);
        PlayerPrefs.SetFloat("energyPriceThreshold2", 0.40f);
        var s = new MissionScene();
        // The first `missions` slots are marked done; After(2) gives {1,1,0,0,0,0,0}.
        s.Flow.missionsCompleted = Enumerable.Range(0, 7).Select(i => i < missions ? 1 : 0).ToArray();
        return s;
    }

    /// <summary>
    /// Columns: missions done, homes, terraced homes, flats, ratio count, net-positive count,
    /// price, draw, feed-in, countdown running, and the mission expected as met, 0 for none. Each
    /// row varies one target around its limit.
    /// </summary>
    [Theory]
    [InlineData(0, 200, 120, 1, 0, 0, 1.0, 50.0, -50.0, false, 1)]
    [InlineData(0, 199, 120, 1, 0, 0, 1.0, 50.0, -50.0, false, 0)]
    [InlineData(0, 200, 119, 1, 0, 0, 1.0, 50.0, -50.0, false, 0)]
    [InlineData(0, 200, 120, 0, 0, 0, 1.0, 50.0, -50.0, false, 0)]
    [InlineData(1, 200, 120, 1, 1, 0, 1.0, 50.0, -50.0, false, 2)]
    [InlineData(2, 200, 120, 1, 1, 1, 1.0, 50.0, -50.0, false, 3)]
    [InlineData(2, 200, 120, 1, 1, 0, 1.0, 0.0, -50.0, false, 0)]      // mission 4 waits for mission 3
    [InlineData(3, 200, 120, 1, 0, 0, 1.0, 0.0, -50.0, false, 4)]
    [InlineData(3, 200, 120, 1, 0, 0, 1.0, 0.01, -50.0, false, 0)]
    [InlineData(4, 200, 120, 1, 0, 0, 0.30, 20.009, -50.0, false, 5)]   // within the draw budget of 20 plus 0.01
    [InlineData(4, 200, 120, 1, 0, 0, 0.30, 20.02, -50.0, false, 0)]
    [InlineData(4, 200, 120, 1, 0, 0, 0.304, 20.0, -50.0, false, 5)]    // the price rounds to 0.30
    [InlineData(5, 200, 120, 1, 0, 0, 0.30, 20.0, -20.009, false, 6)]   // within the feed-in budget of -20 minus 0.01
    [InlineData(5, 200, 120, 1, 0, 0, 0.30, 20.0, -20.02, false, 0)]
    [InlineData(6, 200, 120, 1, 0, 0, 0.40, 0.0, -20.0, true, 7)]
    [InlineData(6, 200, 120, 1, 0, 0, 0.40, 0.0, -20.0, false, 0)]      // only while the countdown runs
    [InlineData(6, 200, 120, 1, 0, 0, 0.41, 0.0, -20.0, true, 0)]
    public void A_mission_is_met_by_its_targets_within_margins_after_its_predecessor(int done, int houses, int rijtjes, int flats, int ratio, int net, double price, double afn, double terug, bool countdown, int met)
    {
        var s = After(done);
        // Mission 7 only counts while the countdown runs, so the flag is set before feeding.
        s.Countdown.isRunning = countdown;

        Feed(s.Flow, houses, rijtjes, flats, ratio, net, price, afn, terug);

        // The outside button stands for a met mission; its caption names which one.
        Assert.Equal(met != 0, s.OutsideButton.activeSelf);
        if (met != 0) Assert.Equal($"Missie {met} voltooid!", OutsideText(s));
    }

    /// <summary>
    /// Fed values: 200 homes, price 0.28, draw 1234.5, feed-in -25.5, with 3 positive-ratio and 2
    /// net-positive blocks out of 5. Numbers show in Dutch format, so 1234.5 becomes 1.234,50; with
    /// all seven done there is no progress line.
    /// </summary>
    [Theory]
    [InlineData(0, "Missie 1: Bouw minimaal", "Woningen gebouwd: <b><size=21>200</size></b>\nDoel: <b><size=21>200</size></b>")]
    [InlineData(1, "Missie 2: Laat elk blok", "Woonblokken succesvol: <b><size=21>3</size></b>\nDoel: <b><size=21>5</size></b>")]
    [InlineData(2, "Missie 3: Zorg voor opslag", "Woonblokken succesvol: <b><size=21>2</size></b>\nDoel: <b><size=21>5</size></b>")]
    [InlineData(3, "Missie 4: Zorg dat er", "Jaarpiek afname: <b><size=21>1.234,50</size></b> kW\nDoel: <b><size=21>0</size></b> kW")]
    [InlineData(4, "Missie 5: Pas in het gebied", "Energieprijs: <b><size=21>€0,28</size></b>\nDoel: <b><size=21>€0,30</size></b>")]
    [InlineData(5, "Missie 6: Zorg ervoor", "Teruglevering: -25,50 kW\nDoel: -20 kW")]
    [InlineData(6, "Missie 7: Het centrale", "Energieprijs: €0,28 | Doel: €0,40\nPiekafname: 1.234,50 kW | Doel 0 kW")]
    [InlineData(7, "Alle missies voltooid!", "")]
    public void The_mission_label_shows_the_current_mission_and_its_progress(int done, string label, string progress)
    {
        var s = After(done);
        s.Countdown.isRunning = true;
        Feed(s.Flow, 200, 120, 80, 0, 0, 0.28, 1234.5, -25.5);
        (s.Flow.ratioProdConsPositiveCount, s.Flow.netPositiveAprSepCount, s.Flow.aantalWoonObjecten) = (3, 2, 5);

        // Called directly to refresh the label from the fed values.
        s.Flow.UpdateMissionProgressLabel(false);

        Assert.StartsWith(label, s.Text(s.Flow, "missionLabel"));
        Assert.Equal(progress, s.Text(s.Flow, "progressLabel"));
    }

    [Fact]
    public void The_countdown_ticks_each_minute_then_each_ten_seconds_then_each_second()
    {
        var s = new MissionScene();
        TextMeshProUGUI shown = s.Countdown.countdownText;
        // 121 seconds, so the display starts at 02:01 and the first flash is at 02:00.
        s.Countdown.wonSeconds = 121;
        var ticks = new List<string>();

        s.Countdown.StartCountdown();
        // Keeps only display changes that come with the flash colour, until the countdown stops
        // itself.
        for (string last = shown.text; s.Countdown.isRunning; )
        {
            Host.Step(0.25f);
            if (shown.text == last) continue;
            last = shown.text;
            if (shown.color == s.Countdown.flashColor) ticks.Add(last);
        }

        // Flashes on each full minute, then every ten seconds down to 00:20, then every second
        // from 00:10 to 00:01.
        Assert.Equal(new[] { "02:00", "01:00", "00:50", "00:40", "00:30", "00:20" }.Concat(Enumerable.Range(1, 10).Reverse().Select(i => $"00:{i:00}")), ticks);
    }

    [Fact]
    public void A_quiz_timing_out_is_wrong_and_an_unknown_quiz_or_round_warns()
    {
        var s = new MissionScene();
        QuizManager q = s.Quiz;
        s.Flow.TriggerQuiz(2);

        // Quiz 2's full 60 seconds run out with no answer.
        Host.Run(60f, 0.25f);

        Assert.Equal("0", q.countdownTMP.text);
        // A time-out counts as a wrong answer: the bad result shows and the right answer, D, is
        // explained.
        Assert.True(q.badAnswerObject.activeSelf && !q.goodAnswerObject.activeSelf && !q.answerButtons[3].interactable);
        Assert.StartsWith("Het juiste antwoord is D", q.badExplanationTMP.text);
        Host.Run(1.5f);
        Assert.Equal(0, s.Flow.gamePunten);

        q.badContinueButton.onClick.Invoke();
        // Neither an unknown quiz nor an unknown dialogue round opens anything; each only logs a
        // warning.
        s.Flow.TriggerQuiz(6);
        s.Flow.AdvisorDialogue(10);

        Assert.False(q.panelRoot.activeSelf || s.Advisor.dialogueBox.activeSelf);
        Assert.Equal(new[] { "Invalid quiz index: 6", "No dialogue for round: 10" }, Host.Messages(LogType.Warning).Where(m => m.StartsWith("Invalid") || m.StartsWith("No dialogue")));
    }

    /// <summary>
    /// Columns: missions done, the buildables beyond the four home types, and whether the solar,
    /// battery and thermostat measures can be clicked.
    /// </summary>
    [Theory]
    [InlineData(0, "", false, false, false)]
    [InlineData(1, "", true, false, false)]
    [InlineData(2, "", true, true, false)]
    [InlineData(3, "Buurtbatterij", true, true, false)]
    [InlineData(4, "WindmolenKlein WindmolenGroot ZonneparkT ZonneparkNI Buurtbatterij", true, true, true)]
    [InlineData(5, "WindmolenKlein WindmolenGroot ZonneparkT ZonneparkNI Buurtbatterij Energiehuis", true, true, true)]
    public void Completed_missions_unlock_buildables_and_home_measures(int done, string beyondHomes, bool solar, bool battery, bool thermostat)
    {
        var s = After(done);
        s.Flow.UpdateUnlockables();

        // Clicking a placed home opens the object panel, whose measure buttons reflect the
        // unlocks.
        s.City.Click(s.City.Place("Tussenwoning", 0, 0));

        Assert.Equal(CityScene.TypeNames.Take(4).Concat(beyondHomes.Split(' ', StringSplitOptions.RemoveEmptyEntries)), Buildable(s.City));
        Assert.Equal((solar, battery, thermostat), (s.City.Zon.GetComponent<Button>().interactable, s.City.Batterij.GetComponent<Button>().interactable, s.City.Thermostaat.GetComponent<Button>().interactable));
    }

    /// <summary>
    /// Columns: the completed mission, the prefixes of the quiz questions that follow, split by
    /// "|", and the start of the mayor's next line.
    /// </summary>
    [Theory]
    [InlineData(2, "Welk probleem|De grilligheid", "Nu je wijk energie heeft")]
    [InlineData(3, "Wat heb je nodig", "Kijk, in lente en zomer")]
    [InlineData(4, "Hoe kun je samen", "Leuk gedaan")]
    [InlineData(5, "Netcongestie gaat niet alleen", "Oh nee, nu zie ik")]
    public void A_completed_mission_earns_its_points_and_its_quizzes_lead_to_the_mayor(int round, string quizzes, string mayor)
    {
        var s = After(round - 1);
        var asked = new List<string>();

        s.Flow.ShowMissionCompletedWindow(round);
        Continue(s);
        // Each quiz is answered with the first button and left through the bad-result path until
        // no quiz is open.
        while (s.Quiz.panelRoot.activeSelf)
        {
            asked.Add(s.Quiz.questionTMP.text);
            s.Quiz.answerButtons[0].onClick.Invoke();
            s.Quiz.badContinueButton.onClick.Invoke();
        }
        MissionScene.ClickScreen();

        // Only the mission's own points count here, since no quiz points are added in these runs.
        Assert.Equal(new[] { 7, 10, 10, 5, 15 }[round - 1], s.Flow.gamePunten);
        // Each asked question is cut to the length of its expected prefix, so the order and number
        // of quizzes are checked too.
        Assert.Equal(quizzes.Split('|'), asked.Select((q, i) => q.Substring(0, quizzes.Split('|')[i].Length)));
        Assert.StartsWith(mayor, s.Advisor.dialogueText.text);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Mission_7_stops_the_countdown_and_the_closing_window_congratulates()
    {
        var s = After(6);
        // 300 seconds gives the run time to finish before the clock runs out.
        s.Countdown.wonSeconds = 300;
        s.Countdown.StartCountdown();
        Feed(s.Flow, 200, 120, 1, 0, 0, 0.40, 0.0, -20.0);

        s.OutsideButton.GetComponent<Button>().onClick.Invoke();   // both its listeners run, though the first removes them

        Assert.False(s.Countdown.isRunning);
        // 40 points from mission 7 alone, since After starts without earlier points.
        Assert.Equal(40, s.Flow.gamePunten);
        Continue(s);
        MissionScene.ClickScreen();
        Assert.StartsWith("Hebben jullie nog wel stroom?", s.Advisor.dialogueText.text);
        s.ClickThroughDialogue();
        // After the mayor's last lines, the closing window congratulates rather than showing GAME
        // OVER.
        Assert.True(s.Countdown.closingWindow.activeSelf);
        Assert.Equal("GEFELICITEERD", s.Countdown.closingWindowTitle.text);
        Assert.StartsWith("Gefeliciteerd! Je hebt je stad gered", s.Countdown.closingWindowText.text);
    }

    /// <summary>
    /// Columns: missions done, and the story title and icon of the single bubble expected, or null
    /// where no bubble appears.
    /// </summary>
    [Theory]
    [InlineData(1, null, null)]
    [InlineData(2, "Nieuw huis", "StarEyes")]
    [InlineData(3, "Zorgen", "Shocked")]
    [InlineData(4, "Niet normaal", "Shocked")]
    [InlineData(5, "Opgelost!", "StarEyes")]
    [InlineData(6, "Chaos?", "Shocked")]
    [InlineData(7, "Onze held!", "StarEyes")]
    public void Resident_bubbles_speak_of_the_missions_done(int done, string title, string icon)
    {
        var s = After(done);
        s.City.Place("Vrijstaand", 0, 0);
        // Feedback is switched on directly instead of through the mission 3 row.
        s.Feedback.isActive = true;
        Random.InitState(SeedAll);

        // 5.1 seconds is just past the time the first bubble appears.
        Host.Run(5.1f);

        GameObject[] bubbles = Bubbles();
        Assert.Equal(title == null ? 0 : 1, bubbles.Length);
        if (title == null) return;
        Assert.Equal(icon, bubbles[0].transform.Find("Icon").GetComponent<Image>().sprite.texture.name);
        bubbles[0].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(title, Shown(s.FeedbackWindow, "Title"));
    }
}

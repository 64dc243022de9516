using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>Mission mode: start by mode, the mayor's dialogue, the mission log, detection, completion, unlocks, quizzes, the final countdown, tour, residents and pause.</summary>
public class MissionTests : GameTest
{
    static string[] Rows(MissionScene s) => s.MissionList.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
    static string[] Buildable(CityScene c) => c.Grid.buildableGridObjectTypeSOList.Select(t => t.name).ToArray();

    [Fact]
    public void Mission_mode_opens_the_welcome_panel_with_only_homes_to_build_and_six_missions_in_the_log()
    {
        PlayerPrefs.SetInt("bandbreedteAfname", 30);
        var s = new MissionScene();

        Assert.True(s.Welcome.activeSelf);
        Assert.Equal(new[] { "Tussenwoning", "TweeOnderEenKap", "Vrijstaand", "AppartementenComplex" }, Buildable(s.City));
        Assert.True(s.Flow.IsUnlocked("woning") && s.Flow.IsUnlocked("weg") && !s.Flow.IsUnlocked("zonOpDak"));
        string[] rows = Rows(s);
        Assert.StartsWith("Bouw minimaal 200 woningen", rows[0]);
        Assert.Equal(6, rows.Where((t, i) => i % 2 == 0 && t.Length > 40).Count());
        Assert.Equal("???", rows[12]);
        Assert.Equal(new[] { "7", "10", "10", "5", "15", "5", "40" }, rows.Where((t, i) => i % 2 == 1));
        Assert.True(s.Advisor.gameObject.activeSelf && s.City.GameFlow.missionsCompleted.Length == 7);
        Assert.Equal((30, 20), (PlayerPrefs.GetInt("bandbreedteAfnameRuntime"), PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime")));
        Assert.Empty(CityScene.Errors());

        Host.Reset();   // the sandbox: no advisor, missions button or mission label; everything buildable
        PlayerPrefs.SetInt("bandbreedteTeruglevering", 40);
        s = new MissionScene(missions: false);

        Assert.False(s.Welcome.activeSelf || s.Advisor.gameObject.activeSelf || MissionScene.Get<GameObject>(s.Flow, "missionsButton").activeSelf);
        Assert.False(MissionScene.Get<TextMeshProUGUI>(s.Flow, "missionLabel").transform.parent.gameObject.activeSelf);
        Assert.Equal(CityScene.TypeNames, Buildable(s.City));
        Assert.True(new[] { "woning", "zonOpDak", "thuisbatterij", "buurtbatterij", "windmolen", "zonnepark", "graadjeLager", "energiehuis", "weg" }.All(s.Flow.IsUnlocked));
        Assert.Equal(40, PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime"));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_welcome_start_button_lets_the_mayor_speak_line_by_line_and_then_opens_the_mission_log()
    {
        var s = new MissionScene();

        s.WelcomeStart.onClick.Invoke();

        Assert.False(s.Welcome.activeSelf);
        Assert.True(s.Advisor.dialogueBox.activeSelf && s.Advisor.background.activeSelf);
        Assert.Equal("Burgemeester van de buurgemeente", s.Advisor.characterNameText.text);
        Assert.NotNull(s.Advisor.characterPortrait.sprite);
        Assert.Equal("advisor_geirriteerd", Assert.Single(s.Voice.OneShots).name);
        Assert.Equal("O", s.Advisor.dialogueText.text);
        for (int i = 0; i < 30; i++) { Host.Step(); Assert.DoesNotMatch("<[^>]*$", s.Advisor.dialogueText.text); }   // tags come whole
        Assert.StartsWith("Oh oh oh, wat een <b>drama</b>! Nieuwe", s.Advisor.dialogueText.text);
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

    static readonly Color Focus = new Color(0.9411f, 0.733f, 0.47f, 1f), Done = new Color(0.643f, 0.7058f, 0.396f, 1f), Inactive = new Color(0.34f, 0.34f, 0.34f, 1f);

    // welcome start, the mayor's first round clicked through: the mission log is open
    static MissionScene Started()
    {
        var s = new MissionScene();
        s.WelcomeStart.onClick.Invoke();
        s.ClickThroughDialogue();
        return s;
    }

    // a player's homes for mission 1: a terraced block of 120 homes and an apartment complex of 80 (typed in the object panel)
    static ObjectStats BuildMission1(MissionScene s)
    {
        ObjectStats block = s.City.Place("Tussenwoning", 0, 0), flats = s.City.Place("AppartementenComplex", 3, 0);
        s.City.Click(block);
        s.City.HomesInput.Type("120");
        s.City.Click(flats);
        s.City.HomesInput.Type("80");
        Host.Run(0.3f);
        return flats;
    }

    [Fact]
    public void The_mission_log_shows_progress_and_the_current_row_whose_click_starts_that_mission()
    {
        var s = Started();
        Image row1 = s.Row(1).GetComponent<Image>();

        Assert.Equal("0%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.Equal(Focus, row1.color);
        Assert.Equal(Inactive, s.Row(2).GetComponent<Image>().color);

        s.Row(1).onClick.Invoke();

        Assert.False(s.MissionWindow.activeSelf);
        Assert.True(MissionScene.Get<GameObject>(s.Flow, "onboardingUitleg_Missie1").activeSelf && MissionScene.Get<GameObject>(s.Flow, "onboardingUitleg_bg").activeSelf);
        Assert.StartsWith("Missie 1: Bouw minimaal 200 woningen", s.Text(s.Flow, "missionLabel"));
        Assert.Equal("Woningen gebouwd: <b><size=21>0</size></b>\nDoel: <b><size=21>200</size></b>", s.Text(s.Flow, "progressLabel"));

        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 1, 0 };   // later, six of seven done: the missions button
        s.Flow.ShowMissionWindow();

        Assert.Equal("86%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.All(Enumerable.Range(1, 6), i => Assert.Equal(Done, s.Row(i).GetComponent<Image>().color));
        Assert.Equal(Focus, s.Row(7).GetComponent<Image>().color);
        Assert.StartsWith("Het centrale wordt aangevallen", Rows(s)[12]);
        Assert.Equal(0, s.Row(1).onClick.ListenerCount);
        Assert.Equal(1, s.Row(7).onClick.ListenerCount);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Meeting_mission_1_shows_the_pulsing_completed_button_with_a_sound_and_losing_it_hides_the_button()
    {
        var s = Started();
        s.Row(1).onClick.Invoke();

        ObjectStats flats = BuildMission1(s);

        Assert.Equal((200, 120, 80), (s.Flow.housesBuiltCount, s.Flow.rijtjesWoningenCount, s.Flow.appartementCount));
        Assert.True(s.OutsideButton.activeSelf);
        Assert.Equal("Missie 1 voltooid!", s.OutsideButton.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Assert.True(MissionScene.Get<bool>(s.OutsideButton.GetComponent<PulseRingEffect>(), "_isPersistentRunning"));
        Assert.True(s.MissionSound.isPlaying);
        Assert.StartsWith("Woningen gebouwd: <b><size=21>200<", s.Text(s.Flow, "progressLabel"));

        s.City.Click(flats);
        s.City.RemoveButton.onClick.Invoke();
        Host.Run(0.3f);

        Assert.False(s.OutsideButton.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void From_the_welcome_button_to_mission_1_completed_earns_points_unlocks_solar_roofs_and_the_mayor_speaks_again()
    {
        var s = Started();
        s.Row(1).onClick.Invoke();
        BuildMission1(s);

        s.OutsideButton.GetComponent<Button>().onClick.Invoke();

        Assert.False(s.OutsideButton.activeSelf);
        Assert.True(s.CompletedWindow.activeSelf);
        Assert.Equal("Missie 1 afgerond!", s.CompletedWindow.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        Assert.StartsWith("Goed gedaan. De eerste gebouwen staan.", s.Text(s.Flow, "missionCompletedToelichting_text"));
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0 }, s.Flow.missionsCompleted);
        Assert.Equal("7", s.Text(s.City.Dashboard, "gamePunten"));
        Assert.True(s.Flow.IsUnlocked("zonOpDak"));

        s.CompletedWindow.GetComponentsInChildren<Button>()[1].onClick.Invoke();

        Assert.False(s.CompletedWindow.activeSelf);
        MissionScene.ClickScreen();
        Assert.StartsWith("OK, je hebt in ieder geval", s.Advisor.dialogueText.text);
        s.ClickThroughDialogue();
        Assert.True(s.MissionWindow.activeSelf);
        Assert.Equal("14%", s.Text(s.Flow, "missionProgressUILabel"));
        Assert.Equal(Focus, s.Row(2).GetComponent<Image>().color);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void Each_grid_offers_just_the_unlocked_buildables_and_a_placed_energiehuis_leaves_the_list_until_removed()
    {
        var s = new MissionScene();
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 0, 0 };

        s.Flow.UpdateUnlockables();
        Assert.Equal(CityScene.TypeNames, Buildable(s.City));
        ObjectStats energiehuis = s.City.Place("Energiehuis", 0, 0);
        Assert.DoesNotContain("Energiehuis", Buildable(s.City));
        s.City.Click(energiehuis);
        s.City.RemoveButton.onClick.Invoke();
        Assert.Contains("Energiehuis", Buildable(s.City));

        // the unlock script (no caller in src) rebuilds every grid's list, a second grid's too
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 0, 0, 0, 0 };
        s.Flow.UpdateUnlockablesOnStart();
        s.Flow.UpdateUnlockables();
        var second = new GameObject("Grid2").AddComponent<SoulGames.EasyGridBuilderPro.EasyGridBuilderPro>();
        second.buildableGridObjectTypeSOList.AddRange(s.City.Types.Values);
        var unlocks = new GameObject("Unlocks").AddComponent<SimpleBuildableUnlocks>();
        unlocks.gameFlow = s.Flow;
        unlocks.entries = MissionScene.Get<System.Collections.Generic.List<GameFlowManager.BuildableMapEntry>>(s.Flow, "buildableMap")
            .Select(e => new SimpleBuildableUnlocks.Entry { so = e.so, key = e.key }).ToList();
        s.City.Grid.buildableGridObjectTypeSOList.Clear();

        unlocks.ApplyEverywhere();

        string[] expected = { "Tussenwoning", "TweeOnderEenKap", "Vrijstaand", "AppartementenComplex", "Buurtbatterij" };
        Assert.Equal(expected, Buildable(s.City));
        Assert.Equal(expected, second.buildableGridObjectTypeSOList.Select(t => t.name));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_quiz_counts_down_blinks_at_five_seconds_and_a_right_answer_adds_ten_points_then_continue_leads_on()
    {
        var s = new MissionScene();
        QuizManager q = s.Quiz;

        s.Flow.TriggerQuiz(1);

        Assert.True(q.panelRoot.activeSelf && q.questionsRoot.activeSelf);
        Assert.StartsWith("Welk probleem zie je", q.questionTMP.text);
        Assert.Equal("C  Het net kan er door overbelast raken (netcongestie)", q.answerTMPs[2].text);
        Assert.Equal("60", q.countdownTMP.text);
        Host.Run(54.5f, 0.25f);
        Assert.Equal("6", q.countdownTMP.text);
        Assert.Equal(q.normalBGColor, q.backgroundImage.color);
        Host.Run(0.5f, 0.25f);
        Assert.Equal("5", q.countdownTMP.text);
        var seen = Enumerable.Range(0, 12).Select(_ => { Host.Step(0.05f); return q.backgroundImage.color; }).Distinct().ToList();
        Assert.Equal(new[] { q.normalBGColor, q.blinkColor }.OrderBy(c => c.r), seen.OrderBy(c => c.r));

        q.answerButtons[2].onClick.Invoke();

        Assert.All(q.answerButtons, b => Assert.False(b.interactable));
        Assert.True(q.goodAnswerObject.activeSelf && !q.badAnswerObject.activeSelf && !q.questionsRoot.activeSelf);
        Assert.StartsWith("Het juiste antwoord is C", q.goodExplanationTMP.text);
        Assert.Equal(q.normalBGColor, q.backgroundImage.color);
        Host.Run(1.2f);
        Assert.Equal(0, s.Flow.gamePunten);
        Host.Run(0.1f);
        Assert.Equal("10", s.Text(s.City.Dashboard, "gamePunten"));

        q.goodContinueButton.onClick.Invoke();

        Assert.True(q.panelRoot.activeSelf);   // quiz 1 leads to quiz 2
        Assert.StartsWith("De grilligheid van duurzame energie", q.questionTMP.text);
        Assert.True(q.answerButtons[0].interactable && q.questionsRoot.activeSelf && !q.goodAnswerObject.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void After_mission_6_the_event_window_zeroes_the_budget_and_the_seventh_row_starts_the_countdown_to_game_over()
    {
        PlayerPrefs.SetFloat("energyPriceThreshold2", 2.5f);
        PlayerPrefs.SetInt("aantalSecLaatsteMissie", 30);
        var s = new MissionScene();
        s.Flow.missionsCompleted = new[] { 1, 1, 1, 1, 1, 0, 0 };
        s.Flow.gamePunten = 57;   // 47 from missions 1 to 5, 10 from quizzes
        s.Flow.ShowMissionCompletedWindow(6);

        s.CompletedWindow.GetComponentsInChildren<Button>()[1].onClick.Invoke();

        Host.Run(5.9f);
        Assert.False(s.MessageBox.activeSelf);
        Host.Run(0.2f);
        Assert.True(s.MessageBox.activeSelf && s.MessageBox.GetComponent<AudioSource>().isPlaying);
        Assert.Contains("maximale energieprijs van €2,50 per kWh", s.MessageBox.GetComponentsInChildren<TextMeshProUGUI>()[2].text);
        Assert.Equal((0, 0, 0), (PlayerPrefs.GetInt("bandbreedteAfnameRuntime", -1), PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime", -1), s.Flow.bandbreedteAfname));

        s.EventStart.onClick.Invoke();
        MissionScene.ClickScreen();
        Assert.StartsWith("Ok, met zo'n gekke deur", s.Advisor.dialogueText.text);
        s.ClickThroughDialogue();
        Assert.StartsWith("Het centrale wordt aangevallen", Rows(s)[12]);
        s.Row(7).onClick.Invoke();

        Assert.True(s.Countdown.isRunning);
        Assert.Equal("01:30", s.Countdown.countdownText.text);   // 30 s and 6 s for each of the 10 quiz points
        Host.Run(30f, 0.25f);
        Assert.Equal("01:00", s.Countdown.countdownText.text);
        Host.Run(60f, 0.25f);
        Assert.Equal("00:00", s.Countdown.countdownText.text);
        Assert.True(s.Countdown.closingWindow.activeSelf && !s.Countdown.isRunning);
        Assert.Equal("GAME OVER", s.Countdown.closingWindowTitle.text);
        Assert.Empty(CityScene.Errors());
    }

    static CinematicMarker Marker(string id, float x)
    {
        var m = new GameObject("Marker" + id).AddComponent<CinematicMarker>();
        m.id = id;
        m.transform.position = new Vector3(x, 10, 0);
        return m;
    }

    [Fact]
    public void The_tour_toggle_runs_the_cinematic_camera_along_its_shots_in_a_loop_and_switching_it_off_restores_the_city_view()
    {
        PlayerPrefs.SetString("projectNaam", "Zonnedorp");
        var s = new MissionScene();
        CinematicTourManager t = s.Tour;
        Marker("A", 0); Marker("B", 10); Marker("C", 20);
        t.tour = ScriptableObject.CreateInstance<CinematicTourAsset>();
        t.tour.shots.Add(new CinematicTourAsset.Shot { startMarkerId = "A", endMarkerId = "B", duration = 1f });
        t.tour.shots.Add(new CinematicTourAsset.Shot { startMarkerId = "B", endMarkerId = "C", duration = 1f });

        s.TourToggle.isOn = true;

        Assert.True(t.running && s.CinemaCam.enabled && !s.City.Camera.enabled);
        Assert.False(s.City.BuildButton.gameObject.activeSelf);
        Assert.True(s.CinemaTrack.isPlaying && t.cinematicVolumeGO.activeSelf);
        Assert.Equal("Zonnedorp", t.cityTitle.text);
        Assert.Equal(new Vector3(0, 10, 0), s.CinemaCam.transform.position);
        var xs = Enumerable.Range(0, 150).Select(_ => { Host.Step(); return s.CinemaCam.transform.position.x; }).ToList();
        int atC = xs.IndexOf(20f);
        Assert.True(xs.IndexOf(10f) > 0 && atC > xs.IndexOf(10f) && xs.Skip(atC).Contains(0f));   // A to B, B to C, again from A
        Assert.True(xs.Take(30).Zip(xs.Skip(1)).All(p => p.Second >= p.First));
        Assert.Equal((1f, 0f, 80f, 1f), (t.cityTitleGroup.alpha, t.uiRoot.alpha, t.topBar.sizeDelta.y, t.cinematicVolumeGO.GetComponent<UnityEngine.Rendering.Volume>().weight));
        Assert.True(s.TourToggle.GetComponentsInChildren<Image>()[1].enabled && !s.TourToggle.GetComponentsInChildren<Image>()[0].enabled);

        s.TourToggle.isOn = false;
        Host.Run(1f);

        Assert.False(t.running || s.CinemaCam.enabled || s.CinemaTrack.isPlaying || t.cinematicVolumeGO.activeSelf);
        Assert.True(s.City.Camera.enabled && s.City.BuildButton.gameObject.activeSelf);
        Assert.Equal((0f, 1f, 0f, 0f), (t.cityTitleGroup.alpha, t.uiRoot.alpha, t.topBar.sizeDelta.y, t.bottomBar.sizeDelta.y));

        // the mission-completed window's pause button tours; the outside button stops and reopens the window
        s.Flow.ShowMissionCompletedWindow(1);
        s.CompletedWindow.GetComponentsInChildren<Button>()[0].onClick.Invoke();
        Assert.True(t.running && s.OutsideButton.activeSelf && !s.CompletedWindow.activeSelf);
        s.OutsideButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(!t.running && !s.OutsideButton.activeSelf && s.CompletedWindow.activeSelf);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void From_mission_3_residents_show_bubbles_over_their_homes_that_open_their_story_and_vanish_after_eight_seconds()
    {
        var s = new MissionScene();
        ObjectStats[] homes = { s.City.Place("Tussenwoning", 0, 0), s.City.Place("Vrijstaand", 3, 0), s.City.Place("TweeOnderEenKap", 6, 0) };
        s.Flow.missionsCompleted = new[] { 1, 1, 0, 0, 0, 0, 0 };
        s.Flow.ShowMissionWindow();
        Assert.False(s.Feedback.isActive);

        s.Row(3).onClick.Invoke();
        Random.InitState(SeedAll);

        Assert.True(s.Feedback.isActive);
        Host.Run(4.9f);
        Assert.Empty(Bubbles());
        Host.Run(0.6f);
        GameObject[] bubbles = Bubbles();
        Assert.Equal(homes.Select(h => h.transform.position + new Vector3(3, 9, -10)), bubbles.Select(b => b.transform.position));
        Assert.Equal(new Vector3(0.1f, 0.1f, 0.1f), bubbles[0].transform.localScale);
        Assert.Equal("StarEyes", bubbles[0].transform.Find("Icon").GetComponent<Image>().sprite.texture.name);

        bubbles[1].GetComponent<Button>().onClick.Invoke();

        Assert.True(s.FeedbackWindow.activeSelf);
        Assert.Equal("Nieuw huis", s.FeedbackWindow.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Oh, wat fijn om in ons nieuwe huis te wonen!", s.FeedbackWindow.transform.Find("Description").GetComponent<TextMeshProUGUI>().text);
        Host.Run(8f);
        Assert.Empty(Bubbles());
        Assert.Empty(CityScene.Errors());
    }

    static GameObject[] Bubbles() => Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).Where(g => g.name.StartsWith("ThoughtBubble")).ToArray();

    sealed class Water : MonoBehaviour, IPausable
    {
        public bool paused;
        public void OnPauseChanged(bool paused) => this.paused = paused;
    }

    [Fact]
    public void The_pause_button_freezes_time_sound_effects_and_measure_panels_and_a_second_press_resumes_at_the_earlier_speed()
    {
        var s = new MissionScene();
        s.City.Click(s.City.Place("Tussenwoning", 0, 0));
        var go = new GameObject("PauseManager");
        go.SetActive(false);
        var pm = go.AddComponent<PauseManager>();
        var smoke = Make<ParticleSystem>("Smoke");
        Animator blades = Make<Animator>("Blades"), menu = Make<Animator>("Menu");
        var water = Make<Water>("Water");
        Wire(pm, "worldParticles", new System.Collections.Generic.List<ParticleSystem> { smoke });
        Wire(pm, "worldAnimators", new System.Collections.Generic.List<Animator> { blades });
        Wire(pm, "uiAnimatorsUnscaled", new System.Collections.Generic.List<Animator> { menu });
        Wire(pm, "pauseAwareScripts", new System.Collections.Generic.List<MonoBehaviour> { water });
        go.SetActive(true);
        var pause = Make<Button>("PauseButton");
        pause.onClick.AddListener(pm.TogglePause);
        smoke.Play();
        Time.timeScale = 2f;
        s.Flow.TriggerQuiz(1);
        CanvasGroup measures = MissionScene.Get<GameObject>(s.City.ObjectPanel, "measures").GetComponent<CanvasGroup>();

        pause.onClick.Invoke();
        pm.PauseGame();   // a second pause keeps the earlier speed

        Assert.True(PauseManager.IsPaused && AudioListener.pause && smoke.isPaused && water.paused);
        Assert.Equal((0f, 0f, AnimatorUpdateMode.UnscaledTime), (Time.timeScale, blades.speed, menu.updateMode));
        Assert.False(measures.interactable);
        Host.Run(3f);
        Assert.Equal("60", s.Quiz.countdownTMP.text);
        System.Threading.Thread.Sleep(20);

        pause.onClick.Invoke();

        Assert.False(PauseManager.IsPaused || AudioListener.pause || water.paused);
        Assert.True(smoke.isPlaying && measures.interactable);
        Assert.Equal((2f, 1f), (Time.timeScale, blades.speed));
        Assert.True(MissionScene.Get<System.TimeSpan>(s.City.TimeManagement, "_totalPaused").TotalMilliseconds >= 20);
        Host.Run(0.5f);
        Assert.Equal("59", s.Quiz.countdownTMP.text);
        Assert.Empty(CityScene.Errors());
    }

    const int SeedAll = 62;   // the first three 1-in-5 draws hit
}

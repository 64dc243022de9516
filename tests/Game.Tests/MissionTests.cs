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
}

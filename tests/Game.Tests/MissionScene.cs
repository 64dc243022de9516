using System.Reflection;
using Ricimi;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// The city scene (PlayerPrefs gameModeActive written first, as the start menu does) with the mission parts the game
/// flow drives: welcome start button, the advisor's voice, quiz popup, countdown with event and closing windows,
/// cinematic tour (toggle, camera, bars, title, the shipped tour and its markers) and resident feedback (bubble prefab,
/// window). Popups start closed.
/// </summary>
public sealed class MissionScene
{
    public readonly CityScene City;
    public readonly GameFlowManager Flow;
    public readonly AdvisorSpeaking Advisor;
    public readonly QuizManager Quiz;
    public readonly CountdownTimer Countdown;
    public readonly CinematicTourManager Tour;
    public readonly NeighborhoodFeedback Feedback;
    public readonly GameObject Welcome, MessageBox, FeedbackWindow, OutsideButton, CompletedWindow, MissionWindow, MissionList;
    public readonly Button WelcomeStart, EventStart;
    public readonly Toggle TourToggle;
    public readonly AudioSource MissionSound, CinemaTrack, Voice;
    public readonly Camera CinemaCam;

    public MissionScene(bool missions = true)
    {
        // Written before the city scene is built: 1 selects missions, 0 the sandbox, and the scene
        // reads it while it starts up.
        PlayerPrefs.SetInt("gameModeActive", missions ? 1 : 0);
        City = new CityScene();
        Flow = City.GameFlow;
        Welcome = Get<GameObject>(Flow, "welcomePanel");
        OutsideButton = Get<GameObject>(Flow, "continueButton_outside");
        CompletedWindow = Get<GameObject>(Flow, "missionCompletedWindow");
        MissionWindow = Get<GameObject>(Flow, "missionWindow");
        MissionList = Get<GameObject>(Flow, "missionList");
        Advisor = Get<AdvisorSpeaking>(Flow, "advisorSpeaking");
        var parts = new GameObject("MissionParts");
        parts.SetActive(false);
        parts.transform.SetParent(City.Root.transform, false);

        WelcomeStart = Child<Button>(Welcome, "StartButton");
        // Listener order: the panel hides before the game starts.
        WelcomeStart.onClick.AddListener(() => Welcome.SetActive(false));
        WelcomeStart.onClick.AddListener(City.BaseGame.StartGame);
        // A second source on the advisor, kept as Voice so tests can check which clips it played.
        Advisor.emotionAudioSource = Voice = Advisor.gameObject.AddComponent<AudioSource>();
        Set(Flow, "mayorSprite", Resources.Load<Sprite>("Textures/GUI/StarEyes"));
        Set(City.Audio, "advisor_geirriteerd", new AudioClip { name = "advisor_geirriteerd" });
        Set(City.Audio, "missionAchieved", MissionSound = Child<AudioSource>(City.Audio.gameObject, "MissionAchieved"));
        Set(City.Audio, "vogelvlucht", CinemaTrack = Child<AudioSource>(City.Audio.gameObject, "Vogelvlucht"));
        Child<Button>(Get<GameObject>(Flow, "bewonersWindow"), "CloseButton");

        Quiz = Child<QuizManager>(parts, "QuizManager");
        Quiz.panelRoot = Child<Popup>(Quiz.gameObject, "QuizPopup").gameObject;
        // Four answers, each a button named Answer0 to Answer3 with a Text child; answerTMPs[i] is
        // that child's text.
        for (int i = 0; i < 4; i++)
            Quiz.answerTMPs[i] = Child<TextMeshProUGUI>((Quiz.answerButtons[i] = Child<Button>(Quiz.panelRoot, "Answer" + i)).gameObject, "Text");

        Countdown = Child<CountdownTimer>(parts, "CountdownTimer");
        Countdown.gameObject.AddComponent<AudioSource>();
        MessageBox = Countdown.messageBox = Child<Popup>(parts, "MessageBox").gameObject;   // its third text is the message
        MessageBox.AddComponent<AudioSource>();
        // Three texts in child order; tests read index 2 as the message.
        for (int i = 0; i < 3; i++) Child<TextMeshProUGUI>(MessageBox, "Text" + i);
        Set(Countdown, "gameflow", Flow);
        Countdown.cameraShaker = City.Camera.gameObject.AddComponent<CameraShaker>();

        Tour = Child<CinematicTourManager>(parts, "CinematicTour");
        Tour.mainCam = City.Camera;
        Tour.cinematicCam = CinemaCam = Child<Camera>(parts, "CinematicCamera");
        Tour.uiRoot = Child<CanvasGroup>(parts, "UIRoot");
        Tour.cityTitleGroup = Child<CanvasGroup>(parts, "CityTitle");
        Tour.cityTitle = Child<TextMeshProUGUI>(Tour.cityTitleGroup.gameObject, "Title");
        // The title starts invisible and the bars at zero size; the tour fades and grows them.
        Tour.cityTitleGroup.alpha = 0f;
        Tour.topBar = Child<RectTransform>(parts, "TopBar");
        Tour.bottomBar = Child<RectTransform>(parts, "BottomBar");
        Tour.topBar.sizeDelta = Tour.bottomBar.sizeDelta = Vector2.zero;
        Tour.cinematicVolumeGO = Child<Volume>(parts, "CinematicVolume").gameObject;
        // The volume stays off until a tour turns it on.
        Tour.cinematicVolumeGO.SetActive(false);
        Set(Tour, "buildButton", City.BuildButton.gameObject);
        Set(Tour, "toggle", TourToggle = Child<Toggle>(parts, "TourToggle"));
        Child<Image>(TourToggle.gameObject, "Off");
        // Off shows and On is hidden; a running tour swaps them, and tests read image [0] as Off
        // and [1] as On.
        Child<Image>(TourToggle.gameObject, "On").enabled = false;
        TourToggle.onValueChanged.AddListener(_ => Tour.ToggleStartStopCinematic());
        Tour.tour = Resources.Load<CinematicTourAsset>("Cinematic/StadsTour");
        // Each id with its camera position and field of view; the tour test matches the camera
        // path against exactly these values.
        foreach (var (id, position, fov) in new[] { ("Overzicht", new Vector3(0, 30, -20), 55f), ("Woonwijk", new Vector3(0, 12, -8), 50f), ("Windpark", new Vector3(20, 15, 0), 45f) })
        {
            CinematicMarker marker = Child<CinematicMarker>(parts, "Marker" + id);
            (marker.id, marker.fov, marker.transform.position) = (id, fov, position);
        }

        Feedback = Child<NeighborhoodFeedback>(parts, "NeighborhoodFeedback");
        Feedback.thoughtBubblePrefab = Resources.Load<GameObject>("Prefabs/ThoughtBubble");
        FeedbackWindow = Feedback.feedbackWindow = Child<Popup>(parts, "FeedbackWindow").gameObject;
        Child<TextMeshProUGUI>(FeedbackWindow, "Title");
        Child<TextMeshProUGUI>(FeedbackWindow, "Description");
        Child<Button>(FeedbackWindow, "CloseButton");
        foreach (var (field, value) in new (string, object)[] { ("cineManager", Tour), ("activeInventory", City.ActiveInventory), ("dataManager", City.DataManager), ("gameFlowManager", Flow) })
            Set(Feedback, field, value);

        // Runs CityScene's FillLeaves on each manager before startButton and closingWindow are
        // read below.
        foreach (Component c in new Component[] { Quiz, Countdown, Tour }) Leaves.Invoke(null, new object[] { c });
        EventStart = Get<Button>(Countdown, "startButton");
        foreach (var (field, value) in new (string, object)[] { ("quizManager", Quiz), ("countdownTimer", Countdown), ("cinematicTourManager", Tour), ("neighborhoodFeedback", Feedback) })
            Set(Flow, field, value);
        foreach (GameObject closed in new[] { MissionWindow, CompletedWindow, OutsideButton, FeedbackWindow, Countdown.closingWindow })
            closed.SetActive(false);
        // Every non-public GameFlowManager field whose name starts with onboardingUitleg must hold
        // a GameObject; the cast and SetActive assume it.
        foreach (FieldInfo f in typeof(GameFlowManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            if (f.Name.StartsWith("onboardingUitleg")) ((GameObject)f.GetValue(Flow)).SetActive(false);
        parts.SetActive(true);
        // One frame with the parts active runs their start-up code.
        Host.Step();
        MessageBox.SetActive(false);   // closed once the countdown's Start read its text
    }

    /// <summary>A left click somewhere on the screen (the advisor reads the mouse button), then a frame.</summary>
    public static void ClickScreen()
    {
        // The advisor reads only the button, so the position is arbitrary.
        Input.mousePosition = new Vector3(-5000, -5000, 0);
        // Press and release each get their own frame, so both changes are seen.
        Input.Press(KeyCode.Mouse0);
        Host.Step();
        Input.Release(KeyCode.Mouse0);
        Host.Step();
    }

    /// <summary>Clicks until the advisor's dialogue box closes (a click completes a line, the next advances).</summary>
    public void ClickThroughDialogue()
    {
        // At most 40 clicks, so a box that never closes ends the loop and the caller's assertion
        // fails instead of the test hanging.
        for (int i = 0; i < 40 && Advisor.dialogueBox.activeSelf; i++) ClickScreen();
    }

    /// <summary>
    /// Missions count from 1; mission n is the list's child n - 1.
    /// </summary>
    public Button Row(int mission) => MissionList.transform.GetChild(mission - 1).GetComponent<Button>();
    public string Text(Component owner, string field) => Get<TMP_Text>(owner, field).text;

    static readonly MethodInfo Leaves = typeof(CityScene).GetMethod("FillLeaves", BindingFlags.Static | BindingFlags.NonPublic);
    static FieldInfo Field(object target, string name)
    {
        // Walks up the base types because GetField with DeclaredOnly does not return a base
        // class's private fields.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
        // Fails by naming the type and field, so a renamed field shows up at once.
        throw new System.MissingFieldException(target.GetType().Name, name);
    }
    static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);
    static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // false keeps the child's local transform as created.
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}

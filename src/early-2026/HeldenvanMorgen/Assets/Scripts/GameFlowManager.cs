/*
 * Runs a seven-mission city-building session and its free-build alternative. Other components
 * write tracked counts and energy figures into the properties below. Each setter checks its
 * mission's thresholds and shows or withdraws a pulsing "mission completed" button through
 * pendingMissionId, the state shared between setters and button. Clicking that button opens the
 * completion window, which marks the mission in missionsCompleted, awards points, unlocks
 * buildables and chains quizzes, advisor dialogue and panel changes. The sum of missionsCompleted
 * acts as the current mission index, and Awake must run before everything else because it loads
 * thresholds and resolves buttons by child position.
 */
using System;
using System.Collections;
using System.Collections.Generic;                          
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Ookii.Dialogs;                                       
using Ricimi;
using SoulGames.EasyGridBuilderPro;      
using System.Linq;  // for Sum and Extensions             

public class GameFlowManager : MonoBehaviour
{ // start class

    /// <summary>
    /// 1 selects the mission game and every mission check in the setters requires it; any other
    /// value takes the free-build branch in Start and UpdateUnlockablesOnStart. Awake loads it from
    /// PlayerPrefs and forces it to 1 in a player session.
    /// </summary>
    public int gameModeActive;
    /// <summary>
    /// Fetched in Start from the same GameObject, so it is unset during Awake; used to force select
    /// mode when a completion window or pause cinematic opens.
    /// </summary>
    private BaseGameManager baseGame;

    // NL number formatting
    CultureInfo culture = CultureInfo.GetCultureInfo("nl-NL");

    [SerializeField] private GraphSwitcher graphSwitcher;
    [SerializeField] private NeighborhoodFeedback neighborhoodFeedback;
    [SerializeField] private CinematicTourManager cinematicTourManager;
    [SerializeField] private DayNightVolumeSwitcher dayNightVolumeSwitcher;
    [SerializeField] private QuizManager quizManager;
    [SerializeField] private AdvisorSpeaking advisorSpeaking;
    [SerializeField] private UI_UpdateDashboard ui_UpdateDashboard;
    [SerializeField] private UI_ShowHolonInfo ui_ShowHolonInfo;
    [SerializeField] private DataManager dataManager;
    [SerializeField] private HolonManager holonManager;
    [SerializeField] private UI_ShowObjectInfo ui_ObjectPanel;
    [SerializeField] private UI_UitklappenKPIPanel ui_UitklappenKPIPanel;
    [SerializeField] private UI_UitklappenPIPanel ui_UitklappenPIPanel;
    [SerializeField] private UI_BuurtbatterijSlider ui_BuurtbatterijSlider;

    /// <summary>
    /// One slot per mission, index i meaning mission i+1, holding 0 or 1; the code reads the sum as
    /// both the completed count and the index of the mission now being played.
    /// </summary>
    [Header("Mission progress")]
    public int[] missionsCompleted = new int[7];
    /// <summary>
    /// Filled by SetMissionDescriptions in mission mode only; its length of 7 bounds the label
    /// logic in UpdateMissionProgressLabel.
    /// </summary>
    private string[] missionDescriptions = new string[7];
    /// <summary>
    /// Points per mission, summing to 92; the final entry of 40 belongs to mission 7, which the
    /// countdown formula in OnNextMissionClick subtracts back out.
    /// </summary>
    private int[] gamePointsPerRound = new int[] {7,10,10,5,15,5,40};
    /// <summary>
    /// Number of the mission whose completion button is showing, or 0 for none; setters only clear
    /// it when it still names their own mission, so one setter cannot cancel another's pending
    /// mission.
    /// </summary>
    private int pendingMissionId;

    private int gamePoints = 0;
    public int gamePunten
    {
        get { return gamePoints; }
        set 
        { 
            // Every assignment, including the += in quiz and mission handlers, refreshes the
            // dashboard and in a player session reports the new total over the websocket.
            gamePoints = value;
            ui_UpdateDashboard.UpdateGamePunten(gamePoints);
            if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentMode == GameMode.PlayerSession)
                SessionWebSocket.Instance.SendScore(PlayerJoinManager.Instance.PlayerToken, gamePoints);
        }
    }    

    // Colors
    Color missionFocusColor = new Color(0.9411f, 0.733f, 0.47f, 1f);
    /// <summary>
    /// Row tints used by ShowMissionWindow: completed rows get this green, the current mission row
    /// the focus colour, all others grey.
    /// </summary>
    Color missionCompletedColor = new Color(0.643f, 0.7058f, 0.396f, 1f);
    Color missionInactive = new Color(0.34f, 0.34f, 0.34f, 1f);
    
    [SerializeField] private GameObject vogelvluchtButton;
    [SerializeField] private GameObject onboardingUitleg_bg;
    [SerializeField] private GameObject onboardingUitleg_Missie1;
    [SerializeField] private GameObject onboardingUitleg_Missie2;
    [SerializeField] private GameObject onboardingUitleg_Missie3;
    [SerializeField] private GameObject onboardingUitleg_Missie4;
    [SerializeField] private GameObject onboardingUitleg_Missie5;
    [SerializeField] private GameObject onboardingUitleg_Missie6;
    [SerializeField] private BandwidthGauge bandwidthGaugeKPI2;
    [SerializeField] private BandwidthGauge bandwidthGaugeKPI3;    
    [SerializeField] private CountdownTimer countdownTimer;
    [SerializeField] private ScrollRect scrollRect;

    private AudioManager audioManager;

    [SerializeField] private GameObject welcomePanel;
    [SerializeField] private Sprite mayorSprite;
    [SerializeField] private GameObject gridObject;

    [SerializeField] private GameObject bewonersWindow;
    [SerializeField] private GameObject missionWindow;
    [SerializeField] private GameObject missionWindowCloseButton;
    [SerializeField] private GameObject missionsButton;
    [SerializeField] private TextMeshProUGUI missionProgressUILabel;
    [SerializeField] private GameObject missionList;

    [SerializeField] private GameObject missionCompletedWindow;
    [SerializeField] private TextMeshProUGUI missionLabel;
    [SerializeField] private TextMeshProUGUI progressLabel;
    [SerializeField] private GameObject continueButton_outside;
    [SerializeField] private TextMeshProUGUI continueButton_outside_missionText;
    /// <summary>
    /// Resolved in Awake as the second Button under the completion window, with pauseButton the
    /// first, so the child order of that window must stay fixed.
    /// </summary>
    private Button continueButton_inside;
    private Button pauseButton;
    [SerializeField] private TextMeshProUGUI missionCompletedToelichting_text;

    private string projectNaam;

    // Settings from SessionSettings or PlayerPrefs
    public int bandbreedteAfname;
    /// <summary>
    /// Stored as the negative of the configured value, so a setting of 20 becomes -20 and return
    /// flow is compared as a negative number.
    /// </summary>
    private int bandbreedteTeruglevering; // Bandbreedte voor teruglevering
    /// <summary>
    /// Base seconds for the mission 7 countdown, extended by points in OnNextMissionClick.
    /// </summary>
    private int defaultCountdownSeconds;
    /// <summary>
    /// Set by AdvisorDialogue for rounds that lead into a new mission and cleared when the mission
    /// window opens.
    /// </summary>
    public bool showMission;
    /// <summary>
    /// Set only when the player continues past the mission 7 completion window.
    /// </summary>
    public bool endGameReached;

    // --------------------- EGBP hookup ---------------------
    [Header("EGBP hookup")]
    [SerializeField] private EasyGridBuilderPro grid;

    /// <summary>
    /// Links a buildable asset to the unlockables key that gates it; ApplyBuildablesToGrid walks
    /// these in list order.
    /// </summary>
    [Serializable]
    public class BuildableMapEntry
    {
        /// <summary>
        /// Entries without an asset are skipped when the grid list is rebuilt.
        /// </summary>
        public BuildableGridObjectTypeSO so;     // e.g. Buildables/New Building
        /// <summary>
        /// Must match an unlockables key exactly, since lookups use the dictionary's default
        /// comparer; an unknown key leaves the buildable off the grid.
        /// </summary>
        public string key;                       // "woning", "thuisbatterij", ... (leave empty to use so.name)
    }

    /// <summary>
    /// Inspector-filled map from assets to keys; the unlockables dictionary below holds 1 for
    /// unlocked and 0 for locked per key.
    /// </summary>
    [SerializeField] private List<BuildableMapEntry> buildableMap = new();

    // keys → unlocked flags
    [Header("Unlockables state")]
    private Dictionary<string, int> unlockables = new Dictionary<string, int>();


    // --------------------- Other variables ---------------------

    private double energyPriceThreshold1 = 3.0;
    /// <summary>
    /// Both price thresholds are overwritten and rounded to cents in Awake; mission 5 and 6 compare
    /// energyPrice against the first, mission 7 against the second.
    /// </summary>
    private double energyPriceThreshold2 = 4.0;

    /// <summary>
    /// Shown as the goal count in the mission 2 and 3 progress labels.
    /// </summary>
    public int aantalWoonObjecten;

    /// <summary>
    /// Backing fields for the mission properties; the public counters beside them are read by the
    /// checks and labels but do not trigger checks themselves.
    /// </summary>
    private int _housesBuiltCount;
    public int rijtjesWoningenCount;
    public int appartementCount;
    public int ratioProdConsPositiveCount;
    private int _ratioProdCons;
    public int netPositiveAprSepCount;
    private int _netPositiveAprSep;

    /// <summary>
    /// Sets the current thread's culture to Dutch so default number formatting uses a comma as
    /// decimal separator, matching the explicit culture passed to ToString elsewhere.
    /// </summary>
    public GameFlowManager()
    {
        CultureInfo.CurrentCulture = culture;
    }

    public int housesBuiltCount
    {
        get { return _housesBuiltCount; }
        set
        {
            // Mission 1 is rechecked only when this count is assigned, so a change in the
            // terraced-house or apartment counts alone does not show the button until this
            // property is set again.
            _housesBuiltCount = value;
           // Requires no mission completed yet, in addition to mission 1 itself, plus 200 houses,
           // 120 terraced houses and at least one apartment block.
           if (this.gameModeActive == 1  
            && this.missionsCompleted[0] == 0 
            && housesBuiltCount >= 200 
            && rijtjesWoningenCount >= 120 
            && appartementCount >= 1
            && missionsCompleted.Sum() == 0) 
                {
                    this.pendingMissionId = 1;
                    ActivateMissionCompletedButton();
                }
            else
                {
                    // Withdraws the button only if it is currently for mission 1, leaving another
                    // mission's pending button in place.
                    if(pendingMissionId == 1)
                    {
                        pendingMissionId = 0;
                        DeactivateMissionCompletedButton();
                    }
                }           
        }
    }

    // ################# MISSION 2 #################
    public int ratioProdCons
    {
        get { return this._ratioProdCons; }
        set
        {
            // Acts as a flag: only the value 1 counts as met. Unlike mission 4 onward, this check
            // does not require the previous mission done; ShowMissionCompletedWindow enforces that
            // order instead.
            this._ratioProdCons = value;
            if (gameModeActive == 1                     // actief
            && this.missionsCompleted[1] == 0           // mission 2 is nog niet voltooid
            && housesBuiltCount >= 200 
            && rijtjesWoningenCount >= 120 
            && appartementCount >= 1
            && this.ratioProdCons == 1)
                {
                    // The same housing minimums are rechecked here, so demolishing below 200
                    // houses withdraws a pending mission 2.
                    this.pendingMissionId = 2;
                    ActivateMissionCompletedButton();
                }
            else
                {
                    if(pendingMissionId == 2)
                    {
                        pendingMissionId = 0;
                        DeactivateMissionCompletedButton();
                    }
                }           
        }
    }

    // ################# MISSION 3 #################
    public int netPositiveAprSep
    {
        get { return this._netPositiveAprSep; }
        set
        {
            this._netPositiveAprSep = value;
            // Mission 3 follows the mission 2 pattern, gated on its own flag being exactly 1.
            if (gameModeActive == 1                     // actief
            && this.missionsCompleted[2] == 0           // mission 3 is nog niet voltooid
            && housesBuiltCount >= 200 
            && rijtjesWoningenCount >= 120 
            && appartementCount >= 1
            && this.netPositiveAprSep == 1)
                {
                    this.pendingMissionId = 3;
                    ActivateMissionCompletedButton();
                }
            else
                {
                    if(pendingMissionId == 3)
                    {
                        pendingMissionId = 0;
                        DeactivateMissionCompletedButton();
                    }
                }           
        }
    }

    // ################# MISSION 4 #################
    private double _bbAfn;
    public double bbAfn
    {
        get { return _bbAfn; }
        set
        {
            // Assigning the peak demand triggers only the mission 4 check; missions 5 to 7 also
            // read bbAfn but are evaluated only when bbTerug is assigned.
            _bbAfn = value;
            // Needs mission 3 done and no peak draw at all, i.e. bbAfn at or below zero.
            if (gameModeActive == 1                     // actief
                && this.missionsCompleted[2] == 1           // mission 3 is wel voltooid
                && this.missionsCompleted[3] == 0           // mission 4 is nog niet voltooid
                && housesBuiltCount >= 200 
                && rijtjesWoningenCount >= 120
                && appartementCount >= 1
                && bbAfn <= 0.0)
            {
                pendingMissionId = 4;
                ActivateMissionCompletedButton();
            }
            else if (pendingMissionId == 4)
            {
                pendingMissionId = 0;
                DeactivateMissionCompletedButton();
            }
        }
    }

    // ################# MISSION 5, 6 AND 7 #################
    private double _bbTerug;
    public double bbTerug
    {
        get { return _bbTerug; }
        set
        {
            // Missions 5, 6 and 7 are all evaluated here, so bbTerug must be assigned after bbAfn
            // and energyPrice are current for the checks to use fresh values.
            _bbTerug = value;
            // ---------------- MISSION 6 ----------------
            if (
                this.gameModeActive == 1 &&
                this.missionsCompleted[4] == 1 &&                               // mission 5 voltooid
                this.missionsCompleted[5] == 0 &&                               // mission 6 nog niet voltooid
                housesBuiltCount >= 200 &&                                      // eis aantal woningen
                rijtjesWoningenCount >= 120 &&
                appartementCount >= 1 && 
                bbAfn <= this.bandbreedteAfname + 0.01 &&                       // tekort opgelost
                bbTerug >= this.bandbreedteTeruglevering - 0.01 &&              // overschot opgelost
                this.energyPrice <= this.energyPriceThreshold1                  // energieprijseis prijsraadsel 1 uitgevoerd
            )
            {
                pendingMissionId = 6;
                ActivateMissionCompletedButton();
            }
            else if (pendingMissionId == 6)
            {
                pendingMissionId = 0;
                DeactivateMissionCompletedButton();
            }

            // ---------------- MISSION 5 ----------------
            if (
                this.gameModeActive == 1 &&
                this.missionsCompleted[3] == 1 &&                               // mission 4 voltooid
                this.missionsCompleted[4] == 0 &&                               // mission 5 nog niet voltooid
                housesBuiltCount >= 200 &&                                      // eis aantal woningen
                rijtjesWoningenCount >= 120 &&
                appartementCount >= 1 &&
                bbAfn <= this.bandbreedteAfname + 0.01 &&                       // tekort opgelost
                this.energyPrice <= this.energyPriceThreshold1                  // energieprijseis prijsraadsel 1 uitgevoerd
            )
            {
                pendingMissionId = 5;
                ActivateMissionCompletedButton();
            }
            else if (pendingMissionId == 5)
            {
                pendingMissionId = 0;
                DeactivateMissionCompletedButton();
            }
            // ---------------- MISSION 7 ----------------
            if (gameModeActive == 1 
                && countdownTimer.isRunning 
                && this.missionsCompleted[5] == 1           // mission 6 is wel voltooid
                && this.missionsCompleted[6] == 0           // mission 7 is nog niet voltooid
                && housesBuiltCount >= 200 
                && rijtjesWoningenCount >= 120 
                && appartementCount >= 1
                && bbAfn <= 0.0
                && bbTerug >= this.bandbreedteTeruglevering - 0.01 // overschot opgelost
                && this.energyPrice <= this.energyPriceThreshold2 // energieprijs onder prijsraadsel 2
                )
            {
                pendingMissionId = 7;
                ActivateMissionCompletedButton();
            }        
            else if (pendingMissionId == 7)
            {
                pendingMissionId = 0;
                DeactivateMissionCompletedButton();
                // Sets the timer's running flag back on when a pending mission 7 is withdrawn; the
                // click handler in ActivateMissionCompletedButton stops the countdown when it is
                // claimed.
                countdownTimer.isRunning = true;      // restart countdown
            }
        }
    }

    // ################# ENERGY PRICE #################
    private double _energyPrice;
    public double energyPrice
    {
        get { return _energyPrice; }
        // Rounds to cents with midpoints away from zero, so 2.125 becomes 2.13 rather than the
        // banker's 2.12, matching how the thresholds are rounded in Awake.
        set { _energyPrice = Math.Round(value, 2, MidpointRounding.AwayFromZero); }
    }

    // --------------------- Lifecycle ---------------------

    void Awake()
    {
        // The advisor dialogue and completion sounds dereference audioManager without a null
        // check, so only a log message marks its absence.
        audioManager = UnityEngine.Object.FindObjectOfType<AudioManager>();
            if (audioManager == null)
            {
                Debug.LogError("[BaseGameManager] AudioManager not found in scene!");
            }
        
        // Session settings take priority over PlayerPrefs. Their defaults differ: 0 for both
        // budgets here versus 20 from PlayerPrefs.
        if (SessionSettings.Instance != null)
        {
            bandbreedteAfname = SessionSettings.Instance.GetInt("bandbreedteAfname", 0);
            // Negated on load, so a configured return budget of 20 is kept as -20.
            bandbreedteTeruglevering = SessionSettings.Instance.GetInt("bandbreedteTeruglevering", 0) * -1;
            energyPriceThreshold1 = SessionSettings.Instance.GetFloat("energyPriceThreshold1", 0f);
            energyPriceThreshold2 = SessionSettings.Instance.GetFloat("energyPriceThreshold2", 0f);
            projectNaam = SessionSettings.Instance.GetString("projectNaam", "");
            defaultCountdownSeconds = SessionSettings.Instance.GetInt("aantalSecLaatsteMissie", 300);
        }
        else
        {
            // The PlayerPrefs path gives both budgets a default of 20, and the thresholds a
            // default of 0 when no key exists.
            bandbreedteAfname = PlayerPrefs.GetInt("bandbreedteAfname", 20);
            bandbreedteTeruglevering = PlayerPrefs.GetInt("bandbreedteTeruglevering", 20) * -1;
            energyPriceThreshold1 = PlayerPrefs.GetFloat("energyPriceThreshold1");
            energyPriceThreshold2 = PlayerPrefs.GetFloat("energyPriceThreshold2");
            projectNaam = PlayerPrefs.GetString("projectNaam");
            defaultCountdownSeconds = PlayerPrefs.GetInt("aantalSecLaatsteMissie", 300);
        }

        // Rounding the thresholds the same way as energyPrice keeps the <= comparisons on equal
        // two-decimal values.
        energyPriceThreshold1 = Math.Round(energyPriceThreshold1, 2, MidpointRounding.AwayFromZero);
        energyPriceThreshold2 = Math.Round(energyPriceThreshold2, 2, MidpointRounding.AwayFromZero);

        // Publishes the loaded budgets for other readers under runtime keys; the return budget is
        // negated back to a positive number. SetNetbudgetToZero overwrites these keys later.
        PlayerPrefs.SetInt("bandbreedteAfnameRuntime", bandbreedteAfname);
        PlayerPrefs.SetInt("bandbreedteTerugleveringRuntime", bandbreedteTeruglevering * -1);
        // Buttons and texts are picked by their position in GetComponentsInChildren, so reordering
        // children in these objects changes which control is used.
        continueButton_inside = missionCompletedWindow.GetComponentsInChildren<Button>()[1];
        continueButton_outside_missionText = continueButton_outside.GetComponentsInChildren<TextMeshProUGUI>()[1];
        pauseButton = missionCompletedWindow.GetComponentsInChildren<Button>()[0];

        // Player sessions always run in mission mode, whatever the stored preference says.
        this.gameModeActive = PlayerPrefs.GetInt("gameModeActive", 0);

        // Respect GameModeManager if we're in a Player Session
        if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentMode == GameMode.PlayerSession)
        {
            this.gameModeActive = 1;
        }
    }

    void Start()
    {
        // The welcome panel starts hidden and is reopened only in mission mode.
        welcomePanel.SetActive(false);
        baseGame = GetComponent<BaseGameManager>();

        // Mission mode starts with most buildables locked and the mission texts filled in; the
        // other branch hides the advisor and missions button, opens the panels and unlocks
        // everything.
        if (this.gameModeActive == 1)
        {
            OpenWelcomePanel();
            UpdateUnlockablesOnStart();
            SetMissionDescriptions();
        }
        else
        {
            advisorSpeaking.gameObject.SetActive(false);
            missionsButton.SetActive(false);
            ui_UitklappenPIPanel.ActivatePanel();
            ui_UitklappenKPIPanel.OpenClosePanelSpeeltuin();
            graphSwitcher.ShowYear();
            graphSwitcher.ShowButton();
            UpdateUnlockablesOnStart();
            // Hides the object holding the bottom-left mission label, since no missions run in
            // this mode.
            missionLabel.transform.parent.gameObject.SetActive(false);
        }

        // The pause button inside the completion window starts the pause cinematic.
        pauseButton.onClick.AddListener(() => StartPauseCinema());
    }

    public void StartPauseCinema()
    {
        // Replaces whatever the outside button did, including a pending mission claim, with ending
        // the cinematic and returning to the completion window.
        continueButton_outside.GetComponent<Button>().onClick.RemoveAllListeners();
        continueButton_outside.GetComponent<Button>().onClick.AddListener(() => StopPauseCinema());

        baseGame.ForceSelectMode_Delayed();
        cinematicTourManager.StartCinematic();
        continueButton_outside.SetActive(true);
        continueButton_outside_missionText.text = "";

        //optional: add some effect to the continue button outside the mission completed window
        continueButton_outside.GetComponent<PulseRingEffect>().TriggerBurst(1);

        missionCompletedWindow.SetActive(false);
    }

    /// <summary>
    /// Like StartPauseCinema but without the completion window behind it; the outside button ends
    /// the cinematic and hides itself unless a mission is pending.
    /// </summary>
    public void StartPauseCinemaNoMission()
    {
        continueButton_outside.GetComponent<Button>().onClick.RemoveAllListeners();
        continueButton_outside.GetComponent<Button>().onClick.AddListener(() => StopPauseCinemaNoMission());
        continueButton_outside.GetComponent<Button>().onClick.AddListener(() => 
        { 
            // If a mission became pending meanwhile, the button stays visible.
            if (pendingMissionId == 0)
            {                
                continueButton_outside.SetActive(false);
            }
            print("no pending mission, hiding continue button");
        });

        cinematicTourManager.StartCinematic();
        continueButton_outside.SetActive(true);
        continueButton_outside_missionText.text = "";
    
        missionCompletedWindow.SetActive(false);
    }

    /// <summary>
    /// Hides the outside button and reopens the completion window.
    /// </summary>
    private void StopPauseCinema()
    {
        cinematicTourManager.StopCinematic();
        continueButton_outside.SetActive(false);
        missionCompletedWindow.SetActive(true);
    }

    /// <summary>
    /// Leaves the outside button as its other click listener decides.
    /// </summary>
    private void StopPauseCinemaNoMission()
    {
        cinematicTourManager.StopCinematic();
    }

    /// <summary>
    /// Let AdvisorSpeaking give a message to the player based on the current round
    /// </summary>
    public void AdvisorDialogue(int round)
    {
        // An unknown round leaves this empty list, which is still passed to StartDialogue.
        var dialogue = new List<DialogueLine>();

        // Callers pass the number of the mission about to start, usually completed count plus one,
        // so round 2 follows mission 1; rounds 8 and 9 come from the countdown flow and the final
        // completion.
        switch (round)
        {
            case 1:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Oh oh oh, wat een <b>drama</b>! Nieuwe Local Heroes! Denken jullie echt dat je van dit gat genaamd " + projectNaam + " een gebalanceerde plek kunnen maken?", mayorSprite, audioManager.advisor_geirriteerd),
                    new DialogueLine("Burgemeester van de buurgemeente", "En dat allemaal in een korte tijd? Wat mij gelukt is zal jullie vast niet lukken.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "En denk maar niet dat ik ga helpen. Ga eerst maar eens wat <color=red>huizen bouwen</color>!", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Ik ga weer naar de mooiste plek op aarde... naar mijn eigen bescheiden creatie. Succes, je zal het nodig hebben!", mayorSprite)
                };
                // Rounds leading into a new mission set showMission; rounds 7 and 9 clear it.
                showMission = true;
                break;
            case 2:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "OK, je hebt in ieder geval naar mij geluisterd. Maar ik zeg niet dat ik onder de indruk ben!", mayorSprite, audioManager.advisor_verrast),
                    new DialogueLine("Burgemeester van de buurgemeente", "De woningen met hun warmtepompen hebben nu geen stroomvoorziening. Mensen zullen pas bij je komen wonen als je dat hebt geregeld.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Zorg eerst maar eens dat je inwoners <color=red>op jaarbasis hun eigen zonne-energie opwekken</color>. Net zoals heel Nederland dat onder de salderingsregeling doet!", mayorSprite)
                };
                showMission = true;
                break;
            case 3:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Nu je wijk energie heeft, zullen de eerste inwoners snel volgen. Goed gedaan, zal wel beginnersgeluk zijn geweest.", mayorSprite, audioManager.advisor_schraaptkeel),
                    new DialogueLine("Burgemeester van de buurgemeente", "Als de zon schijnt lever je nu veel energie aan het net, terwijl de warmtepompen op andere momenten juist veel energie van het net vragen. Gefeliciteerd, je nieuwe vriend heet <color=red>netcongestie</color>.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Als je niet zorgt voor opslag, word je nooit zo succesvol als mijn geliefde gemeente.", mayorSprite)
                };
                showMission = true;
                break;
            case 4:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Kijk, in lente en zomer neem je al niets meer af van het net! Helemaal niet slecht.", mayorSprite, audioManager.advisor_lachend),
                    new DialogueLine("Burgemeester van de buurgemeente", "Maar nu de echte uitdaging: kun je er voor zorgen dat er in het gebied het gehele jaar geen afname meer is van het net?", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Als je net zo goed bent als mijn energie-specialisten dan gaat je dat nu zeker lukken.", mayorSprite)
                };
                showMission = true;
                break;
            case 5:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Leuk gedaan, maar door die energieprijzen hoef ik me geen zorgen te maken dat veel van mijn inwoners naar jou verhuizen.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Ik ben benieuwd of je met een betaalbare lokale oplossing komt en net zo succesvol als ik zult worden.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Zie ik trouwens dat je een netbudget hebt vastgelegd bij de netbeheerder? Ow, dat is wel slim.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Misschien dat ik toch wat van je kan leren. Ik ga snel terug naar mijn gemeente en aan de slag!", mayorSprite)
                };
                showMission = true;
                break;
            case 6:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Oh nee, nu zie ik steeds meer van mijn inwoners verhuizen.", mayorSprite, audioManager.advisor_geirriteerd),
                    new DialogueLine("Burgemeester van de buurgemeente", "Maar als je zoveel stroom teruglevert krijg je vanzelf bericht van de netbeheerder en ben je zo je netbudget kwijt.", mayorSprite)
                };
                showMission = true;
                break;
            case 7:
                dialogue = new List<DialogueLine>
                {
                    new DialogueLine("Burgemeester van de buurgemeente", "Oh man, nu loop je je echt uit te sloven he?! Het hele jaar betaalbare lokale energie binnen het netbudget?", mayorSprite, audioManager.advisor_verrast2),
                    new DialogueLine("Burgemeester van de buurgemeente", "Hoe ga ik mijn bewoners nu bij me houden?", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Maar als je zoveel stroom teruglevert krijg je vanzelf bericht van de netbeheerder en ben je zo je netbudget kwijt.", mayorSprite)
                };
                showMission = false;
                break;
            case 8:
                dialogue = new List<DialogueLine>
                { 
                    new DialogueLine("Burgemeester van de buurgemeente", "Ok, met zo'n gekke deur als dictator Moetdit kunnen wij maar beter lokaal gaan samenwerken!", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Om geheel lokaal in je eigen duurzame stroom te voorzien, let je op de volgende dingen:", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Tip 1 - Zorg voor opwek door het hele jaar. En tip 2 - zorg voor de juiste hoeveelheid opslag.", mayorSprite),
                    new DialogueLine("Burgemeester van de buurgemeente", "Succes! We laten Moetdit zien dat wij niet afhankelijk van hem zijn!", mayorSprite)
                };
                // Reveals the seventh mission's description in text slot 12, which
                // SetMissionDescriptions initially fills with "???".
                missionList.GetComponentsInChildren<TextMeshProUGUI>()[12].text = missionDescriptions[6];
                showMission = true;
                break;
            case 9:
                dialogue = new List<DialogueLine>
                {         
                    new DialogueLine("Burgemeester van de buurgemeente", "Hebben jullie nog wel stroom? Goed gedaan! Misschien moet ik hier ook maar naar toe verhuizen. Kan ik een perceel krijgen bij het water?", mayorSprite, audioManager.advisor_lachend)
                };
                showMission = false;
                break;
            default:
                Debug.LogWarning("No dialogue for round: " + round);
                break;
        }
        advisorSpeaking.StartDialogue(dialogue);
    }

    // --------------------- Welcome panel---------------------

    /// <summary>
    /// Opens the welcome panel
    /// </summary>
    public void OpenWelcomePanel() { welcomePanel.SetActive(true); }

    // --------------------- Mission window ---------------------
    
    /// <summary>
    /// Displays the mission window where you can enter your answer
    /// </summary>
    public void ShowMissionWindow()
    {
        // The rest of the method still uses missionWindow even when this check fails.
        if (missionWindow != null)
        {
            missionWindow.SetActive(true);
            missionWindow.GetComponent<Popup>().Open();
            this.showMission = false;

        }
        else
        {
            Debug.LogWarning("Mission window is not assigned in GameFlowManager.");
        }

        // we do not call UpdateMissionProgressLabel(false); here because it's called in OnNextMissionClick 
        // and we don't want to overwrite the currently visible message when the window refreshes

        if (this.missionsCompleted.Sum() < 4)
        {
            StartCoroutine(ScrollToBottomNextFrame());       // delayed scroll to bottom needed for visuals
            missionWindow.GetComponentInChildren<Scrollbar>().value = 1;
        }

        // Percentage of missions done, e.g. 3 of 7 gives 42.857, shown as "43%" with no decimals.
        double missionProgress = ((double)this.missionsCompleted.Sum() / this.missionsCompleted.Length) * 100;
        missionProgressUILabel.text = (missionProgress).ToString("N0", culture) + "%";
                                
        // Resets every row to grey and removes its click handlers so only the current mission's
        // button stays clickable after this refresh.
        foreach (Transform child in missionList.transform)         // Inactive all missions
        {       
            child.GetComponent<Image>().color = missionInactive;
            child.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        for (int i = 0; i < this.missionsCompleted.Length; i++)    // Activate all completed missions
        {   
            if (this.missionsCompleted[i] == 1)
            {
                missionList.transform.GetChild(i).GetComponent<Image>().color = missionCompletedColor;                
                missionList.transform.GetChild(i).GetComponentsInChildren<Image>()[2].gameObject.SetActive(true); // "mission completed" icon at index 2
            }                
        }

        // Once mission 6 is done the seventh description replaces the "???" placeholder.
        if (this.missionsCompleted[5] == 1) 
        {
            missionList.GetComponentsInChildren<TextMeshProUGUI>()[12].text = missionDescriptions[6]; // extra 7e mission extra because previous mission is already completed              
        }

        // The completed count indexes the next mission's row, which is tinted as focus and gets
        // the handler that starts that mission.
        missionList.transform.GetChild(this.missionsCompleted.Sum()).GetComponent<Image>().color = missionFocusColor;
        missionList.transform.GetChild(this.missionsCompleted.Sum()).GetComponentsInChildren<Button>()[0].onClick.AddListener(OnNextMissionClick);
    }

    private void OnNextMissionClick()
    {
        // Reapplies unlocks before the next mission's onboarding so newly unlocked buildables are
        // already on the grid.
        UpdateUnlockables();

        // Each branch is keyed on the completed count, i.e. the mission number being started minus
        // one: 0 shows mission 1 onboarding, 1 mission 2, and so on.
        if (this.missionsCompleted.Sum() == 0) 
        {
            onboardingUitleg_Missie1.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
        }

        if (this.missionsCompleted.Sum() == 1)
        {
            ui_UitklappenPIPanel.ActivatePanel();
            ui_UitklappenPIPanel.OpenPanel();
            ui_ObjectPanel.ShowInfo(1);
            ui_ObjectPanel.OpenPanel();
            onboardingUitleg_Missie2.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
        }
        else if (this.missionsCompleted.Sum() == 2)
        {
            ui_UitklappenPIPanel.OpenPanel();
            onboardingUitleg_Missie3.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
            ui_ObjectPanel.ShowInfo(1);
            ui_ObjectPanel.OpenPanel();
            if (!neighborhoodFeedback.isActive)
            {
                neighborhoodFeedback.isActive = true;
            }
        }
        else if (this.missionsCompleted.Sum() == 3)
        {
            graphSwitcher.ShowWeek();
            ui_ShowHolonInfo.UpdateSeizoen(3);
            ui_UitklappenPIPanel.OpenPanel();
            ui_UitklappenKPIPanel.OpenPanelHalf();
            onboardingUitleg_Missie4.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
        }
        else if (this.missionsCompleted.Sum() == 4)
        {
            graphSwitcher.ShowWeek();
            ui_ShowHolonInfo.UpdateSeizoen(3);
            // Mission 5 onward switches the holon battery regime on and shows the first price
            // threshold as the dashboard goal.
            holonManager.OnBattRegimeChanged(true);
            ui_UitklappenKPIPanel.OpenPanel3Q();
            ui_UpdateDashboard.UpdateEnergieprijsDoel(energyPriceThreshold1);
            onboardingUitleg_Missie5.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
            ui_ObjectPanel.ShowInfo(1);
        }
        else if (this.missionsCompleted.Sum() == 5)
        {
            graphSwitcher.ShowWeek();
            ui_ShowHolonInfo.UpdateSeizoen(1);
            ui_UitklappenKPIPanel.OpenClosePanel();
            onboardingUitleg_Missie6.SetActive(true);
            onboardingUitleg_bg.SetActive(true);
        }            
        else if (this.missionsCompleted.Sum() == 6)
        {            
            // The points beyond missions 1 to 6 (92 minus 40 is 52) earn 6 seconds each. With 300
            // default seconds and 72 points, (72 - 52) * 6 = 120 bonus, so 420 seconds; each
            // correct quiz answer of 10 points is worth 60 seconds.
            countdownTimer.wonSeconds = defaultCountdownSeconds + ((gamePunten - (this.gamePointsPerRound.Sum() - 40)) * 6);  // 40 zijn de punten van ronde 7
            countdownTimer.StartCountdown();
            print($"Setting countdown seconds to: {countdownTimer.wonSeconds} - default: {defaultCountdownSeconds}, bonus: {((gamePunten - (this.gamePointsPerRound.Sum() - 40)) * 6)}");
            // The final mission uses the second price threshold as its dashboard goal.
            ui_UpdateDashboard.UpdateEnergieprijsDoel(energyPriceThreshold2);
        }

        // The mission window closes and the bottom-left label is refreshed without a pulse.
        missionWindow.GetComponent<Popup>().Close();
        UpdateMissionProgressLabel(false);
    }

    /// <summary>
    /// Waits 0.5 seconds of scaled time before clearing both labels, so it pauses while the game's
    /// time scale is zero.
    /// </summary>
    private IEnumerator EmptyMissionLabel_Delayed()
    {
        yield return new WaitForSeconds(0.5f);
        missionLabel.text = "";
        progressLabel.text = "";
    }

    /// <summary>
    /// Update mission progress Label in bottom left of the screen.
    /// </summary>
    public void UpdateMissionProgressLabel(bool withPulseEffect)
    { 
        // The completed count selects both the title and the progress line; with all 7 completed
        // the final message is shown.
        if (this.missionsCompleted.Sum() < this.missionDescriptions.Length)
        {
            int currentMission = this.missionsCompleted.Sum();
            missionLabel.text = $"Missie {currentMission + 1}: {missionDescriptions[currentMission]}";
            if (withPulseEffect == true)
            {
                progressLabel.GetComponent<PulseRingEffect>().TriggerBurst(1);
            }
            if (currentMission == 0)
            {
                // Progress lines use rich-text tags for bold and size; mission 1 compares houses
                // built with the fixed goal of 200.
                progressLabel.text = $"Woningen gebouwd: <b><size=21>{housesBuiltCount}</size></b>\nDoel: <b><size=21>200</size></b>";
            }
            else if (currentMission == 1)
            {
                progressLabel.text = $"Woonblokken succesvol: <b><size=21>{ratioProdConsPositiveCount}</size></b>\nDoel: <b><size=21>{aantalWoonObjecten}</size></b>";
            }
            else if (currentMission == 2)
            {
                progressLabel.text = $"Woonblokken succesvol: <b><size=21>{netPositiveAprSepCount}</size></b>\nDoel: <b><size=21>{aantalWoonObjecten}</size></b>";
            }
            else if (currentMission == 3)
            {
                // Formatted with two decimals in Dutch notation, e.g. 1234.5 becomes "1.234,50".
                progressLabel.text = $"Jaarpiek afname: <b><size=21>" + bbAfn.ToString("N2", culture) + "</size></b> kW\nDoel: <b><size=21>0</size></b> kW";
            }
            else if (currentMission == 4)
            {
                progressLabel.text = $"Energieprijs: <b><size=21>€" + energyPrice.ToString("N2", culture) + "</size></b>\nDoel: <b><size=21>€" + energyPriceThreshold1.ToString("N2", culture) + "</size></b>";
            }
            else if (currentMission == 5)
            {
                // Shows the return budget as stored, i.e. negative, so a configured 20 appears as
                // -20, in line with bbTerug's sign.
                progressLabel.text = $"Teruglevering: {bbTerug.ToString("N2", culture)} kW\nDoel: {this.bandbreedteTeruglevering} kW";
            }
            else if (currentMission == 6)
            {
                progressLabel.text = $"Energieprijs: €{energyPrice.ToString("N2", culture)} | Doel: €{energyPriceThreshold2.ToString("N2", culture)}\nPiekafname: {bbAfn.ToString("N2", culture)} kW | Doel 0 kW";
            }
        }
        else // all missions completed
        {
            missionLabel.text = "Alle missies voltooid!";
            progressLabel.text = "";
        }
    }
    /// <summary>
    ///  Set mission descriptions for the mission log
    /// </summary>
    private void SetMissionDescriptions()
    {
        // The first threshold is baked into the fifth description when this runs in Start, so
        // later changes to it do not update the text.
        this.missionDescriptions[0] = "Bouw minimaal 200 woningen met individuele warmtepompen, waarvan 120 rijtjeswoningen en vier appartementencomplexen.";
        this.missionDescriptions[1] = "Laat elk blok woningen op jaarbasis in zijn eigen zonne-energie voorzien (salderen).";
        this.missionDescriptions[2] = "Zorg voor opslag en dring de netcongestie terug. Zorg dat geen enkel woonblok in de lente of zomer nog stroom afneemt van het net.";
        this.missionDescriptions[3] = "Zorg dat er op gebiedsniveau het hele jaar geen afname meer is van het net.";
        this.missionDescriptions[4] = "Pas in het gebied de juiste energiemix toe en blijf binnen het netbudget bij een maximale prijs van €" + energyPriceThreshold1.ToString("N2", culture) + "/kWh.";
        this.missionDescriptions[5] = "Zorg ervoor dat je op gebiedsniveau niet boven je netbudget teruglevert aan het centrale net.";
        this.missionDescriptions[6] = "Het centrale wordt aangevallen en gaat uitvallen. Los het helemaal lokaal en zonder netbudget op.";

        // The mission list's texts alternate: even slots 0 to 12 hold descriptions, odd slots 1 to
        // 13 the points for the same mission.
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[0].text = this.missionDescriptions[0];
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[2].text = this.missionDescriptions[1];
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[4].text = this.missionDescriptions[2];
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[6].text = this.missionDescriptions[3];
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[8].text = this.missionDescriptions[4];
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[10].text = this.missionDescriptions[5];
        // The seventh description stays hidden until mission 6 is done or advisor round 8 runs.
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[12].text = "???";
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[1].text = this.gamePointsPerRound[0].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[3].text = this.gamePointsPerRound[1].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[5].text = this.gamePointsPerRound[2].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[7].text = this.gamePointsPerRound[3].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[9].text = this.gamePointsPerRound[4].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[11].text = this.gamePointsPerRound[5].ToString();
        missionList.GetComponentsInChildren<TextMeshProUGUI>()[13].text = this.gamePointsPerRound[6].ToString();
    }
    
    public void ShowMissionCompletedWindow(int round)
    {
        if (missionCompletedWindow != null)
        {
            // Forces select mode, closes the object panel and plays the achievement sound before
            // showing the completion window.
            baseGame.ForceSelectMode_Delayed();
            ui_ObjectPanel.ClosePanel();

            missionCompletedWindow.SetActive(true);
            missionCompletedWindow.GetComponent<Popup>().Open();
            audioManager.PlayMissionAchieved();
  
            // Handle the mission completion logic here
            try
            {
                // A mission is recorded only if the one before it is done. The extra check on
                // mission 1 lets later rounds through while mission 1 is still open. For round 1
                // the index round - 2 is -1, which throws, so the catch block records mission 1.
                if (missionsCompleted[round - 2] == 1 || missionsCompleted[0] == 0)
                {
                    missionsCompleted[round-1] = 1; // Mark the mission as completed
                    // Adding through the property also pushes the new score to the dashboard and,
                    // in a player session, to the websocket.
                    gamePunten += gamePointsPerRound[round-1];
                    if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentMode == GameMode.PlayerSession)
                        SessionWebSocket.Instance.SendMissionCompleted(PlayerJoinManager.Instance.PlayerToken, PlayerJoinManager.Instance.Nickname, round, gamePunten);
                    print($"Mission {round} completed!");
                }
                else
                    print($"Mission already completed or previous mission not completed yet.");
            }
            catch(System.IndexOutOfRangeException)
            {
                // Round 1 path: marks mission 1 done and awards its 7 points without any order
                // check.
                missionsCompleted[round-1] = 1; // default for mission 0 (unlock zon op dak)
                gamePunten += gamePointsPerRound[round-1];
                if (GameModeManager.Instance != null && GameModeManager.Instance.CurrentMode == GameMode.PlayerSession)
                    SessionWebSocket.Instance.SendMissionCompleted(PlayerJoinManager.Instance.PlayerToken, PlayerJoinManager.Instance.Nickname, round, gamePunten);
                print($"Mission {round} completed!");
            }

            // Unlocks follow the updated completion flags immediately, before the player
            // continues.
            UpdateUnlockables();

            // Set the texts for the mission completed window
            missionCompletedWindow.GetComponentsInChildren<TextMeshProUGUI>()[1].text = $"Missie {round} afgerond!";
            // Clears the second text line; the completion explanation goes into its own text field
            // below.
            missionCompletedWindow.GetComponentsInChildren<TextMeshProUGUI>()[2].text = "";

            // SetContinueAction clears the listeners as well; each round installs exactly one
            // continue action.
            continueButton_inside.onClick.RemoveAllListeners();    // Remove all previous listeners to avoid stacking

            switch (round)
            {                
                case 1:
                    missionCompletedToelichting_text.text = "Goed gedaan. De eerste gebouwen staan. De warmtepompen snorren tevreden!";
                    // After mission 1 the completed count is 1, so the advisor plays round 2.
                    SetContinueAction(() =>
                    {
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        AdvisorDialogue(missionsCompleted.Sum()+1);
                        graphSwitcher.ShowYear();
                    });
                    break;
                case 2:
                    missionCompletedToelichting_text.text = "Mooi, alle woningen voorzien nu op jaarbasis in hun eigen zonnestroom.";
                    // Mission 2 continues into quiz 1, whose continue opens quiz 2 and then the
                    // advisor for round 3; the holons and dashboard are recalculated at the same
                    // time.
                    SetContinueAction(() =>
                    {
                        TriggerQuiz(1);
                        
                        graphSwitcher.ShowWeek();
                        graphSwitcher.ShowButton();
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        
                        holonManager.CalculateHolons();
                        ui_ShowHolonInfo.ShowInfo();
                        dataManager.UpdateDashboardData();
                    });
                    break;
                case 3:
                    missionCompletedToelichting_text.text = "Goed gedaan. Met zonnepanelen en een thuisbatterij voor elke woning, " +
                    "lukt het prima om in de lente en zomer geen afname meer te hebben van het net. Maar hoe zit dat in de herfst en winter?";
                    
                    SetContinueAction(() =>
                    {
                        TriggerQuiz(3);
                        missionCompletedWindow.GetComponent<Popup>().Close();
                    });

                    // Replaces the residents window button's listeners with an empty one, so that
                    // button does nothing on click from mission 3 on.
                    bewonersWindow.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    bewonersWindow.GetComponentInChildren<Button>().onClick.AddListener(() =>
                    {
                    });
                    break;
                case 4:
                    missionCompletedToelichting_text.text = "Het is gelukt ... Maar kijk eens naar die prijs!";
                    SetContinueAction(() =>
                    {
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        TriggerQuiz(4);
                    });
                    break;
                case 5:
                    missionCompletedToelichting_text.text = "Goed gedaan. Nu heb je een stabiele situatie gecreëerd… Maar wacht eens even, hoe zit het eigenlijk met teruglevering?";
                    SetContinueAction(() => 
                    { 
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        TriggerQuiz(5);
                    });
                    break;
                case 6:
                    missionCompletedToelichting_text.text = "Mooi gedaan! Je hebt ook de teruglever-congestie opgelost.\r\n" +
                    "Wat kan er nu nog mis gaan?";
                    SetContinueAction(() => 
                    { 
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        // Mission 6 hands over to the countdown timer's event window instead of a
                        // quiz.
                        countdownTimer.OpenEventWindow();
                    });
                    break;
                case 7:
                    missionCompletedToelichting_text.text = "Gefeliciteerd, je hebt Moetdit het hoofd geboden.\r\n" +
                    "Jouw wijk is nu helemaal lokaal in balans en kan volledig onafhankelijk van het centrale energiesysteem functioneren!";
                    SetContinueAction(() => 
                    { 
                        missionCompletedWindow.GetComponent<Popup>().Close();
                        // The game end is flagged when the player continues, not when the window
                        // opens.
                        endGameReached = true;
                        AdvisorDialogue(9);
                    });
                    break;
                default:
                    Debug.LogWarning("No mission completed message for round: " + round);
                    break;
            }
            // Clears the bottom-left labels shortly after the window opens; OnNextMissionClick
            // fills them again.
            StartCoroutine(EmptyMissionLabel_Delayed());
        }
        else
        {
            Debug.LogWarning("Mission window is not assigned in GameFlowManager.");
        }
    }

    /// <summary>
    /// Delegates the closing window to the countdown timer.
    /// </summary>
    public void OpenClosingWindow()
    {
        countdownTimer.OpenClosingWindow();
    }

    /// <summary>
    /// Shows the outside button for the mission in pendingMissionId; called by setters right after
    /// they set it, and does nothing visible while it is 0.
    /// </summary>
    private void ActivateMissionCompletedButton()
    { 
        if (pendingMissionId != 0)
        {
            audioManager.PlayMissionAchieved();
            continueButton_outside.SetActive(true);
            continueButton_outside_missionText.text = $"Missie {pendingMissionId} voltooid!";
            continueButton_outside.GetComponent<PulseRingEffect>().StartPersistent();

            continueButton_outside.GetComponent<Button>().onClick.RemoveAllListeners();
            // The listener reads pendingMissionId when clicked, not when added, then clears it and
            // hides the button so the same completion cannot be claimed twice.
            continueButton_outside.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowMissionCompletedWindow(pendingMissionId);           // Show the mission completed window with the corresponding message
                pendingMissionId = 0;
                DeactivateMissionCompletedButton();
            });

            // The bird's-eye button is hidden while a completion is waiting and shown again by
            // DeactivateMissionCompletedButton.
            vogelvluchtButton.SetActive(false); // Hide the bird's eye view button during mission completion
        }

        // Mission 7's button gets an extra listener that stops the countdown when the completion
        // is claimed.
        if (pendingMissionId == 7)
        {
            continueButton_outside.GetComponent<Button>().onClick.AddListener(() => 
            {
                countdownTimer.StopCountdown();                
            });
        }
    }

    /// <summary>
    /// Hides the button, stops its persistent pulse and drops every click listener, including a
    /// pause cinematic handler.
    /// </summary>
    private void DeactivateMissionCompletedButton()
    { 
        continueButton_outside.SetActive(false);
        continueButton_outside.GetComponent<PulseRingEffect>().StopPersistent();

        continueButton_outside.GetComponent<Button>().onClick.RemoveAllListeners();

        vogelvluchtButton.SetActive(true); // Show the bird's eye view button after mission completion
    }

    // --------------------- Unlockables ---------------------

    public void UpdateUnlockablesOnStart()
    {
        // Mission mode rebuilds the dictionary with only houses and roads unlocked; the other
        // seven keys start locked.
        if (this.gameModeActive == 1)
        {
            unlockables.Clear();
            unlockables["woning"] = 1;
            unlockables["zonOpDak"] = 0;
            unlockables["thuisbatterij"] = 0;
            unlockables["buurtbatterij"] = 0;
            unlockables["windmolen"] = 0;
            unlockables["zonnepark"] = 0;
            unlockables["graadjeLager"] = 0;
            unlockables["energiehuis"] = 0;
            unlockables["weg"] = 1;

            IsUnlocked("woning");
            ApplyBuildablesToGrid();
        }
        else
        {
            // Free-build mode overwrites all nine keys with 1 without clearing, so any other keys
            // keep their values.
            unlockables["woning"] = 1;
            unlockables["zonOpDak"] = 1;
            unlockables["thuisbatterij"] = 1;
            unlockables["buurtbatterij"] = 1;
            unlockables["windmolen"] = 1;
            unlockables["zonnepark"] = 1;
            unlockables["graadjeLager"] = 1;
            unlockables["energiehuis"] = 1;
            unlockables["weg"] = 1;

            ApplyBuildablesToGrid();
        }
    }

    /// <summary>
    /// true locks the energy house and false unlocks it, whatever mission progress says; the next
    /// UpdateUnlockables call unlocks it again once mission 5 is done.
    /// </summary>
    public void LockEnergiehuis(bool isOn)
    {
        if (isOn == true)
        {
            unlockables["energiehuis"] = 0;
            ApplyBuildablesToGrid();
        }
        else
        {
            unlockables["energiehuis"] = 1;
            ApplyBuildablesToGrid();
        }
    }

/// <summary>
/// Only ever sets keys to 1: mission 1 unlocks rooftop solar, 2 the home battery, 3 the
/// neighbourhood battery, 4 wind, solar park and the lower-thermostat item, 5 the energy house.
/// Missions 6 and 7 unlock nothing.
/// </summary>
public void UpdateUnlockables()
{
    if (missionsCompleted[0] == 1) unlockables["zonOpDak"] = 1;
    if (missionsCompleted[1] == 1) unlockables["thuisbatterij"] = 1;
    if (missionsCompleted[2] == 1) unlockables["buurtbatterij"] = 1;
    if (missionsCompleted[3] == 1)
    {
        unlockables["windmolen"] = 1;
        unlockables["zonnepark"] = 1;
        unlockables["graadjeLager"] = 1;
    }
    if (missionsCompleted[4] == 1)
    {
        unlockables["energiehuis"] = 1;
    }

    ApplyBuildablesToGrid();
}
    
    public void TriggerQuiz(int quizIndex)
    {

        // Builds the quiz for indices 1 to 5; any other index yields null and only logs a warning.
        var payload = quizIndex switch
        {
            // --- Case 1 ----
            1 => new QuizPayload(
                    title: "Welk probleem zie je bij het op jaarbasis salderen van je eigen zonnestroom? Kies het juiste antwoord.\n\nGebruik de grafiek linksboven.",
                    options: new[]
                    {
                        "A  Het kost de eigenaar van de zonnepanelen veel geld",
                        "B  De huisaansluiting kan overbelast raken",
                        "C  Het net kan er door overbelast raken (netcongestie)",
                        "D  De elektriciteitsmeter kan dit niet goed registreren"
                    },
                    correctIndex: 2,
                    timeLimitSeconds: 60,
                    imageSprite: null,
                    explain: "Het juiste antwoord is C, het op jaarbasis salderen van zonnestroom " +
                    " werkt netcongestie in de hand. Duurzame energie is grillig en niet continu beschikbaar. " +
                    "De zon schijnt niet altijd gelijkmatig, 's nachts is het donker en in de zomer is er wel 6x zoveel zonlicht als in de winter. " +
                    "Als je op jaarbasis genoeg zonnestroom hebt, dan betekent dat vooral dat je er " +
                    " soms veel te veel en soms veel te weinig van hebt. Ons electriciteitsnet is hier niet op gebouwd.\r\n" +
                    "\n" +
                    "Zoek in de jaar- en weekgrafiek linksboven maar eens naar de momenten van overschot en tekort." // toelichting
                ),

            // --- Case 2 ----
            2 => new QuizPayload(
                    title: "De grilligheid van duurzame energie zorgt voor overbelasting van het elektriciteitsnet. " +
                    "Wat helpt het meest om dit op te lossen? Kies het juiste antwoord.", // vraag
                    options: new[]
                    {
                        "A  Zonnepanelen uitzetten als er veel zon is",
                        "B  Al je apparatuur aanzetten als er veel zon is",
                        "C  Een contract met dynamische prijzen nemen",
                        "D  Energie opslaan op momenten van overschot, zodat het gebruikt kan worden bij tekort" // correct antwoord
                    },
                    correctIndex: 3, // kies 0=A, 1=B, 2=C, 3=D
                    timeLimitSeconds: 60,
                    imageSprite: null,
                    explain: "Het juiste antwoord is D, met opslag gebruik je de overschotten op het ene " +
                    "moment (teruglever-congestie) om de tekorten op een ander moment aan te vullen " +
                    "(afname-congestie).\r\n" +
                    "\r\n" +
                    "Het centrale net wordt zo ontlast. Bovendien gebruik je zo je eigen schone energie met een stabiele, " +
                     "lage prijs. En word je onafhankelijk van (inter)nationale, grillige energiemarkten." // toelichting
                ),
                

            // --- Case 3 ---- 
            3 => new QuizPayload(
                    title: "Wat heb je nodig om ook in de herfst en winter geen afname meer te hebben van het net? Kies het juiste antwoord.",
                    options: new[]
                    {
                        "A  Een grote thuisbatterij",
                        "B  De kachel een graadje lager",
                        "C  Een kleine windmolen op het dak",
                        "D  Dit lukt niet alleen met maatregelen in de eigen woning" // correct antwoord
                    },
                    correctIndex: 3, // kies 0=A, 1=B, 2=C, 3=D
                    timeLimitSeconds: 60,
                    imageSprite: null,
                    explain: "Het juiste antwoord is D, het hele jaar geen afname hebben van het net is " +
                    "niet mogelijk met alleen woning-gebonden maatregelen. Dit zou zo’n 75 thuisbatterijen vragen per woning. " + 
                    "Je stroom zou hierdoor 25x zo duur worden als het Nederlands gemiddelde. " +
                    "En dan is de vraag natuurlijk nog waar je de batterijen zou willen plaatsen.\r\n" +
                    "\r\n" +
                    "Het wordt tijd om groter te denken. Wat als we gaan samenwerken met de buurt?" // toelichting
                ),

            // --- Case 4 ---
            4 => new QuizPayload(
                        title: "Hoe kun je samen met je buurt komen tot een betaalbare lokale oplossing? Kies het juiste antwoord.",
                        options: new[]
                        {
                            "A  Door meerdere bronnen te combineren",
                            "B  Door binnen een netbudget een deel van de stroom van het centrale net af te nemen",
                            "C  Antwoord A en B zijn juist",
                            "D  Dat is helemaal niet mogelijk" 
                        },
                        correctIndex: 2, // kies 0=A, 1=B, 2=C, 3=D
                        timeLimitSeconds: 60,
                        imageSprite: null,
                        explain: "Het juiste antwoord is C, een betaalbare lokale oplossing op jaarbasis ontstaat alleen met een mix van " +
                        "bronnen. Een netbudget kan hierbij helpen om de kosten te drukken. De zon schijnt met name overdag en vooral " +
                        "in de lente en zomer. De wind waait juist ook 's nachts en in de winter.\r\n" +
                        "\r\nHet slim combineren van bronnen maakt je totaaloplossing goedkoper en robuuster. Dure opslag is dan alleen nog " +
                        "nodig voor de momenten dat geen enkele bron beschikbaar is.\r\n" +
                        "\r\nBovendien kan het helpen om via een netbudget nog een deel van de stroom van het centrale net af te nemen." // toelichting
        ),

            // --- Case 5 ---
            5 => new QuizPayload(
                    title: "Netcongestie gaat niet alleen over afname van het net, maar ook over teruglevering aan het net. " +
                    "Hoe voorkom je dat er meer duurzame stroom is dan het netbudget toestaat en er teveel " +
                    "wordt teruggeleverd aan het net? Kies het juiste antwoord.",
                    options: new[]
                    {
                        "A  Door het merendeel weg te gooien (curtailment)",
                        "B  Door meer opslag te plaatsen",
                        "C  Door meer te gebruiken op momenten met veel opwek",
                        "D  A, B en C zijn allen correct"
                    },
                    correctIndex: 3, // kies 0=A, 1=B, 2=C, 3=D
                    timeLimitSeconds: 60,
                    imageSprite: null,
                    explain: "Het juiste antwoord is D, alle genoemde opties zijn juist. Congestie bestaat net zo goed voor teruglevering " +
                    "als voor afname. Om teruglever-congestie te voorkomen, dien je er voor te zorgen " +
                    "dat je niet te veel terug levert. Dit kan door stroom in batterijen op te slaan, maar ook door curtailment " +
                    "(weggooien van stroom boven netbudget) of door te zorgen voor meer gebruik op momenten van hoge pieken." // toelichting
                ),

            _ => null
        };

        if (payload != null)
        {
            // The answer callback awards points and the continue callback advances the story, so
            // the story continues only after the player continues, whatever the answer.
            quizManager.PresentQuiz(payload, correct =>
            {
                // on answer:
                HandleQuizAnswered(quizIndex, correct);
            },
            () =>
            {
                // on continue:
                HandleQuizContinue(quizIndex);
            });
        }
        else
        {
            Debug.LogWarning("Invalid quiz index: " + quizIndex);
        }
    }
    // handle quiz answered
    private void HandleQuizAnswered(int quizIndex, bool correct)
    {
        // Each of the five quizzes gives 10 points for a correct answer and nothing for a wrong
        // one; other indices change nothing.
        switch (quizIndex)
        {
            case 1:
                if (correct)
                {
                    gamePunten += 10;
                }
                break;
            case 2:
                if (correct)
                {
                    gamePunten += 10;
                } 
                break;
            case 3:
                if (correct)
                {
                    gamePunten += 10;
                }
                break;
            case 4:
                if (correct)
                {
                    gamePunten += 10;
                }
                break;
            case 5:
                if (correct)
                { 
                    gamePunten += 10;
                }
                break;
        }
    }
    // handle quiz continue
    private void HandleQuizContinue(int quizIndex)
    {
        // Quiz 1 chains straight into quiz 2; the others open the advisor round for the next
        // mission, e.g. after mission 3 the count is 3 and round 4 plays.
        switch (quizIndex)
        {
            case 1:
                TriggerQuiz(2);
                break;
            case 2:
                AdvisorDialogue(missionsCompleted.Sum() + 1);
                break;
            case 3:
                AdvisorDialogue(missionsCompleted.Sum() + 1);
                break;
            case 4:
                AdvisorDialogue(missionsCompleted.Sum() + 1);
                ui_UitklappenKPIPanel.OpenPanel3Q();
                break;
            case 5:
                AdvisorDialogue(missionsCompleted.Sum() + 1);
                break;
        }
    }

    // Reset netbudget to 0, show values on KPI panel, fallback edge in eindgame
    public void SetNetbudgetToZero()
    {
        // Zeroes both runtime budget keys, then reads them back into the fields; with a zero
        // intake budget the missions 5 and 6 tolerance becomes just 0.01.
        PlayerPrefs.SetInt("bandbreedteAfnameRuntime", 0);
        PlayerPrefs.SetInt("bandbreedteTerugleveringRuntime", 0);

        print($"Setting bandbreedteAfnameRuntime to {PlayerPrefs.GetInt("bandbreedteAfnameRuntime")}");

        this.bandbreedteAfname = PlayerPrefs.GetInt("bandbreedteAfnameRuntime");
        this.bandbreedteTeruglevering = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime");
        // Recalculates holons and refreshes the holon info and dashboard so they show the zero
        // budget.
        holonManager.CalculateHolons();
        ui_ShowHolonInfo.ShowInfo();
        dataManager.UpdateDashboardData();
    }    
    
    /// <summary>
    /// Uses unscaled time so the scroll still happens while the game's time scale is zero.
    /// </summary>
    private IEnumerator ScrollToBottomNextFrame()
    {
        yield return new WaitForSecondsRealtime(0.3f);
        scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Same delay, but moves the list to its vertical midpoint.
    /// </summary>
    private IEnumerator ScrollToHalfNextFrame()
    {
        yield return new WaitForSecondsRealtime(0.3f);
        scrollRect.verticalNormalizedPosition = 0.5f;
    }

    /// <summary>
    /// Keys missing from the dictionary count as locked.
    /// </summary>
    public bool IsUnlocked(string key)
    {
        return unlockables.ContainsKey(key) && unlockables[key] == 1;
    }

    public void ShowCloseButtonOnMissionWindow()
    {
        // Lets the player close the mission window.
        missionWindowCloseButton.SetActive(true);
    }

    public void HideCloseButtonOnMissionWindow()
    {
        missionWindowCloseButton.SetActive(false);
    }



    /// <summary>
    /// Rebuilds the grid's own buildable list in place from buildableMap, so unlock changes appear
    /// on the grid only after this runs.
    /// </summary>
    private void ApplyBuildablesToGrid()
    {
        if (!grid)
        {
            Debug.LogWarning("[Unlocks] No grid assigned on GameFlowManager.");
            return;
        }

        // A missing list is left alone; otherwise it is emptied first so locked items drop out.
        var list = grid.buildableGridObjectTypeSOList;
        if (list == null) return;

        list.Clear();

        int added = 0;
        foreach (var e in buildableMap)
        {
            if (!e.so) continue;

            // An empty key falls back to the asset's name, which then has to match an unlockables
            // key.
            string key = string.IsNullOrEmpty(e.key) ? e.so.name : e.key;
            if (IsUnlocked(key))
            {
                list.Add(e.so);
                added++;
            }
        }
    }

    /// <summary>
    /// Clearing before adding guarantees the inside continue button runs only the latest action.
    /// </summary>
    private void SetContinueAction(UnityAction action)
    {
        continueButton_inside.onClick.RemoveAllListeners();
        continueButton_inside.onClick.AddListener(action);
    }
} // end class

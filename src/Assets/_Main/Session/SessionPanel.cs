/*
 * Runs the coach-side session lobby UI. When the user session cannot run sessions, it hides itself
 * and does nothing more. Otherwise, button clicks become SessionManager requests, and the results
 * come back as SessionManager and SessionWebSocket events. Creating a session, or finding an open
 * one among the loaded sessions, stores its code and player limit, connects the socket to that
 * code and shows the lobby, where player-joined events fill a nickname list. Starting saves the
 * code in PlayerPrefs and hands off to the launcher. Closing clears the list and the stored key
 * and returns to the no-session view.
 */
using System.Collections;
using Com.garraro.esilience;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionPanel : MonoBehaviour
{
    [Header("State Panels")]
    public GameObject noSessionPanel;
    public GameObject lobbyPanel;

    [Header("No Session")]
    public Button createSessionButton;
    public TextMeshProUGUI createStatusText;

    [Header("Lobby")]
    public TextMeshProUGUI lobbySessionCodeText;
    public TextMeshProUGUI lobbyProjectNameText;
    public TextMeshProUGUI lobbyPlayerCountText;
    public Transform lobbyPlayerListContainer;
    public GameObject lobbyPlayerItemPrefab;
    public Button startSessionButton;
    public Button cancelSessionButton;
    public TextMeshProUGUI lobbyStatusText;

    [Header("Loading")]
    public GameObject loadingIndicator;

    /// <summary>
    /// Only NoSession and Lobby have a view; InSession hides both panels.
    /// </summary>
    public enum PanelState { NoSession, Lobby, InSession }
    private PanelState _currentState;
    private string _activeSessionCode;
    private string _activeProjectName;
    /// <summary>
    /// Taken from the session data and only used in the player count label.
    /// </summary>
    private int _maxPlayers;
    private bool _isPaused;

    [SerializeField] private Launcher launcher;
    
    /// <summary>
    /// Returns before any subscription when the user cannot run sessions, so the deactivated panel
    /// never handles events. Subscriptions are made before LoadMySessions so that an already open
    /// session can reach HandleSessionsLoaded.
    /// </summary>
    void Start()
    {
        if (!UserSession.Instance.CanRunSessions)
        {
            gameObject.SetActive(false);
            return;
        }

        createSessionButton.onClick.AddListener(OnCreateSessionClicked);
        startSessionButton.onClick.AddListener(OnStartSessionClicked);
        cancelSessionButton.onClick.AddListener(OnCancelSessionClicked);

        SessionManager.Instance.OnSessionCreated += HandleSessionCreated;
        SessionManager.Instance.OnSessionCreateFailed += HandleSessionCreateFailed;
        SessionManager.Instance.OnSessionClosed += HandleSessionClosed;
        SessionManager.Instance.OnSessionCloseFailed += HandleSessionCloseFailed;
        SessionManager.Instance.OnSessionsLoaded += HandleSessionsLoaded;
        SessionWebSocket.Instance.OnPlayerJoined += HandlePlayerJoined;
        SessionWebSocket.Instance.OnConnected += HandleWSConnected;

        SessionManager.Instance.LoadMySessions();
        SetState(PanelState.NoSession);
    }

    /// <summary>
    /// Each singleton is checked because it may already be destroyed at teardown. Unsubscribing
    /// matters because SessionWebSocket survives scene loads and would otherwise keep calling
    /// handlers on this destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        if (SessionManager.Instance != null)
        {
            SessionManager.Instance.OnSessionCreated -= HandleSessionCreated;
            SessionManager.Instance.OnSessionCreateFailed -= HandleSessionCreateFailed;
            SessionManager.Instance.OnSessionClosed -= HandleSessionClosed;
            SessionManager.Instance.OnSessionCloseFailed -= HandleSessionCloseFailed;
            SessionManager.Instance.OnSessionsLoaded -= HandleSessionsLoaded;
        }

        if (SessionWebSocket.Instance != null)
        {
            SessionWebSocket.Instance.OnPlayerJoined -= HandlePlayerJoined;
            SessionWebSocket.Instance.OnConnected -= HandleWSConnected;
        }
    }

    void SetState(PanelState state)
    {
        _currentState = state;
        noSessionPanel.SetActive(state == PanelState.NoSession);
        lobbyPanel.SetActive(state == PanelState.Lobby);
    }
        
    void OnCreateSessionClicked()
    {
        SetLoading(true);
        createStatusText.text = "";
        SessionManager.Instance.CreateSession();
    }

    /// <summary>
    /// Refuses to start with an empty lobby and shows a status instead. Otherwise it broadcasts the
    /// start and disables the button against a second press. It stores the session code under
    /// "active_session_code" before the launcher starts the game.
    /// </summary>
    void OnStartSessionClicked()
    {
        if (_joinedPlayers.Count == 0)
        {
            lobbyStatusText.text = "Nog geen spelers.";
            return;
        }

        SessionWebSocket.Instance.SendSessionStart();
        lobbyStatusText.text = "Sessie wordt gestart...";
        startSessionButton.interactable = false;
        PlayerPrefs.SetString("active_session_code", _activeSessionCode);
        PlayerPrefs.Save();
        launcher.StartGame();
    }

    /// <summary>
    /// The loading state set here stays until HandleSessionClosed or HandleSessionCloseFailed
    /// clears it.
    /// </summary>
    void OnCancelSessionClicked()
    {
        SetLoading(true);
        SessionWebSocket.Instance.Disconnect();
        SessionManager.Instance.CloseSession(_activeSessionCode);
    }

    void OnEndSessionClicked()
    {
        // The end message goes out before Disconnect, because SendMessage drops anything once the
        // socket is no longer open.
        SessionWebSocket.Instance.SendSessionEnd();
        SessionWebSocket.Instance.Disconnect();
        SetLoading(true);
        SessionManager.Instance.CloseSession(_activeSessionCode);
    }

    // --- Handlers ---

    void HandleSessionCreated(SessionManager.SessionData session)
    {
        // Resets the lobby for the new session. Joined names and spawned list items are cleared so
        // a previous lobby's players do not carry over. The socket is then connected with the new
        // code. The project name comes from the SessionSettings key "projectNaam", with a fallback
        // label when empty.
        SetLoading(false);
        _activeSessionCode = session.session_code;
        _maxPlayers = session.max_players;
        _activeProjectName = SessionSettings.Instance.GetString("projectNaam", "");
        _joinedPlayers.Clear();
        if (lobbyPlayerListContainer != null)
            foreach (Transform child in lobbyPlayerListContainer)
                Destroy(child.gameObject);
        SessionWebSocket.Instance.Connect(_activeSessionCode);
        lobbySessionCodeText.text = session.session_code;
        lobbyProjectNameText.text = string.IsNullOrEmpty(_activeProjectName) ? "Geen projectnaam" : _activeProjectName;
        UpdateLobbyPlayerCount();

        SetState(PanelState.Lobby);
    }

    void HandleSessionCreateFailed(string error)
    {
        SetLoading(false);
        createStatusText.text = error;
    }

    /// <summary>
    /// Undoes what creation and starting set up: the code, the players and their items, and the
    /// PlayerPrefs key written when the session was started.
    /// </summary>
    void HandleSessionClosed()
    {
        SetLoading(false);
        _activeSessionCode = null;
        _joinedPlayers.Clear();
        if (lobbyPlayerListContainer != null)
            foreach (Transform child in lobbyPlayerListContainer)
                Destroy(child.gameObject);
        PlayerPrefs.DeleteKey("active_session_code");
        SetState(PanelState.NoSession);
    }

    void HandleSessionCloseFailed(string error)
    {
        SetLoading(false);
        // Close errors go to the lobby status, since the lobby stays visible when closing fails.
        lobbyStatusText.text = error;
    }

    /// <summary>
    /// Restores only the first session whose status is "open". If none is open, the panel stays in
    /// NoSession.
    /// </summary>
    void HandleSessionsLoaded(SessionManager.SessionData[] sessions)
    {
        foreach (var s in sessions)
        {
            if (s.status == "open")
            {
                _activeSessionCode = s.session_code;
                _maxPlayers = s.max_players;
                _activeProjectName = SessionSettings.Instance.GetString("projectNaam", "");

                lobbySessionCodeText.text = s.session_code;
                lobbyProjectNameText.text = string.IsNullOrEmpty(_activeProjectName) ? "Geen projectnaam ingesteld" : _activeProjectName;
                UpdateLobbyPlayerCount();
                SessionWebSocket.Instance.Connect(_activeSessionCode);
                SetState(PanelState.Lobby);
                return;
            }
        }
    }

    void HandleWSConnected(string sessionCode)
    {
        lobbyStatusText.text = "Verbonden. Wachten op spelers...";
    }

    /// <summary>
    /// Nicknames already in the list are ignored, so a repeated announcement neither counts twice
    /// nor spawns a second item. The count still updates when the prefab or container is missing.
    /// </summary>
    void HandlePlayerJoined(string nickname)
    {
        if (_joinedPlayers.Contains(nickname))
            return;
        _joinedPlayers.Add(nickname);

        UpdateLobbyPlayerCount();

        if (lobbyPlayerItemPrefab != null && lobbyPlayerListContainer != null)
        {
            var item = Instantiate(lobbyPlayerItemPrefab, lobbyPlayerListContainer);
            var label = item.GetComponentInChildren<TextMeshProUGUI>();
            if (label) label.text = nickname ?? "";
        }
    }

    /// <summary>
    /// With "Ann" and "Bo" joined and a limit of 4, the label reads "2 / 4 ...". The start button
    /// is enabled only with at least one player, the same rule OnStartSessionClicked checks.
    /// </summary>
    void UpdateLobbyPlayerCount()
    {
        if (lobbyPlayerCountText)
            lobbyPlayerCountText.text = $"{_joinedPlayers.Count} / {_maxPlayers} deelnemende spelers";

        startSessionButton.interactable = _joinedPlayers.Count > 0;
    }


    // --- Helpers ---

    void SetLoading(bool isLoading)
    {
        // Only the create button is locked while loading; the indicator is optional.
        if (loadingIndicator) loadingIndicator.SetActive(isLoading);
        createSessionButton.interactable = !isLoading;
    }

    /// <summary>
    /// Keeps nicknames in join order and drives both the count label and the start guard.
    /// </summary>
    private System.Collections.Generic.List<string> _joinedPlayers = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Coroutine that must be run with StartCoroutine. After delay seconds it blanks the label, if
    /// the label still exists.
    /// </summary>
    IEnumerator ClearStatusAfterDelay(TextMeshProUGUI text, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (text) text.text = "";
    }
}

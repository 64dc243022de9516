/*
 * Shows the current session of a user allowed to run sessions, lists their recent sessions, and
 * lets them create or close a session. Button clicks call SessionManager, and the results come
 * back through its events. Each result handler clears the loading state, updates the
 * active-session texts, and most of them ask for a fresh list. _activeSessionCode links the
 * handlers to the close button: a created session sets it, the first open session in a loaded list
 * sets it, and a successful close clears it. The panel hides itself in Start when the user can't
 * run sessions, and OnDestroy detaches the same handlers that Start attached.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionPanel_old : MonoBehaviour
{
    [Header("Active Session")]
    public TextMeshProUGUI sessionCodeText;
    public TextMeshProUGUI sessionStatusText;
    public TextMeshProUGUI playerCountText;
    public Button createSessionButton;
    public Button closeSessionButton;

    [Header("Recent Sessions")]
    public Transform sessionListContainer;  
    public GameObject sessionListItemPrefab; 

    [Header("Loading")]
    public GameObject loadingIndicator;

    /// <summary>
    /// Code that the close button sends, or null after a successful close.
    /// </summary>
    private string _activeSessionCode;

    void Start()
    {
        // Deactivating here, before any listener or event is attached, means none of the handlers
        // below ever run for such users.
        if (!UserSession.Instance.CanRunSessions) 
        {
            gameObject.SetActive(false);
            return;
        }

        createSessionButton.onClick.AddListener(OnCreateSessionClicked);
        closeSessionButton.onClick.AddListener(OnCloseSessionClicked);

        SessionManager.Instance.OnSessionCreated         += HandleSessionCreated;
        SessionManager.Instance.OnSessionCreateFailed    += HandleSessionCreateFailed;
        SessionManager.Instance.OnSessionClosed          += HandleSessionClosed;
        SessionManager.Instance.OnSessionCloseFailed     += HandleSessionCloseFailed;
        SessionManager.Instance.OnSessionsLoaded         += HandleSessionsLoaded;
    }

    void OnDestroy()
    {
        // When no manager instance is left, there is nothing to unsubscribe from.
        if (SessionManager.Instance == null) return;

        SessionManager.Instance.OnSessionCreated      -= HandleSessionCreated;
        SessionManager.Instance.OnSessionCreateFailed -= HandleSessionCreateFailed;
        SessionManager.Instance.OnSessionClosed       -= HandleSessionClosed;
        SessionManager.Instance.OnSessionCloseFailed  -= HandleSessionCloseFailed;
        SessionManager.Instance.OnSessionsLoaded      -= HandleSessionsLoaded;
    }

    void OnEnable()
    {
        // Asks for the list each time the panel is enabled; the answer arrives through
        // HandleSessionsLoaded.
        if (SessionManager.Instance != null)
            SessionManager.Instance.LoadMySessions();
    }

    void OnCreateSessionClicked()
    {
        // Disabling the create button until a result handler calls SetLoading(false) keeps a
        // second create request from going out while one is pending.
        SetLoading(true);
        SessionManager.Instance.CreateSession();
    }

    void OnCloseSessionClicked()
    {
        // With no known session code, there is nothing to close, so no request is sent.
        if (string.IsNullOrEmpty(_activeSessionCode)) return;
        SetLoading(true);
        SessionManager.Instance.CloseSession(_activeSessionCode);
    }

    void HandleSessionCreated(SessionManager.SessionData session)
    {
        SetLoading(false);
        _activeSessionCode = session.session_code;
        UpdateActiveSession(session);
        // Reloading the list adds the new session to it, and the list handler picks the active
        // session again.
        SessionManager.Instance.LoadMySessions();
    }

    void HandleSessionCreateFailed(string error)
    {
        SetLoading(false);
        if (sessionStatusText) sessionStatusText.text = error;
    }

    void HandleSessionClosed()
    {
        SetLoading(false);
        _activeSessionCode = null;

        if (sessionCodeText)    sessionCodeText.text    = "No active session";
        if (sessionStatusText)  sessionStatusText.text  = "Closed";
        if (playerCountText)    playerCountText.text    = "";

        closeSessionButton.interactable = false;
        SessionManager.Instance.LoadMySessions();
    }

    void HandleSessionCloseFailed(string error)
    {
        SetLoading(false);
        if (sessionStatusText) sessionStatusText.text = error;
    }

    void HandleSessionsLoaded(SessionManager.SessionData[] sessions)
    {
        SetLoading(false);

        // Removes the rows of the previous load before the rows are rebuilt from this array.
        foreach (Transform child in sessionListContainer)
            Destroy(child.gameObject);

        bool hasOpenSession = false;

        foreach (var session in sessions)
        {
            if (sessionListItemPrefab != null)
            {
                var item  = Instantiate(sessionListItemPrefab, sessionListContainer);
                var texts = item.GetComponentsInChildren<TextMeshProUGUI>();
                // A row needs at least two text components, first for the code and second for the
                // summary, such as "open · 3 players". Otherwise the row keeps its prefab text.
                if (texts.Length >= 2)
                {
                    texts[0].text = session.session_code;
                    texts[1].text = $"{session.status} · {session.player_count} players";
                }
            }

            // Only the first open session in array order becomes active. For example, with closed
            // A, open B and open C, B is shown and closable, and C is only listed.
            if (session.status == "open" && !hasOpenSession)
            {
                hasOpenSession   = true;
                _activeSessionCode = session.session_code;
                UpdateActiveSession(session);
            }
        }

        // With no open session in the list, the active area shows the empty state and closing is
        // disabled.
        if (!hasOpenSession)
        {
            if (sessionCodeText)    sessionCodeText.text    = "No active session";
            if (sessionStatusText)  sessionStatusText.text  = "";
            if (playerCountText)    playerCountText.text    = "";
            closeSessionButton.interactable = false;
        }
    }

    void UpdateActiveSession(SessionManager.SessionData session)
    {
        if (sessionCodeText)    sessionCodeText.text    = session.session_code;
        if (sessionStatusText)  sessionStatusText.text  = "Open";
        // For example, player_count 3 and max_players 8 give "3 / 8 players".
        if (playerCountText)    playerCountText.text    = $"{session.player_count} / {session.max_players} players";
        closeSessionButton.interactable = true;
    }

    void SetLoading(bool isLoading)
    {
        if (loadingIndicator) loadingIndicator.SetActive(isLoading);
        // Only the create button follows the loading state; the session handlers set whether the
        // close button can be pressed.
        createSessionButton.interactable = !isLoading;
    }
}

/*
 * Coach-side control panel used during a live session. It shows the session code and player count,
 * sends coach messages, toggles pause and ends the session, and rebuilds the leaderboard from
 * SessionWebSocket events. It disables itself for anyone who is not a coach, subscribes to socket
 * events in Start and unsubscribes in OnDestroy. Ending the session sends the end message,
 * disconnects, waits half a second, closes the session through SessionManager, forgets the stored
 * code and loads the Main scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InSessionCoachPanel : MonoBehaviour
{
    [Header("Session Info")]
    public TextMeshProUGUI sessionCodeText;
    public TextMeshProUGUI playerCountText;

    [Header("Coach Message")]
    public TMP_InputField  messageInput;
    public Button          sendMessageButton;
    public TextMeshProUGUI messageStatusText;

    [Header("Leaderboard")]
    public Transform   leaderboardContainer;
    public GameObject  leaderboardItemPrefab;

    [Header("Controls")]
    public Button pauseButton;
    public Button endSessionButton;
    public TextMeshProUGUI controlStatusText;

    [Header("Loading")]
    public GameObject loadingIndicator;

    /// <summary>
    /// Tracked only locally, flipped on each click; it sets the button label and status text, not
    /// the sent message.
    /// </summary>
    private bool _isPaused;
    /// <summary>
    /// Incremented per join notification and overwritten by the entry count on each leaderboard
    /// update.
    /// </summary>
    private int  _playerCount;
    private int  _maxPlayers;

    void Start()
    {
        // Returns before any listeners or subscriptions are added; the later unsubscribes in
        // OnDestroy are then no-ops.
        if (!GameModeManager.Instance.IsCoach)
        {
            gameObject.SetActive(false);
            return;
        }

        // The code is read from PlayerPrefs under "active_session_code", defaulting to empty when
        // the key is absent.
        string sessionCode = PlayerPrefs.GetString("active_session_code", "");

        if (sessionCodeText)
            sessionCodeText.text = $"Session: {sessionCode}";

        sendMessageButton.onClick.AddListener(OnSendMessageClicked);
        pauseButton.onClick.AddListener(OnPauseClicked);
        endSessionButton.onClick.AddListener(OnEndSessionClicked);

        SessionWebSocket.Instance.OnLeaderboardUpdate += HandleLeaderboardUpdate;
        SessionWebSocket.Instance.OnPlayerJoined      += HandlePlayerJoined;
        SessionWebSocket.Instance.OnSessionEnded      += HandleSessionEnded;
    }

    void OnDestroy()
    {
        // Guards against the socket singleton being destroyed first, e.g. during scene unload.
        if (SessionWebSocket.Instance == null) return;
        SessionWebSocket.Instance.OnLeaderboardUpdate -= HandleLeaderboardUpdate;
        SessionWebSocket.Instance.OnPlayerJoined      -= HandlePlayerJoined;
        SessionWebSocket.Instance.OnSessionEnded      -= HandleSessionEnded;
    }

    // ── SEND COACH MESSAGE ────────────────────────────────────────────────────
    void OnSendMessageClicked()
    {
        string message = messageInput.text.Trim();

        if (string.IsNullOrEmpty(message))
        {
            messageStatusText.text = "Please enter a message.";
            return;
        }

        SessionWebSocket.Instance.SendCoachMessage(message);
        messageInput.text = "";
        messageStatusText.text = "Message sent.";

        StartCoroutine(ClearStatusAfterDelay(messageStatusText, 2f));
    }

    // ── PAUSE / RESUME ────────────────────────────────────────────────────────
    void OnPauseClicked()
    {
        // SendPause takes no state argument, so only this local flag decides whether the button
        // reads Pause or Resume.
        _isPaused = !_isPaused;
        SessionWebSocket.Instance.SendPause();

        TextMeshProUGUI btnText = pauseButton.GetComponentInChildren<TextMeshProUGUI>();
        if (btnText) btnText.text = _isPaused ? "Resume" : "Pause";

        controlStatusText.text = _isPaused ? "Session paused." : "Session resumed.";
        StartCoroutine(ClearStatusAfterDelay(controlStatusText, 2f));
    }

    // ── END SESSION ───────────────────────────────────────────────────────────
    void OnEndSessionClicked()
    {
        // Disables all three buttons so the end sequence cannot be triggered twice; nothing
        // re-enables them because the scene changes.
        SetLoading(true);
        SessionWebSocket.Instance.SendSessionEnd();
        SessionWebSocket.Instance.Disconnect();
        StartCoroutine(EndSessionAndReturn());
    }

    IEnumerator EndSessionAndReturn()
    {
        // Half-second gap between the socket end/disconnect and the HTTP close plus scene change.
        yield return new WaitForSeconds(0.5f);

        string sessionCode = PlayerPrefs.GetString("active_session_code", "");
        // With no stored code the close call is skipped, but the scene change still happens.
        if (!string.IsNullOrEmpty(sessionCode))
        {
            SessionManager.Instance.CloseSession(sessionCode);
        }

        PlayerPrefs.DeleteKey("active_session_code");
        SceneManager.LoadScene("Main");
    }

    // ── SWS HANDLERS ─────────────────────────────────────────────────────────
    void HandlePlayerJoined(string nickname)
    {
        // A join only bumps the count; the next leaderboard update replaces it with the real entry
        // count.
        _playerCount++;
        UpdatePlayerCount();
    }

    void HandleLeaderboardUpdate(List<SessionWebSocket.LeaderboardEntry> leaderboard)
    {
        if (leaderboardContainer == null || leaderboardItemPrefab == null) return;

        // Clear existing entries
        foreach (Transform child in leaderboardContainer)
            Destroy(child.gameObject);

        // Populate new entries
        int rank = 1;
        // Rank follows list order, e.g. entries [Ann 30, Bo 20] produce "1. Ann" / "30" and "2.
        // Bo" / "20"; old children are only marked for destruction and disappear at the end of the
        // frame.
        foreach (var entry in leaderboard)
        {
            GameObject item = Instantiate(leaderboardItemPrefab, leaderboardContainer);
            TextMeshProUGUI[] texts = item.GetComponentsInChildren<TextMeshProUGUI>();

            // The prefab needs at least two TextMeshPro texts: the first in hierarchy order gets
            // rank and name, the second gets the score; items with fewer stay blank.
            if (texts.Length >= 2)
            {
                texts[0].text = $"{rank}. {entry.nickname}";
                texts[1].text = entry.score.ToString();
            }

            rank++;
        }

        _playerCount = leaderboard.Count;
        UpdatePlayerCount();
    }

    void HandleSessionEnded()
    {
        // Server-ended path: skips CloseSession and only forgets the code before returning to
        // Main.
        PlayerPrefs.DeleteKey("active_session_code");
        SceneManager.LoadScene("Main");
    }

    void UpdatePlayerCount()
    {
        if (playerCountText)
            playerCountText.text = $"{_playerCount} players";
    }

    void SetLoading(bool isLoading)
    {
        if (loadingIndicator) loadingIndicator.SetActive(isLoading);
        endSessionButton.interactable  = !isLoading;
        pauseButton.interactable       = !isLoading;
        sendMessageButton.interactable = !isLoading;
    }

    IEnumerator ClearStatusAfterDelay(TextMeshProUGUI text, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Unity's object check also covers a label destroyed during the delay, such as after a
        // scene change.
        if (text) text.text = "";
    }
}

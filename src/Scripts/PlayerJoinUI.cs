/*
 * Collects a session code and nickname, checks them and passes them to PlayerJoinManager, then
 * reacts to its success or failure events. On success it switches to the waiting-room panel and
 * subscribes to SessionWebSocket before connecting. The connect callback announces the player, and
 * the session-start callback launches the game. The join button stays disabled between the request
 * and its answer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerJoinUI : MonoBehaviour
{
    [Header("Input")]
    public GameObject sessionPanel;
    public TMP_InputField sessionCodeInput;
    public TMP_InputField nicknameInput;
    public Button joinButton;
    public TextMeshProUGUI statusText;

    [Header("Loading")]
    public GameObject loadingIndicator;
    public Com.garraro.esilience.Launcher launcher;

    [Header("Panel Switching")]
    public GameObject joinPanel;
    public GameObject waitingRoomPanel;

    private void Start()
    {
        joinButton.onClick.AddListener(OnJoinClicked);

        // Subscribed in Start and removed in OnDestroy, so the manager does not keep calling
        // handlers on a destroyed panel.
        PlayerJoinManager.Instance.OnJoinSuccess += HandleJoinSuccess;
        PlayerJoinManager.Instance.OnJoinFailed += HandleJoinFailed;
    }

    private void OnDestroy()
    {
        if (PlayerJoinManager.Instance == null) return;
        PlayerJoinManager.Instance.OnJoinSuccess -= HandleJoinSuccess;
        PlayerJoinManager.Instance.OnJoinFailed -= HandleJoinFailed;

        if (SessionWebSocket.Instance == null) return;
        SessionWebSocket.Instance.OnConnected -= HandleWSConnected;
        SessionWebSocket.Instance.OnSessionStarted -= HandleSessionStarted;
    }

    private void OnJoinClicked()
    {
        // The code is trimmed and upper-cased, so " ab12 " becomes "AB12"; the nickname is only
        // trimmed.
        string code = sessionCodeInput.text.Trim().ToUpper();
        string nick = nicknameInput.text.Trim();

        if (string.IsNullOrEmpty(code))
        {
            statusText.text = "Voer sessiecode in.";
            return;
        }
        if (string.IsNullOrEmpty(nick))
        {
            statusText.text = "Voer bijnaam in.";
            return;
        }

        // Stops repeat clicks until HandleJoinSuccess or HandleJoinFailed turns loading off again.
        SetLoading(true);
        statusText.text = "";

        PlayerJoinManager.Instance.JoinSession(code, nick);
    }

    private void HandleJoinSuccess(PlayerJoinManager.JoinResponse response)
    {
        SetLoading(false);
        statusText.text = "Doet mee als " + response.nickname + "!";

        // Switch to waiting room panel
        joinPanel.SetActive(false);
        waitingRoomPanel.SetActive(true);

        // Connect to the session: announce ourselves, and go to the game when the coach starts
        SessionWebSocket.Instance.OnConnected += HandleWSConnected;
        SessionWebSocket.Instance.OnSessionStarted += HandleSessionStarted;
        SessionWebSocket.Instance.Connect(response.session_code);
    }

    private void HandleWSConnected(string sessionCode)
    {
        SessionWebSocket.Instance.AnnouncePlayerJoined(PlayerJoinManager.Instance.Nickname);
    }

    private void HandleSessionStarted()
    {
        launcher.StartGame();
    }

    private void HandleJoinFailed(string error)
    {
        SetLoading(false);
        statusText.text = error;
    }

    private void SetLoading(bool isLoading)
    {
        // The indicator is optional: a missing one is skipped, and the button still toggles.
        if (loadingIndicator) loadingIndicator.SetActive(isLoading);
        joinButton.interactable = !isLoading;
    }
}

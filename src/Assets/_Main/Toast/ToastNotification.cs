/*
 * A singleton that shows one short message at a time on a panel that fades in, stays, and fades
 * out. Messages come from the public Show or from handlers attached to SessionWebSocket events
 * while the component is enabled, and each handler turns its event data into text. Calling Show
 * while a toast is running stops that toast's coroutine and starts a new one, so only the latest
 * message is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ToastNotification : MonoBehaviour
{
    public static ToastNotification Instance { get; private set; }

    [Header("Toast UI")]
    public GameObject toastPanel;
    public TextMeshProUGUI toastText;
    public float displayDuration = 3f;
    public float fadeDuration = 0.5f;

    private CanvasGroup _canvasGroup;
    private Coroutine _currentToast;

    void Awake()
    {
        // A duplicate destroys its own GameObject, so Instance stays the first one that awoke.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        _canvasGroup = toastPanel.GetComponent<CanvasGroup>();
        // The fades work through CanvasGroup alpha, so a CanvasGroup is added if the panel lacks
        // one.
        if (_canvasGroup == null)
            _canvasGroup = toastPanel.AddComponent<CanvasGroup>();

        toastPanel.SetActive(false);
    }

    void OnEnable()
    {
        // If no socket instance exists at enable time, no events are attached until the component
        // is enabled again.
        if (SessionWebSocket.Instance == null) return;

        SessionWebSocket.Instance.OnCoachMessage     += ShowCoachMessage;
        SessionWebSocket.Instance.OnMissionCompleted += ShowMissionCompleted;
        SessionWebSocket.Instance.OnSessionEnded     += ShowSessionEnded;
        SessionWebSocket.Instance.OnCoachPause       += ShowPaused;
    }

    void OnDisable()
    {
        if (SessionWebSocket.Instance == null) return;

        SessionWebSocket.Instance.OnCoachMessage     -= ShowCoachMessage;
        SessionWebSocket.Instance.OnMissionCompleted -= ShowMissionCompleted;
        SessionWebSocket.Instance.OnSessionEnded     -= ShowSessionEnded;
        SessionWebSocket.Instance.OnCoachPause       -= ShowPaused;
    }

    public void Show(string message)
    {
        // Stopping mid-fade leaves alpha where it was, and the new coroutine sets alpha back to 0
        // before fading in.
        if (_currentToast != null)
            StopCoroutine(_currentToast);

        _currentToast = StartCoroutine(ShowToastCoroutine(message));
    }

    // ========== AUTO HANDLERS ==========

    void ShowCoachMessage(string text)
    {
        Show($"?? Coach: {text}");
    }

    void ShowMissionCompleted(string nickname, int mission, int score)
    {
        Show($"?? {nickname} completed Mission {mission}! ({score} pts)");
    }

    void ShowSessionEnded()
    {
        Show("Session ended by coach.");
    }

    void ShowPaused()
    {
        Show("? Coach paused the session.");
    }

    // ========== COROUTINE ==========

    IEnumerator ShowToastCoroutine(string message)
    {
        toastText.text = message;
        toastPanel.SetActive(true);

        // Fade in
        _canvasGroup.alpha = 0f;
        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Alpha rises in a straight line; with fadeDuration 0.5, t = 0.25 gives alpha 0.5.
            // With fadeDuration 0, the loop is skipped.
            _canvasGroup.alpha = t / fadeDuration;
            yield return null;
        }
        // The last frame's t can pass fadeDuration, so alpha is set to exactly 1 here.
        _canvasGroup.alpha = 1f;

        // The fades and this wait all use scaled time, so a toast lasts about 2 × fadeDuration +
        // displayDuration, which is 4 seconds with the defaults.
        yield return new WaitForSeconds(displayDuration);

        // Fade out
        t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            _canvasGroup.alpha = 1f - (t / fadeDuration);
            yield return null;
        }

        toastPanel.SetActive(false);
        // Alpha is left at 0, so the next toast starts hidden.
        _canvasGroup.alpha = 0f;
    }
}

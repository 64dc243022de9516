/*
 * Runs one timed multiple-choice question inside a popup panel. PresentQuiz stores the payload and
 * callbacks, fills the texts, starts music, opens the popup and launches a one-second countdown
 * that blinks the background from five seconds on. A button press through OnAnswer or the count
 * reaching zero leads to ShowResult, which shows the good or bad section and, after
 * autoCloseDelay, reports the outcome to the completion callback. The panel is closed, and the
 * continue callback run, only when a continue button is pressed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class QuizManager : MonoBehaviour
{
    [Header("Popup / Panel")]
    [Tooltip("Root object of the quiz panel (the one your Popup script opens/closes).")]
    public GameObject panelRoot; // Assign your popup root GameObject

    Coroutine _safeOpenCo;

    [Header("UI Refs")]
    public Image backgroundImage;
    public TMP_Text countdownTMP;
    public TMP_Text questionTMP;
    public TMP_Text[] answerTMPs = new TMP_Text[4];
    public Button[] answerButtons = new Button[4];
    [Header("Continue Buttons")]
    public Button goodContinueButton;
    public Button badContinueButton;

    [Header("Show/Hide Objects")]
    [Tooltip("Container that holds the question + answers.")]
    public GameObject questionsRoot;
    [Tooltip("Shown when the answer is correct.")]
    public GameObject goodAnswerObject;
    public TMP_Text goodExplanationTMP;
    [Tooltip("Shown when the answer is wrong or timed out.")]
    public GameObject badAnswerObject;
    public TMP_Text badExplanationTMP;

    [Header("Audio")]
    public AudioSource musicSource;
    public AudioClip defaultMusic;
    public AudioSource sfxSource;
    public AudioClip tickClip, correctClip, wrongClip;

    [Header("Timing & Style")]
    public int fallbackDurationSeconds = 20;
    public Color blinkColor = new Color(0.9f, 0f, 0f, 1f);
    public Color normalBGColor;
    public float blinkInterval = 0.25f;
    public float autoCloseDelay = 1.25f;

    /// <summary>
    /// State of the quiz in progress. PresentQuiz overwrites all of it, and _answered is the flag
    /// that ends the countdown, the blink loop and further scoring.
    /// </summary>
    QuizPayload _activePayload;
    Action<bool> _onComplete;
    Coroutine _countdownCo, _blinkCo;
    bool _answered;
    int _timeLeft;
    Action _onContinue;

    void Awake()
    {
        // Wire answers
        for (int i = 0; i < answerButtons.Length; i++)
        {
            // Copies the loop counter so each listener keeps its own button index instead of
            // sharing i, which ends at the array length.
            int idx = i;
            if (answerButtons[i] != null)
            {
                // Clearing first leaves this handler as the only listener on the button.
                answerButtons[i].onClick.RemoveAllListeners();
                answerButtons[i].onClick.AddListener(() => OnAnswer(idx));
            }
        }

        // Start hidden
        ResetVisuals();

        // Close the popup explicitly on awake
        if (panelRoot)
        {
            var popupCtrl = panelRoot.GetComponent<Ricimi.Popup>();
            popupCtrl.Close();
        }

        // Wire continue buttons
        if (goodContinueButton != null)
        {
            goodContinueButton.onClick.RemoveAllListeners();
            goodContinueButton.onClick.AddListener(OnContinuePressed);
        }
        if (badContinueButton != null)
        {
            badContinueButton.onClick.RemoveAllListeners();
            badContinueButton.onClick.AddListener(OnContinuePressed);
        }
    }

    /// <summary>
    /// Stopping all coroutines also cancels a pending CoFinish. A panel disabled within
    /// autoCloseDelay of the result therefore never reports it through the completion callback.
    /// </summary>
    void OnDisable()
    {
        // stop blink/countdown if panel gets disabled
        StopAllCoroutines();
        _countdownCo = null;
        _blinkCo = null;
    }


    /// <summary>
    /// Present a quiz and play countdown until answer or timeout.
    /// </summary>
    public void PresentQuiz(QuizPayload payload, Action<bool> onComplete = null, Action onContinue = null)
    {
        _activePayload = payload;
        _onComplete = onComplete;
        _onContinue = onContinue;

        _answered = false;

        // Question + answers
        if (questionTMP) questionTMP.text = payload.question;

        for (int i = 0; i < answerTMPs.Length; i++)
        {
            // Slots without a text component are skipped, and slots beyond the payload's answers
            // are blanked. For example, three answers leave the fourth text empty, but its button
            // stays clickable.
            if (answerTMPs[i] == null) continue;

            if (payload.answers != null && i < payload.answers.Length)
                answerTMPs[i].text = payload.answers[i];
            else
                answerTMPs[i].text = ""; // empty if not provided
        }

        // Prepare visuals
        ResetVisuals();

        // Music (override if provided)
        var clipToUse = payload.musicOverride ? payload.musicOverride : defaultMusic;
        // Unity's object check picks defaultMusic when the payload has no override. A null clip is
        // still assigned but leaves the source silent.
        if (musicSource)
        {
            musicSource.clip = clipToUse;
            musicSource.loop = true;
            if (clipToUse != null) musicSource.Play();
        }

        // Popup system
        panelRoot.GetComponent<Ricimi.Popup>().Open();

        // Countdown
        _timeLeft = payload.durationSeconds > 0 ? payload.durationSeconds : fallbackDurationSeconds;
        // A payload duration of 0 or less falls back to fallbackDurationSeconds. With 20, the
        // label starts at 20 and the timeout comes after 20 one-second waits.
        _countdownCo = StartCoroutine(CoCountdown());
    }

    void ResetVisuals()
    {
        if (questionsRoot) questionsRoot.SetActive(true);

        if (goodAnswerObject) goodAnswerObject.SetActive(false);
        if (badAnswerObject) badAnswerObject.SetActive(false);
        SetButtonsInteractable(true);
        // Each reset records the background's current colour as the one that the blink and the
        // timeout restore.
        if (backgroundImage) normalBGColor = backgroundImage.color;

        if (countdownTMP) countdownTMP.text = "";
        if (goodExplanationTMP) goodExplanationTMP.text = "";
        if (badExplanationTMP) badExplanationTMP.text = "";
    }

    void SetButtonsInteractable(bool on)
    {
        foreach (var b in answerButtons)
            if (b) b.interactable = on;
    }

    IEnumerator CoCountdown()
    {
        UpdateCountdownLabel(_timeLeft);

        // Ticks once per second and updates the label. The blink starts the first time the count
        // lands exactly on 5.
        while (_timeLeft > 0 && !_answered)
        {
            yield return new WaitForSeconds(1f);
            _timeLeft--;

            // sfx tick
            if (sfxSource && tickClip)
                sfxSource.PlayOneShot(tickClip);

            UpdateCountdownLabel(_timeLeft);

            // start blink when at 5s
            if (_timeLeft == 5 && _blinkCo == null)
                _blinkCo = StartCoroutine(CoBlinkBG());
        }

        // time is up (or answered)
        if (_blinkCo != null)
        {
            StopCoroutine(_blinkCo);
            _blinkCo = null;
        }

        if (backgroundImage)
            backgroundImage.color = normalBGColor; // reset

        // OnAnswer stops this coroutine itself, so this point is reached by running out of time,
        // which is scored as wrong.
        if (!_answered)
        {
            // timeout -> wrong
            ShowResult(false);
        }
    }

    IEnumerator CoBlinkBG()
    {
        bool toggle = false;
        // Alternates every blinkInterval, starting with the normal colour, as long as 1 to 5
        // seconds remain and no answer has been given.
        while (!_answered && _timeLeft > 0 && _timeLeft <= 5)
        {
            if (backgroundImage)
                backgroundImage.color = toggle ? blinkColor : normalBGColor;

            toggle = !toggle;
            yield return new WaitForSeconds(blinkInterval);
        }

        if (backgroundImage)
            backgroundImage.color = normalBGColor;
    }

    void UpdateCountdownLabel(int secondsLeft)
    {
        if (!countdownTMP) return;
        // mm:ss or just seconds; here we’ll do seconds only
        countdownTMP.text = secondsLeft.ToString();
    }

    void OnAnswer(int idx)
    {
        // Stops a second press from being scored. After a timeout, the buttons are disabled
        // instead.
        if (_answered) return;
        _answered = true;

        // stop countdown + blink
        if (_countdownCo != null)
        {
            StopCoroutine(_countdownCo);
            _countdownCo = null;
        }
        if (_blinkCo != null)
        {
            StopCoroutine(_blinkCo);
            _blinkCo = null;
        }

        if (backgroundImage)
            backgroundImage.color = normalBGColor;

        bool correct = false;

        if (_activePayload != null)
        {
            // The payload constructor clamps correctIndex into the range of the answers, so a
            // blank extra slot is always wrong, such as index 3 with three answers.
            correct = (idx == _activePayload.correctIndex);
        }
        else
        {
            Debug.LogWarning("[QuizManager] OnAnswer called but _activePayload is null.");
        }

        ShowResult(correct);
    }

    void ShowResult(bool correct)
    {
        SetButtonsInteractable(false);

        // Hide question container
        if (questionsRoot) questionsRoot.SetActive(false);

        // Explanation (optional)
        string explanation = (_activePayload != null && !string.IsNullOrEmpty(_activePayload.explanation))
            ? _activePayload.explanation
            : "";

        // Both explanation texts get the same string, so whichever section is shown has it.
        if (goodExplanationTMP != null) goodExplanationTMP.text = explanation;
        if (badExplanationTMP != null) badExplanationTMP.text = explanation;

        // Stop quiz music
        if (musicSource && musicSource.isPlaying) musicSource.Stop();

        // Feedback sfx
        if (sfxSource)
        {
            if (correct && correctClip) sfxSource.PlayOneShot(correctClip);
            if (!correct && wrongClip) sfxSource.PlayOneShot(wrongClip);
        }

        // Show the proper panel section
        if (goodAnswerObject) goodAnswerObject.SetActive(correct);
        if (badAnswerObject) badAnswerObject.SetActive(!correct);

        // The panel stays open after the callback fires; closing is left to the continue buttons.
        StartCoroutine(CoFinish(correct));
    }

    void OnContinuePressed()
    {
        // Close the quiz panel
        if (panelRoot != null)
        {
            panelRoot.GetComponent<Ricimi.Popup>().Close();
        }

        // Also hard-deactivate to be 100% sure nothing spins
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }

        // Fire continue callback
        var cb = _onContinue;
        // Cleared before invoking, so a second press does nothing and a callback that starts a new
        // quiz keeps the continue action it sets.
        _onContinue = null;
        cb?.Invoke();
    }
    

    IEnumerator CoFinish(bool correct)
    {
        // Give a moment to read feedback, then invoke callback
        yield return new WaitForSeconds(autoCloseDelay);
        // Fires after autoCloseDelay seconds, 1.25 by default, whether or not a continue button
        // has been pressed yet.
        _onComplete?.Invoke(correct);
    }


 }

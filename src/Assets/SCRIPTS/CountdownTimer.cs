/*
 * Runs the end-game flow: a delayed intro popup, a per-second countdown with escalating tick
 * effects, and a closing window whose text depends on mission progress. OpenEventWindow waits
 * delayBeforeStart seconds, then shows the message box, zeroes the net budget through gameflow and
 * adds an advisor-dialogue listener to the start button. StartCountdown runs CountdownRoutine,
 * which counts down from wonSeconds and fires parallel color, scale, shake and vignette coroutines
 * on each tick. At zero it calls OpenClosingWindow, which calls StopCountdown to stop the looping
 * audio, reset the text color and hide the message box. isRunning and countdownCoroutine are the
 * shared state that guards against starting twice.
 */
using System.Collections;
using Photon.Pun;
using Ricimi;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class CountdownTimer : MonoBehaviour
{
  [SerializeField] private GameFlowManager gameflow;
  public CameraShaker cameraShaker;
  public Image redVignette;

    [Header("UI Elements")]
    public GameObject messageBox;
    private TextMeshProUGUI messageBoxText;
    public TextMeshProUGUI countdownText;
    public GameObject closingWindow;
    public TextMeshProUGUI closingWindowTitle;
    public TextMeshProUGUI closingWindowText;
    
    [SerializeField] private Button startButton;

    [Header("Timing")]
    private float delayBeforeStart = 6f; // 6 seconds as default
    /// <summary>
    /// Starting value, in seconds, that CountdownRoutine counts down from.
    /// </summary>
    public int wonSeconds;

    [Header("Audio")]
    public AudioClip tickSound;
    private AudioSource audioSource;

    [Header("Text Flashing")]
    public Color normalColor = Color.white;
    public Color flashColor = Color.red;
    public float flashDuration = 0.3f;

    public bool isRunning = false;
    private Coroutine countdownCoroutine;
    
    private CultureInfo culture;
    
    /// <summary>
    /// Sets the current thread's culture to nl-NL, so it affects all culture-dependent formatting
    /// on that thread, not only this class's own number formatting.
    /// </summary>
    public CountdownTimer()
    {
        CultureInfo NLculture = CultureInfo.GetCultureInfo("nl-NL");
        CultureInfo.CurrentCulture = NLculture;
        culture = NLculture;
    
    }
    

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        // Takes the third TextMeshProUGUI found under messageBox, in hierarchy order; indexing
        // throws if fewer than three exist.
        messageBoxText = messageBox.GetComponentsInChildren<TextMeshProUGUI>()[2];
        string warningString;
        // The price threshold comes from SessionSettings when that instance exists, otherwise from
        // PlayerPrefs, with both falling back to 0. "N2" in nl-NL uses a comma decimal separator,
        // so 0.25 is shown as "0,25".
        if(SessionSettings.Instance != null) {
        warningString = SessionSettings.Instance.GetFloat("energyPriceThreshold2", 0f).ToString("N2",culture);
        }else{
        warningString = PlayerPrefs.GetFloat("energyPriceThreshold2").ToString("N2",culture);
        }
        messageBoxText.text = "Globale onrust heerst door de toenemende dreiging dat dictator Moetdit het energienet gaat aanvallen. Het is noodzakelijk om 100% lokaal in onze eigen energie te voorzien en zo niet langer afhankelijk te zijn van (inter)nationale energiestromen. \r\n\r\nMaar het moet niet onbetaalbaar worden. Zorg voor een maximale energieprijs van €"+warningString+" per kWh.\r\n\r\nZorg snel voor rust in je stad!";
    }

    public void StartCountdown() //start button
    {
        print("start countdown called, isRunning: "+isRunning);
        // Ignores repeated calls while a countdown is already running.
        if (!isRunning)
        {
            countdownCoroutine = StartCoroutine(CountdownRoutine());
        }
    }

    IEnumerator AdvisorMessage()
    {
        yield return new WaitForSeconds(10);
        gameflow.AdvisorDialogue(8);
    }

    public void OpenEventWindow()
    {
        
        StartCoroutine(EventWindow());
    }

    IEnumerator EventWindow()
    {
        yield return new WaitForSeconds(delayBeforeStart);
        if (messageBox != null)
        {
            print("message box should show");
            messageBox.SetActive(true);
            messageBox.GetComponent<Popup>().Open();
            messageBox.GetComponent<AudioSource>().Play();
            gameflow.SetNetbudgetToZero();
            // From then on, a start button click also opens advisor dialogue 8, alongside any
            // listeners the button already has.
            startButton.onClick.AddListener(delegate () { gameflow.AdvisorDialogue(8); });
        }
    }

    IEnumerator CountdownRoutine()
    {
        isRunning = true;
        print("countdown should start");
        audioSource.Play();
        audioSource.loop = true;

        // If wonSeconds is zero or negative the loop body never runs, and the display goes
        // straight to 00:00 before the closing window opens.
        for (int timeLeft = wonSeconds; timeLeft > 0; timeLeft--)
        {
            UpdateCountdownDisplay(timeLeft);

            // Ticking logic: tick every 60s above one minute, every 10s in the last minute, every second in the last 10s
            if (timeLeft % 60 == 0 && timeLeft > 60)
            {
                TriggerTick();
            }
            else if (timeLeft <= 60 && timeLeft % 10 == 0 && timeLeft > 10)
            {
                TriggerTick();
            }
            else if (timeLeft <= 10)
            {
                TriggerTick();
            }

            // WaitForSeconds uses scaled time, so a time scale of zero also pauses the countdown.
            yield return new WaitForSeconds(1);
        }

        // Displays 00:00 explicitly, because the loop exits before it can show zero.
        UpdateCountdownDisplay(0);
        OnCountdownFinished();
        isRunning = false;
    }



    private void TriggerTick()
    {
        StartCoroutine(FlashTextColor());
        StartCoroutine(PulseText());
        if (cameraShaker != null)
        {
            cameraShaker.TriggerShake();
        }
        if (redVignette != null)
        {
            StartCoroutine(FlashVignette());
        }
    }
    
    

    private IEnumerator FlashTextColor()
    {
         // The text stays in flashColor for flashDuration seconds, 0.3 by default.
         countdownText.color = flashColor; // Flash red or any color 
         yield return new WaitForSeconds(flashDuration);
         countdownText.color = normalColor;
    }

    private void UpdateCountdownDisplay(int secondsLeft)
    {
        // Example: 125 seconds gives 2 minutes and 5 seconds, shown as "02:05". Minutes are not
        // capped, so 6000 seconds shows "100:00".
        int minutes = secondsLeft / 60;
        int seconds = secondsLeft % 60;
        countdownText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    private void OnCountdownFinished()
    {
        OpenClosingWindow();
    }

    public void OpenClosingWindow()
    {
        print("open closing window called");
        // Without a closingWindow, nothing happens, and the countdown is not stopped.
        if (closingWindow != null)
        {
            StopCountdown();
            // The player wins only if missionsCompleted sums to exactly 7; any other total shows
            // GAME OVER.
            if (gameflow.missionsCompleted.Sum() == 7)
            {
                closingWindow.SetActive(true);
                closingWindowTitle.text = "GEFELICITEERD";
                closingWindowText.text = "Gefeliciteerd! Je hebt je stad gered van de energiecrisis. Als één van de weinige steden in het land kan je jouw bewoners voorzien van stabiele, betaalbare en duurzame energie.\r\n\r\nDit is het einde van de Local Heroes sessie. Speel binnenkort het spel nog een keer om nieuwe uitdagingen aan te gaan, een competitie te houden met andere teams of een andere casus uit te proberen.\r\n\r\nTot de volgende keer!";
            }                
            else
            {
                closingWindow.SetActive(true);
                closingWindowTitle.text = "GAME OVER";
                closingWindowText.text = "Oei, je hebt de energiecrisis niet kunnen oplossen. Bewoners zitten nu regelmatig zonder stroom en je bent afhankelijk geworden van de eisen van dictator Moetdit. \r\n\r\nGelukkig is dit een spel en kan je het gewoon opnieuw proberen. Dit is het einde van de Local Heroes sessie. Speel binnenkort het spel nog een keer om nieuwe uitdagingen aan te gaan, een competitie te houden met andere teams of een andere casus uit te proberen.\r\n\r\nTot de volgende keer!";
            }
        }
    }

    public void StopCountdown()
    {
        print("stop countdown called");
        // Has no effect unless a countdown coroutine is running and tracked.
        if (isRunning && countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
            isRunning = false;
            print("audio should stop");
            audioSource.loop = false;
            audioSource.Stop();
            countdownText.color = normalColor; // Reset color
            if (messageBox != null)
            {
                messageBox.SetActive(false);
            }
        }
    }

    private IEnumerator PulseText()
    {
        // Enlarges the text by 20% for 0.1 s, then returns it to unit scale.
        countdownText.transform.localScale = Vector3.one * 1.2f;
        yield return new WaitForSeconds(0.1f);
        countdownText.transform.localScale = Vector3.one;
    }
    
    private IEnumerator FlashVignette()
    {
        Color originalColor = redVignette.color;
        // Keeps the vignette's RGB and sets its alpha to 0.5 for 0.2 s, then restores the captured
        // color.
        Color targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0.5f);

        redVignette.color = targetColor;
        yield return new WaitForSeconds(0.2f);
        redVignette.color = originalColor;
    }
}

/*
 * Maps real elapsed time, minus paused spans, onto a game calendar in which a game year lasts
 * minutesPerYear real minutes, and pushes each hour to the sun and the dashboard. StartTimeManager
 * stamps the start and launches CheckTime, which every 5 seconds derives year, month, day and hour
 * from the elapsed minutes and sets the season from gameMonth; SetTimeAtStartup does the same once
 * and seeds gameMonth. The currentHour setter counts game days and fires the sky update. Pause and
 * resume events from PauseManager accumulate the time left out of the calendar.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Unity.Profiling;
using UnityEngine.Profiling;

/// <summary>
/// A concrete subclass of UnityEvent&lt;int&gt;, so the event type can be serialized.
/// </summary>
[Serializable]
public class IntEvent : UnityEvent<int> { }
public class TimeManagement : MonoBehaviour
{
    [SerializeField] private DataManager dataManager;
    [SerializeField] Clock clock;
    [SerializeField] SunPosition sunPosition;
    [SerializeField] WeatherManagement weatherManagement;
    [SerializeField]
    UI_UpdateDashboard UI_UpdateDashboard;
    IEnumerator coroutine;
    [NonSerialized]
    public int minutesPerYear = 1440; //24 * 60
    [NonSerialized]
    public DateTime startTime = new DateTime();
    [NonSerialized]
    public DateTime currentTime = new DateTime();
    [NonSerialized]
    public int currentMinute = new int();

    [NonSerialized]
    public int currentYear = new int();
    /// <summary>
    /// Sum of completed pause spans, subtracted from elapsed time so pauses don't advance the
    /// calendar.
    /// </summary>
    TimeSpan _totalPaused = TimeSpan.Zero;
    private DateTime? _pauseStart;

    [NonSerialized]
    public float radialTimerValue;
    /// <summary>
    /// Month handed to the sun and used for the season; it starts at 3 and is advanced by the
    /// currentHour setter, apart from currentMonth.
    /// </summary>
    int gameMonth;

    public int currentSeason { get { return _currentSeason; } set { _currentSeason = value; } }
    private int _currentSeason;

    [NonSerialized]
    public IntEvent monthChangeEvent;
    public int currentMonth { get { return _currentMonth; } set { _currentMonth = value; } }
    private int _currentMonth;

    [NonSerialized]
    public IntEvent dayChangeEvent;
    public int nthDay { get { return _nthDay; } set { _nthDay = value; } }
    private int _nthDay;

    [NonSerialized]
    public IntEvent hourChangeEvent;
    /// <summary>
    /// Entering hour 1 from any other hour counts a new day and advances gameMonth, wrapping 13 to
    /// 1, so gameMonth steps once per game day. Once the game is loaded, every assignment,
    /// including the same hour again on each tick, starts a sky update and refreshes the dashboard.
    /// </summary>
    public int currentHour { get { return _currentHour; } set { int previousHour = _currentHour; _currentHour = value; if (currentHour == 1 && previousHour != 1) { nthDay += 1; gameMonth++; if (gameMonth == 13) { gameMonth = 1; } } if (dataManager.gameLoaded) { sunPosition.UpdatingSky(gameMonth, currentHour); UI_UpdateDashboard.UpdateTimeAndDay(nthDay, currentHour, currentSeason); } } }
    private int _currentHour;

    public int currentDay { get { return _currentDay; } set { _currentDay = value; } }
    private int _currentDay;
    void Awake()
    {
        // Created in Awake so that StartTimeManager can start it; 5 seconds between checks is half
        // a game hour.
        coroutine = CheckTime(5f);
    }

    void Start()
    {
        if (dayChangeEvent == null)
        {
            dayChangeEvent = new IntEvent();
        }

        if (monthChangeEvent == null)
        {
            monthChangeEvent = new IntEvent();
        }
    }

    /// <summary>
    /// Must run before SetTimeAtStartup, which measures from startTime; with DateTime's default
    /// value the elapsed time would span centuries.
    /// </summary>
    public void StartTimeManager()
    {
        startTime = DateTime.Now;
        StartCoroutine(coroutine);
    }



    public void SetTimeAtStartup()
    {
        currentTime = DateTime.Now;
        TimeSpan ts = currentTime - startTime - _totalPaused;
        // Integer division makes 1440/4 = 360, so the offset is 360.8 minutes: at zero elapsed
        // time exactCurrentYear is about 0.2506, giving month 4.0067 → 4, day 1.2 → 1 and hour 5.8
        // → 5.
        float offset = (minutesPerYear / 4) + .8f;

        float exactCurrentYear = ((float)ts.TotalMinutes + offset) / minutesPerYear;

        currentYear = (int)Math.Floor(exactCurrentYear);

        float exactCurrentMonth = (exactCurrentYear - currentYear) * 12 + 1;

        currentMonth = (int)Math.Floor(exactCurrentMonth);
        // Set before currentHour so that the setter's sky update uses month 3, or 4 if the derived
        // hour is 1.
        gameMonth = 3; //start in spring
        float exactCurrentDay = (exactCurrentMonth - currentMonth) * 30 + 1;
        currentDay = (int)Math.Floor(exactCurrentDay);

        if (currentMonth == 2)
        {
            if (currentDay > 28) { currentDay = 28; }
        }


        // Hours come out in 1..24; SunPosition folds 24 to 0.
        float exactCurrentHour = (exactCurrentDay - currentDay) * 24 + 1;
        currentHour = (int)Math.Floor(exactCurrentHour);
        // Falls from about 0.975 at the start to 0 after 10 game years, and below 0 after that.
        radialTimerValue = 1 - (exactCurrentYear / 10);
    }

    void UpdateMonthAndSeason()
    {
        // Increments without wrapping; a month of 13 matches no case and leaves the season
        // unchanged.
        currentMonth = currentMonth + 1;

        switch (currentMonth)
        {
            case 3:
                currentSeason = 1;
                break;
            case 4:
                currentSeason = 1;
                break;
            case 5:
                currentSeason = 1;
                break;
            case 6:
                currentSeason = 2;
                break;
            case 7:
                currentSeason = 2;
                break;
            case 8:
                currentSeason = 2;
                break;
            case 9:
                currentSeason = 3;
                break;
            case 10:
                currentSeason = 3;
                break;
            case 11:
                currentSeason = 3;
                break;
            case 12:
                currentSeason = 4;
                break;
            case 1:
                currentSeason = 4;
                break;
            case 2:
                currentSeason = 4;
                break;
        }


    }

    IEnumerator CheckTime(float waitTime)
    {

        while (true)
        {
            currentTime = DateTime.Now;
            TimeSpan ts = currentTime - startTime - _totalPaused;
            float offset = (minutesPerYear / 4) + .8f;
            float exactCurrentYear = ((float)ts.TotalMinutes + offset) / minutesPerYear;


            currentYear = (int)Math.Floor(exactCurrentYear);

            float exactCurrentMonth = (exactCurrentYear - currentYear) * 12 + 1;
            currentMonth = (int)Math.Floor(exactCurrentMonth);

            float exactCurrentDay = (exactCurrentMonth - currentMonth) * 30 + 1;

            // currentDay is written only when the floored day differs; the hour below uses the
            // stored value either way.
            if (currentDay != (int)Math.Floor(exactCurrentDay))
            {


                currentDay = (int)Math.Floor(exactCurrentDay);
            }

            float exactCurrentHour = (exactCurrentDay - currentDay) * 24 + 1;
            // Assigned on every tick, so the setter's sky and dashboard updates run every 5
            // seconds even when the hour is unchanged.
            currentHour = (int)Math.Floor(exactCurrentHour);
            radialTimerValue = 1 - (exactCurrentYear / 10);
            // The season follows gameMonth, not currentMonth: 3–5 gives 1, 6–8 gives 2, 9–11 gives
            // 3, and 12, 1 and 2 give 4.
            switch (gameMonth)
            {
                case 3:
                    currentSeason = 1;
                    break;
                case 4:
                    currentSeason = 1;
                    break;
                case 5:
                    currentSeason = 1;
                    break;
                case 6:
                    currentSeason = 2;
                    break;
                case 7:
                    currentSeason = 2;
                    break;
                case 8:
                    currentSeason = 2;
                    break;
                case 9:
                    currentSeason = 3;
                    break;
                case 10:
                    currentSeason = 3;
                    break;
                case 11:
                    currentSeason = 3;
                    break;
                case 12:
                    currentSeason = 4;
                    break;
                case 1:
                    currentSeason = 4;
                    break;
                case 2:
                    currentSeason = 4;
                    break;
            }

            yield return new WaitForSeconds(waitTime);
        }
    }

    void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable keeps the static events from calling
        // a disabled or destroyed manager.
        PauseManager.OnPaused += HandlePaused;
        PauseManager.OnResumed += HandleResumed;
    }
    void OnDisable()
    {
        PauseManager.OnPaused -= HandlePaused;
        PauseManager.OnResumed -= HandleResumed;
    }

    /// <summary>
    /// A second pause before a resume overwrites the start, so only the latest span is counted.
    /// </summary>
    private void HandlePaused() => _pauseStart = DateTime.Now;

    // Called when any paused state ends
    private void HandleResumed()
    {
        // While paused the elapsed time still grows; on resume the whole span is subtracted at
        // once, so the derived time drops back to where it stood when the pause began.
        if (_pauseStart.HasValue)
        {
            _totalPaused += DateTime.Now - _pauseStart.Value;
            _pauseStart = null;
        }
    }

}

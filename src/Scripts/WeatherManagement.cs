/*
 * Simulates each day's weather by dice rolls against monthly chances set in the inspector, and
 * shows the result in the scene. CheckWeather rolls rain, sun and extreme heat for
 * timeManagement.currentMonth, then picks the icon and toggles the rain effect, while
 * ActivateNightMode swaps fireflies and ambience. A coroutine re-applies the seasonal particle
 * objects every ten seconds. WasExtremeDrought replays missed days with the same rolls and judges
 * drought from the longest streaks.
 */
using System.Collections;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class WeatherManagement : MonoBehaviour
{
    [SerializeField]
    TimeManagement timeManagement;

    AudioManager audioManager;
    
    // Extreme Heat
    [SerializeField]
    private int nExtremeHeatDaysInSummer;
    private bool isExtremeHeat;

    // Zon
    [SerializeField]
    List<int> sunPercentEachMonth;
    private bool isSunny;

    // Regen
    [SerializeField]
    List<int> nRainyDaysEachMonth;
    private bool isRaining;

    GameObject dust;
    GameObject leaves;
    GameObject autumnLeaves;
    GameObject snow;
    GameObject butterflies;
    GameObject fireflies;
    GameObject rain;

    [SerializeField]
    private Light sun;
    [SerializeField]
    private Image weatherIcon;

    IEnumerator coroutine;
    Sprite[] weatherAtlas;
    
    void Awake()
    {
        audioManager = FindObjectOfType<AudioManager>();

        if (audioManager == null)
        {
            Debug.LogError("[BaseGameManager] AudioManager not found in scene!");
        }
        
        {
            // Effects are found by child index, so the hierarchy order matters: 0 dust, 2 autumn
            // leaves, 3 snow, 4 butterflies, 5 fireflies, 6 rain. Index 1 is not read here.
            dust = transform.GetChild(0).gameObject;
            autumnLeaves = transform.GetChild(2).gameObject;
            snow = transform.GetChild(3).gameObject;
            butterflies = transform.GetChild(4).gameObject;
            fireflies = transform.GetChild(5).gameObject;
            rain = transform.GetChild(6).gameObject;
        }

        dust.SetActive(false);
        autumnLeaves.SetActive(false);
        snow.SetActive(false);
        butterflies.SetActive(false);
        fireflies.SetActive(false);
        rain.SetActive(false);

        // Icons are later picked from this array by sprite name with Single, which throws if a
        // name matches no sprite or more than one.
        weatherAtlas = Resources.LoadAll<Sprite>("Textures/GUI/weatherIcons");
    }
    
    void Start()
    {
        coroutine = updateParticleSystem(10.0f);
        StartCoroutine(coroutine);

        SetWeatherAtStartup();
    }

    void SetWeatherAtStartup()
    {
        // Until CheckWeather first runs, the icon shows the night cloudy sprite.
        var weatherImage = weatherAtlas.Single(s => s.name == "nightCloudy");
        weatherIcon.sprite = weatherImage;
    }

    /// <summary>
    /// Returns an already completed task, and all the work runs synchronously on the caller's
    /// thread. Because every day is rolled again, two calls with the same arguments can disagree.
    /// </summary>
    public Task<bool> WasExtremeDrought(int missedDays, int startDay, int startMonth)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        int tempDay = startDay;
        int tempMonth = startMonth;

        bool[] rainDays = new bool[missedDays];
        bool[] extremeHeatDays = new bool[missedDays];

        for (int i = 0; i < missedDays; i++)
        {
            // The day advances before sampling, so the first rolled day is the one after startDay,
            // and months are treated as 30 days. Example: startDay 30 and startMonth 12 roll day 1
            // of month 1 first.
            tempDay++;
            if (tempDay == 31)
            {
                tempDay = 1;
                tempMonth++;
                if (tempMonth == 13)
                {
                    tempMonth = 1;
                }
            }

            rainDays[i] = IsItRaining(tempMonth);
            extremeHeatDays[i] = IsExtremeHeat(tempMonth);
        }

        int boolListFalseCounter = BoolCounter(rainDays, false);
        int boolListTrueCounter = BoolCounter(extremeHeatDays, true);

        // A drought is reported when the longest run of days without rain reaches 14, or the
        // longest run of extreme-heat days reaches 2.
        if (boolListFalseCounter >= 14 || boolListTrueCounter >= 2)
        {
            tcs.SetResult(true);
        }
        else
        {
            tcs.SetResult(false);
        }
        
        return tcs.Task;

    }

    public void CheckWeather(bool isDay)
    {
        isRaining = IsItRaining(timeManagement.currentMonth);
        isSunny = IsItSunny(timeManagement.currentMonth);
        isExtremeHeat = IsExtremeHeat(timeManagement.currentMonth);

        // Seasonal effects are switched off here and come back on the coroutine's next tick, up to
        // ten seconds later. Fireflies are left to ActivateNightMode.
        dust.SetActive(false);
        autumnLeaves.SetActive(false);
        snow.SetActive(false);
        butterflies.SetActive(false);
        rain.SetActive(false);
        weatherIcon.GetComponent<Image>().enabled = true;

        //Set weather icon 
        if (!isRaining && !isSunny)
        {
            if (isDay)
            {
                var weatherImage = weatherAtlas.Single(s => s.name == "cloudy");
                weatherIcon.sprite = weatherImage;
            }
            else
            {
                var weatherImage = weatherAtlas.Single(s => s.name == "nightCloudy");
                weatherIcon.sprite = weatherImage;
            }
        }
        else if (isRaining && !isSunny)
        {
            rain.SetActive(true);

            var weatherImage = weatherAtlas.Single(s => s.name == "rainy");

            weatherIcon.sprite = weatherImage;
        }
        else if (!isRaining && isSunny)
        {
            if (isDay)
            {
                var weatherImage = weatherAtlas.Single(s => s.name == "sunny");
                weatherIcon.sprite = weatherImage;
            }
            else
            {
                var weatherImage = weatherAtlas.Single(s => s.name == "nightMoon");
                weatherIcon.sprite = weatherImage;
            }
        }
        else if (isRaining && isSunny)
        {
            // When rain and sun roll together, rain wins and the icon shows rainy whatever the
            // time of day.
            rain.SetActive(true);

            var weatherImage = weatherAtlas.Single(s => s.name == "rainy");

            weatherIcon.sprite = weatherImage;
        }
    }

    /// <summary>
    /// The month is 1-based and indexes the list at month - 1, so the list needs 12 entries. Rainy
    /// days become a percentage of a 30-day month: 12 rainy days gives 12 / 30 * 100 = 40, and
    /// Random.Range(0, 100) returns 0 to 99, so 40 of its 100 values mean rain.
    /// </summary>
    bool IsItRaining(int month)
    {
        bool isRaining = false;

        // Pick with which percentage it rains in this month
        int percent = Mathf.FloorToInt(((float)nRainyDaysEachMonth[month - 1] / 30 * 100));

        // Roll the dice, check if it should rain on this day
        if (Random.Range(0, 100) < percent)
            isRaining = true;

        return isRaining;
    }

    bool IsItSunny(int month)
    {
        bool isSunny = false;

        // Pick with which percentage its sunny in this month
        var percent = sunPercentEachMonth[month - 1];

        // Roll the dice, check if its sunny on the current day
        if (Random.Range(0, 100) < percent)
            isSunny = true;

        return isSunny;
    }

    /// <summary>
    /// The roll happens for every month, but only months 7, 8 and 9 can return true. The field
    /// value is used directly as the percent chance.
    /// </summary>
    bool IsExtremeHeat(int month)
    {
        bool isExtremeHeat = false;

        // Pick extreme heat percentage
        var percent = nExtremeHeatDaysInSummer;

        // Roll the dice
        if (Random.Range(0, 100) < percent)
        {
            if (month == 7 || month == 8 || month == 9)
            {
                isExtremeHeat = true;
            }
        }

        return isExtremeHeat;
    }

    int Counter(int[] list)
    {
        int counter = 1;
        int maxCounter = 0;
        int temp = 0;

        foreach (int number in list)
        {
            // same number
            if (temp == number)
            {
                counter++;
            }
            else // different number
            {
                if (maxCounter < counter)
                {
                    maxCounter = counter;
                }
                counter = 1;
            }   

            // Set new temp
            temp = number;
        }

        return maxCounter;
    }

    /// <summary>
    /// Returns the longest run of consecutive entries equal to trueOrFalse. Trace for [false,
    /// false, true] with false: the first false sets maxCounter to 1, the second makes counter 2,
    /// and the true records 2, so the result is 2.
    /// </summary>
    static int BoolCounter(bool[] list, bool trueOrFalse)
    {
        int counter = 1;
        int maxCounter = 0;
        // temp starts as the opposite value so the first entry never counts as continuing a run.
        bool temp = !trueOrFalse;

        foreach (bool number in list)
        {
            // same number
            if (temp == number && number == trueOrFalse)
            {
                counter++;
            }
            else // different number
            {
                if (maxCounter < counter)
                {
                    maxCounter = counter;
                }
                counter = 1;
            }   

            // Set new temp
            temp = number;
        }
        // Records a run still open at the end of the list, which the loop alone would miss.
        if (maxCounter < counter)
        {
            maxCounter = counter;
        }

        return maxCounter;
    }

    //Nightmode
    public void ActivateNightMode(bool isDay)
    {
        // Fireflies and night ambience go on at night and off by day. The sound calls are skipped
        // if Awake found no AudioManager.
        if (!isDay)
        {
            fireflies.SetActive(true);
            if (audioManager != null)
            {
                audioManager.PlayNightAmbience();
            }
        }
        else if (isDay)
        {
            fireflies.SetActive(false);
            if (audioManager != null)
            {
                audioManager.PlayDayAmbience();
            }
        }
    }

    /// <summary>
    /// Only seasons 1 to 4 are handled, and any other value leaves the objects as they were. Rain
    /// and fireflies are never touched here.
    /// </summary>
    private IEnumerator updateParticleSystem(float waitTime)
    {
        while (true)
        {
            //Spring
            if (timeManagement.currentSeason == 1)
            {
                dust.SetActive(true);
                butterflies.SetActive(false);
                autumnLeaves.SetActive(false);
                snow.SetActive(false);

                //Summer
            }
            else if (timeManagement.currentSeason == 2)
            {
                dust.SetActive(true);
                butterflies.SetActive(true);
                autumnLeaves.SetActive(false);
                snow.SetActive(false);

                //Autumn
            }
            else if (timeManagement.currentSeason == 3)
            {
                dust.SetActive(false);
                butterflies.SetActive(false);
                autumnLeaves.SetActive(true);
                snow.SetActive(false);

                //Winter
            }
            else if (timeManagement.currentSeason == 4)
            {
                snow.SetActive(true);
                butterflies.SetActive(false);
                autumnLeaves.SetActive(false);
                dust.SetActive(false);
            }

            yield return new WaitForSeconds(waitTime);
        }
    }
}

/*
 * Drives the sun rotation, sun tint and day/night switch for a game month and hour at a fixed
 * latitude and longitude. UpdatingSkyAtStartup places the sun instantly and applies the matching
 * state without a fade. UpdatingSky replaces any running UpdateSky loop, which every
 * updateInterval real seconds recomputes the target sun direction, turns the sun part of the way
 * towards it and switches day or night with a ±2 degree hysteresis. The initialized flag decides
 * whether the loop's first decision is applied instantly or through the blend. The isDay setter
 * forwards the flag only to the weather check, and only once the game is loaded.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SunPosition_failedtryout : MonoBehaviour
{
    [Header("Geo/Time")]
    public double latitude = 52.2;
    public double longitude = 4.5;

    [SerializeField] private Camera cam;
    [SerializeField] private GameObject sunObject;
    [SerializeField] private CelestialCoordinates moonPosition;
    [SerializeField] private GameObject moonObject;
    [SerializeField] private GameObject moonLightObject;
    /// <summary>
    /// Optional; only the day branches touch it, turning it off behind a null check.
    /// </summary>
    [SerializeField] private GameObject houseLight;
    [SerializeField] private GameObject streetLight;
    [SerializeField] private DataManager dataManager;
    [SerializeField] WeatherManagement weatherManagement;
    private DayNightVolumeSwitcher dayNightVolumeSwitcher;

    [SerializeField]
    CloudDecalPanner cloudDecalPanner;

    [Header("Update cadence")]
    public float updateInterval = 1f;
    public float sunLerpSeconds = 1f;

    [Header("Day/Night thresholds (hysteresis)")]
    [Tooltip("Dot(-sun.forward, up) > this => switch to DAY")]
    [Range(-1f, 1f)] public float dayThreshold = 0.08f;
    [Tooltip("Dot(-sun.forward, up) < this => switch to NIGHT")]
    [Range(-1f, 1f)] public float nightThreshold = 0.02f;
    private bool _isDay;
    private bool initialized;
    /// <summary>
    /// Overwritten from the argument on each loop pass; the startup method uses its own parameter
    /// instead.
    /// </summary>
    int hour = 14;
    int month = 3;
    int day = 1;

    public bool isDay
    {
        get
        {
            return _isDay;
        }
        set
        {
            _isDay = value;
            // The setter applies no visuals; callers apply them explicitly through
            // ApplyStateInstant or ApplyStateBlend.
            if (dataManager.gameLoaded)
            {

                weatherManagement.CheckWeather(isDay);

            }
        }
    }

    [Header("Night ambient/background")]
    public Color nightAmbientSky = new Color32(79, 104, 255, 255);
    public Color dayBackground = new Color(0.92f, 0.95f, 0.81f);
    public Color nightBackground = new Color(0.44f, 0.45f, 0.39f);

    // constants
    private const double Deg2Rad = Math.PI / 180.0;
    private const double Rad2Deg = 180.0 / Math.PI;

    public DateTime gameTime;
    private int minute = 0;

    double parabOutput;
    float angleToScale;
    Vector3 newRotation = new Vector3();
    IEnumerator coroutine;

    void Start()
    {
        dayNightVolumeSwitcher = GetComponent<DayNightVolumeSwitcher>();
    }

    /// <summary>
    /// Handle of the running sky loop, kept so UpdatingSky can stop it before starting another;
    /// without the stop each call would add one more endless loop.
    /// </summary>
    Coroutine skyRoutine;

    public void UpdatingSky(int month, int hour)
    {
        if (skyRoutine != null) StopCoroutine(skyRoutine);
        skyRoutine = StartCoroutine(UpdateSky(month, hour));
        

    }

    /// <summary>
    /// Sets initialized at the end, so a later UpdateSky pass goes straight to the hysteresis test
    /// instead of applying the state instantly.
    /// </summary>
    public void UpdatingSkyAtStartup(int month, int hour)
    {
        gameTime = DateTime.Now;
        if (hour == 24)
        {
            hour = 0;
        }

        // The day is capped at 28 only when the month is February.
        if (month == 2)
        {
            if (day > 28)
            {
                day = 28;
            }
        }

        if (month == 0)
        {
            month = 1;
        }

        // The Unspecified kind makes ToUniversalTime in CalculateSunPosition treat this as local
        // time.
        gameTime = new DateTime(gameTime.Year, month, day, hour, minute, gameTime.Second);

        Vector3 targetEuler = CalculateSunPosition(gameTime, latitude, longitude);
        sunObject.transform.localEulerAngles = targetEuler;
        float altitudeDeg = targetEuler.x;

        // one-time init visuals
        angleToScale = -1 + (altitudeDeg - -20) / (200 + 20) * (1 - -1);
        // Altitude 90 maps to 0 and gives parabOutput 0; altitude 0 maps to about −0.82 and gives
        // about 0.67; below −20 degrees the value exceeds 1 and the tint is skipped.
        parabOutput = Math.Pow(angleToScale, 2);

        Light sunLight = sunObject.GetComponent<Light>();
        if (sunLight && parabOutput <= 1)  sunLight.color = Color.HSVToRGB(.1f, (float)parabOutput, 1);

        // Day when parabOutput is under about 0.6, which the mapping reaches near 4.8 degrees of
        // altitude; the loop's own first decision uses altitude above 0 instead.
        isDay = parabOutput < 0.6000000000000001;
        // isDay is set first because ApplyStateInstant logs isDay rather than its argument.
        ApplyStateInstant(isDay);
        initialized = true;
    }

    /// <summary>
    /// Runs until stopped. givenMonth and givenHour stay fixed for the loop's lifetime, so later
    /// passes aim at the same target and only continue the rotation and recheck the state.
    /// </summary>
    IEnumerator UpdateSky(int givenMonth, int givenHour)
    {

        while (true)
        {
            UnityEngine.MonoBehaviour.print($"Updating sky with {givenMonth} and {givenHour}");
            gameTime = DateTime.Now;


            hour = givenHour;
            // Folding hour 24 to 0 and month 0 to 1 keeps the DateTime constructor within its
            // accepted ranges.
            if (hour == 24)
            {
                hour = 0;
            }

            month = givenMonth;
            if (month == 2)
            {
                if (day > 28)
                {
                    day = 28;
                }
            }

            if (month == 0)
            {
                month = 1;
            }

            gameTime = new DateTime(gameTime.Year, month, day, hour, minute, gameTime.Second);

            Vector3 targetEuler = CalculateSunPosition(gameTime, latitude, longitude);

            // current actual rotation
            var from = sunObject.transform.localRotation;
            // target rotation for that astro direction
            var to = Quaternion.Euler(targetEuler);

            // tweak step angle: smaller = slower arc
            float stepAngle = Quaternion.Angle(from, to);
            // Gaps under 0.01 degrees count as arrived, so no rotation is applied.
            if (stepAngle > 0.01f)
            {
                // degrees per "beat"
                float stepDeg = (stepAngle / Mathf.Max(0.001f, sunLerpSeconds)) * updateInterval;
                // Each beat turns by the remaining angle × updateInterval / sunLerpSeconds, so the
                // approach shrinks geometrically: with a 1 second interval and a 4 second lerp, a
                // 40 degree gap closes by 10, then 7.5, then about 5.6 degrees. With the defaults
                // of 1 and 1 the step equals the gap and the sun snaps in one beat; Max keeps a
                // zero lerp time from dividing by zero.
                sunObject.transform.localRotation = Quaternion.RotateTowards(from, to, stepDeg);
            }

            // Tint and state use the target altitude, not the sun's current rotation, so they can
            // run ahead of the visible sun.
            float altitudeDeg = targetEuler.x;


            angleToScale = -1 + (altitudeDeg - -20) / (200 + 20) * (1 - -1);
            parabOutput = Math.Pow(angleToScale, 2);

            var sunLight = sunObject.GetComponent<Light>();
            if (sunLight && parabOutput <= 1)
                sunLight.color = Color.HSVToRGB(.1f, (float)parabOutput, 1);

            // Decide DAY/NIGHT from the target sun elevation
            float altitudeDeg2 = targetEuler.x;
            UnityEngine.MonoBehaviour.print($"Before init {initialized} - altitudeDeg={altitudeDeg2:0.00}, isDay={isDay}");
            // Reached only when UpdatingSkyAtStartup has not run: the state is applied without a
            // fade and decided by altitude above 0.
            if (!initialized)
            {
                isDay = (altitudeDeg2 > 0f);   // initial slice: just use sun elevation
                ApplyStateInstant(isDay);
                initialized = true;
            }
            else
            {
                UnityEngine.MonoBehaviour.print($"init {initialized} - altitudeDeg={altitudeDeg2:0.00}, isDay={isDay}");
                // hysteresis: different thresholds up/down so it doesn't flicker
                bool target = isDay ? (altitudeDeg2 > -2f)   // stay day until it gets strongly dark
                                    : (altitudeDeg2 > 2f);   // stay night until it gets noticeably lit
                // Hysteresis example: while day, altitude −1 keeps day and −3 switches to night;
                // while night, altitude 1 keeps night and 3 switches to day.
                if (target != isDay)
                {
                    // The blend runs before isDay is assigned, so the setter's weather check
                    // follows the visual switch.
                    ApplyStateBlend(target);
                    isDay = target;
                }
            }


            // WaitForSecondsRealtime ignores Time.timeScale, so the loop keeps stepping while the
            // game's time scale is 0.
            yield return new WaitForSecondsRealtime(updateInterval);
        }
    }



    void ApplyStateInstant(bool toDay)
    {
        // Logs isDay, not toDay, so callers assign isDay before calling.
        UnityEngine.Debug.Log("Switching to " + (isDay ? "DAY" : "NIGHT") + $" at parabOutput={parabOutput:0.00}");

        if (toDay)
        {
            sunObject.SetActive(true);
            moonLightObject.SetActive(false);
            if (houseLight) houseLight.SetActive(false);
            if (streetLight) streetLight.SetActive(false);
            cam.GetComponent<Camera>().backgroundColor = new Color(0.92f, 0.95f, 0.81f);
            weatherManagement.ActivateNightMode(true);
            cloudDecalPanner.isNight = false;
            dayNightVolumeSwitcher.SetDay(true); // instant config (no fade)
        }
        else
        {
            sunObject.SetActive(false);
            moonLightObject.SetActive(true);
            float pow = Mathf.Pow(2f, 0.8f);
            // The night sky components are scaled by 2^0.8 (about 1.74) and by 1/256, leaving blue
            // near 1.73, above 1.
            RenderSettings.ambientSkyColor = new Color(79f * pow, 104f * pow, 255f * pow) * 0.00390625f;
            cam.GetComponent<Camera>().backgroundColor = new Color(0.44f, 0.45f, 0.39f);
            weatherManagement.ActivateNightMode(false);
            cloudDecalPanner.isNight = true;
            dayNightVolumeSwitcher.SetNight(true); // instant config (no fade)
        }
    }

    /// <summary>
    /// Passes false to the volume switcher where ApplyStateInstant passes true, and leaves the
    /// ambient sky color unchanged.
    /// </summary>
    void ApplyStateBlend(bool toDay)
    {
        UnityEngine.MonoBehaviour.print($"should switch do day is {toDay}");
        if (toDay)
        {
            sunObject.SetActive(true);
            moonLightObject.SetActive(false);
            if (houseLight) houseLight.SetActive(false);
            if (streetLight) streetLight.SetActive(false);
            cam.GetComponent<Camera>().backgroundColor = new Color(0.92f, 0.95f, 0.81f);
            weatherManagement.ActivateNightMode(true);
            cloudDecalPanner.isNight = false;
            dayNightVolumeSwitcher.SetDay(false);
        }
        else
        {
            sunObject.SetActive(false);
            moonLightObject.SetActive(true);
            cam.GetComponent<Camera>().backgroundColor = new Color(0.44f, 0.45f, 0.39f);
            weatherManagement.ActivateNightMode(false);
            cloudDecalPanner.isNight = true;
            dayNightVolumeSwitcher.SetNight(false);
        }
    }

    /// <summary>
    /// Returns (altitude, azimuth, 0) in degrees and also writes it into newRotation; the
    /// parameters hide the latitude and longitude fields.
    /// </summary>
    public Vector3 CalculateSunPosition(DateTime dateTime, double latitude, double longitude)
    {

        // Convert to UTC  
        dateTime = dateTime.ToUniversalTime();

        // Number of days from J2000.0.  
        double julianDate = 367 * dateTime.Year -
                            (int)((7.0 / 4.0) * (dateTime.Year + (int)((dateTime.Month + 9) / 12.0))) +
                            (int)((275.0 * dateTime.Month) / 9.0) +
                            dateTime.Day - 730531.5;

        // julianDate is days from the J2000.0 noon epoch to midnight of the date, e.g. 1 January
        // 2000 gives −0.5; dividing by 36525 gives centuries.
        double julianCenturies = julianDate / 36525.0;

        // Sidereal Time
        double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies + (1.0027379092558308 * dateTime.TimeOfDay.TotalHours);
        // Hours × 15 convert sidereal time to degrees, then longitude is added with east positive.
        double siderealTimeUT = siderealTimeHours * 15 + longitude;

        // Refine to number of days (fractional) to specific time.  
        julianCenturies = (julianDate + dateTime.TimeOfDay.TotalHours / 24.0) / 36525.0;

        // Solar Coordinates
        double meanLongitude = CorrectAngle(Deg2Rad * (280.466 + 36000.77 * julianCenturies));
        double meanAnomaly = CorrectAngle(Deg2Rad * (357.529 + 35999.05 * julianCenturies));

        double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) * Math.Sin(meanAnomaly) + 0.02 * Math.Sin(2 * meanAnomaly));
        double elipticalLongitude = CorrectAngle(meanLongitude + equationOfCenter);

        double obliquity = (23.439 - 0.013 * julianCenturies) * Deg2Rad;

        // Right Ascension
        double rightAscension = Math.Atan2(Math.Cos(obliquity) * Math.Sin(elipticalLongitude), Math.Cos(elipticalLongitude));

        double declination = Math.Asin(Math.Sin(rightAscension) * Math.Sin(obliquity));

        // Hour Angle
        double hourAngle = CorrectAngle(siderealTimeUT * Deg2Rad) - rightAscension;
        // Hour angles above π are moved back by one full turn.
        if (hourAngle > Math.PI)
        {
            hourAngle -= 2 * Math.PI;
        }


        // Azimuth and Altitude
        double altitude = Math.Asin(Math.Sin(latitude * Deg2Rad) * Math.Sin(declination) + Math.Cos(latitude * Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));

        double y = -Math.Sin(hourAngle);
        double x = Math.Tan(declination) * Math.Cos(latitude * Deg2Rad) - Math.Sin(latitude * Deg2Rad) * Math.Cos(hourAngle);

        // Atan alone returns only −π/2..π/2; negative x adds π, and otherwise negative y adds 2π,
        // placing azimuth in 0..2π.
        double azimuth = Math.Atan(y / x);

        if (x < 0.0)
        {
            azimuth += Math.PI;
        }
        else if (y < 0.0)
        {
            azimuth += 2 * Math.PI;
        }

        newRotation.x = (float)altitude * Mathf.Rad2Deg;
        newRotation.y = (float)azimuth * Mathf.Rad2Deg;
        newRotation.z = 0;

        return new Vector3(newRotation.x, newRotation.y, newRotation.z);
    }

    /// <summary>
    /// Wraps into 0..2π: −π/2 becomes 3π/2 and 5π becomes π; an exact negative multiple of 2π
    /// returns 2π.
    /// </summary>
    private static double CorrectAngle(double angleInRadians)
    {
        if (angleInRadians < 0)
        {
            return 2.0 * Math.PI - (Math.Abs(angleInRadians) % (2.0 * Math.PI));
        }
        else if (angleInRadians > 2.0 * Math.PI)
        {
            return angleInRadians % (2.0 * Math.PI);
        }

        return angleInRadians;
    }
}

/*
 * Computes the sun's altitude and azimuth for a game month and hour at a fixed latitude and
 * longitude, turns that into the sun object's Euler rotation, and switches the scene between day
 * and night visuals. UpdatingSkyAtStartup places the sun at once, while UpdatingSky runs the
 * UpdateSky coroutine, which rotates the sun over sunLerpSeconds before deciding the state. Both
 * methods read the altitude back from the newRotation field that CalculateSunPosition writes, so
 * the calculation must run before the tint and day/night tests. Assigning isDay after the game has
 * loaded drives ApplyStateBlend and the weather check.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SunPosition : MonoBehaviour
{
    [Header("Geo/Time")]
    public double latitude = 52.2;
    public double longitude = 4.5;

    [SerializeField] private Camera cam;
    [SerializeField] private GameObject sunObject;
    [SerializeField] private CelestialCoordinates moonPosition;
    [SerializeField] private GameObject moonObject;
    [SerializeField] private GameObject moonLightObject;
    GameObject[] streetLights;
    [SerializeField] private DataManager dataManager;
    [SerializeField] WeatherManagement weatherManagement;
    private DayNightVolumeSwitcher dayNightVolumeSwitcher;

    [SerializeField]
    CloudDecalPanner cloudDecalPanner;

    [Header("Update cadence")]
    public float updateInterval = 4f;
    public float sunLerpSeconds = 5f;

    [Header("Day/Night thresholds (hysteresis)")]
    [Tooltip("Dot(-sun.forward, up) > this => switch to DAY")]
    [Range(-1f, 1f)] public float dayThreshold = 0.08f;
    [Tooltip("Dot(-sun.forward, up) < this => switch to NIGHT")]
    [Range(-1f, 1f)] public float nightThreshold = 0.02f;
    private bool _isDay;
    private bool initialized;
    int month = 3;
    int day = 1;
    public bool isDay {
        get {
            return _isDay;
        }
        set
        {
            _isDay = value;
            // The flag is always stored, but the visual blend and weather check run only once
            // dataManager reports the game loaded; before that an assignment just records the
            // value.
            if(dataManager.gameLoaded)
            {
                if(isDay == true)
                {
                    ApplyStateBlend(true);
                    weatherManagement.CheckWeather(isDay);
                }
                else
                {
                    ApplyStateBlend(false);
                    weatherManagement.CheckWeather(isDay);
                }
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

    /// <summary>
    /// Rebuilt on every sky update from the real current year and second, combined with the game
    /// month, day, hour and minute.
    /// </summary>
    public DateTime gameTime;
    private int minute = 0;

    /// <summary>
    /// Square of angleToScale; 0.6 or more counts as night, and values up to 1 set the sun tint's
    /// saturation.
    /// </summary>
    double parabOutput;
    float angleToScale;
    /// <summary>
    /// Written by every CalculateSunPosition call as (altitude, azimuth, 0) in degrees and read
    /// back by the update methods, so it holds the last computed position.
    /// </summary>
    Vector3 newRotation = new Vector3();
    IEnumerator coroutine;

    void Start()
    {
        dayNightVolumeSwitcher = GetComponent<DayNightVolumeSwitcher>();
    }

    /// <summary>
    /// Each call starts another UpdateSky coroutine; the coroutine field keeps only the latest
    /// handle, and earlier coroutines keep running until they finish.
    /// </summary>
    public void UpdatingSky(int month, int hour)
    {
        coroutine = UpdateSky(month, hour);
        StartCoroutine(coroutine);
    }

    public void UpdatingSkyAtStartup(int month, int hour)
    {
        bool firstsunState = true;
        gameTime = DateTime.Now;
        // DateTime accepts hours 0–23 only, so an hour of 24 becomes 0.
        if (hour == 24)
        {
            hour = 0;
        }

        // In February the day field becomes 28; because day is a field, that 28 is also used by
        // later calls.
        if (month == 2 || day > 28)
        {
            day = 28;
        }

        // DateTime rejects month 0, so it is mapped to January.
        if (month == 0)
        {
            month = 1;
        }

        // The DateTime built here has Unspecified kind, which ToUniversalTime in
        // CalculateSunPosition treats as local time, so the machine's time zone shifts the sun.
        gameTime = new DateTime(gameTime.Year, month, day, hour, minute, gameTime.Second);

        Vector3 calculatedSunDirection = CalculateSunPosition(gameTime, latitude, longitude);


        sunObject.transform.localEulerAngles = calculatedSunDirection;

        // Maps altitude linearly from −20..200 degrees onto −1..1, using newRotation.x from the
        // call above; altitude 90 gives 0, altitude 0 gives about −0.82, altitude −20 gives −1.
        angleToScale = -1 + (newRotation.x - -20) / (200 + 20) * (1 - -1);
        // parabOutput is 0 at altitude 90 and grows towards the horizon: altitude 0 gives about
        // 0.67 (night) and altitude 10 about 0.53 (day), so the 0.6 split lies near 4.8 degrees.
        parabOutput = Math.Pow(angleToScale, 2);

        // Below altitude −20 the value exceeds 1 and the tint is left as it was; above that,
        // saturation at hue 0.1 rises from white at the zenith towards the horizon.
        if (parabOutput <= 1)
        {

            sunObject.GetComponent<Light>().color = Color.HSVToRGB(.1f, (float)parabOutput, 1);

        }

        // isDay is set to false only when it is true, so the setter's blend and weather check fire
        // once per transition instead of on every update.
        if (parabOutput >= .6)
        {
            if (isDay)
            {
                isDay = false;
            }
            sunObject.SetActive(false);
            moonLightObject.SetActive(true);
            float pow = Mathf.Pow(2f, 0.8f);
            // The 0–255 night sky components are scaled by 2^0.8 (about 1.74) and by 1/256, so
            // blue ends near 1.73, an intensity above 1.
            RenderSettings.ambientSkyColor = new Color(79f * pow, 104f * pow, 255f * pow) * 0.00390625f;
            cam.GetComponent<Camera>().backgroundColor = new Color(0.44f, 0.45f, 0.39f);

        }
        else
        {
            // firstsunState is always true, so isDay is assigned only when it is currently false,
            // which again fires the setter only on a change.
            if (firstsunState != isDay)
            {
                isDay = true;
            }
            sunObject.SetActive(true);
            moonLightObject.SetActive(false);
            cam.GetComponent<Camera>().backgroundColor = new Color(0.92f, 0.95f, 0.81f);
            // In this branch the weather check runs on every startup call that ends in day,
            // whether or not the state changed.
            weatherManagement.CheckWeather(isDay);
        }

    }

    /// <summary>
    /// Updates the month field and rotates the sun gradually; the day/night decision runs only
    /// after the rotation ends, so a state switch follows the sun by up to sunLerpSeconds.
    /// </summary>
    IEnumerator UpdateSky(int givenMonth, int givenHour)
    {


        bool firstsunState = true;
        gameTime = DateTime.Now;
        if (givenHour == 24)
        {
            givenHour=0;
        }

        month = givenMonth;
        if(month==2 || day>28)
        {
            day=28;
        }

        if(month==0)
        {
            month=1;
        }

        gameTime = new DateTime(gameTime.Year, month, day, givenHour, minute, gameTime.Second);
        // If the current rotation already equals the target, the blend is skipped and the state
        // check runs in the same frame.
        Vector3 currentSunPosition = sunObject.transform.localEulerAngles;

        Vector3 newSunPosition = CalculateSunPosition(gameTime, latitude, longitude);

        if (currentSunPosition != newSunPosition)
        {
            // time runs from 0 to 1 over sunLerpSeconds of scaled time; with 5 seconds at 60
            // frames per second that is about 300 frames, and Slerp clamps the final overshoot to
            // 1. With Time.timeScale at 0 the loop makes no progress.
            float time = 0f;
            while (time < 1f)
            {
                time += Time.deltaTime / sunLerpSeconds;
                sunObject.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(currentSunPosition), Quaternion.Euler(newSunPosition), time);
                yield return null;

            }
        }

        // Uses newRotation.x, which holds the altitude computed at this coroutine's start unless
        // another CalculateSunPosition call ran during the rotation.
        angleToScale = -1 + (newRotation.x - -20) / (200 + 20) * (1 - -1);
        parabOutput = Math.Pow(angleToScale, 2);

        if (parabOutput <= 1)
        {
            Light sunLight = sunObject.GetComponent<Light>();
            // The tint is applied only when the sun object has a Light component.
            if (sunLight)
            {
                sunLight.color = Color.HSVToRGB(.1f, (float)parabOutput, 1);
            }

        }

        if (parabOutput >= .6)
        {
            if (isDay)
            {
                isDay = false;
            }
            sunObject.SetActive(false);
            moonLightObject.SetActive(true);
            float pow = Mathf.Pow(2f, 0.8f);
            RenderSettings.ambientSkyColor = new Color(79f * pow, 104f * pow, 255f * pow) * 0.00390625f;
            cam.GetComponent<Camera>().backgroundColor = new Color(0.44f, 0.45f, 0.39f);

        }
        else
        {
            // Only the flag flips here; the sun and moon objects are switched by ApplyStateBlend
            // through the setter once the game is loaded.
            if (firstsunState != isDay)
            {
                isDay = true;
            }
        }

    }

    /// <summary>
    /// Applies the full day or night setup in one go and passes true to the volume switcher, where
    /// ApplyStateBlend passes false; only this method sets the night ambient sky color.
    /// </summary>
    void ApplyStateInstant(bool toDay)
    {
        if (toDay)
        {
            sunObject.SetActive(true);
            moonLightObject.SetActive(false);
            cam.GetComponent<Camera>().backgroundColor = new Color(0.92f, 0.95f, 0.81f);
            // ActivateNightMode receives true for day and false for night, both here and in
            // ApplyStateBlend.
            weatherManagement.ActivateNightMode(true);
            cloudDecalPanner.isNight = false;
            dayNightVolumeSwitcher.SetDay(true);
        }
        else
        {
            sunObject.SetActive(false);
            moonLightObject.SetActive(true);
            float pow = Mathf.Pow(2f, 0.8f);
            RenderSettings.ambientSkyColor = new Color(79f * pow, 104f * pow, 255f * pow) * 0.00390625f;
            cam.GetComponent<Camera>().backgroundColor = new Color(0.44f, 0.45f, 0.39f);
            weatherManagement.ActivateNightMode(false);
            cloudDecalPanner.isNight = true;
            dayNightVolumeSwitcher.SetNight(true);
        }
    }
    
    void ApplyStateBlend(bool toDay)
    {
        if (toDay)
        {
            sunObject.SetActive(true);
            moonLightObject.SetActive(false);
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
    /// Returns (altitude, azimuth, 0) in degrees and also stores it in newRotation; altitude lies
    /// in −90..90 and azimuth in 0..360. The latitude and longitude parameters hide the fields of
    /// the same names.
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

        // julianDate counts days from the J2000.0 noon epoch to midnight of the date: 1 January
        // 2000 gives 734000 − 3500 + 30 + 1 − 730531.5 = −0.5. Dividing by 36525 converts days to
        // centuries.
        double julianCenturies = julianDate / 36525.0;

        // Sidereal Time
        double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies + (1.0027379092558308 * dateTime.TimeOfDay.TotalHours);
        // Sidereal hours times 15 give degrees; adding longitude (east positive) gives the local
        // sidereal angle.
        double siderealTimeUT = siderealTimeHours * 15 + longitude;

        // Refine to number of days (fractional) to specific time.  
        julianCenturies = (julianDate + dateTime.TimeOfDay.TotalHours / 24.0) / 36525.0;

        // Solar Coordinates
        double meanLongitude = CorrectAngle(Deg2Rad * (280.466 + 36000.77 * julianCenturies));
        // Mean longitude and anomaly are wrapped into 0..2π by CorrectAngle before the
        // trigonometry.
        double meanAnomaly = CorrectAngle(Deg2Rad * (357.529 + 35999.05 * julianCenturies));

        double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) * Math.Sin(meanAnomaly) + 0.02 * Math.Sin(2 * meanAnomaly));
        double elipticalLongitude = CorrectAngle(meanLongitude + equationOfCenter);

        double obliquity = (23.439 - 0.013 * julianCenturies) * Deg2Rad;

        // Right Ascension
        double rightAscension = Math.Atan2(Math.Cos(obliquity) * Math.Sin(elipticalLongitude), Math.Cos(elipticalLongitude));

        double declination = Math.Asin(Math.Sin(rightAscension) * Math.Sin(obliquity));

        // Hour Angle
        double hourAngle = CorrectAngle(siderealTimeUT * Deg2Rad) - rightAscension;
        // Hour angles above π are moved down by one full turn so the angle is measured signed from
        // the meridian.
        if (hourAngle > Math.PI)
        {
            hourAngle -= 2 * Math.PI;
        }


        // Azimuth and Altitude
        double altitude = Math.Asin(Math.Sin(latitude * Deg2Rad) * Math.Sin(declination) + Math.Cos(latitude * Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));

        double y = -Math.Sin(hourAngle);
        double x = Math.Tan(declination) * Math.Cos(latitude * Deg2Rad) - Math.Sin(latitude * Deg2Rad) * Math.Cos(hourAngle);

        // Atan alone covers only −π/2..π/2, so the branches below restore the quadrant: negative x
        // adds π, and negative y with non-negative x adds 2π, giving 0..2π.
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
    /// Wraps an angle into 0..2π: −π/2 becomes 3π/2 and 5π becomes π; an exact negative multiple of
    /// 2π returns 2π, not 0.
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

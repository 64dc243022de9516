/*
 * Plays a camera tour defined by a CinematicTourAsset. StartCinematic switches to the cinematic
 * camera, or takes over the main camera in perspective mode, and disables behaviours that could
 * also move it. It fades in the title, letterbox bars and post-processing volume, starts the
 * cinema music and launches RunTour. RunTour looks up CinematicMarker objects by id and moves the
 * camera from each shot's start pose to its end pose, repeating the shot list while running is
 * true. StopCinematic reverses these steps and resets the toggle. Every animation uses unscaled or
 * realtime timing, so it keeps playing at a time scale of zero.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Plays authored camera rails in *real time* without touching PlayerCamera3.
/// Disables the main PlayerCamera while running.
/// </summary>
public class CinematicTourManager : MonoBehaviour
{
    [Header("Refs")]
    public Camera mainCam;
    public Camera cinematicCam;
    public CanvasGroup uiRoot;
    public CinematicTourAsset tour;
   [SerializeField] private Canvas canvas;
    /// <summary>
    /// Found in Awake and used to start and stop the cinema music track.
    /// </summary>
    private AudioManager audioManager;

    // Optional helpers you may have:
    public Behaviour[] disableDuringTour;

    /// <summary>
    /// The camera the tour moves: cinematicCam when assigned, otherwise mainCam.
    /// </summary>
    private Camera _activeCam;
    /// <summary>
    /// These are captured in StartCinematic and restored in StopCinematic, only when a cinematic
    /// camera exists.
    /// </summary>
    private bool _savedMainEnabled, _savedCineEnabled;

    [Header("Bindings")]
    public KeyCode startKey = KeyCode.P;
    public KeyCode nextShotKey = KeyCode.RightArrow;
    public KeyCode exitKey = KeyCode.Escape;

     [SerializeField] private GameObject buildButton;
     [SerializeField] private Toggle toggle;

    public GameObject cinematicVolumeGO;
    public TextMeshProUGUI cityTitle;
    public CanvasGroup cityTitleGroup;
    public bool fadeDoF = true;
    public float dofFadeTime = 0.4f;
    public float titleFadeTime = 0.6f;
    public float titleHoldTime = 8f;
    public float cutFade = 0.25f;
    /// <summary>
    /// cutFade is the length of each half of a dip to black. A shot waits cutFade before snapping,
    /// so the snap lands at the dip's peak.
    /// </summary>
    public float fadePeakAlpha = 0.6f;

    [Header("Letterbox")]
    public RectTransform topBar;
    public RectTransform bottomBar;
    public float barTargetHeight = 80f;
    public float barAnimTime = 0.4f;

    public CanvasGroup screenFader;

    private Volume _cineVolume;
    private float _prevWeight;
    public bool running;
    private float savedTimeScale;
    /// <summary>
    /// savedOrtho, savedFov and the saved pose are used only when there is no cinematic camera and
    /// mainCam is driven directly.
    /// </summary>
    private bool savedOrtho;
    private float savedFov;
    private Vector3 savedPos, savedFwd, savedUp;
    private float savedUIAlpha;
    private float musicBaseVol;
   /// <summary>
   /// Holds only the camera behaviours that DisableCameraDrivers found enabled and switched off, so
   /// only these are turned back on.
   /// </summary>
   private readonly List<Behaviour> _autoDisabled = new List<Behaviour>();
    /// <summary>
    /// Rebuilt on each RunTour and keyed by marker id. If two markers share an id, the one found
    /// later wins.
    /// </summary>
    private Dictionary<string, CinematicMarker> _markers;
    private AudioListener _mainAL, _cineAL;
    /// <summary>
    /// When set, ends the current shot's interpolation early. It is cleared at the start and end of
    /// every shot.
    /// </summary>
    private bool _skipRequested;

    /// <summary>
    /// Leaves the main camera and its AudioListener on and the cinematic ones off, so only one
    /// listener is active.
    /// </summary>
    private void EnsureStartingState()
    {
        if (mainCam) mainCam.enabled = true;               // main on
        if (cinematicCam) cinematicCam.enabled = false;    // cine off

        var mainAL = mainCam ? mainCam.GetComponent<AudioListener>() : null;
        var cineAL = cinematicCam ? cinematicCam.GetComponent<AudioListener>() : null;
        if (mainAL) mainAL.enabled = true;
        if (cineAL) cineAL.enabled = false;
    }

    private void Awake()
    {
        // The Camera.main fallback must run before EnsureStartingState reads mainCam.
        if (!mainCam) mainCam = Camera.main;
        EnsureStartingState();

        // GetString returns an empty string for a missing key, so the title changes only when a
        // stored value exists.
        if (PlayerPrefs.GetString("stadNaam") != "")
        {
             cityTitle.text = PlayerPrefs.GetString("stadNaam");
        }

        audioManager = FindObjectOfType<AudioManager>();
        if (audioManager == null)
        {
            Debug.LogError("[BaseGameManager] AudioManager not found in scene!");
        }
        
    }

    private void Update()
    {
    }

    IEnumerator RunTour()
    {
        // StartCinematic has already set running, so StopCinematic is needed here to undo the
        // whole setup.
        if (tour == null || tour.shots == null || tour.shots.Count == 0)
        { StopCinematic(); yield break; }

        // Markers are collected once per tour, including markers on inactive objects.
        CacheMarkers();

        // The outer loop replays the shot list until StopCinematic clears running.
        while (running)
        {
            // firstShot suppresses the dip to black before the first playable shot of each pass.
            // It stays true if every shot is skipped.
            bool firstShot = true;
            foreach (var s in tour.shots)
            {
                if (!running) yield break;
                _skipRequested = false;

                var startM = GetMarker(s.startMarkerId);
                var endM = GetMarker(s.endMarkerId);

                // Basic safety
                if (string.IsNullOrEmpty(s.endMarkerId) || endM == null) continue;

                // Prepare start pose
                Vector3 startPos = startM ? startM.transform.position : _activeCam.transform.position;
                Quaternion startRot = startM ? startM.transform.rotation : _activeCam.transform.rotation;

                // End pose — if endM has "LookAt", aim camera at it
                Vector3 endPos = endM.transform.position;
                Quaternion endRot = (s.faceLookAtOfEndMarker && endM.lookAt != null)
                    ? Quaternion.LookRotation((endM.lookAt.position - endPos).normalized, Vector3.up)
                    : endM.transform.rotation;

                // The duration is clamped so the division below cannot be by zero. For example, a
                // 0 duration becomes 0.01, and at 60 fps t reaches 1 on the first frame.
                float dur = Mathf.Max(0.01f, s.duration);
                float t = 0f;

                // Optional FOV lerp if markers have fov
                float startFov = _activeCam.fieldOfView;
                // endM has been checked for null above, so the end FOV comes from the end marker.
                float endFov = endM ? endM.fov : s.fov;

                // Hard-cut with short fade without visiting (0,0,0): the snap below comes at the fade's peak
                if (!firstShot && screenFader) { StartCoroutine(DipToBlack(fadePeakAlpha, cutFade)); yield return new WaitForSecondsRealtime(cutFade); }
                firstShot = false;

                // Snap before the timed move so we never pass through origin
                _activeCam.transform.SetPositionAndRotation(startPos, startRot);
                _activeCam.fieldOfView = startFov;

                // Let one frame pass so nothing overwrites this pose
                yield return null;

                // The shot ends when t reaches 1 or a skip is requested.
                while (t < 1f && !_skipRequested)
                {
                    if (!running) yield break;

                    // For example, dur 4 s at 0.02 s frames adds 0.005 per frame, about 200
                    // frames.
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime / dur);
                    // The ease curve maps linear progress to a blend weight. With no curve, the
                    // blend is linear.
                    float k = s.ease != null ? s.ease.Evaluate(t) : t;

                    Vector3 pos = Vector3.Lerp(startPos, endPos, k);

                    // Rotation: slerp between start and end
                    Quaternion rot;
                    // With a lookAt target, the aim is recomputed from the current position every
                    // frame, whether or not faceLookAtOfEndMarker is set. In that case endRot is
                    // not used.
                    if (endM.lookAt != null)
                    {
                        // Smoothly re-aim to the target as we progress
                        Vector3 dirNow = (endM.lookAt.position - pos);
                        // Near the target the direction is almost zero and gives LookRotation no
                        // usable forward, so the marker's forward is used instead.
                        if (dirNow.sqrMagnitude < 1e-4f) dirNow = endM.transform.forward;
                        Quaternion aimNow = Quaternion.LookRotation(dirNow.normalized, Vector3.up);
                        rot = Quaternion.Slerp(startRot, aimNow, k);
                    }
                    else
                    {
                        rot = Quaternion.Slerp(startRot, endRot, k);
                    }

                    float fov = Mathf.Lerp(startFov, endFov, k);

                    _activeCam.transform.SetPositionAndRotation(pos, rot);
                    _activeCam.fieldOfView = fov;

                    yield return null;
                }

                // Consume any skip so we don’t carry it into the next shot
                _skipRequested = false;
            }

            // No shot could be played: stop, as with an empty tour
            if (firstShot) { StopCinematic(); yield break; }
        }
    }

    /// <summary>
    /// At the end, the group accepts input and raycasts only when it fades to fully opaque.
    /// </summary>
    private IEnumerator FadeCanvas(CanvasGroup g, float from, float to, float sec)
    {
        if (!g) yield break;
        float t = 0; while (t < 1f) { t += Time.unscaledDeltaTime / sec; g.alpha = Mathf.Lerp(from, to, t); yield return null; }
        g.alpha = to;
        g.interactable = to > .99f;
        g.blocksRaycasts = g.interactable;
    }

    private IEnumerator FadeVolume(AudioSource a, float from, float to, float sec, bool stopOnEnd = false)
    {
        if (!a) yield break;
        float t = 0;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / sec;
            a.volume = Mathf.Lerp(from, to, t);
            yield return null;
        }
        a.volume = to;
        // The source is stopped only on request and only once the volume is at or near zero.
        if (stopOnEnd && to <= 0.001f) a.Stop();
    }
    
    private IEnumerator AnimateBars(bool show)
    {
        if (!topBar || !bottomBar) yield break;
        // Both bars start from the top bar's current height, so an animation reversed midway
        // continues from where it is.
        float startH = topBar.sizeDelta.y, endH = show ? barTargetHeight : 0f;
        float t = 0;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / barAnimTime;
            float h = Mathf.Lerp(startH, endH, t);
            // sizeDelta is a struct, so it is copied, changed and assigned back.
            var v = topBar.sizeDelta; v.y = h; topBar.sizeDelta = v;
            var w = bottomBar.sizeDelta; w.y = h; bottomBar.sizeDelta = w;
            yield return null;
        }
    }
    
    private void CacheMarkers()
    {
        _markers = new Dictionary<string, CinematicMarker>();
        var all = FindObjectsOfType<CinematicMarker>(true);
        foreach (var m in all)
            if (!string.IsNullOrEmpty(m.id)) _markers[m.id] = m;
    }
    
    public void ToggleStartStopCinematic()
    {
        // The toggle's state decides the direction, so this is meant to run after the toggle has
        // changed.
        if (toggle.isOn)
        {
            StartCinematic();
        }
        else
        {
            StopCinematic();
        }

        // GetComponentsInChildren includes the toggle's own Image if it has one. The first Image
        // shows when off and the second when on.
        toggle.GetComponentsInChildren<Image>()[0].enabled = !toggle.isOn;
        toggle.GetComponentsInChildren<Image>()[1].enabled = toggle.isOn;
    }



    public void StartCinematic()
    {
        if (SessionSettings.Instance != null)
        {
            // A SessionSettings value wins over PlayerPrefs. This runs before the running guard,
            // so the title text changes even on a repeated call.
            cityTitle.text = SessionSettings.Instance.GetString("projectNaam", "");
        }
        else if (PlayerPrefs.GetString("projectNaam") != "")
        {
            cityTitle.text = PlayerPrefs.GetString("projectNaam");
        }

        savedTimeScale = Time.timeScale;

        // A second start while already running does nothing further.
        if (running) return;
        running = true;

        _activeCam = cinematicCam ? cinematicCam : mainCam;
        _savedMainEnabled = mainCam && mainCam.enabled;
        _savedCineEnabled = cinematicCam && cinematicCam.enabled;
        _mainAL = mainCam ? mainCam.GetComponent<AudioListener>() : null;
        _cineAL = cinematicCam ? cinematicCam.GetComponent<AudioListener>() : null;

        // Switch active camera to cinematic camera
        if (cinematicCam)
        {
            if (mainCam) mainCam.enabled = false;
            cinematicCam.enabled = true;
            
            // Ensure "only one AudioListener per scene" constraint
            if (_mainAL) _mainAL.enabled = false;
            if (_cineAL) _cineAL.enabled = true;
        }
        else
        {
            // Without a separate cinematic camera, drive mainCam in perspective mode
            savedOrtho = mainCam.orthographic; savedFov = mainCam.fieldOfView;
            savedPos = mainCam.transform.position; savedFwd = mainCam.transform.forward; savedUp = mainCam.transform.up;
            mainCam.orthographic = false;
        }
        
        // Disable any camera "drivers" on the active camera to avoid tug-of-war
        buildButton.SetActive(false);
        // This must come after _activeCam is set. It records what it disables for
        // ReenableCameraDrivers.
        DisableCameraDrivers(_activeCam);
        StartCoroutine(ShowCityTitle(cityTitle.text));
       if (cinematicVolumeGO)
       {
        cinematicVolumeGO.SetActive(true);
        _cineVolume = cinematicVolumeGO.GetComponent<Volume>();
        // The weight rises from 0 to 1 over dofFadeTime. Without the fade, the volume jumps to
        // full weight.
        if (fadeDoF && _cineVolume) StartCoroutine(FadeVolumeWeight(_cineVolume, 0, 1, dofFadeTime));
        else if (_cineVolume) _cineVolume.weight = 1f;
       }

        // Optional: disable scripts like time-travel or window menus during cinematics
        SetExtraComponentsEnabled(false);

        // Optional UI fade (never freeze!)
        if (uiRoot) StartCoroutine(FadeCanvas(uiRoot, uiRoot.alpha, 0f, 0.25f));

        StartCoroutine(AnimateBars(true));
        
        audioManager.PlayCinemaTrack();

        // The tour starts last, because it reads _activeCam and the camera setup above.
        StartCoroutine(RunTour());
    }


    public void StopCinematic()
    {
        // This also handles calls from RunTour on an empty tour after the user has already stopped
        // it.
        if (!running) return;
        running = false;

        // Restore original camera state
        if (cinematicCam)
        {
            if (mainCam) mainCam.enabled = _savedMainEnabled;
            cinematicCam.enabled = _savedCineEnabled;
            
            // Ensure "only one AudioListener per scene" constraint
            if (_mainAL) _mainAL.enabled = true;
            if (_cineAL) _cineAL.enabled = false;
        }
        else
        {
            // mainCam was driven by the tour: back to its own mode and pose
            mainCam.orthographic = savedOrtho; mainCam.fieldOfView = savedFov;
            // The rotation is rebuilt from the saved forward and up vectors.
            mainCam.transform.SetPositionAndRotation(savedPos, Quaternion.LookRotation(savedFwd, savedUp));
        }

        
        StartCoroutine(HideCityTitle());
        
        if (_cineVolume)
        {
            // With DoF fading, the volume object is deactivated only after its weight reaches 0.
            if (fadeDoF) StartCoroutine(FadeOutAndDisableVolume());
            else { _cineVolume.weight = 0f; cinematicVolumeGO?.SetActive(false); }
        }
        
        buildButton.SetActive(true);

        // Re-enable extra components (optional)
        SetExtraComponentsEnabled(true);

        // Restore UI
         if (uiRoot) { StartCoroutine(FadeCanvas(uiRoot, uiRoot.alpha, 1f, 0.25f)); }
         
         StartCoroutine(AnimateBars(false));
         
         audioManager.StopCinemaTrack();
        
        ReenableCameraDrivers();

        // Restores the time scale captured in StartCinematic.
        Time.timeScale = savedTimeScale;

        // If the toggle's change event calls ToggleStartStopCinematic, the nested StopCinematic
        // returns at once because running is already false.
        toggle.isOn = false;
    }

    private void SetExtraComponentsEnabled(bool enabled)
    {
        if (disableDuringTour == null) return;
        foreach (var b in disableDuringTour)
            if (b) b.enabled = enabled;
    }

    
    /// <summary>
    /// The list is cleared first, so only this run's behaviours are later re-enabled.
    /// </summary>
    private void DisableCameraDrivers(Camera cam)
    {
        _autoDisabled.Clear();
        if (!cam) return;
        
        var comps = cam.GetComponents<Behaviour>();
        foreach (var b in comps)
        {
            if (!b) continue;
            if (!b.enabled) continue;
            // The Camera and AudioListener components are skipped. Listener switching is handled
            // by StartCinematic and StopCinematic.
            if (b is Camera) continue;          // never disable Camera itself
            if (b is AudioListener) continue;   // keep audio behavior under our control
            b.enabled = false;
            _autoDisabled.Add(b);
        }
        
        // extra: anything assigned in the inspector
        if (disableDuringTour != null)
        {
            foreach (var b in disableDuringTour)
                if (b) b.enabled = false;
        }
    }
    
    /// <summary>
    /// Behaviours destroyed in the meantime are skipped by the null-style check.
    /// </summary>
    private void ReenableCameraDrivers()
    {
        foreach (var b in _autoDisabled)
            if (b) b.enabled = true;

        // restore the inspector-assigned list as well
        if (disableDuringTour != null)
        {
            foreach (var b in disableDuringTour)
                if (b) b.enabled = true;
        }

        _autoDisabled.Clear();
    }
    
    private IEnumerator FadeCanvasGroup(CanvasGroup g, float from, float to, float sec)
    {
        if (!g) yield break;
        float t = 0;
        while (t < 1f)
        {
            // Max keeps a 0 second fade from dividing by zero; it completes in one frame. Unlike
            // FadeCanvas, this leaves interactable and blocksRaycasts unchanged.
            t += Time.unscaledDeltaTime / Mathf.Max(0.0001f, sec);
            g.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }
        g.alpha = to;
    }
    
    private IEnumerator ShowCityTitle(string text)
    {
        if (!cityTitle || !cityTitleGroup) yield break;
        cityTitle.text = text;
        // Yielding the nested coroutine runs the fade inline, so this coroutine ends when the
        // title is fully visible.
        yield return FadeCanvasGroup(cityTitleGroup, cityTitleGroup.alpha, 1f, titleFadeTime);
        // no auto-hide; it stays until we hide explicitly
    }

    private IEnumerator HideCityTitle()
    {
        if (!cityTitle || !cityTitleGroup) yield break;
        yield return FadeCanvasGroup(cityTitleGroup, cityTitleGroup.alpha, 0f, titleFadeTime);
    }
    
    /// <summary>
    /// A dip lasts 2×sec: fade up to peakAlpha, then back to 0.
    /// </summary>
    private IEnumerator DipToBlack(float peakAlpha, float sec)
    {
        if (!screenFader) yield break;
        // ease to a partial black (if peakAlpha < 1, scene stays just a bit visible)
        yield return FadeCanvasGroup(screenFader, screenFader.alpha, peakAlpha, sec);
        // fade back out so the screen never stays black
        yield return FadeCanvasGroup(screenFader, screenFader.alpha, 0f, sec);
    }
    
    private IEnumerator FadeVolumeWeight(Volume v, float from, float to, float sec)
    {
        if (!v) yield break;
        float t = 0;
        // The weight is set to from at once, so the fade starts from a known value.
        v.weight = from;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / Mathf.Max(0.0001f, sec);
            v.weight = Mathf.Lerp(from, to, t);
            yield return null;
        }
        v.weight = to;
    }

    private IEnumerator FadeOutAndDisableVolume()
    {
        if (_cineVolume)
        {
            yield return FadeVolumeWeight(_cineVolume, _cineVolume.weight, 0f, dofFadeTime);
            if (cinematicVolumeGO) cinematicVolumeGO.SetActive(false);
        }
    }
    
    
    /// <summary>
    /// Returns null for an empty or unknown id. CacheMarkers must have built _markers first.
    /// </summary>
    private CinematicMarker GetMarker(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        _markers.TryGetValue(id, out var m);
        return m;
    }
    
}

/*
 * Keeps one persistent AudioManager, reached through the static Instance and kept across scene
 * loads. It owns the ambience and effect AudioSources, a global volume and mute stored in
 * PlayerPrefs, and an optional slider and toggle bound to those settings. Awake records each
 * listed source's inspector volume, stops the sources and applies the saved settings to
 * AudioListener. Day and night switches run the Crossfade coroutine, which ramps each source's own
 * volume, while AudioListener.volume scales everything and AudioListener.pause acts as mute.
 * Dropdown clicks play one-shot clips at the main camera's position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AudioManager to run Awake.
    /// </summary>
    public static AudioManager Instance;

    // -------- Audio sources --------
    [Header("Audio Sources")]
    [SerializeField] private AudioSource dayAmbienceSource;
    [SerializeField] private AudioSource nightAmbienceSource;
    [SerializeField] private AudioSource constructionAmbienceSource;
    [SerializeField] private AudioSource missionAchieved;
    [SerializeField] private AudioSource nightTime;
    [SerializeField] private AudioSource vogelvlucht;
    [SerializeField] private AudioSource welcomeVillagers;
    [SerializeField] private AudioSource morningStart;
    [SerializeField] public AudioClip advisor_geirriteerd;
    [SerializeField] public AudioClip advisor_lachend;
    [SerializeField] public AudioClip advisor_schraaptkeel;
    [SerializeField] public AudioClip advisor_verrast;
    [SerializeField] public AudioClip advisor_verrast2;
    [SerializeField] private AudioClip dropdownClickSound;
    [SerializeField] private AudioClip dropdownOptionClickSound;

    // -------- Internals --------
    [Header("Settings")]
    [SerializeField] private float crossfadeDuration = 2f;
    [Range(0f, 1f)]
    [SerializeField] private float defaultAmbienceVolume = 0.3f;
    private readonly Dictionary<AudioSource, float> _baseVolumes = new Dictionary<AudioSource, float>();

    // -------- Settings (PlayerPrefs) --------
    private const string PrefVolume = "Audio_GlobalVolume";
    private const string PrefMuted = "Audio_Muted";
    private bool _muted = false;

    // -------- UI bindings --------
    [SerializeField] private Toggle muteToggle;     // optional: settings mute UI
    [SerializeField] private Slider slider;         // optional: settings/global slider

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            foreach (Transform objectchild in transform)
                DontDestroyOnLoad(objectchild.gameObject);
        }
        else
        {
            // A second manager destroys its own GameObject, and Instance keeps pointing at the
            // first.
            Destroy(gameObject);
        }


        // Volumes are cached before anything changes them, so the cache holds the inspector levels
        // that crossfades fade in toward.
        CacheBaseVolumes();

        SafeStop(dayAmbienceSource);
        SafeStop(nightAmbienceSource);
        SafeStop(constructionAmbienceSource);
        SafeStop(missionAchieved);
        SafeStop(nightTime);
        SafeStop(welcomeVillagers);
        SafeStop(morningStart);

        // Load settings (defaults)
        AudioListener.volume = PlayerPrefs.GetFloat(PrefVolume, 1f);
        _muted = PlayerPrefs.GetInt(PrefMuted, 0) == 1;
        // Mute pauses the listener instead of zeroing the volume, so the saved volume level stays
        // intact.
        AudioListener.pause = _muted;
    }

    // -------- Settings API --------
    public void BindUI(Slider volumeSlider, Toggle mute)
    {
        // Unhook old
        if (slider != null) slider.onValueChanged.RemoveListener(OnSliderChanged);
        if (muteToggle != null) muteToggle.onValueChanged.RemoveListener(SetMuted);

        slider = volumeSlider;
        muteToggle = mute;

        // Hook new
        if (slider != null)
        {
            // SetValueWithoutNotify shows the current volume without firing OnSliderChanged, so
            // binding does not write PlayerPrefs.
            slider.SetValueWithoutNotify(AudioListener.volume);
            slider.onValueChanged.AddListener(OnSliderChanged);
        }
        if (muteToggle != null)
        {
            muteToggle.onValueChanged.RemoveListener(SetMuted);
            // isOn is assigned while SetMuted is detached, so syncing the toggle does not re-save
            // the mute flag.
            muteToggle.isOn = _muted;
            muteToggle.onValueChanged.AddListener(SetMuted);
        }
    }
    private void OnSliderChanged(float value)
    {
        SetGlobalVolume(value);
    }

    public void SetGlobalVolume(float value01)
    {
        // The value is clamped before it is saved, so an input of 1.3 is applied and stored as 1.
        AudioListener.volume = Mathf.Clamp01(value01);
        PlayerPrefs.SetFloat(PrefVolume, AudioListener.volume);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Argument-free overload that reads the bound slider, and does nothing when no slider is
    /// bound.
    /// </summary>
    public void SetGlobalVolume()
    {
        if (slider == null) return;
        SetGlobalVolume(slider.value);
    }
    public void SetMuted(bool muted)
    {
        _muted = muted;
        AudioListener.pause = _muted;
        PlayerPrefs.SetInt(PrefMuted, _muted ? 1 : 0);
        PlayerPrefs.Save();
    }
    public void ToggleMute()
    {
        SetMuted(!_muted);
    }
    public void SetGlobalMute()
    {
        if (muteToggle == null) return;
        // The Toggle knows its own state; forward it to SetMuted
        SetMuted(muteToggle.isOn);
    }
    public void ToggleGlobalMute()
    {
        // Uses the muteToggle state and syncs audio instantly
        SetGlobalMute();
    }
    public bool IsMuted() { return _muted; }
    /// <summary>
    /// Changes only AudioListener and writes neither _muted nor PlayerPrefs. IsMuted can therefore
    /// still report true, and the saved settings return on the next Awake.
    /// </summary>
    public void ForceAudioOn()
    {
        AudioListener.pause = false;
        AudioListener.volume = 1f;
        Debug.Log("FORCED AUDIO ON");
    }



    // Call this when an AudioSource is created/enabled at runtime (ensures it gets cached)
    public void RegisterSource(AudioSource source)
    {
        // The first volume recorded for a source is kept, and later calls for the same source are
        // ignored.
        if (source == null || _baseVolumes.ContainsKey(source)) return;
        _baseVolumes[source] = source.volume;
    }

    // ---------------- AMBIENCE + EFFECTS ----------------

    public void PlayDayAmbience()
    {
        // One-shot start SFX
        if (morningStart != null) morningStart.Play();
        // Crossfade from night ambience to day ambience
        StartCoroutine(Crossfade(dayAmbienceSource, null, nightAmbienceSource, nightTime));
    }

    public void PlayNightAmbience()
    {
        // The reverse of the day switch: night ambience and nightTime fade in together while the
        // day ambience fades out.
        StartCoroutine(Crossfade(nightAmbienceSource, nightTime, dayAmbienceSource, null));
    }

    public void PlayMissionAchieved()
    {
        if (missionAchieved != null) missionAchieved.Play();
    }
    public void PlayCinemaTrack()
    {
        if (vogelvlucht != null) vogelvlucht.Play();
    }
    public void StopCinemaTrack()
    {
        if (vogelvlucht != null) vogelvlucht.Stop();
    }
    public void PlayConstructionAmbience()
    {
        // The isPlaying check keeps repeated calls from restarting the loop from its beginning.
        if (constructionAmbienceSource != null && !constructionAmbienceSource.isPlaying)
            constructionAmbienceSource.Play();
    }
    public void PlayWelcomeVillagers()
    {
        if (welcomeVillagers != null && !welcomeVillagers.isPlaying)
            welcomeVillagers.Play();
    }


    public void StopConstructionAmbience()
    {
        SafeStop(constructionAmbienceSource);
    }

    public void PlayDropdownClickSound()
    {
        if (dropdownClickSound != null)
            AudioSource.PlayClipAtPoint(dropdownClickSound, Camera.main.transform.position);
    }
    public void PlayDropdownOptionClickSound()
    {
        if (dropdownOptionClickSound != null)
            AudioSource.PlayClipAtPoint(dropdownOptionClickSound, Camera.main.transform.position);
    }
    // ---------------- INTERNAL ----------------

    private System.Collections.IEnumerator Crossfade(
        AudioSource fadeIn1,
        AudioSource fadeIn2,
        AudioSource fadeOut1,
        AudioSource fadeOut2)
    {
        // Any of the four sources may be null; each is skipped wherever it is null.
        float time = 0f;

        // Base targets (each source keeps its own mix level)
        float in1BaseTarget = GetBaseTargetVolume(fadeIn1);
        float in2BaseTarget = GetBaseTargetVolume(fadeIn2);

        // Fade-outs start from the live volume rather than the cached one, so a source that is
        // part-way faded continues from where it is.
        float out1BaseStart = fadeOut1 ? GetCurrentBaseVolume(fadeOut1) : 0f;
        float out2BaseStart = fadeOut2 ? GetCurrentBaseVolume(fadeOut2) : 0f;

        // Prepare fade-in sources (start silent, then ramp to target)
        if (fadeIn1)
        {
            SetSourceBaseVolume(fadeIn1, 0f);
            if (!fadeIn1.isPlaying) fadeIn1.Play();
        }

        if (fadeIn2)
        {
            SetSourceBaseVolume(fadeIn2, 0f);
            if (!fadeIn2.isPlaying) fadeIn2.Play();
        }

        // k runs from 0 toward 1 over crossfadeDuration. With a duration of 2 and time 0.5, k is
        // 0.25: a fade-in with target 0.3 sits at 0.075 and a fade-out from 0.3 sits at 0.225.
        while (time < crossfadeDuration)
        {
            float k = time / crossfadeDuration;

            // Fade out old base volumes
            if (fadeOut1) SetSourceBaseVolume(fadeOut1, Mathf.Lerp(out1BaseStart, 0f, k));
            if (fadeOut2) SetSourceBaseVolume(fadeOut2, Mathf.Lerp(out2BaseStart, 0f, k));

            // Fade in new base volumes toward their own targets
            if (fadeIn1) SetSourceBaseVolume(fadeIn1, Mathf.Lerp(0f, in1BaseTarget, k));
            if (fadeIn2) SetSourceBaseVolume(fadeIn2, Mathf.Lerp(0f, in2BaseTarget, k));

            // Time advances after the volumes are set, so the first frame uses k = 0, and k never
            // reaches 1 inside the loop.
            time += Time.deltaTime;
            yield return null;
        }

        // Stop fully-faded-out sources
        if (fadeOut1) { SetSourceBaseVolume(fadeOut1, 0f); fadeOut1.Stop(); }
        if (fadeOut2) { SetSourceBaseVolume(fadeOut2, 0f); fadeOut2.Stop(); }

        // Snap back to each source's configured target
        if (fadeIn1) SetSourceBaseVolume(fadeIn1, in1BaseTarget);
        if (fadeIn2) SetSourceBaseVolume(fadeIn2, in2BaseTarget);
    }

    // ---------------- helpers ----------------

    private void CacheBaseVolumes()
    {
        void Cache(AudioSource s)
        {
            // Uses whatever volume the source has at this moment.
            if (s != null) _baseVolumes[s] = s.volume; // may be 0 if not configured yet
        }

        // Clearing first makes a recache replace every entry, including entries added by
        // RegisterSource.
        _baseVolumes.Clear();
        Cache(dayAmbienceSource);
        Cache(nightAmbienceSource);
        Cache(constructionAmbienceSource);
        Cache(missionAchieved);
        Cache(nightTime);
        Cache(welcomeVillagers);
        Cache(morningStart);
    }

    private float GetBaseTargetVolume(AudioSource s)
    {
        if (s == null) return 0f;

        // The cached value comes first and the live volume is the fallback. A level of 0 or below
        // becomes defaultAmbienceVolume and is written back, so a source set to 0 fades in to 0.3
        // from then on.
        float v = _baseVolumes.TryGetValue(s, out var cached) ? cached : s.volume;

        // Fallback if someone forgot to set a volume in the inspector
        if (v <= 0f) v = defaultAmbienceVolume;

        _baseVolumes[s] = v;
        return v;
    }

    private float GetCurrentBaseVolume(AudioSource s)
    {
        if (s == null) return 0f;
        return s.volume;
    }

    private void SetSourceBaseVolume(AudioSource s, float baseVolume)
    {
        if (s == null) return;

        // Clamping keeps the value in the 0–1 range that AudioSource.volume accepts.
        baseVolume = Mathf.Clamp01(baseVolume);

        // AudioListener.volume handles global scaling; _baseVolumes keeps the configured level.
        s.volume = baseVolume;
    }

    private static void SafeStop(AudioSource s)
    {
        if (s != null) s.Stop();
    }
}

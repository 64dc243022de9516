/*
 * Keeps a scene's global URP volume, fog, skybox, ambient light and sun in a day or night look,
 * switched instantly or blended over time, and pulses the vignette for mission events. Awake swaps
 * the volume's profile for one built at runtime and caches its six components, which every later
 * method writes. SetDay and SetNight either apply a look at once or blend from a snapshot of
 * current values, while a second coroutine dims exposure around the skybox swap. currentLook holds
 * the look last applied or targeted, and vignette pulses fade back to it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class DayNightVolumeSwitcher : MonoBehaviour
{
    [System.Serializable]
    public class VolumeSettings
    {
        [Header("Color Adjustments")]
        public float postExposure;

        public float contrast, saturation;

        public Color colorFilter = Color.white;

        [Header("White Balance")]
        public float temperature, tint;

        [Header("Bloom")]
        public float bloomIntensity = 0.1f,
            bloomThreshold = 1f,
            bloomScatter = 0.7f;

        public Color bloomTint = Color.white;

        [Header("Vignette")]
        public float vignetteIntensity = 0.05f,
            vignetteSmoothness = 0.8f;

        public Color vignetteColor = Color.black;

        [Header("Shadows/Midtones/Highlights")]
        public Color
            shadows = Color.white,
            midtones = Color.white,
            highlights = Color.white;

        public float
            shadowsStart = 0f,
            shadowsEnd = 0.30f, // keep below 1
            highlightsStart = 0.55f,
            highlightsEnd = 1.0f;

        [Header("Tonemapping")]
        public TonemappingMode tonemapper = TonemappingMode.Neutral;
    }

    [Header("Global Volume in scene")]
    [SerializeField] private Volume volume;
    /// <summary>
    /// Optional; when empty, ApplyPerfPreset falls back to the pipeline asset in GraphicsSettings.
    /// </summary>
    [SerializeField] private UniversalRenderPipelineAsset urpAsset;

    [Header("Blend")]
    [Min(0)]
    [SerializeField] private float blendDuration = 2f;

    [Header("Fog (optional)")]
    public bool blendFog = true;
    [Range(0f, 1f)] public float dayFogDensity = 0.002f;
    [Range(0f, 1f)] public float nightFogDensity = 0.008f;
    public Color dayFogColor = new Color(0.85f, 0.9f, 1f);
    public Color nightFogColor = new Color(0.6f, 0.7f, 0.9f);
    public FogMode fogMode = FogMode.Exponential;

    [Header("Skybox")]
    [SerializeField] private Material daySkybox;
    [SerializeField] private Material nightSkybox;
    [Tooltip("Seconds for a smooth skybox swap; set 0 for instant.")]
    [SerializeField] [Range(0f, 3f)] private float skyboxBlendDuration = 0.6f;

    [Header("Ambient + Sun (optional)")]
    [SerializeField] [Range(0f, 2f)] private float dayAmbientIntensity = 1.0f;
    [SerializeField] [Range(0f, 2f)] private float nightAmbientIntensity = 0.5f;
    [SerializeField] [Range(0f, 5f)] private float daySunIntensity = 1.2f;
    [SerializeField] [Range(0f, 5f)] private float nightSunIntensity = 0.2f;
    [SerializeField] private Light mainDirectionalLight;

    /// <summary>
    /// Runtime copies of the skybox materials, destroyed in OnDestroy; a null copy makes the
    /// matching Apply…Skybox call do nothing.
    /// </summary>
    private Material _daySkyboxInst, _nightSkyboxInst;

    [Header("Day Look")]
    public VolumeSettings day = new VolumeSettings
    {
        postExposure = 0f,
        contrast = 0f,
        saturation = 0f,
        colorFilter = Color.white,
        bloomIntensity = 0.08f,
        bloomThreshold = 1.1f,
        bloomScatter = 0.7f,
        temperature = 0f,
        tint = 0f,
        vignetteIntensity = 0.05f,
        vignetteSmoothness = 0.8f,
        vignetteColor = new Color(0, 0, 0, 1),
        shadows = new Color(1, 1, 1, 0f),
        midtones = new Color(1, 1, 1, 0f),
        highlights = new Color(1, 1, 1, 0f),
        tonemapper = TonemappingMode.Neutral
    };

    [Header("Night Look")]
    public VolumeSettings night = new VolumeSettings
    {
        postExposure = -0.70f,
        contrast = 12f,
        saturation = -5f,
        colorFilter = new Color(0.90f, 0.95f, 1f, 1f),
        bloomIntensity = 0.3f,
        bloomThreshold = 1.0f,
        bloomScatter = 0.85f,
        temperature = -15f,
        tint = 0f,
        vignetteIntensity = 0.18f,
        vignetteSmoothness = 0.9f,
        vignetteColor = new Color(0, 0, 0, 1),
        shadows = new Color(0.92f, 0.98f, 1.05f, 1f),
        midtones = new Color(0.98f, 1.00f, 1.02f, 1f),
        highlights = Color.white,
        shadowsStart = 0f,
        shadowsEnd = 0.35f,
        highlightsStart = 0.55f,
        highlightsEnd = 1.0f,
        tonemapper = TonemappingMode.Neutral
    };

    [Header("Vignette Events")]
    public VignetteEventSettings missionAccomplishedVignette = new VignetteEventSettings
    {
        color = new Color(1f, 0.98f, 0.85f, 1f),
        peakIntensity = 0.38f,
        fadeInDuration = 0.2f,
        holdDuration = 0.5f,
        fadeOutDuration = 1.5f,
        loop = false
    };

    public VignetteEventSettings finalMissionVignette = new VignetteEventSettings
    {
        color = new Color(0.7f, 0.05f, 0.05f, 1f),
        peakIntensity = 0.5f,
        fadeInDuration = 0.6f,
        holdDuration = 0.8f,
        fadeOutDuration = 1.0f,
        loop = true,
        loopInterval = 2.5f
    };

    /// <summary>
    /// Profile created in Awake and owned by this component; the cached components below all belong
    /// to it.
    /// </summary>
    VolumeProfile live;
    ColorAdjustments ca;
    Bloom bloom;
    WhiteBalance wb;
    Vignette vig;
    ShadowsMidtonesHighlights smh;
    Tonemapping tm;
    /// <summary>
    /// At most one blend and one skybox swap run at a time; each start stops the previous one.
    /// </summary>
    Coroutine blendRoutine, skyboxRoutine;
    VolumeSettings currentLook;   // the day or night look applied or blended to last

    /// <summary>
    /// Casts whatever pipeline GraphicsSettings holds to the URP asset type.
    /// </summary>
    UniversalRenderPipelineAsset CurrentURP => (UniversalRenderPipelineAsset)GraphicsSettings.defaultRenderPipeline;

    /// <summary>
    /// Finds a component of type T on the profile or adds one, sets whether it is active, then lets
    /// the caller adjust its parameters.
    /// </summary>
    static void SetOverride<T>(VolumeProfile profile, bool enable, System.Action<T> mutate = null)
        where T : VolumeComponent
    {
        if (!profile.TryGet<T>(out var comp)) comp = profile.Add<T>(true);
        comp.active = enable;
        mutate?.Invoke(comp);
    }

    void Awake()
    {
        // Everything after this line assumes a volume exists, so disabling here keeps Update-free
        // coroutines and API calls from running without one.
        if (!volume)
        {
            Debug.LogError("Assign a Global Volume.");
            enabled = false;
            return;
        }

        if (daySkybox) _daySkyboxInst = new Material(daySkybox);
        if (nightSkybox) _nightSkyboxInst = new Material(nightSkybox);

        // Clearing the shared profile and assigning a new instance means runtime writes never
        // touch a profile asset on disk.
        volume.sharedProfile = null;
        live = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile = live;

        // ✅ live overrides MUST exist
        ca = live.Add<ColorAdjustments>(true);
        ca.SetAllOverridesTo(true);

        bloom = live.Add<Bloom>(true);
        bloom.SetAllOverridesTo(true);

        wb = live.Add<WhiteBalance>(true);
        wb.SetAllOverridesTo(true);

        vig = live.Add<Vignette>(true);
        vig.SetAllOverridesTo(true);

        smh = live.Add<ShadowsMidtonesHighlights>(true);
        smh.SetAllOverridesTo(true);

        tm = live.Add<Tonemapping>(true);
        tm.SetAllOverridesTo(true);

        // the preset goes to the live profile, once it exists
        if (SystemInfo.graphicsMemorySize <= 1024 || !SystemInfo.supportsComputeShaders)
            ApplyPerfPreset(PerfPreset.Low, volume);
        else
            StartCoroutine(AutoDetectAndApplyPreset());

        // Starting at night sets currentLook, which vignette pulses need as their base.
        ApplySettings(night, true);           // start at night
        // Runs after the night look so it replaces the three SMH tints with a soft lift (1.10) and
        // gamma (0.90) at alpha 0.12, while keeping night's ranges 0–0.35 and 0.55–1.
        ApplyBaseLiftGammaOnce(1.10f, 0.90f, 0.12f);

        if (blendFog)
        {
            // Fog starts on night values to match the look applied above.
            RenderSettings.fog = true;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogDensity = nightFogDensity;   // the night look it starts in
            RenderSettings.fogColor = nightFogColor;
        }
    }

    void OnDestroy()
    {
        // Destroys the runtime profile and skybox copies made in Awake.
        if (live) Destroy(live);
        if (_daySkyboxInst) Destroy(_daySkyboxInst);
        if (_nightSkyboxInst) Destroy(_nightSkyboxInst);
    }

    // ---------------- API ----------------
    public void SetDay(bool instant = false)
    {
        // The instant path stops any blend first, otherwise a running BlendTo would keep
        // overwriting the applied values each frame and finish on the old target.
        if (instant)
        {
            if (blendRoutine != null) StopCoroutine(blendRoutine);
            ApplySettings(day, true);
            ApplyFog(true);
            ApplyDaySkybox(false);
            return;
        }
        // The volume blend and the skybox swap run as two separate coroutines with their own
        // durations.
        StartBlend(day, true);
        ApplyDaySkybox(true);
    }

    public void SetNight(bool instant = false)
    {
        if (instant)
        {
            if (blendRoutine != null) StopCoroutine(blendRoutine);
            ApplySettings(night, true);
            ApplyFog(false);
            ApplyNightSkybox(false);
            return;
        }
        StartBlend(night, false);
        ApplyNightSkybox(true);
    }

    // ---------------- Internals ----------------
    void StartBlend(VolumeSettings target, bool toDay)
    {
        // Replacing the routine is safe mid-blend because BlendTo snapshots the current volume
        // values, so the new blend starts from wherever the old one stopped.
        if (blendRoutine != null) StopCoroutine(blendRoutine);
        // Set before the blend starts so vignette pulses already fade toward the new look's
        // vignette.
        currentLook = target;
        blendRoutine = StartCoroutine(BlendTo(target, toDay, blendDuration));
    }

    IEnumerator BlendTo(VolumeSettings target, bool toDay, float duration)
    {
        var from = Snapshot();
        // Starting values come from the volume and RenderSettings, not from the previous look, so
        // interrupted or mixed states blend without a jump.
        float t = 0f;
        float fogStartDensity = RenderSettings.fogDensity;
        Color fogStartColor = RenderSettings.fogColor;

        while (t < duration)
        {
            t += Time.deltaTime;
            // SmoothStep eases in and out: with a 2 s blend, 0.5 s in gives u = 0.25 and x ≈ 0.16,
            // while 1 s in gives u = 0.5 and x = 0.5.
            float u = Mathf.Clamp01(t / duration);
            float x = Mathf.SmoothStep(0f, 1f, u);

            ca.postExposure.value = Mathf.Lerp(from.postExposure, target.postExposure, x);
            ca.contrast.value = Mathf.Lerp(from.contrast, target.contrast, x);
            ca.saturation.value = Mathf.Lerp(from.saturation, target.saturation, x);
            ca.colorFilter.value = Color.Lerp(from.colorFilter, target.colorFilter, x);

            bloom.intensity.value = Mathf.Lerp(from.bloomIntensity, target.bloomIntensity, x);
            bloom.threshold.value = Mathf.Lerp(from.bloomThreshold, target.bloomThreshold, x);
            bloom.scatter.value = Mathf.Lerp(from.bloomScatter, target.bloomScatter, x);
            bloom.tint.value = Color.Lerp(from.bloomTint, target.bloomTint, x);

            wb.temperature.value = Mathf.Lerp(from.temperature, target.temperature, x);
            wb.tint.value = Mathf.Lerp(from.tint, target.tint, x);

            vig.intensity.value = Mathf.Lerp(from.vignetteIntensity, target.vignetteIntensity, x);
            vig.smoothness.value = Mathf.Lerp(from.vignetteSmoothness, target.vignetteSmoothness, x);
            vig.color.value = Color.Lerp(from.vignetteColor, target.vignetteColor, x);

            // 🔒 Range-safe interpolation for SMH
            Color shadows = Color.Lerp(from.shadows, target.shadows, x);
            Color mids = Color.Lerp(from.midtones, target.midtones, x);
            Color highs = Color.Lerp(from.highlights, target.highlights, x);

            float shStart = Mathf.Lerp(from.shadowsStart, target.shadowsStart, x);
            float shEnd = Mathf.Lerp(from.shadowsEnd, target.shadowsEnd, x);
            float hiStart = Mathf.Lerp(from.highlightsStart, target.highlightsStart, x);
            float hiEnd = Mathf.Lerp(from.highlightsEnd, target.highlightsEnd, x);

            // Blended colors and ranges pass through the same clamping as direct applies, so an
            // intermediate step never sends out-of-range SMH values.
            ApplySMHClamped(smh, shadows, mids, highs, shStart, shEnd, hiStart, hiEnd);

            if (blendFog)
            {
                // The fog target is chosen by the day/night flag, not read from the look, since
                // fog settings live on this component.
                float tDen = toDay ? dayFogDensity : nightFogDensity;
                Color tCol = toDay ? dayFogColor : nightFogColor;
                RenderSettings.fog = true;
                RenderSettings.fogMode = fogMode;
                RenderSettings.fogDensity = Mathf.Lerp(fogStartDensity, tDen, x);
                RenderSettings.fogColor = Color.Lerp(fogStartColor, tCol, x);
            }

            yield return null;
        }

        // Writes exact target values, fixes up the tonemapper, and sets the final fog, since the
        // last frame's x may not reach exactly 1.
        ApplySettings(target, true);
        ApplyFog(toDay);
    }

    /// <summary>
    /// Writes every field of the look straight to the live components and records it as
    /// currentLook; SMH values go through ApplySMHClamped.
    /// </summary>
    void ApplySettings(VolumeSettings s, bool instant)
    {
        currentLook = s;
        ca.postExposure.value = s.postExposure;
        ca.contrast.value = s.contrast;
        ca.saturation.value = s.saturation;
        ca.colorFilter.value = s.colorFilter;

        bloom.intensity.value = s.bloomIntensity;
        bloom.threshold.value = s.bloomThreshold;
        bloom.scatter.value = s.bloomScatter;
        bloom.tint.value = s.bloomTint;

        wb.temperature.value = s.temperature;
        wb.tint.value = s.tint;

        vig.intensity.value = s.vignetteIntensity;
        vig.smoothness.value = s.vignetteSmoothness;
        vig.color.value = s.vignetteColor;

        ApplySMHClamped(smh, s.shadows, s.midtones, s.highlights, s.shadowsStart, s.shadowsEnd, s.highlightsStart, s.highlightsEnd);
        tm.mode.value = s.tonemapper;
    }

    /// <summary>
    /// Copies the current component values into a new look, converting the SMH Vector4 parameters
    /// back to Color, so BlendTo can lerp from the exact on-screen state.
    /// </summary>
    VolumeSettings Snapshot()
    {
        return new VolumeSettings
        {
            postExposure = ca.postExposure.value,
            contrast = ca.contrast.value,
            saturation = ca.saturation.value,
            colorFilter = ca.colorFilter.value,

            bloomIntensity = bloom.intensity.value,
            bloomThreshold = bloom.threshold.value,
            bloomScatter = bloom.scatter.value,
            bloomTint = bloom.tint.value,

            temperature = wb.temperature.value,
            tint = wb.tint.value,

            vignetteIntensity = vig.intensity.value,
            vignetteSmoothness = vig.smoothness.value,
            vignetteColor = vig.color.value,

            shadows = (Color)smh.shadows.value,
            midtones = (Color)smh.midtones.value,
            highlights = (Color)smh.highlights.value,
            shadowsStart = smh.shadowsStart.value,
            shadowsEnd = smh.shadowsEnd.value,
            highlightsStart = smh.highlightsStart.value,
            highlightsEnd = smh.highlightsEnd.value,

            tonemapper = tm.mode.value
        };
    }

    /// <summary>
    /// Sets fog on in the chosen mode with the day or night density and color; does nothing when
    /// blendFog is off.
    /// </summary>
    void ApplyFog(bool toDay)
    {
        if (!blendFog) return;
        RenderSettings.fog = true;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogDensity = toDay ? dayFogDensity : nightFogDensity;
        RenderSettings.fogColor = toDay ? dayFogColor : nightFogColor;
    }

    // ---------- URP-safe math helpers ----------
    static Vector4 ToVec(Color c) => new Vector4(c.r, c.g, c.b, c.a);
    static Color ToCol(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

    /// <summary>
    /// Keeps each tint channel within 0.85–1.15 and its alpha within 0–0.20; for example night
    /// shadows (0.92, 0.98, 1.05, 1) become (0.92, 0.98, 1.05, 0.20).
    /// </summary>
    static Vector4 SanitizeSMHVec(Vector4 v)
    {
        v.x = Mathf.Clamp(v.x, 0.85f, 1.15f);
        v.y = Mathf.Clamp(v.y, 0.85f, 1.15f);
        v.z = Mathf.Clamp(v.z, 0.85f, 1.15f);
        v.w = Mathf.Clamp01(v.w); v.w = Mathf.Min(v.w, 0.20f);
        return v;
    }

    /// <summary>
    /// Clamps all four limits to 0–1 and forces shStart ≤ shEnd ≤ hiStart ≤ hiEnd, each raised to
    /// the one before; with shEnd 0.35 and hiStart 0.30, hiStart becomes 0.35.
    /// </summary>
    static void SanitizeSMHRanges(ref float shStart, ref float shEnd, ref float hiStart, ref float hiEnd)
    {
        shStart = Mathf.Clamp01(shStart);
        shEnd = Mathf.Clamp01(Mathf.Max(shStart, shEnd));
        hiStart = Mathf.Clamp01(Mathf.Max(shEnd, hiStart));
        hiEnd = Mathf.Clamp01(Mathf.Max(hiStart, hiEnd));
    }

    /// <summary>
    /// Single write point for the SMH component: every apply, blend step and lift-gamma call sends
    /// colors and ranges through the two sanitizers first.
    /// </summary>
    void ApplySMHClamped(
        ShadowsMidtonesHighlights comp,
        Color shadows, Color midtones, Color highlights,
        float shStart, float shEnd, float hiStart, float hiEnd)
    {
        Vector4 vS = SanitizeSMHVec(ToVec(shadows));
        Vector4 vM = SanitizeSMHVec(ToVec(midtones));
        Vector4 vH = SanitizeSMHVec(ToVec(highlights));
        SanitizeSMHRanges(ref shStart, ref shEnd, ref hiStart, ref hiEnd);

        comp.shadows.value = vS;
        comp.midtones.value = vM;
        comp.highlights.value = vH;
        comp.shadowsStart.value = shStart;
        comp.shadowsEnd.value = shEnd;
        comp.highlightsStart.value = hiStart;
        comp.highlightsEnd.value = hiEnd;
    }

    /// <summary>
    /// Reuses the SMH ranges already on the component, so it must run after a look has set them;
    /// highlights get alpha 0 and so stay neutral.
    /// </summary>
    void ApplyBaseLiftGammaOnce(float lift = 1.10f, float gamma = 0.90f, float intensity = 0.12f)
    {
        Color liftCol = new Color(lift, lift, lift, Mathf.Clamp01(intensity));
        Color gammaCol = new Color(gamma, gamma, gamma, Mathf.Clamp01(intensity));
        Color highCol = new Color(1, 1, 1, 0);

        float shStart = smh.shadowsStart.value;
        float shEnd = smh.shadowsEnd.value;
        float hiStart = smh.highlightsStart.value;
        float hiEnd = smh.highlightsEnd.value;

        ApplySMHClamped(smh, liftCol, gammaCol, highCol, shStart, shEnd, hiStart, hiEnd);
    }

    /// <summary>
    /// Logs the three SMH vectors to two decimals with their alphas, plus both ranges, after the
    /// given tag.
    /// </summary>
    void DebugLogSMH(string tag, ShadowsMidtonesHighlights smhComp)
    {
        var s = smhComp.shadows.value;
        var m = smhComp.midtones.value;
        var h = smhComp.highlights.value;
        Debug.Log($"{tag}  " +
                  $"SH:{s.x:0.00},{s.y:0.00},{s.z:0.00},a{s.w:0.00}  " +
                  $"MI:{m.x:0.00},{m.y:0.00},{m.z:0.00},a{m.w:0.00}  " +
                  $"HI:{h.x:0.00},{h.y:0.00},{h.z:0.00},a{h.w:0.00}  " +
                  $"Ranges s({smhComp.shadowsStart.value:0.00}-{smhComp.shadowsEnd.value:0.00})  " +
                  $"h({smhComp.highlightsStart.value:0.00}-{smhComp.highlightsEnd.value:0.00})");
    }

    // ---------------- Performance & Skybox helpers ----------------
    public enum PerfPreset { Low, Medium, High }

    /// <summary>
    /// Writes MSAA, render scale, shadow distance and the depth and opaque texture flags onto the
    /// URP asset itself, then turns bloom and ambient occlusion in the given profile on or off.
    /// </summary>
    public void ApplyPerfPreset(PerfPreset p, Volume activeVolumeProfileHolder)
    {
        var urp = urpAsset ? urpAsset : CurrentURP;
        if (urp != null)
        {
            switch (p)
            {
                case PerfPreset.Low:
                    urp.msaaSampleCount = 1;
                    urp.renderScale = 0.85f;
                    urp.shadowDistance = 40f;
                    urp.supportsCameraDepthTexture = false;
                    urp.supportsCameraOpaqueTexture = false;
                    break;
                case PerfPreset.Medium:
                    urp.msaaSampleCount = 2;
                    urp.renderScale = 0.9f;
                    urp.shadowDistance = 60f;
                    urp.supportsCameraDepthTexture = true;
                    urp.supportsCameraOpaqueTexture = false;
                    break;
                case PerfPreset.High:
                    urp.msaaSampleCount = 4;
                    urp.renderScale = 1f;
                    urp.shadowDistance = 100f;
                    urp.supportsCameraDepthTexture = true;
                    urp.supportsCameraOpaqueTexture = true;
                    break;
                default:
                    break;
            }
        }

        // Every preset turns vSync off and targets 60 fps, whichever preset is applied.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;

        if (activeVolumeProfileHolder != null && activeVolumeProfileHolder.profile != null)
        {
            var profile = activeVolumeProfileHolder.profile;
            bool heavy = p == PerfPreset.High;
            bool medOrHigh = p == PerfPreset.Medium || p == PerfPreset.High;

            // the preset turns bloom on or off; its strength stays the day/night look's
            SetOverride<Bloom>(profile, medOrHigh || heavy, b =>
            {
                b.intensity.overrideState = true;
            });

            bool enableSSAO = (p == PerfPreset.Medium || p == PerfPreset.High);
            // Both names are tried; a component matches by exact type name or by full-name suffix,
            // so "AmbientOcclusion" also matches a type named ScreenSpaceAmbientOcclusion.
            ToggleVolumeComponent(profile, "ScreenSpaceAmbientOcclusion", enableSSAO);
            ToggleVolumeComponent(profile, "AmbientOcclusion", enableSSAO);

            // ensure ColorAdjustments has overrides for runtime writes
            SetOverride<ColorAdjustments>(profile, true, ca =>
            {
                ca.postExposure.overrideState = true;
            });
        }
    }

    public IEnumerator AutoDetectAndApplyPreset()
    {
        // Waits a second of scaled time so startup frames are not measured, then averages 120
        // frames of unscaled time.
        yield return new WaitForSeconds(1.0f);
        float sum = 0f;
        int frames = 120;
        for (int i = 0; i < frames; i++)
        {
            sum += Time.unscaledDeltaTime;
            yield return null;
        }
        // Average frame rate: 120 frames over a 2.4 s sum gives 50 fps, which falls in Medium (40
        // up to 70).
        float fps = (float)frames / sum;

        PerfPreset p;
        if (fps < 40f) p = PerfPreset.Low;
        else if (fps < 70f) p = PerfPreset.Medium;
        else p = PerfPreset.High;

        ApplyPerfPreset(p, volume);
    }

    /// <summary>
    /// Sets active on each non-null profile component whose type name equals or whose full name
    /// ends with the given name; a null profile is ignored.
    /// </summary>
    static void ToggleVolumeComponent(VolumeProfile profile, string simpleTypeName, bool enable)
    {
        if (profile == null) return;
        foreach (var comp in profile.components)
        {
            if (comp == null) continue;
            var t = comp.GetType();
            if (t.Name == simpleTypeName || t.FullName.EndsWith(simpleTypeName))
                comp.active = enable;
        }
    }

    public void ApplyDaySkybox(bool smooth = true)
    {
        if (_daySkyboxInst == null) return;
        if (skyboxRoutine != null) StopCoroutine(skyboxRoutine);
        // The smooth path needs the cached ColorAdjustments for its exposure dip; if Awake stopped
        // early, ca is null and the swap is instant.
        if (smooth && skyboxBlendDuration > 0f && ca != null)
            skyboxRoutine = StartCoroutine(SwitchSkyboxSmooth(RenderSettings.skybox, _daySkyboxInst,
                                                              dayAmbientIntensity, daySunIntensity));
        else
            ApplySkyboxInstant(_daySkyboxInst, dayAmbientIntensity, daySunIntensity);
    }

    public void ApplyNightSkybox(bool smooth = true)
    {
        if (_nightSkyboxInst == null) return;
        if (skyboxRoutine != null) StopCoroutine(skyboxRoutine);
        if (smooth && skyboxBlendDuration > 0f && ca != null)
            skyboxRoutine = StartCoroutine(SwitchSkyboxSmooth(RenderSettings.skybox, _nightSkyboxInst,
                                                              nightAmbientIntensity, nightSunIntensity));
        else
            ApplySkyboxInstant(_nightSkyboxInst, nightAmbientIntensity, nightSunIntensity);
    }

    void ApplySkyboxInstant(Material target, float ambientIntensity, float sunIntensity)
    {
        // The skybox also becomes the ambient source, and DynamicGI.UpdateEnvironment recomputes
        // ambient lighting from the new skybox.
        RenderSettings.skybox = target;
        RenderSettings.ambientMode = AmbientMode.Skybox;
        RenderSettings.ambientIntensity = ambientIntensity;
        if (mainDirectionalLight) mainDirectionalLight.intensity = sunIntensity;
        DynamicGI.UpdateEnvironment();
    }

    IEnumerator SwitchSkyboxSmooth(Material fromMat, Material toMat, float ambientIntensity, float sunIntensity)
    {
        // The swap is hidden in an exposure dip split into two halves; the default 0.6 s gives 0.3
        // s down and 0.3 s up, with a 0.01 s floor for each half.
        float half = Mathf.Max(0.01f, skyboxBlendDuration * 0.5f);
        float t = 0f;

        float startExp = ca.postExposure.value;
        while (t < half)
        {
            t += Time.deltaTime;
            // Lowers exposure by 1.2 from its starting value; Mathf.Lerp clamps t/half, so
            // overshooting on the last frame stays at the low point.
            ca.postExposure.value = Mathf.Lerp(startExp, startExp - 1.2f, t / half);
            yield return null;
        }

        // The material changes while the screen is darkest, halfway through.
        ApplySkyboxInstant(toMat, ambientIntensity, sunIntensity);

        t = 0f;
        float lowExp = ca.postExposure.value;
        while (t < half)
        {
            t += Time.deltaTime;
            ca.postExposure.value = Mathf.Lerp(lowExp, startExp, t / half);
            yield return null;
        }

        // Restores the exact starting exposure and clears the handle so a later call does not stop
        // a finished routine.
        ca.postExposure.value = startExp;
        skyboxRoutine = null;
    }

    // ---------------- Vignette Events ----------------

    public enum VignetteEventType
    {
        MissionAccomplished,
        FinalMissionTension
    }

    [System.Serializable]
    public class VignetteEventSettings
    {
        [Tooltip("Color of the event vignette.")]
        public Color color = Color.black;

        [Tooltip("Peak intensity added on top of the base day/night value.")]
        [Range(0f, 1f)] public float peakIntensity = 0.45f;

        [Tooltip("Seconds to fade the vignette in to peak.")]
        [Range(0.05f, 2f)] public float fadeInDuration = 0.3f;

        [Tooltip("Seconds to hold at peak before fading out.")]
        [Range(0f, 3f)] public float holdDuration = 0.4f;

        [Tooltip("Seconds to fade back to the base vignette.")]
        [Range(0.1f, 4f)] public float fadeOutDuration = 1.2f;

        [Tooltip("If true, pulses repeatedly until StopVignetteEvent() is called.")]
        public bool loop = false;

        [Tooltip("Seconds between loop pulses (only used when loop = true).")]
        [Range(0.1f, 5f)] public float loopInterval = 2f;
    }

    // Drives a one-shot or looping pulse on the scene vignette, independent of day/night blending.
    Coroutine _vignetteEventRoutine;

    /// <summary>
    /// Any type other than FinalMissionTension uses the mission-accomplished settings; a new
    /// trigger replaces the running event, and the new pulse starts from the current look's
    /// vignette.
    /// </summary>
    public void TriggerVignetteEvent(VignetteEventType type)
    {
        Debug.Log($"[Vignette] TriggerVignetteEvent called. vig={vig}, live={live}");
        var settings = type == VignetteEventType.FinalMissionTension
            ? finalMissionVignette
            : missionAccomplishedVignette;

        if (_vignetteEventRoutine != null) StopCoroutine(_vignetteEventRoutine);
        _vignetteEventRoutine = StartCoroutine(RunVignetteEvent(settings));
    }

    /// <summary>
    /// Ends a running event and then fades the vignette over 0.8 s toward a quarter of its current
    /// intensity and black.
    /// </summary>
    public void StopVignetteEvent()
    {
        if (_vignetteEventRoutine != null)
        {
            StopCoroutine(_vignetteEventRoutine);
            _vignetteEventRoutine = null;
        }
        // Fade the vignette down over a short duration
        StartCoroutine(RestoreVignetteToBase(0.8f));
    }

    IEnumerator RunVignetteEvent(VignetteEventSettings s)
    {
        // At least one pulse always runs; s.loop is re-read after each pulse and wait, so clearing
        // it on the shared settings ends the loop.
        do
        {
            yield return PulseVignette(s);
            if (s.loop) yield return new WaitForSeconds(s.loopInterval);
        }
        while (s.loop);

        _vignetteEventRoutine = null;
    }

    IEnumerator PulseVignette(VignetteEventSettings s)
    {
        if (vig == null) { Debug.LogError("[Vignette] vig is null — was Awake called? Is DayNightVolumeSwitcher enabled?"); yield break; }

        // the base is the look's vignette, not the current one that a running pulse may have raised
        float baseIntensity = currentLook.vignetteIntensity;
        Color baseColor = currentLook.vignetteColor;

        // Peak is the look's base plus the event's peak, capped at 1: at night 0.18 + 0.5 gives
        // 0.68 for the final-mission pulse.
        float targetIntensity = Mathf.Clamp01(baseIntensity + s.peakIntensity);

        // Fade in — ease-out quad for a snappy "flash" feel
        float elapsed = 0f;
        while (elapsed < s.fadeInDuration)
        {
            elapsed += Time.deltaTime;
            float raw = Mathf.Clamp01(elapsed / s.fadeInDuration);
            // Ease-out quad: halfway through the fade-in, raw 0.5 gives t 0.75, so most of the
            // rise happens early.
            float t = 1f - (1f - raw) * (1f - raw); // ease-out quad
            vig.intensity.value = Mathf.Lerp(baseIntensity, targetIntensity, t);
            vig.color.value = Color.Lerp(baseColor, s.color, t);
            yield return null;
        }

        // Hold at peak
        if (s.holdDuration > 0f)
            yield return new WaitForSeconds(s.holdDuration);

        // Fade back to base (the look's, which a day/night switch may have changed meanwhile)
        float restoreIntensity = currentLook.vignetteIntensity;
        baseColor = currentLook.vignetteColor;
        // Fade-out starts from the values on the component now, which may differ from the peak if
        // a blend wrote the vignette meanwhile.
        float fromIntensity = vig.intensity.value;
        Color fromColor = vig.color.value;

        elapsed = 0f;
        while (elapsed < s.fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float raw = Mathf.Clamp01(elapsed / s.fadeOutDuration);
            // Ease-in quad, the mirror of the fade-in: raw 0.5 gives t 0.25, so the vignette
            // lingers and then drops.
            float t = raw * raw;
            vig.intensity.value = Mathf.Lerp(fromIntensity, restoreIntensity, t);
            vig.color.value = Color.Lerp(fromColor, baseColor, t);
            yield return null;
        }

        // Restore exactly in case float rounding left us slightly off
        vig.intensity.value = restoreIntensity;
        vig.color.value = baseColor;
    }

    IEnumerator RestoreVignetteToBase(float duration)
    {
        float fromIntensity = vig.intensity.value;
        Color fromColor = vig.color.value;

        // Target is a quarter of whatever intensity is showing: 0.68 fades to 0.17, not to the
        // look's own value.
        float targetIntensity = fromIntensity * 0.25f; // collapse to near-nothing
        Color targetColor = Color.black;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            vig.intensity.value = Mathf.Lerp(fromIntensity, targetIntensity, t);
            vig.color.value = Color.Lerp(fromColor, targetColor, t);
            yield return null;
        }
    }
}

/*
 * Draws expanding, fading rings around this object, and can play a short sound with them. In UI
 * mode the rings are pooled child Images sized from this RectTransform. In WorldSpace mode they
 * are copies of a SpriteRenderer prefab, scaled and then destroyed. Each public trigger starts
 * coroutines: RunBurst plays the sound and launches the staggered ring animations,
 * RunMultipleBursts repeats bursts, and RunPersistent loops silent bursts. _activeRings marks
 * rings that a running animation owns, and _uiRingPool keeps UI rings for reuse. OnDisable stops
 * everything and resets the rings, so OnEnable can start cleanly again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reusable pulse ring effect for Unity.
/// Works in UI (RectTransform) and World Space (SpriteRenderer).
/// Ring disappears at full scale.
/// </summary>
public class PulseRingEffect : MonoBehaviour
{
    public enum PulseMode { UI, WorldSpace }
    public enum EasingType { Linear, EaseIn, EaseOut }

    [Header("Mode")]
    [Tooltip("UI: spawns rings as child RectTransform elements (for Buttons/Images).\nWorldSpace: spawns rings using a SpriteRenderer prefab.")]
    public PulseMode Mode = PulseMode.UI;

    [Header("Ring Appearance")]
    [Tooltip("Color of the ring. Alpha controls starting opacity.")]
    public Color RingColor = new Color(1f, 0.85f, 0.2f, 0.8f);

    [Tooltip("Starting size of the ring relative to the target object's size (1 = same size).")]
    [Range(0.5f, 2f)] public float StartSizeMultiplier = 0.8f;

    [Tooltip("Ending size of the ring relative to the target object's size.")]
    [Range(1f, 5f)] public float EndSizeMultiplier = 2.5f;

    [Tooltip("Thickness of the ring border in pixels (UI mode only).")]
    [Range(1f, 20f)] public float RingThickness = 4f;

    [Header("Animation")]
    [Tooltip("How long a single ring pulse takes (seconds).")]
    [Range(0.2f, 3f)] public float PulseDuration = 0.8f;

    [Tooltip("Easing: Linear, EaseIn (slow start), EaseOut (slow end).")]
    public EasingType Easing = EasingType.EaseOut;

    [Header("Burst / Multi-ring")]
    [Tooltip("Number of rings per burst (staggered).")]
    [Range(1, 4)] public int RingsPerBurst = 2;

    [Tooltip("Delay between each ring in a burst (seconds).")]
    [Range(0f, 1f)] public float RingStaggerDelay = 0.2f;

    [Header("Persistent Mode")]
    [Tooltip("Interval between persistent pulse bursts (seconds).")]
    [Range(0.3f, 5f)] public float PersistentInterval = 1.5f;

    [Tooltip("If true, starts pulsing automatically on Awake.")]
    public bool AutoStartPersistent = false;

    [Header("World-Space Only")]
    [Tooltip("Assign a prefab with a SpriteRenderer (circle sprite). Only used in WorldSpace mode.")]
    public GameObject RingPrefab;

    [Header("Sound")]
    [Tooltip("Optional: assign your own AudioClip. If empty, a soft procedural chime plays instead.")]
    public AudioClip PulseSound;

    [Tooltip("Volume of the pulse sound. Keep low (0.05–0.2) for a subtle feel.")]
    [Range(0f, 1f)]
    public float SoundVolume = 0.3f;

    [Tooltip("Pitch of the procedural chime when no clip is assigned. Higher = brighter/thinner.")]
    [Range(440f, 2000f)]
    public float ProceduralToneHz = 1200f;

    [Tooltip("Duration of the procedural chime in seconds.")]
    [Range(0.05f, 0.4f)]
    public float ProceduralToneDuration = 0.12f;

    // Internal
    private RectTransform _rectTransform;
    /// <summary>
    /// Holds only UI rings. They stay children of this object and the list never shrinks, so it
    /// grows to the largest number of rings shown at once.
    /// </summary>
    private readonly List<GameObject> _uiRingPool = new List<GameObject>();
    /// <summary>
    /// Holds rings of both modes. A ring in this set belongs to a running animation coroutine, and
    /// GetOrCreateUIRing will not hand it out.
    /// </summary>
    private readonly HashSet<GameObject> _activeRings = new HashSet<GameObject>();
    /// <summary>
    /// Lets StartPersistent ignore repeat calls, and lets RunPersistent's loop end after its
    /// current cycle.
    /// </summary>
    private bool _isPersistentRunning = false;
    private Coroutine _persistentCoroutine;
    private AudioSource _audioSource;
    /// <summary>
    /// Built only if PulseSound is empty when Awake runs.
    /// </summary>
    private AudioClip _proceduralClip;

    // ----------------------------------------------------------------
    private void Awake()
    {
        // The RectTransform is fetched only in UI mode, because only AnimateUIRing reads its size.
        if (Mode == PulseMode.UI)
            _rectTransform = GetComponent<RectTransform>();

        SetupAudio();

        // OnEnable also calls StartPersistent on the first enable; the guard in StartPersistent
        // stops this from starting two loops.
        if (AutoStartPersistent)
            StartPersistent();
    }

    private void SetupAudio()
    {
        // An existing AudioSource is used with its own settings. Only one added here is set to 2D
        // with playOnAwake off.
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.spatialBlend = 0f; // 2D – pure UI sound
        }

        // Generate a soft chime at runtime if no clip is assigned
        if (PulseSound == null)
            _proceduralClip = GenerateChimeClip(ProceduralToneHz, ProceduralToneDuration);
    }

    /// <summary>
    /// StopAllCoroutines halts ring animations partway through. Without ResetAllRings those rings
    /// would stay visible and stay in _activeRings, which blocks them from reuse. Clearing the flag
    /// and the handle lets OnEnable restart persistent pulsing.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        _isPersistentRunning = false;
        _persistentCoroutine = null;
        ResetAllRings();
    }

    /// <summary>Call after setting an object inactive to give the rings a chance to reappear later.</summary>
    private void ResetAllRings()
    {
        // World-space rings are not pooled: remove those still animating
        foreach (var ring in _activeRings)
            if (ring != null && !_uiRingPool.Contains(ring)) Destroy(ring);

        // Clear all tracking state so stale coroutines don't block future rings
        _activeRings.Clear();

        // Pooled rings stay in the pool but are left hidden, fully transparent and zero-sized,
        // ready for GetOrCreateUIRing.
        foreach (var ring in _uiRingPool)
        {
            // A ring destroyed from outside leaves a null entry in the list, and that entry is
            // skipped here and in GetOrCreateUIRing.
            if (ring == null) continue;

            ring.SetActive(false);

            var img = ring.GetComponent<Image>();
            if (img != null)
            {
                var c = RingColor;
                c.a = 0f;
                img.color = c;
            }

            var rect = ring.GetComponent<RectTransform>();
            if (rect != null)
                rect.sizeDelta = Vector2.zero;
        }
    }

    private void OnEnable()
    {
        if (AutoStartPersistent)
            StartPersistent();
    }

    // ================================================================
    //  PUBLIC API
    // ================================================================

    /// <summary>Trigger a single pulse burst (e.g. on click or event).</summary>
    public void TriggerOnce()
    {
        // Each call is an independent coroutine, so rapid calls overlap and draw more rings from
        // the pool.
        StartCoroutine(RunBurst(RingsPerBurst));
    }

    /// <summary>Trigger a delayed multi-burst sequence.</summary>
    public void TriggerBurst(int burstCount)
    {
        // A burstCount of zero or less starts nothing.
        StartCoroutine(RunMultipleBursts(burstCount));
    }

    /// <summary>Start continuous pulsing until StopPersistent is called.</summary>
    public void StartPersistent()
    {
        if (_isPersistentRunning) return;
        _isPersistentRunning = true;
        _persistentCoroutine = StartCoroutine(RunPersistent());
    }

    /// <summary>Stop continuous pulsing.</summary>
    public void StopPersistent()
    {
        // Clearing the flag alone would end the loop only after the current burst and wait.
        // StopCoroutine ends it now, but rings it already launched finish their animation.
        _isPersistentRunning = false;
        if (_persistentCoroutine != null) StopCoroutine(_persistentCoroutine);
    }

    // ================================================================
    //  COROUTINES
    // ================================================================
    private IEnumerator RunPersistent()
    {
        // The flag is checked only once per cycle, between bursts.
        while (_isPersistentRunning)
        {
            // Runs RunBurst as a nested coroutine, which ends once its last ring is launched, not
            // once it finishes. With 2 rings, a 0.2 s stagger and a 1.5 s interval, a burst starts
            // every 1.7 s.
            yield return RunBurst(RingsPerBurst, withSound: false);
            yield return new WaitForSeconds(PersistentInterval);
        }
    }

    /// <summary>
    /// Each burst runs on its own, so bursts overlap. With PulseDuration 0.8, bursts start 0.4 s
    /// apart.
    /// </summary>
    private IEnumerator RunMultipleBursts(int count)
    {
        for (int i = 0; i < count; i++)
        {
            StartCoroutine(RunBurst(RingsPerBurst));
            yield return new WaitForSeconds(PulseDuration * 0.5f);
        }
    }

    /// <summary>
    /// The sound plays once per burst. The first ring starts at once and each later ring waits
    /// RingStaggerDelay, so 3 rings at 0.2 s start at 0, 0.2 and 0.4 s.
    /// </summary>
    private IEnumerator RunBurst(int ringCount, bool withSound = true)
    {
        if (withSound)
            PlayPulseSound();

        for (int i = 0; i < ringCount; i++)
        {
            if (i > 0)
                yield return new WaitForSeconds(RingStaggerDelay);

            // Mode is read for each ring, so changing it in the middle of a burst switches the
            // kind of ring.
            StartCoroutine(Mode == PulseMode.UI ? AnimateUIRing() : AnimateWorldRing());
        }
    }

    // ================================================================
    //  UI RING  (RectTransform + Image circle, no mask needed)
    // ================================================================
    private IEnumerator AnimateUIRing()
    {
        GameObject ringObj = GetOrCreateUIRing();
        if (ringObj == null) yield break;

        RectTransform ringRect = ringObj.GetComponent<RectTransform>();
        Image ringImage = ringObj.GetComponent<Image>();

        // The larger side sets a square size so the ring stays round. For a 200×80 button with the
        // defaults it grows from 160 to 500.
        Vector2 targetSize = _rectTransform.rect.size;
        float maxDimension = Mathf.Max(targetSize.x, targetSize.y);
        float startSize = maxDimension * StartSizeMultiplier;
        float endSize = maxDimension * EndSizeMultiplier;

        // Adding the ring before activating it claims it, so overlapping animations cannot take
        // the same pooled ring.
        _activeRings.Add(ringObj);
        ringObj.SetActive(true);

        float elapsed = 0f;
        // t stays below 1, so the loop never draws the last frame; the ring is hidden after it.
        // Alpha follows 1 − easedT: with EaseOut at t = 0.5, easedT is 0.75, so an alpha of 0.8
        // becomes 0.2.
        while (elapsed < PulseDuration)
        {
            float t = elapsed / PulseDuration;
            float easedT = ApplyEasing(t, Easing);

            float currentSize = Mathf.Lerp(startSize, endSize, easedT);
            ringRect.sizeDelta = new Vector2(currentSize, currentSize);

            Color col = RingColor;
            col.a = RingColor.a * (1f - easedT);
            ringImage.color = col;

            // This uses scaled time, so at timeScale 0 the ring stops moving.
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Removing the ring from the set frees it for the next GetOrCreateUIRing call.
        ringObj.SetActive(false);
        _activeRings.Remove(ringObj);
    }

    /// <summary>
    /// Returns the first pooled ring that no animation owns. If there is none, it builds a new ring
    /// and adds it to the pool.
    /// </summary>
    private GameObject GetOrCreateUIRing()
    {
        // Reuse a ring that isn't currently animating
        // (active rings are skipped since another coroutine owns them)
        foreach (var ring in _uiRingPool)
        {
            if (ring != null && !_activeRings.Contains(ring))
                return ring;
        }

        var ringObj = new GameObject("PulseRing");
        // worldPositionStays false keeps the new ring's local layout relative to this object.
        ringObj.transform.SetParent(transform, false);

        var rt = ringObj.AddComponent<RectTransform>();
        // The centre anchor and pivot make sizeDelta grow evenly around the parent's centre.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;

        var img = ringObj.AddComponent<Image>();
        // ApplyRingMask below replaces this filled circle with a ring sprite.
        img.sprite = CreateCircleSprite();
        img.color = RingColor;
        img.type = Image.Type.Simple;
        img.preserveAspect = true;

        // Each new ring gets its own texture, and RingThickness is read here only, so later
        // changes affect new rings only. The thickness is in pixels of the 64-pixel texture, so it
        // stretches as the ring grows.
        ApplyRingMask(ringObj, rt);

        // Place behind everything inside the canvas so content stays on top
        ringObj.transform.SetAsFirstSibling();

        // A new ring is added to the pool, though it is not active yet.
        _uiRingPool.Add(ringObj);
        return ringObj;
    }

    /// <summary>
    /// Replaces the ring's sprite with a ring sprite whose transparent
    /// center is baked into the texture.
    /// </summary>
    private void ApplyRingMask(GameObject ring, RectTransform outerRect)
    {
        float borderWidth = RingThickness;
        var img = ring.GetComponent<Image>();

        // Root problem: generating a ring sprite in C# then 9-slicing it is fragile.
        // Solution: use a proper ring sprite created via code that has transparent
        // center baked into the texture itself.
        img.sprite = CreateRingSprite(64, borderWidth);
    }

    // ================================================================
    //  WORLD-SPACE RING  (SpriteRenderer prefab)
    // ================================================================
    private IEnumerator AnimateWorldRing()
    {
        // The warning is logged again for every ring in every burst.
        if (RingPrefab == null)
        {
            Debug.LogWarning("PulseRingEffect: No RingPrefab assigned for WorldSpace mode.");
            yield break;
        }

        // The ring has no parent and is placed where this object is now, so it does not follow the
        // object afterwards.
        GameObject ring = Instantiate(RingPrefab, transform.position, Quaternion.identity);
        SpriteRenderer sr = ring.GetComponent<SpriteRenderer>();

        if (sr == null)
        {
            Debug.LogWarning("PulseRingEffect: RingPrefab has no SpriteRenderer.");
            Destroy(ring);
            yield break;
        }

        // Tracking the ring lets ResetAllRings destroy it if this component is disabled partway
        // through.
        _activeRings.Add(ring);
        float elapsed = 0f;
        // The multipliers set localScale directly and replace the prefab's own scale: from 0.8 to
        // 2.5 with the defaults.
        Vector3 startScale = Vector3.one * StartSizeMultiplier;
        Vector3 endScale = Vector3.one * EndSizeMultiplier;

        while (elapsed < PulseDuration)
        {
            float t = elapsed / PulseDuration;
            float easedT = ApplyEasing(t, Easing);

            ring.transform.localScale = Vector3.Lerp(startScale, endScale, easedT);

            Color col = RingColor;
            col.a = RingColor.a * (1f - easedT);
            sr.color = col;

            elapsed += Time.deltaTime;
            yield return null;
        }

        _activeRings.Remove(ring);
        // World rings are never pooled: each one is created and destroyed per pulse.
        Destroy(ring);
    }

    // ================================================================
    //  HELPERS
    // ================================================================
    /// <summary>Filled circle — used as base for ring masking.</summary>
    private Sprite CreateCircleSprite()
    {
        // The circle has a hard edge: a pixel is either opaque or transparent.
        int size = 64;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f;

        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            float dist = Vector2.Distance(new Vector2(x, y), center);
            float alpha = dist <= radius ? 1f : 0f;
            tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
        }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Creates a ring (donut) sprite at runtime with a transparent center.
    /// Both edges are antialiased over one pixel.
    /// </summary>
    private Sprite CreateRingSprite(int size, float thickness)
    {
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);

        Vector2 center = new Vector2(size / 2f, size / 2f);
        float outerRadius = size / 2f;
        // With a 64-pixel texture and a thickness of 4, the outer radius is 32 and the inner
        // radius is 28.
        float innerRadius = outerRadius - thickness;
        float edge = 1f; // px – antialiasing width

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Distances are measured from pixel centres, so the edges stay symmetric.
                float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center);

                // At dist 31.8 the outer edge gives 0.2 and the inner edge gives 1, so alpha is
                // 0.2. At dist 28.5 alpha is 0.5, and at dist 20 it is 0, which is the clear
                // centre.
                float aOuter = Mathf.Clamp01((outerRadius - dist) / edge);
                float aInner = Mathf.Clamp01((dist - innerRadius) / edge);
                float alpha = aOuter * aInner;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        // Apply sends the SetPixel changes to the GPU; without it the sprite would not show the
        // ring.
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    private void PlayPulseSound()
    {
        // A volume of zero returns early, so no sound plays.
        if (_audioSource == null || SoundVolume <= 0f)
            return;

        // An assigned clip takes priority. The generated chime exists only if PulseSound was empty
        // at Awake, so clearing PulseSound later leaves no sound.
        AudioClip clip = PulseSound != null ? PulseSound : _proceduralClip;
        if (clip == null)
            return;

        // PlayOneShot lets sounds from overlapping bursts play over each other.
        _audioSource.PlayOneShot(clip, SoundVolume);
    }

    /// <summary>
    /// Generates a soft sine chime with a short linear attack (avoids a click)
    /// and a quadratic fade-out tail, giving a "tok" that is non-intrusive during gameplay.
    /// </summary>
    private AudioClip GenerateChimeClip(float frequency, float duration)
    {
        // At 48,000 Hz and 0.12 s this gives 5,760 samples: a 461-sample attack, and a
        // 3,456-sample decay that starts at sample 2,304.
        int sampleRate = AudioSettings.outputSampleRate;
        int sampleCount = Mathf.CeilToInt(sampleRate * duration);
        float[] samples = new float[sampleCount];

        int attackSamples = Mathf.CeilToInt(sampleCount * 0.08f); // 8 % attack
        int decayLength  = Mathf.CeilToInt(sampleCount * 0.6f);   // decay over the last 60 %
        int decayStart   = sampleCount - decayLength;

        for (int i = 0; i < sampleCount; i++)
        {
            float t = (float)i / sampleRate;
            float sine = Mathf.Sin(2f * Mathf.PI * frequency * t);

            // Envelope: fast attack (avoids click), gentle fade-out
            float envelope = 1f;
            if (i < attackSamples)
                envelope = (float)i / attackSamples;
            // With these fractions the attack (the first 8 %) and the decay (the last 60 %) never
            // overlap.
            if (i >= decayStart)
            {
                float decayT = (float)(i - decayStart) / decayLength;
                // decayT nears 1 on the last sample, so the sound fades to almost silence and does
                // not click when it ends.
                envelope *= (1f - decayT * decayT); // quadratic fade
            }

            samples[i] = sine * envelope;
        }

        // The clip is mono and not streamed, and holds the samples generated above.
        AudioClip clip = AudioClip.Create("PulseChime", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    /// <summary>
    /// For t = 0.5, EaseIn returns 0.25, EaseOut returns 0.75 and Linear returns 0.5.
    /// </summary>
    private float ApplyEasing(float t, EasingType type)
    {
        switch (type)
        {
            case EasingType.EaseIn: return t * t;
            case EasingType.EaseOut: return 1f - (1f - t) * (1f - t);
            default: return t;
        }
    }
}

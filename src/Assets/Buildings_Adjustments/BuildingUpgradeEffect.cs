/*
 * Plays a short upgrade effect around the building it is attached to: a burst of billboard
 * particles that rise and fade, two counter-rotating glowing rings that climb with them, and a
 * chime. Trigger picks a color for the upgrade type, then restarts all three parts. Update
 * advances the particle list and the ring state each frame, and OnRenderObject draws the live
 * particles with immediate-mode GL using the camera cached in Update. The particle texture and GL
 * material are static and shared by every instance, while each instance owns its two ring
 * LineRenderers, their materials and its own chime clip.
 */
using UnityEngine;

/// <summary>
/// Attach to any building GameObject.
/// Call Trigger(BuildingUpgradeEffect.UpgradeType.Solar) (or
/// .Battery / .Thermostat) from your existing upgrade confirmation code.
/// Particles spawn at the building, float upward, and fade out. No external assets needed.
/// </summary>
public class BuildingUpgradeEffect : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Trigger maps each value to one of the three color fields below, and any other value falls
    /// back to white.
    /// </summary>
    public enum UpgradeType
    {
        Solar = 0,
        Battery = 1,
        Thermostat = 2,
    }

    // -------------------------------------------------------
    // Inspector parameters – feel free to tweak every value
    // -------------------------------------------------------

    // ---- Scale ----
    [Header("World Scale")]
    [Tooltip("Master scale multiplier for all size/distance values. " +
             "Increase if your world units are large. " +
             "At 20–30 the effect should be clearly visible in typical Unity city-scale scenes.")]
    [Range(1f, 50f)]
    public float WorldScale = 20f;

    // ---- Spawn area ----
    [Header("Spawn Area")]
    [Tooltip("Horizontal radius around the building base where particles spawn.")]
    [Range(0.1f, 3f)]
    public float SpawnRadius = 0.6f;

    /// <summary>
    /// Particles start this far above the pivot times WorldScale, but the ring's base height uses
    /// only a tenth of that scaled value.
    /// </summary>
    [Tooltip("Height offset above the GameObject pivot where particles start.")]
    [Range(0f, 3f)]
    public float SpawnHeightOffset = 0.2f;

    // ---- Particle motion ----
    [Header("Particle Behaviour")]
    [Tooltip("Number of particles per effect trigger.")]
    [Range(6, 40)]
    public int ParticleCount = 18;

    /// <summary>
    /// Scaled by WorldScale, so the defaults give a total rise of 1.8 × 20 = 36 units, and the ring
    /// climbs half of that.
    /// </summary>
    [Tooltip("How high particles float before fully fading out.")]
    [Range(0.5f, 5f)]
    public float RiseHeight = 1.8f;

    /// <summary>
    /// Each particle's real lifetime is this value times a random 0.8–1.2, and the ring lasts this
    /// value times 1.2.
    /// </summary>
    [Tooltip("Total duration of one particle's life (seconds).")]
    [Range(0.5f, 3f)]
    public float ParticleLifetime = 1.4f;

    /// <summary>
    /// Each particle's Delay is drawn uniformly from 0 to this value, and its lifetime starts
    /// counting only after that delay.
    /// </summary>
    [Tooltip("Particles are spawned over this window at the start (seconds). Staggered feel.")]
    [Range(0f, 1f)]
    public float SpawnSpread = 0.4f;

    /// <summary>
    /// Scaled by WorldScale, this is the largest drift speed in units per second (0.12 × 20 = 2.4
    /// at the defaults).
    /// </summary>
    [Tooltip("Horizontal drift range (gives each particle a gentle sway).")]
    [Range(0f, 0.5f)]
    public float HorizontalDrift = 0.12f;

    // ---- Appearance ----
    [Header("Particle Appearance")]
    [Tooltip("Max size of each particle at peak opacity.")]
    [Range(0.02f, 0.3f)]
    public float ParticleSize = 0.08f;

    /// <summary>
    /// Size is scaled by a random factor of 1 ± SizeVariation/2, so the default 0.5 gives 0.75 to
    /// 1.25.
    /// </summary>
    [Tooltip("Size variation between particles (0 = all same size).")]
    [Range(0f, 1f)]
    public float SizeVariation = 0.5f;

    /// <summary>
    /// The halo is drawn before the core, at 2.2 times its half-size and a quarter of its alpha.
    /// </summary>
    [Tooltip("Soft glow: adds a larger, very transparent copy behind each particle.")]
    public bool GlowHalo = true;

    // ---- Colors ----
    [Header("Color Overrides (optional)")]
    [Tooltip("Leave as default black to use the built-in upgrade type colors.")]
    public Color SolarColor = new Color(1f, 0.75f, 0.1f, 1f);    // warm gold/yellow
    public Color BatteryColor = new Color(0.65f, 0.35f, 0.95f, 1f); // violet/purple
    public Color ThermostatColor = new Color(0.30f, 0.80f, 0.45f, 1f); // green/mint

    // ---- Sound ----
    [Header("Sound")]
    [Tooltip("Optional clip to play on trigger. Leave empty for procedural tone.")]
    public AudioClip UpgradeSound;

    /// <summary>
    /// Passed to PlayOneShot, and a value of 0 or less makes PlaySound return without playing
    /// anything.
    /// </summary>
    [Range(0f, 1f)]
    public float SoundVolume = 0.12f;

    // ---- Magic circle ----
    [Header("Magic Circle")]
    [Tooltip("Radius of the ground ring relative to SpawnRadius. 1 = same as spawn area.")]
    [Range(0.5f, 2f)]
    public float CircleRadiusMultiplier = 1.1f;

    /// <summary>
    /// Multiplied by WorldScale and by a pulse of 0.7 to 1.3 each frame, so the default gives a
    /// base width of 0.8 units.
    /// </summary>
    [Tooltip("Thickness of the glowing ring line in world units (before WorldScale).")]
    [Range(0.01f, 0.2f)]
    public float CircleThickness = 0.04f;

    /// <summary>
    /// The outer ring turns at this rate, and the inner ring turns the opposite way at 70% of it.
    /// </summary>
    [Tooltip("How fast the ring rotates in degrees per second.")]
    [Range(10f, 180f)]
    public float CircleRotationSpeed = 45f;

    /// <summary>
    /// The ring gets one more point than this, because the last point repeats the angle 2π.
    /// </summary>
    [Tooltip("Number of line segments used to draw the circle. Higher = smoother.")]
    [Range(32, 128)]
    public int CircleSegments = 64;

    /// <summary>
    /// Multiplies the ring's fade curve, so at the default the alpha peaks at 0.6.
    /// </summary>
    [Tooltip("Peak alpha of the ring glow (0 = invisible, 1 = fully opaque).")]
    [Range(0f, 1f)]
    public float CircleMaxAlpha = 0.6f;

    // -------------------------------------------------------
    // Private runtime state
    // -------------------------------------------------------
    private UnityEngine.Color   _circleColor = UnityEngine.Color.white;

    /// <summary>
    /// Refreshed from Camera.main on every Update, and OnRenderObject draws nothing while it is
    /// null.
    /// </summary>
    private Camera      _cam;
    private AudioSource _audioSource;
    /// <summary>
    /// Built in Awake only when no UpgradeSound is assigned, so it stays null when a clip was set
    /// at Awake.
    /// </summary>
    private AudioClip   _proceduralClip;

    // Magic circle renderer
    private LineRenderer _circleRenderer;
    /// <summary>
    /// Drawn at 0.75 of the outer ring's radius and half of its width.
    /// </summary>
    private LineRenderer _circleRendererInner;
    /// <summary>
    /// Set by StartMagicCircle and cleared once _circleAge reaches _circleDuration, which also
    /// disables both renderers.
    /// </summary>
    private bool _circleActive;
    private readonly System.Collections.Generic.List<Material> _circleMaterials =
        new System.Collections.Generic.List<Material>();   // made per instance, destroyed with it
    private float _circleAge;
    private float _circleDuration;

    // Particle texture (created once, shared)
    private static Texture2D _particleTexture;
    /// <summary>
    /// Built on first use and cached across all instances, with the shared particle texture as its
    /// main texture.
    /// </summary>
    private static Material  _glMaterial;

    // -------------------------------------------------------
    // Particle data (struct to stay allocation-friendly)
    // -------------------------------------------------------
    private struct Particle
    {
        public Vector3 WorldPosition;   // world-space position
        /// <summary>
        /// Motion is always computed from this anchor, so positions do not build up per-frame
        /// rounding errors.
        /// </summary>
        public Vector3 SpawnPosition;   // base building position (spawn anchor)
        /// <summary>
        /// Scaled by the time since the delay ended, so the particle moves in a straight horizontal
        /// line at a constant speed.
        /// </summary>
        public Vector3 DriftVelocity;   // horizontal drift (world units/sec)
        public float Age;
        /// <summary>
        /// Age counts from the trigger, so a particle stays inactive and invisible until Age passes
        /// Delay.
        /// </summary>
        public float Delay;       // staggered spawn offset
        public float Lifetime;
        public float Size;
        public Color Color;
        /// <summary>
        /// Only true while the particle is between its delay and its expiry, and rendering skips
        /// every other particle.
        /// </summary>
        public bool Active;
    }

    /// <summary>
    /// Holds one effect's worth of particles and is replaced on each Trigger; it is emptied once no
    /// particle is delayed or live.
    /// </summary>
    private readonly System.Collections.Generic.List<Particle> _particles =
        new System.Collections.Generic.List<Particle>();

    // -------------------------------------------------------
    // Unity lifecycle
    // -------------------------------------------------------

    private void Awake()
    {
        // The texture must exist before GetOrCreateGLMaterial assigns it, and the ring renderers
        // are built from the inspector values as they stand at Awake.
        EnsureParticleTexture();
        SetupAudio();
        SetupCircleRenderer();
    }

    private void OnDestroy()
    {
        // Only the materials made for this instance are destroyed; the shared static texture and
        // GL material are left alone.
        foreach (Material mat in _circleMaterials) Destroy(mat);
    }

    private void Update()
    {
        // The camera's matrices and axes are read later in OnRenderObject, so it is cached here on
        // each frame.
        _cam = Camera.main;

        // Advance particles
        if (_particles.Count > 0)
        {
            bool anyAlive = false;

            for (int i = 0; i < _particles.Count; i++)
            {
                // Particle is a struct, so this is a copy, and every branch below writes it back
                // into the list.
                Particle p = _particles[i];
                p.Age += Time.deltaTime;

                // Not yet spawned
                if (p.Age < p.Delay)
                {
                    // A waiting particle counts as alive, so the list is not cleared before it
                    // appears.
                    _particles[i] = p;
                    anyAlive = true;
                    continue;
                }

                // This is the time since the particle appeared, and it drives both the rise and
                // the drift.
                float adjustedAge = p.Age - p.Delay;

                // Expired
                if (adjustedAge >= p.Lifetime)
                {
                    // An expired particle stays in the list but is skipped at render time until
                    // the whole list is cleared.
                    p.Active = false;
                    _particles[i] = p;
                    continue;
                }

                p.Active = true;
                // Example: a lifetime of 1.4 with adjustedAge 0.7 gives t = 0.5.
                float t = adjustedAge / p.Lifetime;   // normalized 0→1

                // ---- Motion ----
                // Upward rise with ease-out: fast start, gentle finish
                float upRise = RiseHeight * WorldScale * EaseOut(t);

                // Horizontal drift: constant velocity
                Vector3 drift = p.DriftVelocity * adjustedAge;

                // At t = 0.5 the ease-out gives 0.75, so with the defaults the particle sits 0.75
                // × 36 = 27 units above its anchor, plus its drift.
                p.WorldPosition = p.SpawnPosition + Vector3.up * upRise + drift;

                // ---- Alpha curve ----
                // Quick fade-in, long hold, then smooth fade-out
                float alpha;
                // Example: t = 0.075 gives an alpha of 0.5 while fading in, and t = 0.8 gives 1 −
                // 0.2/0.4 = 0.5 while fading out.
                if (t < 0.15f)
                    alpha = t / 0.15f;                  // fade in
                else if (t > 0.6f)
                    alpha = 1f - (t - 0.6f) / 0.4f;    // fade out
                else
                    alpha = 1f;

                Color col = p.Color;
                // The clamp keeps alpha inside 0 to 1 even when t lands just at the ends.
                col.a = Mathf.Clamp01(alpha);
                p.Color = col;

                _particles[i] = p;
                anyAlive = true;
            }

            // Once everything has expired, an empty list lets OnRenderObject skip all GL work.
            if (!anyAlive)
                _particles.Clear();
        }

        // Update magic circle
        if (_circleActive)
        {
            _circleAge += Time.deltaTime;
            // The renderers are hidden at the end instead of destroyed, so the next Trigger can
            // reuse them.
            if (_circleAge >= _circleDuration)
            {
                _circleActive = false;
                _circleRenderer.enabled = false;
                _circleRendererInner.enabled = false;
            }
            else
            {
                float ct = _circleAge / _circleDuration;

                // Alpha: quick fade-in, hold, smooth fade-out
                float ca;
                // With the default 1.68 s duration, the ring reaches full alpha at 0.168 s and
                // starts fading after 1.176 s.
                if (ct < 0.1f)      ca = ct / 0.1f;
                else if (ct > 0.7f) ca = 1f - (ct - 0.7f) / 0.3f;
                else                ca = 1f;
                ca = Mathf.Clamp01(ca) * CircleMaxAlpha;

                // Vertical rise: circle starts near ground and rises with the particles
                float baseY = SpawnHeightOffset * WorldScale * 0.1f;
                // With the defaults, baseY = 0.2 × 20 × 0.1 = 0.4 and riseY = 1.8 × 20 × 0.5 = 18.
                float riseY = (RiseHeight * WorldScale * 0.5f); // half the particle rise
                // ease-out for the circle rise
                float circleRise = 1f - (1f - ct) * (1f - ct);
                // This uses the same ease-out as EaseOut, so at ct = 0.5 the ring sits at 0.4 + 18
                // × 0.75 = 13.9.
                float currentY = baseY + riseY * circleRise;

                // The position is local to the building because the ring objects are its children
                // and do not use world space.
                _circleRenderer.transform.localPosition      = new Vector3(0f, currentY, 0f);
                _circleRendererInner.transform.localPosition = new Vector3(0f, currentY, 0f);

                // Gentle scale pulse
                float pulse = 1f + 0.3f * Mathf.Sin(_circleAge * 4f);
                // The pulse swings between 0.7 and 1.3, with a period of 2π/4, about 1.57 seconds.
                float circleThickness = CircleThickness * WorldScale;
                // The width tapers along the looped line from its full value at the first point to
                // a tenth at the last, so the ring is thick on one side and thin on the other.
                _circleRenderer.startWidth = circleThickness * pulse;
                _circleRenderer.endWidth   = circleThickness * pulse * 0.1f;
                _circleRendererInner.startWidth = circleThickness * 0.5f * pulse;
                _circleRendererInner.endWidth   = circleThickness * 0.5f * pulse * 0.1f;

                // Gradient: outer bright core fading to dim edge, then to white core
                Color coreCol  = _circleColor;
                coreCol.a      = ca;
                Color edgeCol  = _circleColor;
                edgeCol.a      = 0f;
                Color whiteCol = Color.Lerp(_circleColor, Color.white, 0.4f);
                whiteCol.a     = ca * 0.6f;

                // The keys run along the line's length, not across its width, so the brightness
                // and fade travel around the ring and turn with it.
                Gradient outerGrad = new Gradient();
                outerGrad.SetKeys(
                    new GradientColorKey[]
                    {
                        new GradientColorKey(Color.Lerp(_circleColor, Color.white, 0.5f), 0f),
                        new GradientColorKey(_circleColor,                                 0.3f),
                        new GradientColorKey(_circleColor,                                 0.7f),
                        new GradientColorKey(_circleColor,                                 1f),
                    },
                    new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(ca,       0f),
                        new GradientAlphaKey(ca * 0.7f, 0.2f),
                        new GradientAlphaKey(ca * 0.1f, 0.8f),
                        new GradientAlphaKey(0f,        1f),
                    });
                _circleRenderer.colorGradient = outerGrad;

                // Inner ring: brighter, white-tinted core
                Gradient innerGrad = new Gradient();
                // The inner ring is transparent at both ends of its line and half of ca in the
                // middle span, so only an arc opposite its start point glows.
                innerGrad.SetKeys(
                    new GradientColorKey[]
                    {
                        new GradientColorKey(_circleColor,                           0f),
                        new GradientColorKey(Color.Lerp(_circleColor, Color.white, 0.4f), 0.5f),
                        new GradientColorKey(_circleColor,                           1f),
                    },
                    new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(0f,      0f),
                        new GradientAlphaKey(ca * 0.5f, 0.4f),
                        new GradientAlphaKey(ca * 0.5f, 0.6f),
                        new GradientAlphaKey(0f,      1f),
                    });
                _circleRendererInner.colorGradient = innerGrad;

                // Rotate the ring itself
                _circleRenderer.transform.Rotate(0f, CircleRotationSpeed * Time.deltaTime, 0f);
                // The inner ring turns the opposite way at 70% speed, so the two rings slide past
                // each other.
                _circleRendererInner.transform.Rotate(0f, -CircleRotationSpeed * 0.7f * Time.deltaTime, 0f);
            }
        }
    }

    private void OnRenderObject()
    {
        // Without a main camera there are no matrices to project with, so nothing is drawn.
        if (_cam == null) return;
        if (_particles.Count > 0)
            RenderParticles();
    }

    // -------------------------------------------------------
    // Public API
    // -------------------------------------------------------

    /// <summary>
    /// Trigger the upgrade confirmation visual + audio effect.
    /// Call this from your existing upgrade confirm code.
    /// </summary>
    public void Trigger(UpgradeType type)
    {
        // The colors are read from the inspector fields on each call, so changes made while
        // running apply to the next trigger.
        Color baseColor = type switch
        {
            UpgradeType.Solar      => SolarColor,
            UpgradeType.Battery    => BatteryColor,
            UpgradeType.Thermostat => ThermostatColor,
            _                      => Color.white,
        };

        // Calling Trigger again while an effect is running restarts the particles, the ring and
        // the sound; it does not stack them.
        SpawnParticles(baseColor);
        StartMagicCircle(baseColor);

        PlaySound();
    }

    // -------------------------------------------------------
    // Particle spawn
    // -------------------------------------------------------

    private void SpawnParticles(Color baseColor)
    {
        // Clearing here drops any particles still in flight from an earlier trigger.
        _particles.Clear();
        // The origin is read at trigger time, so particles stay where they spawned even if the
        // building moves later.
        Vector3 origin = transform.position + Vector3.up * (SpawnHeightOffset * WorldScale);

        for (int i = 0; i < ParticleCount; i++)
        {
            // Random start positions cluster inside spawn radius
            Vector2 rand2 = UnityEngine.Random.insideUnitCircle
                            * (SpawnRadius * WorldScale);
            // Spawn points are spread uniformly over a horizontal disk of radius SpawnRadius ×
            // WorldScale (12 units at the defaults).
            Vector3 workPos = origin + new Vector3(rand2.x, 0f, rand2.y);

            // Each particle gets its own horizontal drift direction
            Vector2 driftDir  = UnityEngine.Random.insideUnitCircle
                                * (HorizontalDrift * WorldScale);
            // The drift direction and speed are random per particle, and the speed can be anywhere
            // from zero up to the scaled maximum.
            Vector3 driftVel  = new Vector3(driftDir.x, 0f, driftDir.y);

            // Size variation
            float sizeScale = 1f + UnityEngine.Random.Range(-SizeVariation, SizeVariation) * 0.5f;

            // Lifetime variation ±20%
            float lifetimeScale = UnityEngine.Random.Range(0.8f, 1.2f);

            // Every particle starts inactive, and Update switches it on once its random delay has
            // passed.
            _particles.Add(new Particle
            {
                WorldPosition  = workPos,
                SpawnPosition  = workPos,
                DriftVelocity  = driftVel,
                Age            = 0f,
                Delay          = UnityEngine.Random.Range(0f, SpawnSpread),
                Lifetime       = ParticleLifetime * lifetimeScale,
                Size           = ParticleSize * WorldScale * sizeScale,
                Color          = baseColor,
                Active         = false,
            });
        }
    }

    // -------------------------------------------------------
    // Particle rendering
    // -------------------------------------------------------

    private void RenderParticles()
    {
        // The texture is rebuilt lazily here when it is missing, for example after it has been
        // unloaded.
        if (_particleTexture == null)
            EnsureParticleTexture();

        // The GL calls that follow draw with this pass's shader state and blending.
        GetOrCreateGLMaterial().SetPass(0);

        GL.PushMatrix();
        // The projection is loaded first, then the world-to-camera view matrix, so the vertices
        // can be given directly in world space.
        GL.LoadProjectionMatrix(_cam.projectionMatrix);
        GL.LoadIdentity();
        GL.MultMatrix(_cam.worldToCameraMatrix);

        // All particles go into one QUADS batch with four vertices each, and per-vertex color
        // carries each particle's fade.
        GL.Begin(GL.QUADS);

        // Building the quads from the camera's right and up axes makes each particle face the
        // camera.
        Vector3 camRight = _cam.transform.right;
        Vector3 camUp    = _cam.transform.up;

        foreach (var p in _particles)
        {
            if (!p.Active) continue;

            float half = p.Size * 0.5f;

            // --- Glow halo (bigger, more transparent) ---
            if (GlowHalo)
            {
                // Example: a core half-size of 0.8 gives a halo half-size of 1.76 at a quarter of
                // the core's alpha.
                float haloHalf  = half * 2.2f;
                Color haloColor = p.Color;
                haloColor.a    *= 0.25f;
                GL.Color(haloColor);
                DrawQuad(p.WorldPosition, camRight, camUp, haloHalf);
            }

            // --- Core particle ---
            GL.Color(p.Color);
            DrawQuad(p.WorldPosition, camRight, camUp, half);
        }

        GL.End();
        GL.PopMatrix();
    }

    private void DrawQuad(Vector3 center, Vector3 right, Vector3 up, float half)
    {
        // The corners go bottom-left, bottom-right, top-right, top-left, with UVs matching, so the
        // whole radial texture covers the quad.
        GL.TexCoord2(0, 0); GL.Vertex(center - right * half - up * half);
        GL.TexCoord2(1, 0); GL.Vertex(center + right * half - up * half);
        GL.TexCoord2(1, 1); GL.Vertex(center + right * half + up * half);
        GL.TexCoord2(0, 1); GL.Vertex(center - right * half + up * half);
    }

    // -------------------------------------------------------
    // GL Material & Texture helpers
    // -------------------------------------------------------

    private Material GetOrCreateGLMaterial()
    {
        // Only the first call builds the material, and later calls and instances reuse it.
        if (_glMaterial != null) return _glMaterial;

        // Prefer Sprites/Default
        Shader shader = Shader.Find("Sprites/Default");
        // Fall back to Unlit if needed
        if (shader == null) shader = Shader.Find("Unlit/Transparent");
        if (shader == null) shader = Shader.Find("UI/Default");

        // HideAndDontSave keeps the runtime material out of the hierarchy and out of saved scenes.
        _glMaterial = new Material(shader)
        {
            hideFlags  = HideFlags.HideAndDontSave,
            mainTexture = _particleTexture,
        };

        return _glMaterial;
    }

    private static void EnsureParticleTexture()
    {
        // Created once per run and shared by all instances.
        if (_particleTexture != null) return;

        int res = 32;
        _particleTexture = new Texture2D(res, res, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear,
        };

        Vector2 center = new Vector2(res / 2f, res / 2f);
        float maxDist  = res / 2f;

        for (int y = 0; y < res; y++)
        {
            for (int x = 0; x < res; x++)
            {
                float dist  = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center);
                // This gives the distance from the texel center as a fraction of the radius,
                // clamped to 1, so the corners count as the edge.
                float alpha = Mathf.Clamp01(dist / maxDist);           // 1 at edge
                // Alpha is 1 minus the smoothstep of that fraction: about 0.99 near the center,
                // 0.5 halfway out, and 0 at and beyond the edge.
                alpha       = Mathf.Clamp01(1f - alpha * alpha * (3f - 2f * alpha)); // smoothstep

                _particleTexture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        // SetPixel only changes the CPU copy, so Apply is needed to upload the pixels before
        // drawing.
        _particleTexture.Apply();
    }

    // -------------------------------------------------------
    // Magic circle setup
    // -------------------------------------------------------

    private void SetupCircleRenderer()
    {
        // Both rings are children of this object, so Unity destroys them together with the
        // building.
        _circleRenderer      = CreateLineRenderer("MagicCircle_Outer", 1f);
        _circleRendererInner = CreateLineRenderer("MagicCircle_Inner", 0.75f);
        RebuildCirclePoints();
    }

    private LineRenderer CreateLineRenderer(string goName, float radiusScale)
    {
        var go = new GameObject(goName);
        go.transform.SetParent(transform, false);
        // This starting height applies only until the first active ring frame overwrites it with
        // the scaled height.
        go.transform.localPosition = Vector3.up * SpawnHeightOffset * 0.1f;

        var lr = go.AddComponent<LineRenderer>();
        lr.loop             = true;
        // Local space makes the ring points follow the child transform, so moving or rotating that
        // transform moves and spins the ring.
        lr.useWorldSpace    = false;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows   = false;
        lr.textureMode      = LineTextureMode.Stretch;

        // URP Particle Unlit, falling back to Sprites/Default.
        Shader lrShader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        Material mat    = new Material(lrShader != null ? lrShader : Shader.Find("Sprites/Default"))
        {
            hideFlags     = HideFlags.HideAndDontSave,
        };
        // Surface = Transparent, blend = Alpha
        mat.SetFloat("_Surface", 1f);      // Transparent
        // These property values are set on the material and take effect only with a shader that
        // reads them.
        mat.SetFloat("_Blend",   0f);      // Alpha blend (_Blend=0); use 1 for Additive
        lr.material = mat;
        // Tracked so OnDestroy can destroy the materials this instance created.
        _circleMaterials.Add(mat);
        // The ring stays hidden until StartMagicCircle enables it.
        lr.enabled  = false;
        return lr;
    }

    private void RebuildCirclePoints()
    {
        // With the defaults, the outer radius is 0.6 × 20 × 1.1 = 13.2 and the inner one is 9.9.
        BuildRing(_circleRenderer,      SpawnRadius * WorldScale * CircleRadiusMultiplier);
        BuildRing(_circleRendererInner, SpawnRadius * WorldScale * CircleRadiusMultiplier * 0.75f);
    }

    private void BuildRing(LineRenderer lr, float radius)
    {
        // The last point repeats the first (angle 2π), which together with loop closes the ring.
        lr.positionCount = CircleSegments + 1;
        for (int i = 0; i <= CircleSegments; i++)
        {
            float angle = ((float)i / CircleSegments) * Mathf.PI * 2f;
            lr.SetPosition(i, new Vector3(
                Mathf.Cos(angle) * radius,
                0f,
                Mathf.Sin(angle) * radius));
        }
    }

    private void StartMagicCircle(Color color)
    {
        _circleActive   = true;
        _circleAge      = 0f;
        _circleColor    = color;
        // The ring lasts 20% longer than a particle's base lifetime, which is 1.68 s at the
        // defaults.
        _circleDuration = ParticleLifetime * 1.2f;

        // Reset rotation
        _circleRenderer.transform.localRotation      = Quaternion.identity;
        // Without this reset, the rotation from the previous trigger would carry over, because
        // Update only adds to it.
        _circleRendererInner.transform.localRotation = Quaternion.identity;

        // The rings are rebuilt on each trigger, so changes to the radius and segment fields made
        // at runtime show up.
        RebuildCirclePoints();
        _circleRenderer.enabled      = true;
        _circleRendererInner.enabled = true;
    }

    // -------------------------------------------------------
    // Audio
    // -------------------------------------------------------

    private void SetupAudio()
    {
        // An AudioSource already on the object is used as it is, and only one created here gets
        // these settings.
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.spatialBlend = 0.4f;   // mostly 2D but partly spatial
        }

        // If no clip is assigned at Awake, a chime is generated once for this instance.
        if (UpgradeSound == null)
            _proceduralClip = GenerateUpgradeChime();
    }

    private void PlaySound()
    {
        // Volume 0 or less, or no source, skips playback entirely.
        if (_audioSource == null || SoundVolume <= 0f) return;

        // An assigned UpgradeSound always wins, and with neither clip available nothing plays.
        AudioClip clip = UpgradeSound != null ? UpgradeSound : _proceduralClip;
        if (clip != null)
            _audioSource.PlayOneShot(clip, SoundVolume);
    }

    /// <summary>
    /// Procedural upgrade chime: three soft notes with harmonics, quick to decay.
    /// Notes: C5 (523 Hz), E5 (659 Hz), G5 (784 Hz) – pleasant ascending confirmation feel.
    /// </summary>
    private AudioClip GenerateUpgradeChime()
    {
        // The clip is built at the output rate, so its samples match playback without resampling.
        int   sampleRate = AudioSettings.outputSampleRate;

        // Each note: frequency, duration, start offset within total clip
        var notes = new (float freq, float dur, float delay)[]
        {
            (523.25f, 0.18f, 0.00f),   // C5
            (659.25f, 0.18f, 0.08f),   // E5
            (783.99f, 0.28f, 0.16f),   // G5
        };

        float clipSeconds = 0.55f;     // slightly longer than last note ends
        // Example at 48000 Hz: 48000 × 0.55 = 26400 samples of mono audio.
        int   totalSamples = Mathf.CeilToInt(sampleRate * clipSeconds);
        var   samples     = new float[totalSamples];

        foreach (var (freq, dur, delay) in notes)
        {
            // Example at 48000 Hz for the first note: 8640 samples long, a 519-sample attack, and
            // the release starting at sample 3024.
            int startSample = Mathf.CeilToInt(sampleRate * delay);
            int noteSamples = Mathf.CeilToInt(sampleRate * dur);
            int attackLen   = Mathf.CeilToInt(noteSamples * 0.06f);   // 6% attack
            int releaseLen  = Mathf.CeilToInt(noteSamples * 0.65f);   // release spans the last 65%
            int releaseStart = noteSamples - releaseLen;

            for (int i = 0; i < noteSamples; i++)
            {
                int sampleIdx = startSample + i;
                // Any part of a note that would run past the end of the buffer is dropped.
                if (sampleIdx >= totalSamples) break;

                // Time is counted from the note's own start, so each note begins at phase zero.
                float t = i / (float)sampleRate;

                // Fundamental + 2nd harmonic + light 3rd for bell-like quality
                float wave = Mathf.Sin(2f * Mathf.PI * freq * t) * 0.75f
                           + Mathf.Sin(2f * Mathf.PI * freq * 2f * t) * 0.18f
                           + Mathf.Sin(2f * Mathf.PI * freq * 3f * t) * 0.07f;

                // Envelope (simple attack-sustain-release)
                float env = 1f;
                // The attack ramp and the release curve multiply together, so a note short enough
                // for them to overlap gets both.
                if (i < attackLen)
                    env = i / (float)attackLen;
                if (i >= releaseStart)
                {
                    float rt = (i - releaseStart) / (float)releaseLen;
                    env *= 1f - (rt * rt);   // smooth quadratic decay
                }

                // The notes overlap in time, so their samples are added together rather than
                // overwritten.
                samples[sampleIdx] += wave * env * 0.38f;
            }
        }

        // Normalize to prevent clipping
        float maxAmp = 0f;
        // Dividing every sample by 1.1 × the peak sets the loudest sample to about 0.91, whatever
        // the note sum reached.
        foreach (float s in samples) maxAmp = Mathf.Max(maxAmp, Mathf.Abs(s));
        if (maxAmp > 0f)
            for (int i = 0; i < samples.Length; i++) samples[i] /= maxAmp * 1.1f;

        // The clip is mono, non-streaming, and filled in one SetData call from offset zero.
        AudioClip clip = AudioClip.Create("UpgradeChime", totalSamples, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    // -------------------------------------------------------
    // Utility
    // -------------------------------------------------------

    private float EaseOut(float t) => 1f - (1f - t) * (1f - t);
}

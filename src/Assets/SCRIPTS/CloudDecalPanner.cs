/*
 * Scrolls a cloud decal by writing tiling, offset and strength values each frame into a
 * per-instance copy of the assigned decal material. Awake clones the material and gives the clone
 * to the DecalProjector. Update moves the offset in real time and picks day or night strength from
 * isNight. OnDestroy destroys the clone. With no material assigned, the component logs an error
 * and disables itself.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;   // URP

[RequireComponent(typeof(DecalProjector))]
public class CloudDecalPanner : MonoBehaviour
{
    /* ------------------------------------------------------------------
       Inspector
       ------------------------------------------------------------------ */
    [Header("Assign the *graph-based* decal material (DecalMat)")]
    [SerializeField] private Material decalGraphMat;

    [Header("Motion")]
    [SerializeField] private Vector2 speed   = new Vector2(0.005f, 0.0015f);
    [SerializeField] private Vector2 tiling  = new Vector2(0.2f,  0.2f);

    [Header("Strength")]
    [Range(0f,3f)] public float dayStrength   = 1.5f;
    [Range(0f,3f)] public float nightStrength = 2.5f;

    public bool isNight;    // driven by TimeTravelManager

    /* ------------------------------------------------------------------
       Privates
       ------------------------------------------------------------------ */
    private DecalProjector projector;
    private Material       runtimeMat;   // instantiate to avoid shared asset

    /// <summary>
    /// The offset accumulates without bound; only Update assigns it.
    /// </summary>
    private Vector2 offset;

    /* --------------------------------------------------------------- */
    private void Awake()
    {
        projector = GetComponent<DecalProjector>();

        if (!decalGraphMat)
        {
            Debug.LogError("CloudDecalPanner: Assign a material created from your Decal Shader Graph.");
            // Disabling stops Update. OnDestroy still runs, but runtimeMat is null, so it has
            // nothing to destroy.
            enabled = false;
            return;
        }

        // Instantiate: keeps project file immutable
        runtimeMat            = new Material(decalGraphMat);
        projector.material    = runtimeMat;
    }

    /* --------------------------------------------------------------- */
    private void Update()
    {
        // This guards against a clone that was never made or was already destroyed.
        if (!runtimeMat) return;

        // Panning
        offset = offset + speed * Time.unscaledDeltaTime;
        // Tiling is sent every frame, so Inspector edits at runtime take effect.
        runtimeMat.SetVector(_TilingID,  new Vector4(tiling.x, tiling.y, 0, 0));
        runtimeMat.SetVector(_OffsetID,  new Vector4(offset.x, offset.y, 0, 0));

        // Day / night blend
        runtimeMat.SetFloat(_StrengthID, isNight ? nightStrength : dayStrength);
    }

    /* --------------------------------------------------------------- */
    private void OnDestroy()
    {
        // A material made with new Material is not freed with the component, so it is destroyed
        // here.
        if (runtimeMat) Destroy(runtimeMat);
    }

    /* ------------------------------------------------------------------
       Cached shader IDs (internal to Graph)
       ------------------------------------------------------------------ */
    static readonly int _TilingID   = Shader.PropertyToID("_Tiling");
    /// <summary>
    /// IDs are resolved once per class. The strings must match the property reference names in the
    /// decal Shader Graph.
    /// </summary>
    static readonly int _OffsetID   = Shader.PropertyToID("_Offset");
    static readonly int _StrengthID = Shader.PropertyToID("_Strength");
    static readonly int _CloudTexID = Shader.PropertyToID("_CloudTex"); // optional swap
}

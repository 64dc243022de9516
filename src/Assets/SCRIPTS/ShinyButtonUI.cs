using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the UI/ShineEffect shader on a UI Button's Image.
/// Periodically sweeps a shine band across the button.
/// Autonomously ticks shine every X sec for Y sec per Tick.
/// </summary>
[RequireComponent(typeof(Image))]
public class ShinyButtonUI : MonoBehaviour
{
    [Header("Timing")]
    public float sweepDuration = 1.2f;
    public Vector2 intervalBetweenSweeps = new Vector2(3f, 7f);
    public bool playOnEnable = true;

    [Header("Shine Params (overrides material)")]
    [Range(-0.3f, 1.3f)] public float startPos = -0.2f;
    [Range(-0.3f, 1.3f)] public float endPos = 1.2f;
    [Range(-90f, 90f)] public float angle = 30f;
    [Range(0.01f, 0.5f)] public float width = 0.15f;
    [Range(0f, 2f)] public float intensity = 0.5f;
    public Color shineColor = Color.white;

    private readonly int _ShinePosID = Shader.PropertyToID("_ShinePos");
    private readonly int _AngleID = Shader.PropertyToID("_Angle");
    private readonly int _ShineWidthID = Shader.PropertyToID("_ShineWidth");
    private readonly int _ShineIntensityID = Shader.PropertyToID("_ShineIntensity");
    private readonly int _ShineColorID = Shader.PropertyToID("_ShineColor");

    private Material _matInstance;
    private Image _img;
    private Coroutine _routine;

    void Awake()
    {
        _img = GetComponent<Image>();
        // Instantiate material so sweeping doesn't dirty the shared asset
        _matInstance = Instantiate(_img.material);
        // Assigning the copy back makes the Image render with it instead of the shared material.
        _img.material = _matInstance;

        // Apply initial params from inspector
        _matInstance.SetFloat(_AngleID, angle);
        _matInstance.SetFloat(_ShineWidthID, width);
        _matInstance.SetFloat(_ShineIntensityID, intensity);
        _matInstance.SetColor(_ShineColorID, shineColor);
        _matInstance.SetFloat(_ShinePosID, startPos);
    }

    void OnEnable()
    {
        if (playOnEnable)
            _routine = StartCoroutine(SweepRoutine());
    }

    void OnDisable()
    {
        if (_routine != null) StopCoroutine(_routine);
    }

    void OnDestroy()
    {
        // Instantiated materials are not freed with the object, so the copy is destroyed here.
        Destroy(_matInstance);
    }

    IEnumerator SweepRoutine()
    {
        while (true)
        {
            // Every sweep, including the first, waits a random interval between x and y seconds.
            float wait = Random.Range(intervalBetweenSweeps.x, intervalBetweenSweeps.y);
            yield return new WaitForSeconds(wait);

            // Vary angle slightly each sweep for organic feel
            float sweepAngle = angle + Random.Range(-5f, 5f);
            _matInstance.SetFloat(_AngleID, sweepAngle);

            float elapsed = 0f;
            _matInstance.SetFloat(_ShinePosID, startPos);

            while (elapsed < sweepDuration)
            {
                // Unscaled time keeps a sweep moving while paused, but the WaitForSeconds above
                // uses scaled time, so the next sweep waits until time resumes.
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / sweepDuration);
                // Ease in-out
                t = Mathf.SmoothStep(0f, 1f, t);
                // E.g. t = 0.25 smooths to 0.156, so pos = -0.2 + 1.4 * 0.156 ≈ 0.02.
                float pos = Mathf.Lerp(startPos, endPos, t);
                _matInstance.SetFloat(_ShinePosID, pos);
                yield return null;
            }

            // Snaps to the end so the band finishes fully past the button.
            _matInstance.SetFloat(_ShinePosID, endPos);
        }
    }

    // Previews params live when they are edited in the inspector
    void OnValidate()
    {
        // In the editor OnValidate can run before Awake has created the copy. Shine position is
        // left to the sweep.
        if (_matInstance != null)
        {
            _matInstance.SetFloat(_AngleID, angle);
            _matInstance.SetFloat(_ShineWidthID, width);
            _matInstance.SetFloat(_ShineIntensityID, intensity);
            _matInstance.SetColor(_ShineColorID, shineColor);
        }
    }
}

/*
 * Draws a short train of dots that races around the border of a UI rectangle whenever a watched
 * TMP points label shows a higher number. Update compares the label text each frame, pulls the
 * first integer out of it, and calls EmitChase when the change passes the trigger rules and the
 * cooldown has expired. EmitChase creates the dot Images under spawnParent and starts the
 * AnimateChase coroutine for them. AnimateChase eases the lead dot along the perimeter, fades the
 * whole train in and out, and destroys the dots when it ends. _runningChases records each live
 * train so OnDisable can remove dots whose coroutine was stopped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class EnergyChaseParticlesUI : MonoBehaviour
{
    [Header("References")]
    [Tooltip("RectTransform describing the path bounds. Use an invisible empty Rect around the points.")]
    public RectTransform targetRect;

    [Tooltip("Points TMP text to watch. Emits when points increase.")]
    public TMP_Text pointsText;

    [Tooltip("Parent to spawn FX under (e.g., a top-level UI FX layer). If null, uses this transform.")]
    public RectTransform spawnParent;

    [Header("Dot Visual")]
    public Sprite dotSprite;
    public Color dotColor = Color.white;
    [Range(2f, 30f)] public float dotSize = 10f;

    [Tooltip("Optional: cheap glow via Outline.")]
    public bool addOutlineGlow = true;
    public Color outlineColor = new Color(1f, 1f, 1f, 0.35f);
    [Range(0f, 10f)] public float outlineDistance = 2f;

    [Header("Chase Behavior")]
    [Tooltip("How many dots in the chasing train.")]
    [Range(2, 20)] public int dotCount = 8;

    [Tooltip("How long the chase runs.")]
    [Range(0.2f, 3f)] public float duration = 1.4f;

    [Tooltip("How much of the perimeter the head dot travels (1 = full lap).")]
    [Range(0.05f, 2f)] public float lapFraction = 0.8f;

    [Tooltip("Spacing between dots along the path, as fraction of perimeter (smaller = tighter).")]
    [Range(0.005f, 0.2f)] public float spacingU = 0.03f;

    [Tooltip("Randomize starting position slightly for organic feel.")]
    [Range(0f, 0.2f)] public float startJitterU = 0.03f;

    [Tooltip("Distance outside border so dots sit on outline.")]
    [Range(-20f, 20f)] public float borderOffset = 2f;

    public bool clockwise = true;

    [Header("Auto Trigger")]
    public bool onlyOnIncrease = true;
    public float minIncreaseToEmit = 0.1f;
    [Range(0f, 1f)] public float cooldown = 0.2f;
    public bool useUnscaledTime = true;

    /// <summary>
    /// Last parsed value and last raw text. Update compares against the raw text so it parses only
    /// on frames where the label changed.
    /// </summary>
    private int _lastPoints;
    private string _lastSeenText;
    private float _cooldownT;
    /// <summary>
    /// One array per running chase. AnimateChase removes its array when it finishes, and OnDisable
    /// empties the list.
    /// </summary>
    private readonly List<RectTransform[]> _runningChases = new List<RectTransform[]>();

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor, so the path
        // defaults to this object's own rect.
        targetRect = GetComponent<RectTransform>();
    }

    private void Awake()
    {
        if (targetRect == null) targetRect = GetComponent<RectTransform>();
        if (spawnParent == null) spawnParent = transform as RectTransform;

        // Reads the starting label as the baseline, so the first Update does not treat the initial
        // score as an increase.
        if (pointsText != null)
        {
            _lastSeenText = pointsText.text;
            _lastPoints = ParseFirstInt(pointsText.text, 0);
        }
    }

    private void Update()
    {
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // The cooldown keeps counting down even when there is no label, so a manual EmitChase call
        // is never delayed by it.
        if (_cooldownT > 0f) _cooldownT -= dt;

        if (pointsText == null) return;

        if (!string.Equals(pointsText.text, _lastSeenText, System.StringComparison.Ordinal))
        {
            // The fallback is the previous value, so text with no number gives a delta of 0
            // instead of a jump to 0.
            int cur = ParseFirstInt(pointsText.text, _lastPoints);
            int delta = cur - _lastPoints;

            // The int delta is compared with a float threshold, so with 0.1 any rise of 1 or more
            // counts. For example, "12" to "15" gives delta 3 and emits, while "15" to "12" emits
            // only when onlyOnIncrease is off.
            bool ok = _cooldownT <= 0f &&
                      (!onlyOnIncrease ? (delta != 0) : (delta >= minIncreaseToEmit));

            // The baseline moves forward even when nothing is emitted, so a change blocked by the
            // cooldown is absorbed and does not fire later.
            _lastPoints = cur;
            _lastSeenText = pointsText.text;

            if (ok)
            {
                _cooldownT = cooldown;
                EmitChase();
            }
        }
    }

    /// <summary>
    /// Starts a chasing dot train around the targetRect perimeter.
    /// </summary>
    public void EmitChase()
    {
        if (targetRect == null || spawnParent == null || dotSprite == null) return;

        // Each call starts from a random base perimeter position.
        float startU = Random.Range(0f, 1f);
        // Random.Range on floats can return 1, and jitter can push the value past either end, so
        // Repeat01 wraps it back into [0,1).
        startU = Repeat01(startU + Random.Range(-startJitterU, startJitterU));

        // Pre-create dots
        RectTransform[] dots = new RectTransform[dotCount];
        Image[] imgs = new Image[dotCount];

        for (int i = 0; i < dotCount; i++)
        {
            var (rt, img) = CreateDot($"Electron_{i}");
            dots[i] = rt;
            imgs[i] = img;

            // Start initial alpha at 0 to avoid pop.
            var c = img.color;
            img.color = new Color(c.r, c.g, c.b, 0f);
        }

        // Registered before the coroutine starts so OnDisable can find these dots even if it runs
        // mid-animation.
        _runningChases.Add(dots);
        StartCoroutine(AnimateChase(dots, imgs, startU));
    }

    private void OnDisable()
    {
        // A chase stopped halfway never reaches its cleanup: remove its dots here
        StopAllCoroutines();
        foreach (var dots in _runningChases)
            foreach (var dot in dots)
                if (dot != null) Destroy(dot.gameObject);
        // Destroy only marks objects for removal. Clearing the list stops later code from seeing
        // these arrays again.
        _runningChases.Clear();
    }

    private (RectTransform, Image) CreateDot(string name)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        var rt = go.GetComponent<RectTransform>();
        // worldPositionStays false keeps local values, and moving the dot to the last sibling
        // draws it above earlier siblings.
        rt.SetParent(spawnParent, false);
        rt.SetAsLastSibling();

        var img = go.GetComponent<Image>();
        img.sprite = dotSprite;
        img.color = dotColor;
        // Disabling raycasts keeps the dots from blocking clicks on UI underneath.
        img.raycastTarget = false;

        rt.sizeDelta = new Vector2(dotSize, dotSize);

        if (addOutlineGlow)
        {
            var outline = go.AddComponent<Outline>();
            outline.effectColor = outlineColor;
            outline.effectDistance = new Vector2(outlineDistance, outlineDistance);
            // The outline follows the Image alpha, so the glow fades along with its dot.
            outline.useGraphicAlpha = true;
        }

        return (rt, img);
    }

    private IEnumerator AnimateChase(RectTransform[] dots, Image[] imgs, float startU)
    {
        float t = 0f;
        float dir = clockwise ? 1f : -1f;

        while (t < duration)
        {
            float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            t += dt;
            // p reaches exactly 1 on the last frame, where the envelope is 0, so the dots are
            // invisible before they are destroyed.
            float p = Mathf.Clamp01(t / duration);

            // Ease: move head along path; tail trails behind
            float ease = EaseOutCubic(p);
            // The perimeter runs clockwise, so a dir of -1 sends the head the other way. With
            // ease-out, the head covers most of lapFraction early and then slows down.
            float headU = startU + dir * (lapFraction * ease);
            headU = Repeat01(headU);

            // Fade envelope: strong in middle, fade at ends
            float env = AlphaEnvelope(p);

            for (int i = 0; i < dots.Length; i++)
            {
                // Dot i sits spacingU*i behind the head, against the direction of travel.
                float u = headU - dir * (spacingU * i);
                u = Repeat01(u);

                Vector2 pos = PointOnRectPerimeter(targetRect, u, borderOffset);
                dots[i].anchoredPosition = pos;

                // Make trailing dots slightly smaller/dimmer (nice chase look)
                float k = 1f - ((float)i / Mathf.Max(1, dots.Length - 1));
                float s = Mathf.Lerp(0.85f, 1.05f, k);
                dots[i].localScale = new Vector3(s, s, 1f);

                float a = Mathf.Lerp(0.55f, 1f, k);
                var c = dotColor;
                imgs[i].color = new Color(c.r, c.g, c.b, env * a);
            }

            yield return null;
        }

        // cleanup
        for (int i = 0; i < dots.Length; i++)
        {
            if (dots[i] != null) Destroy(dots[i].gameObject);
        }
        _runningChases.Remove(dots);
    }

    private float AlphaEnvelope(float p)
    {
        // Ramps from 0 to 1 over p 0–0.15 and from 1 to 0 over p 0.75–1, and stays at 1 in
        // between. For example, p=0.075 and p=0.875 both give 0.5.
        float fadeIn = Mathf.InverseLerp(0f, 0.15f, p);
        float fadeOut = 1f - Mathf.InverseLerp(0.75f, 1f, p);
        return Mathf.Clamp01(Mathf.Min(fadeIn, fadeOut));
    }

    /// <summary>
    /// Converts u in [0..1] to a point along the rect perimeter.
    /// u=0 => top-left, goes clockwise: top edge -> right edge -> bottom edge -> left edge.
    /// </summary>
    private Vector2 PointOnRectPerimeter(RectTransform rect, float u01, float offset)
    {
        // Get rect bounds in local space
        Rect r = rect.rect;

        // A positive offset grows the rect outward on every side and a negative one shrinks it.
        // The result is in targetRect's local space, measured from its pivot.
        float xMin = r.xMin - offset;
        float xMax = r.xMax + offset;
        float yMin = r.yMin - offset;
        float yMax = r.yMax + offset;

        float w = xMax - xMin;
        float h = yMax - yMin;
        float perim = 2f * (w + h);

        // Worked example: for a 100×50 rect with offset 0, the perimeter is 300. u=0.5 gives
        // d=150, the top edge uses 100, and the remaining 50 on the right edge lands on (xMax,
        // yMin).
        float d = u01 * perim;

        // Walk edges
        // Edge 1: top (left -> right)
        if (d <= w)
        {
            return new Vector2(xMin + d, yMax);
        }
        else
        {
            d -= w;

            // Edge 2: right (top -> bottom)
            if (d <= h)
            {
                return new Vector2(xMax, yMax - d);
            }
            else
            {
                d -= h;

                // Edge 3: bottom (right -> left)
                if (d <= w)
                {
                    return new Vector2(xMax - d, yMin);
                }
                else
                {
                    d -= w;

                    // Edge 4: left (bottom -> top)
                    // remaining is h
                    return new Vector2(xMin, yMin + d);
                }
            }
        }
    }

    private int ParseFirstInt(string text, int fallback)
    {
        if (string.IsNullOrEmpty(text)) return fallback;

        // A sign counts as the start only when a digit follows it, so "x-5 pts" yields -5 but "a -
        // 5" yields 5.
        int start = -1;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsDigit(c) || ((c == '-' || c == '+') && i + 1 < text.Length && char.IsDigit(text[i + 1]))) { start = i; break; }
        }
        if (start < 0) return fallback;

        int end = start;
        while (end < text.Length)
        {
            char c = text[end];
            // A sign is accepted only at the first position, and the scan stops at the first
            // non-digit, so "1,200" yields 1.
            if ((char.IsDigit(c)) || (end == start && (c == '-' || c == '+'))) { end++; continue; }
            break;
        }

        string token = text.Substring(start, end - start);
        // If TryParse fails, for example on overflow, the caller's fallback is returned.
        if (int.TryParse(token, NumberStyles.Integer, Invariant, out int v)) return v;

        return fallback;
    }

    private static float Repeat01(float x)
    {
        // C#'s % keeps the sign of x, so -0.2 becomes -0.2 and is then shifted to 0.8. An input of
        // exactly 1 wraps to 0.
        x %= 1f;
        if (x < 0f) x += 1f;
        return x;
    }

    private static float EaseOutCubic(float x)
    {
        // Maps 0 to 0 and 1 to 1 with a fast start. For example, 0.5 maps to 0.875.
        float inv = 1f - x;
        return 1f - inv * inv * inv;
    }
}

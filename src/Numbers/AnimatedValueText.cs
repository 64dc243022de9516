/*
 * Animates numeric text on a TMP_Text: each frame it compares the current text with the last text
 * it saw, and when another script writes a new parseable number, it counts from the shown value to
 * the new one. During the count it writes interpolated numbers between the prefix and suffix found
 * around the number, pops the scale and flashes a color, then restores the exact incoming string.
 * Its own writes update _lastSeenText, so they are not taken as new values.
 */
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(TMP_Text))]
public class AnimatedValueText : MonoBehaviour
{
    /// <summary>
    /// Neutral turns off color flashes; the two other modes decide whether increaseColor or
    /// decreaseColor marks a rise, with TriggerColor swapping them for the inverted mode.
    /// </summary>
    public enum ColorMode { Neutral, IncreaseGreenDecreaseRed, IncreaseRedDecreaseGreen }

    [Header("Animation")]
    [Tooltip("Seconds for the value to animate to the new value.")]
    [Range(0.05f, 2.0f)] public float duration = 0.45f;
    [Tooltip("Delay before starting the animation, in seconds.")]
    [Range(0f, 0.5f)] public float startDelay = 0f;
    [Tooltip("Scale pop intensity (0 disables).")]
    [Range(0f, 0.25f)] public float popScaleAmount = 0.08f;
    [Tooltip("How quickly the scale returns to normal.")]
    [Range(2f, 30f)] public float popReturnSpeed = 12f;

    [Header("Number Formatting")]
    [Tooltip("If enabled, keeps the same decimals as the incoming text when possible.")]
    public bool preserveIncomingDecimals = true;
    [Tooltip("Fallback decimals if incoming text has no decimals info.")]
    [Range(0, 4)] public int fallbackDecimals = 0;

    [Header("Color Feedback")]
    public ColorMode colorMode = ColorMode.IncreaseGreenDecreaseRed;
    [Tooltip("How long the color highlight lasts, in seconds.")]
    [Range(0.05f, 1.5f)] public float colorFlashDuration = 0.35f;
    [Tooltip("Color used for increases in IncreaseGreenDecreaseRed mode (and decreases in the inverted mode).")]
    public Color increaseColor = new Color(0.25f, 0.85f, 0.35f, 1f);
    [Tooltip("Color used for decreases in IncreaseGreenDecreaseRed mode (and increases in the inverted mode).")]
    public Color decreaseColor = new Color(0.95f, 0.35f, 0.35f, 1f);
    [Tooltip("If enabled, uses the TMP's original color as neutral baseline.")]
    public bool useOriginalColorAsNeutral = true;
    [Tooltip("If true, color flashes only during the pop; otherwise blends over flash duration.")]
    public bool colorFlashQuick = false;

    [Header("Parsing")]
    [Tooltip("Accepts comma as decimal separator when parsing (e.g., '12,5').")]
    public bool acceptCommaDecimal = true;
    [Tooltip("Treat a trailing % as a percentage; value is still animated as numeric, keeping the % sign.")]
    public bool keepPercentSign = true;

    private TMP_Text _tmp;
    /// <summary>
    /// Last text written or observed; an ordinal mismatch with the live text marks an external
    /// change.
    /// </summary>
    private string _lastSeenText;
    private double _currentValue;
    private double _fromValue;
    private double _toValue;
    private int _decimalsToUse;
    private bool _hasValidNumber;
    private string _prefix;
    private string _suffix;
    /// <summary>
    /// Exact incoming string, restored when the count ends so any formatting FormatNumber would not
    /// reproduce survives.
    /// </summary>
    private string _targetText;

    /// <summary>
    /// Normalized animation progress from 0 to 1; _delayT separately accumulates the start delay in
    /// seconds.
    /// </summary>
    private float _t;
    private float _delayT;
    private bool _animating;

    private Vector3 _baseScale;
    /// <summary>
    /// Pop progress counting down from 1 to 0.
    /// </summary>
    private float _popT;

    private Color _baseColor;
    private float _colorT;
    private Color _flashTargetColor;
    private bool _colorActive;

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private bool _selfWriting;

    /// <summary>
    /// Captures scale and color before any pop or flash can alter them, and parses the starting
    /// text so the first change can animate from it.
    /// </summary>
    private void Awake()
    {
        _tmp = GetComponent<TMP_Text>();
        _baseScale = transform.localScale;
        _baseColor = _tmp.color;
        _lastSeenText = _tmp.text;

        if (TryParseNumberFromText(_lastSeenText, out double parsedValue, out string prefix, out string suffix, out int decimals))
        {
            _hasValidNumber = true;
            _currentValue = parsedValue;
            _fromValue = parsedValue;
            _toValue = parsedValue;
            _prefix = prefix;
            _suffix = suffix;
            _decimalsToUse = decimals;
        }
        else
        {
            _hasValidNumber = false;
        }
    }

    private void OnEnable()
    {
        // Text set while disabled is taken as seen and not parsed, so the next animation still
        // starts from the older _currentValue.
        _lastSeenText = _tmp.text;
    }

    private void Update()
    {
        if (!_selfWriting)
        {
            if (!string.Equals(_tmp.text, _lastSeenText, System.StringComparison.Ordinal))
            {
                string newText = _tmp.text;
                if (TryParseNumberFromText(newText, out double newValue, out string newPrefix, out string newSuffix, out int newDecimals))
                {
                    // The first valid number snaps into place with no animation or flash.
                    if (!_hasValidNumber)
                    {
                        _hasValidNumber = true;
                        _currentValue = newValue;
                        _fromValue = newValue;
                        _toValue = newValue;
                        _prefix = newPrefix;
                        _suffix = newSuffix;
                        _decimalsToUse = newDecimals;
                    }
                    else
                    {
                        _prefix = newPrefix;
                        _suffix = newSuffix;

                        if (preserveIncomingDecimals)
                            _decimalsToUse = newDecimals;
                        else
                            _decimalsToUse = fallbackDecimals;

                        _targetText = newText;
                        BeginAnimateTo(newValue);
                    }
                }

                // Recorded even when parsing fails, so non-numeric text is not reparsed every
                // frame and the last numeric state is kept.
                _lastSeenText = newText;
            }
        }

        if (_animating)
        {
            // During the delay the display holds the start value already written by
            // BeginAnimateTo.
            if (startDelay > 0f && _delayT < startDelay)
            {
                _delayT += Time.unscaledDeltaTime;
            }
            else
            {
                // The Max guard avoids division by zero; at duration 0.45 and a 0.015 s frame,
                // progress grows by about 0.033 per frame.
                _t += Time.unscaledDeltaTime / Mathf.Max(0.0001f, duration);
                // Ease-out cubic moves fast at first: progress 0.5 gives 1 - 0.5^3 = 0.875 of the
                // distance.
                float eased = EaseOutCubic(Mathf.Clamp01(_t));

                _currentValue = Lerp(_fromValue, _toValue, eased);
                WriteValueToText(_currentValue);

                // The final formatted number is replaced by the exact incoming string.
                if (_t >= 1f)
                {
                    _animating = false;
                    _currentValue = _toValue;
                    _tmp.text = _targetText;
                    _lastSeenText = _targetText;
                }
            }
        }

        if (popScaleAmount > 0f && _popT > 0f)
        {
            _popT = Mathf.MoveTowards(_popT, 0f, Time.unscaledDeltaTime * popReturnSpeed);
            // sin(p * PI) rises from 0 to 1 at p = 0.5 and back to 0, so the text grows and
            // shrinks; with defaults the peak is 1.08 times and lasts 1/12 s.
            float eased = Mathf.Sin(_popT * Mathf.PI);
            transform.localScale = _baseScale * (1f + (popScaleAmount * eased));
        }
        else
        {
            // While no pop runs, the scale is reset each frame to the one captured in Awake.
            transform.localScale = _baseScale;
        }

        if (_colorActive && colorMode != ColorMode.Neutral)
        {
            _colorT += Time.unscaledDeltaTime / Mathf.Max(0.0001f, colorFlashDuration);
            float blend;
            if (colorFlashQuick)
            {
                // Quick mode holds full color for the first quarter, then fades; e.g. _colorT
                // 0.625 gives InverseLerp 0.5 and blend 0.5.
                blend = (_colorT < 0.25f) ? 1f : 1f - Mathf.InverseLerp(0.25f, 1f, _colorT);
            }
            else
            {
                blend = 1f - Mathf.Clamp01(_colorT);
            }

            Color neutral = useOriginalColorAsNeutral ? _baseColor : Color.white;
            _tmp.color = Color.Lerp(neutral, _flashTargetColor, blend);

            if (_colorT >= 1f)
            {
                _colorActive = false;
                _tmp.color = neutral;
            }
        }
    }

    private void BeginAnimateTo(double newValue)
    {
        // Measured from the currently shown value, so a retarget mid-count starts from where the
        // display is rather than from the old target.
        double delta = newValue - _currentValue;

        _fromValue = _currentValue;
        _toValue = newValue;
        _t = 0f;
        _delayT = 0f;
        _animating = true;

        if (popScaleAmount > 0f)
            _popT = 1f;

        TriggerColor(delta);
        // Replaces the incoming text at once so the display starts counting from the old number.
        WriteValueToText(_currentValue);
    }

    private void TriggerColor(double delta)
    {
        if (colorMode == ColorMode.Neutral)
            return;

        // Changes too small to matter trigger no flash.
        if (System.Math.Abs(delta) < 0.0000001)
            return;

        bool increased = delta > 0.0;
        Color plus = increaseColor;
        Color minus = decreaseColor;

        if (colorMode == ColorMode.IncreaseRedDecreaseGreen)
        {
            plus = decreaseColor;
            minus = increaseColor;
        }

        _flashTargetColor = increased ? plus : minus;
        _colorT = 0f;
        _colorActive = true;
    }

    private void WriteValueToText(double value)
    {
        // Without a parsed number there is no prefix, suffix or decimals to build text from.
        if (!_hasValidNumber)
            return;

        _selfWriting = true;

        string formatted = FormatNumber(value, _decimalsToUse);
        string newText = _prefix + formatted + _suffix;

        _tmp.text = newText;
        _lastSeenText = newText;

        _selfWriting = false;
    }

    private string FormatNumber(double value, int decimals)
    {
        // e.g. 2 decimals gives "0.00", so 3.14159 is written as "3.14" with a dot in any culture.
        string fmt = decimals <= 0 ? "0" : "0." + new string('0', decimals);
        return value.ToString(fmt, Invariant);
    }

    /// <summary>
    /// Takes the first run of digits, dots and commas (a sign only at its start) as the number and
    /// keeps the text around it; e.g. "Score: -12,5%" gives prefix "Score: ", value -12.5, suffix
    /// "%" and 1 decimal.
    /// </summary>
    private bool TryParseNumberFromText(string input, out double value, out string prefix, out string suffix, out int decimals)
    {
        value = 0.0;
        prefix = string.Empty;
        suffix = string.Empty;
        decimals = fallbackDecimals;

        if (string.IsNullOrEmpty(input))
            return false;

        int sIdx = -1;
        int eIdx = -1;

        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];
            if (IsNumericChar(c, allowSign: true))
            {
                sIdx = i;
                break;
            }
        }
        if (sIdx < 0)
            return false;

        for (int i = sIdx; i < input.Length; i++)
        {
            char c = input[i];
            // A sign only counts at the first position, so in "5-3" the number ends before the
            // minus.
            if (!IsNumericChar(c, allowSign: i == sIdx))
            {
                eIdx = i;
                break;
            }
        }
        if (eIdx < 0)
            eIdx = input.Length;

        prefix = input.Substring(0, sIdx);
        suffix = input.Substring(eIdx);

        // With the percent sign dropped, the next write shows the number without it.
        if (!keepPercentSign && suffix.Contains("%"))
            suffix = suffix.Replace("%", "");

        string numberPortion = input.Substring(sIdx, eIdx - sIdx);
        string normalized = NormalizeNumberToken(numberPortion, out decimals);

        // Tokens with no digits, such as "." or "-", fail here and leave the text unanimated.
        if (double.TryParse(normalized, System.Globalization.NumberStyles.Float, Invariant, out value))
            return true;

        return false;
    }

    /// <summary>
    /// The later of '.' and ',' is taken as the decimal separator and the other symbols are dropped
    /// as grouping; e.g. "1.234,56" becomes "1234.56" with 2 decimals. A lone comma is a separator
    /// only with acceptCommaDecimal, otherwise "1,250" becomes "1250".
    /// </summary>
    private string NormalizeNumberToken(string token, out int decimals)
    {
        decimals = fallbackDecimals;

        token = token.Replace(" ", "");

        int lastDot = token.LastIndexOf('.');
        int lastComma = token.LastIndexOf(',');

        char decimalSep = '\0';
        if (lastDot >= 0 && lastComma >= 0)
        {
            decimalSep = (lastDot > lastComma) ? '.' : ',';
        }
        else if (lastComma >= 0 && acceptCommaDecimal)
        {
            decimalSep = ',';
        }
        else if (lastDot >= 0)
        {
            decimalSep = '.';
        }

        StringBuilder sb = new StringBuilder(token.Length);
        for (int i = 0; i < token.Length; i++)
        {
            char ch = token[i];

            if (char.IsDigit(ch) || (i == 0 && (ch == '-' || ch == '+')))
            {
                sb.Append(ch);
                continue;
            }

            if (ch == '.' || ch == ',')
            {
                if (ch == decimalSep)
                    sb.Append('.');
            }
        }

        string normalized = sb.ToString();

        int dotIndex = normalized.IndexOf('.');
        if (dotIndex >= 0)
        {
            int fracLen = normalized.Length - dotIndex - 1;
            // Decimals taken from the text are capped at 6.
            decimals = Mathf.Clamp(fracLen, 0, 6);
        }
        else
        {
            decimals = fallbackDecimals;
        }

        return normalized;
    }

    private bool IsNumericChar(char c, bool allowSign)
    {
        if (char.IsDigit(c))
            return true;

        if (c == '.' || c == ',')
            return true;

        if (allowSign)
        {
            if (c == '-' || c == '+')
                return true;
        }

        return false;
    }

    private static float EaseOutCubic(float x)
    {
        float inv = 1f - x;
        return 1f - inv * inv * inv;
    }

    /// <summary>
    /// Unclamped; callers pass eased progress already clamped to 0..1.
    /// </summary>
    private static double Lerp(double a, double b, float t)
    {
        return a + (b - a) * t;
    }
}

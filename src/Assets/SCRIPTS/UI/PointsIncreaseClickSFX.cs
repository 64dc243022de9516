using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class PointsIncreaseClickSFX : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Points TMP text to watch (usually on the same object).")]
    public TMP_Text pointsText;

    [Tooltip("AudioSource used to play the sound (2D UI click). If null, one will be added.")]
    public AudioSource audioSource;

    [Tooltip("Click/tick clip to play when points increase.")]
    public AudioClip clickClip;

    [Header("Behavior")]
    [Tooltip("Only play when points increase (not decrease).")]
    public bool onlyOnIncrease = true;

    [Tooltip("Minimum delta required to trigger (e.g. 1).")]
    public int minIncreaseToTrigger = 1;

    [Tooltip("Avoid rapid repeats.")]
    [Range(0f, 1f)] public float cooldown = 0.08f;

    [Range(0f, 1f)] public float volume = 0.35f;

    [Header("Optional variation")]
    [Tooltip("Randomize pitch slightly for a more organic feel.")]
    public bool randomizePitch = true;
    [Range(-0.2f, 0.2f)] public float pitchRange = 0.06f;

    [Tooltip("Use unscaled time so it works while paused.")]
    public bool useUnscaledTime = true;

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    private int _lastPoints;
    private string _lastSeenText;
    private float _cooldownT;

    private void Reset()
    {
        pointsText = GetComponent<TMP_Text>();
    }

    private void Awake()
    {
        if (pointsText == null) pointsText = GetComponent<TMP_Text>();
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();

        // 2D UI click
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 0f;
        audioSource.volume = volume;

        if (pointsText != null)
        {
            // Seeding with the current text keeps the starting value from counting as an increase
            // on the first change.
            _lastSeenText = pointsText.text;
            _lastPoints = ParseFirstInt(pointsText.text, 0);
        }
    }

    private void Update()
    {
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // The cooldown keeps running down even while no clip is set.
        if (_cooldownT > 0f) _cooldownT -= dt;

        if (pointsText == null || clickClip == null) return;

        // Only re-parse when the text actually changes
        if (!string.Equals(pointsText.text, _lastSeenText, System.StringComparison.Ordinal))
        {
            // Text without a number falls back to the last value, which gives a delta of 0 and no
            // sound.
            int now = ParseFirstInt(pointsText.text, _lastPoints);
            int delta = now - _lastPoints;

            bool shouldPlay =
                _cooldownT <= 0f &&
                (
                    (onlyOnIncrease && delta >= minIncreaseToTrigger) ||
                    (!onlyOnIncrease && delta != 0)
                );

            // The baseline moves even when the cooldown blocks the sound, so a change during the
            // cooldown is dropped, not played later.
            _lastPoints = now;
            _lastSeenText = pointsText.text;

            if (shouldPlay)
            {
                _cooldownT = cooldown;

                if (randomizePitch)
                    audioSource.pitch = 1f + Random.Range(-pitchRange, pitchRange);
                else
                    audioSource.pitch = 1f;

                // This is set again on every play so runtime volume edits take effect. PlayOneShot
                // adds no extra scaling at 1.
                audioSource.volume = volume;
                audioSource.PlayOneShot(clickClip, 1f);
            }
        }
    }

    /// <summary>
    /// Extracts the first integer found in the text (supports optional leading '-' '+').
    /// Examples: "Points: 12" -> 12, "12/100" -> 12, "+5" -> 5, "-3" -> -3
    /// </summary>
    private static int ParseFirstInt(string text, int fallback)
    {
        if (string.IsNullOrEmpty(text)) return fallback;

        int start = -1;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // A sign counts only when a digit follows it directly, so "x - 3" yields 3.
            if (char.IsDigit(c) || ((c == '-' || c == '+') && i + 1 < text.Length && char.IsDigit(text[i + 1])))
            {
                start = i;
                break;
            }
        }
        if (start < 0) return fallback;

        int end = start;
        while (end < text.Length)
        {
            char c = text[end];
            // A sign is accepted only as the first character of the token. Any other non-digit
            // ends it, so "1,234" yields 1.
            if (!char.IsDigit(c) && !(end == start && (c == '-' || c == '+')))
                break;
            end++;
        }

        string token = text.Substring(start, end - start);
        // Values beyond the int range fail TryParse and return the fallback.
        return int.TryParse(token, NumberStyles.Integer, Invariant, out int value) ? value : fallback;
    }
}

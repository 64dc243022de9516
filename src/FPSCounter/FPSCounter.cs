/*
 * Shows the average frame rate over each refreshRate window as text, colored red, yellow or green
 * against two thresholds. Unscaled time keeps the reading correct while Time.timeScale is paused
 * or slowed.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class FPSCounter : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("How often (in seconds) to update the displayed FPS")]
    public float refreshRate = 0.25f;
    [Tooltip("Color thresholds: red < low, yellow < mid, green otherwise")]
    public int lowFps = 30;
    public int midFps = 50;

    private TextMeshProUGUI text;
    private float timer;
    private int frameCount;

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        frameCount++;
        timer += Time.unscaledDeltaTime;

        if (timer >= refreshRate)
        {
            // Averages the window rather than one frame; e.g. 15 frames over 0.25 s gives 60.0
            // FPS, which is green with the defaults.
            float fps = frameCount / timer;
            frameCount = 0;
            timer = 0;

            // Choose color based on performance
            Color c = fps < lowFps ? Color.red :
                       fps < midFps ? Color.yellow : Color.green;
            text.color = c;

            // Display
            text.text = string.Format("{0:0.0} FPS", fps);
        }
    }
}

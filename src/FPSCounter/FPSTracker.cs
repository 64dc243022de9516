/*
 * Once per second, starting after one second, shows the frame rate taken from the single latest
 * frame, truncated to a whole number.
 */
using UnityEngine;
using TMPro;

public class FPSTracker : MonoBehaviour
{
    public float fps;

    [SerializeField] private TextMeshProUGUI fpsText;

    private void Start()
    {
        InvokeRepeating(nameof(GetFPS), 1, 1);
    }

    public void GetFPS()
    {
        // Uses one frame's delta, not an average; e.g. 0.016 s gives 62.
        fps = (int)(1f / Time.unscaledDeltaTime);
        fpsText.text = fps.ToString() + " FPS";
    }
}

using UnityEngine;
using UnityEngine.UI;

public class BandwidthGauge : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Image fillImage;          // Filled image
    [SerializeField] private RectTransform safeZoneRect; // Green zone rect
    [SerializeField] private GameObject goalLineImage;

    [Header("Config")]
    [Tooltip("Max % that is still considered safe (usually 100).")]
    public float safeMaxPercent = 100f;
    [Tooltip("Max % that fits fully in the gauge. Value can exceed this, but fill will clamp.")]
    public float defaultMaxDisplayPercent = 200f;

    [Tooltip("Simple gauge only: the % value that fills the gauge to 100%. 100% will sit at 1/4 of the bar.")]
    public float overflowDisplayMax = 400f;

    private float currentDisplayMax;

    private void Awake_Old()
    {
        currentDisplayMax = defaultMaxDisplayPercent;
        UpdateSafeZoneVisual();
    }

    /// <summary>
    /// Set usage percent (0-whatever). If above safe, gauge will show overflow.
    /// </summary>
    public void SetPercent(float percent)
    {
        // Dynamically scale the gauge when over-consuming
        currentDisplayMax = Mathf.Max(defaultMaxDisplayPercent, safeMaxPercent, percent);

        // Clamp value so it never exceeds 1
        float fillAmount = Mathf.Clamp01(percent / currentDisplayMax);

        // Update gauge
        if (fillImage != null)
        {
            fillImage.fillAmount = fillAmount;

            // If above safe, change color to red for feedback
            if (percent <= safeMaxPercent)
                fillImage.color = new Color(0.2f, 0.8f, 0.3f); // green
            else
                fillImage.color = new Color(0.9f, 0.2f, 0.2f); // red
        }

        UpdateSafeZoneVisual();
    }

    private void UpdateSafeZoneVisual()
    {
        if (safeZoneRect == null)
            return;

        float safeAnchor = safeMaxPercent / defaultMaxDisplayPercent;
        safeAnchor = Mathf.Clamp01(safeAnchor);

        // The safe zone stretches from 0 to the anchor given above.
        // So: 0-100% = first 50%, and 100-200% = second 50%.

        // Anchor min/max set
        safeZoneRect.anchorMin = new Vector2(0f, 0f);
        safeZoneRect.anchorMax = new Vector2(safeAnchor, 1f);

        // Set offset to 0 so it snaps to edges
        safeZoneRect.offsetMin = Vector2.zero;
        safeZoneRect.offsetMax = Vector2.zero;
    }

    public void removeGoalLine()
    {
        goalLineImage.SetActive(false);
    }
}

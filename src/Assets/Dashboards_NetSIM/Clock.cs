using UnityEngine;

public class Clock : MonoBehaviour
{
    public RectTransform clockHand;
    private float rotationPerHour = -30f;  // 360 degrees/12 hours = 30 degrees per hour
    private float rotationSpeed = 0.4f;
}

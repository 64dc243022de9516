/*
 * Moves one bird along a straight, eased path from a start point to an end point, adds a small
 * vertical bob and turns its heading toward its motion. When the path is finished it hands itself
 * back through the manager's ReturnToPool, and it does the same once it has been seen and then
 * stays off-screen for a grace period. BeginFlight must be called first, because Update does
 * nothing until the manager is set. Visibility is checked against the given camera's padded
 * viewport, or against Camera.main's frustum and renderer bounds when no camera was given.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
public class BirdAgent : MonoBehaviour
{
    private Vector3 startPos, endPos;
    private float speed, journeyLength;
    private float t;

    private BirdsManager manager;

    private float offscreenGrace;
    private float offscreenTimer;
    private bool hasBeenVisible;

    private Camera visCam;
    private float viewportCullPadding;

    /// <summary>
    /// Smoothstep curve with zero slope at both ends. For x = 0.25 it gives 0.0625 × 2.5 = 0.15625,
    /// and for x = 0.5 it gives 0.5, so the bird starts and stops slowly.
    /// </summary>
    private float EaseInOut(float x) => x * x * (3f - 2f * x);

    public void BeginFlight(Vector3 start, Vector3 end, float speed, float offscreenGrace, BirdsManager manager, Camera cameraForVisibility, float viewportCullPadding)
    {
        this.startPos = start;
        this.endPos = end;
        // Both floors of 0.1 keep travelTime = journeyLength / speed finite and positive. A start
        // equal to the end still counts as a 0.1-unit trip.
        this.speed = Mathf.Max(0.1f, speed);
        journeyLength = Mathf.Max(0.1f, Vector3.Distance(start, end));

        this.manager = manager;
        // A negative grace becomes 0, so the bird returns on its first off-screen frame after
        // having been seen.
        this.offscreenGrace = Mathf.Max(0f, offscreenGrace);
        offscreenTimer = 0f;
        // Visibility state and progress are reset on every flight, so a reused agent starts fresh.
        hasBeenVisible = false;

        t = 0f;

        visCam = cameraForVisibility;
        this.viewportCullPadding = viewportCullPadding;
    }

    private void Update()
    {
        if (manager == null) return;

        // Palen reis
        float travelTime = journeyLength / speed;
        // t is the fraction of the trip done. With length 20 and speed 5, travelTime is 4 s, and
        // at 60 fps each frame adds about 0.0042.
        t += Time.deltaTime / travelTime;

        float eased = EaseInOut(Mathf.Clamp01(t));
        Vector3 pos = Vector3.Lerp(startPos, endPos, eased);

        // Kleine sinus op en neer
        float bobWeight = Mathf.Sin(Time.time * 6f + GetHashCode() * 0.001f) * 0.05f;
        pos += Vector3.up * bobWeight;

        // Kijkrichting volgt pad
        Vector3 dir = pos - transform.position;
        if (dir.sqrMagnitude > 0.0001f)
            transform.forward = Vector3.Lerp(transform.forward, dir.normalized, 0.2f);

        transform.position = pos;

        // Eind bereikt
        if (t >= 1f)
        {
            manager.ReturnToPool(this);
            return;
        }

        // Zicht
        if (visCam != null)
        {
            Vector3 vp = visCam.WorldToViewportPoint(transform.position);
            bool inFront = vp.z > 0f;
            // Padding widens the accepted viewport range. With 0.1, x and y may lie anywhere from
            // -0.1 to 1.1.
            float minV = -viewportCullPadding, maxV = 1f + viewportCullPadding;
            bool inView = inFront && vp.x >= minV && vp.x <= maxV && vp.y >= minV && vp.y <= maxV;

            if (inView)
            {
                hasBeenVisible = true;
                offscreenTimer = 0f;
            }
            else if (hasBeenVisible)
            {
                offscreenTimer += Time.deltaTime;
                if (offscreenTimer >= offscreenGrace)
                {
                    manager.ReturnToPool(this);
                    return;
                }
            }
        }
        else
        {
            Camera cam = Camera.main;
            if (cam != null)
            {
                var planes = GeometryUtility.CalculateFrustumPlanes(cam);
                var rend = GetComponentInChildren<Renderer>();
                // Without a child renderer, a 0.5-unit box at the bird's position stands in for
                // its bounds.
                Bounds b = rend ? rend.bounds : new Bounds(transform.position, Vector3.one * 0.5f);

                bool inView = GeometryUtility.TestPlanesAABB(planes, b);
                if (inView)
                {
                    hasBeenVisible = true;
                    offscreenTimer = 0f;
                }
                else if (hasBeenVisible)
                {
                    offscreenTimer += Time.deltaTime;
                    if (offscreenTimer >= offscreenGrace)
                    {
                        manager.ReturnToPool(this);
                        return;
                    }
                }
            }
        }
    }
}

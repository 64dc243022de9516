/*
 * Spawns flocks of pooled bird objects that fly from an entry point A to an exit point B at a
 * fixed altitude. While the component is enabled, a coroutine spawns one flock after a random 0–2
 * second delay and then one every intervalSeconds, and SpawnNow spawns one on demand. A and B come
 * either from the padded view of an orthographic camera or from a fallback box. Objects come from
 * a queue before any new instance is made, and ReturnToPool takes an agent off the active list,
 * deactivates its object and queues it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdsManager : MonoBehaviour
{
    [Header("Prefab (Resources path must be: Resources/Prefabs/CityGameAssets/birds.prefab)")]
    [SerializeField] private string resourcesPath = "Prefabs/CityGameAssets/birds";
    private GameObject birdPrefab;

    [Header("Camera Bounds Mode")]
    [Tooltip("Use orthographic camera’s view rect instead of a free area box.")]
    [SerializeField] private bool useOrthographicCameraBounds = true;

    [Tooltip("World Y height for birds. They’ll fly at this altitude.")]
    [SerializeField] private float birdAltitudeY = 12f;

    [Tooltip("Extra viewport padding so birds can start slightly off-screen and enter nicely.")]
    [SerializeField][Range(-0.2f, 0.5f)] private float viewportPadding = 0.08f;

    [Tooltip("Camera to use. If null, uses Camera.main.")]
    [SerializeField] private Camera targetCamera;

    [Header("Fallback Box (used only if camera mode is off)")]
    [SerializeField] private Vector3 areaCenter = Vector3.zero;
    [SerializeField] private Vector3 areaSize = new Vector3(80, 30, 80);

    [Header("Spawn / Flight Settings")]
    [SerializeField] private int flockSize = 7;
    [SerializeField] private float intervalSeconds = 60f;
    [SerializeField] private float baseSpeed = 8f;
    [SerializeField] private float maxSpread = 3f;
    [SerializeField] private float offscreenGrace = 2f;

    [SerializeField] private bool autoStart = true;
    [SerializeField] private bool drawGizmo = true;

    private readonly Queue<GameObject> pool = new Queue<GameObject>();
    private readonly List<BirdAgent> active = new List<BirdAgent>();
    private Coroutine waveRoutine;

    void Awake()
    {
        // The path is relative to a Resources folder and has no extension; if loading fails,
        // birdPrefab stays null and SpawnNow and SpawnFlock return without spawning.
        birdPrefab = Resources.Load<GameObject>(resourcesPath);
        if (birdPrefab == null)
        {
            Debug.LogError($"BirdFlockManager: Could not load prefab at Resources/{resourcesPath}.prefab");
        }
    }

    void OnEnable()
    {
        // The handle check stops a second spawn loop from starting, and OnDisable clears the
        // handle so re-enabling starts a fresh loop.
        if (autoStart && waveRoutine == null)
        {
            waveRoutine = StartCoroutine(SpawnWaves());
        }
    }
    void OnDisable()
    {
        if (waveRoutine != null) StopCoroutine(waveRoutine);
        waveRoutine = null;
    }

    [ContextMenu("Spawn Now")]
    public void SpawnNow()
    {
        if (birdPrefab == null) return;
        SpawnFlock();
    }

    private System.Collections.IEnumerator SpawnWaves()
    {
        // The first wave waits a random 0–2 seconds and later waves wait intervalSeconds; the loop
        // runs until OnDisable stops it.
        yield return new WaitForSeconds(Random.Range(0f, 2f));
        while (true)
        {
            SpawnFlock();
            yield return new WaitForSeconds(intervalSeconds);
        }
    }

    private void SpawnFlock()
    {
        if (birdPrefab == null) return;

        // Compute A/B (entry & exit) depending on mode
        Vector3 A, B;

        // A missing camera, camera mode being off, or a perspective camera all lead to points from
        // the fallback box.
        if (useOrthographicCameraBounds && TryGetCamera(out var cam))
        {
            if (!cam.orthographic)
            {
                Debug.LogWarning("BirdFlockManager: Target camera is not orthographic; falling back to area box.");
                RandomAandBFromBox(out A, out B);
            }
            else
            {
                // Pick two different points inside viewport
                A = RandomPointInCameraRect(cam, birdAltitudeY, viewportPadding);
                // B is redrawn up to 10 times until it is at least 6 units from A; after the tenth
                // try the last B is kept even if it is closer.
                int guard = 0;
                do
                {
                    B = RandomPointInCameraRect(cam, birdAltitudeY, viewportPadding);
                    guard++;
                } while (Vector3.Distance(A, B) < 6f && guard < 10);
            }
        }
        else
        {
            RandomAandBFromBox(out A, out B);
        }

        // One direction is shared by the whole flock, so every bird faces and travels the same
        // way, and RandomSpread offsets each bird relative to it.
        Vector3 dir = (B - A).normalized;

        // Spawn the flock
        for (int i = 0; i < flockSize; i++)
        {
            var go = GetFromPool();

            // Spread along direction for formation
            Vector3 a = A + RandomSpread(dir);
            Vector3 b = B + RandomSpread(dir);

            // Forcing Y removes the vertical part of the spread; in camera mode A and B share
            // birdAltitudeY, so dir is horizontal and the whole vertical offset is lost.
            a.y = birdAltitudeY;
            b.y = birdAltitudeY;

            go.transform.position = a;
            go.transform.forward = dir;

            var brain = go.GetComponent<BirdAgent>();
            // Pooled objects keep the BirdAgent from their last flight, while fresh instances get
            // one added if the prefab lacks it.
            if (!brain) brain = go.AddComponent<BirdAgent>();

            // Speed varies by ±20%, so a baseSpeed of 8 gives 6.4 to 9.6.
            float speed = baseSpeed * Random.Range(0.8f, 1.2f);

            // Pass camera & pad for clean offscreen disable
            brain.BeginFlight(a, b, speed, offscreenGrace, this,
                              useOrthographicCameraBounds ? (TryGetCamera(out var flightCam) ? flightCam : null) : null,
                              viewportPadding);
            active.Add(brain);
        }
    }

    private bool TryGetCamera(out Camera cam)
    {
        // targetCamera takes precedence, and Camera.main is used only when it is unset.
        cam = targetCamera != null ? targetCamera : Camera.main;
        return cam != null;
    }

    /// <summary>
    /// Picks a random world point inside the camera's (padded) viewport at a fixed world Y.
    /// </summary>
    private Vector3 RandomPointInCameraRect(Camera cam, float altitudeY, float pad)
    {
        // Depth along the view direction to reach the plane Y = altitudeY
        float forwardY = cam.transform.forward.y;
        // This is the depth along the view direction to the plane Y = altitudeY; a camera at y=30
        // with forward.y=-0.5 and altitude 12 gives |(12-30)/-0.5| = 36, and a level view uses
        // 0.0001 in place of forward.y, giving a very large depth.
        float dist = Mathf.Abs((altitudeY - cam.transform.position.y) / (Mathf.Approximately(forwardY, 0f) ? 0.0001f : forwardY));

        // Viewport coordinates in [0..1], expanded by padding
        float u = Random.Range(-pad, 1 + pad);
        // A pad of 0.08 gives viewport coordinates from -0.08 to 1.08, slightly off-screen, while
        // a negative pad keeps points inside the edges.
        float v = Random.Range(-pad, 1 + pad);

        Vector3 world = cam.ViewportToWorldPoint(new Vector3(u, v, dist));
        // On a tilted camera, off-centre viewport points land above or below the plane, so Y is
        // snapped back to the altitude.
        world.y = altitudeY;
        return world;
    }

    private void RandomAandBFromBox(out Vector3 A, out Vector3 B)
    {
        A = RandomPointInArea();
        int guard = 0;
        do
        {
            B = RandomPointInArea();
            guard++;
        } while (Vector3.Distance(A, B) < areaSize.magnitude * 0.15f && guard < 10);
    }

    private Vector3 RandomPointInArea()
    {
        Vector3 half = areaSize * 0.5f;
        return areaCenter + new Vector3(
            Random.Range(-half.x, half.x),
            Random.Range(-half.y, half.y),
            Random.Range(-half.z, half.z)
        );
    }

    private Vector3 RandomSpread(Vector3 forward)
    {
        // right is horizontal and perpendicular to the flight direction, and up is perpendicular
        // to both.
        Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
        Vector3 up = Vector3.Cross(forward, right).normalized;
        float x = Random.Range(-maxSpread, maxSpread);
        // Vertical spread is 40% of sideways spread, so a maxSpread of 3 gives ±3 sideways and
        // ±1.2 vertically.
        float y = Random.Range(-maxSpread * 0.4f, maxSpread * 0.4f);
        return right * x + up * y;
    }

    private GameObject GetFromPool()
    {
        if (pool.Count > 0)
        {
            // Reused objects are reactivated here, and SpawnFlock then sets their position and
            // facing.
            var g = pool.Dequeue();
            g.SetActive(true);
            return g;
        }
        return Instantiate(birdPrefab);
    }

    /// <summary>
    /// Returned objects are deactivated before queuing, so GetFromPool's SetActive(true) brings
    /// them back.
    /// </summary>
    internal void ReturnToPool(BirdAgent agent)
    {
        active.Remove(agent);
        var go = agent.gameObject;
        go.SetActive(false);
        pool.Enqueue(go);
    }

    void OnDrawGizmosSelected()
    {
        if (!drawGizmo) return;

        // The box is drawn only in box mode, and camera mode draws nothing.
        if (!useOrthographicCameraBounds)
        {
            // Fallback box
            Gizmos.color = new Color(0f, 0.5f, 1f, 0.18f);
            Gizmos.DrawCube(areaCenter, areaSize);
            Gizmos.color = new Color(0f, 0.5f, 1f, 0.6f);
            Gizmos.DrawWireCube(areaCenter, areaSize);
        }
    }
}

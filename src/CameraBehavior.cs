/*
 * Drives an orthographic camera with mouse-wheel and button zoom, drag panning and a toggle
 * between a diagonal and a top-down pose. Each LateUpdate applies wheel zoom, then panning, which
 * starts only when the click's ray hits a collider tagged "Grid" and keeps the grabbed world point
 * under the cursor. Panning is clamped to the bounds of the current view mode. ChangeCameraView
 * swaps the mode and its fixed orthographic size and tweens the pose toward an anchor. Mode,
 * fixedZ and orthographicSize are shared by the drag, view-switch and button-zoom paths.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraBehavior : MonoBehaviour
{
    /// <summary>
    /// World point grabbed at drag start. Start seeds it with the camera position, and HandleDrag
    /// overwrites it on each valid press.
    /// </summary>
    private Vector3 Origin;
    private Vector3 Difference;

    [Header("Zoom")]
    [SerializeField] private float MouseZoomSpeed = 10;

    [Header("Diagonal View Bounds")]
    [SerializeField] private float XMinBound = -400f;
    [SerializeField] private float XMaxBound = 400f;
    [SerializeField] private float YMinBound = -700;
    [SerializeField] private float YMaxBound = 700;

    [Header("Fixed Z (keeps ortho camera close)")]
    public float fixedZ = -20f;

    public bool isDragging;
    private Vector3 currentMousePos;
    [SerializeField] private Camera cam;

    [Header("Top View Bounds")]
[SerializeField] private float topXMin = -300f;
[SerializeField] private float topXMax = 100f;
[SerializeField] private float topYMin = 700;
[SerializeField] private float topYMax = 1200;

    /// <summary>
    /// Both sizes lie inside the 13 to 90 range that every zoom path clamps to.
    /// </summary>
    private int orthoSizeDiagonal = 65;
    private int orthoSizeTopDown = 90;

    [Header("View Toggle")]
    [Tooltip("Pose for diagonal gameplay view (position + rotation).")]
    public Transform diagonalAnchor;
    [Tooltip("Pose for top-down planner view (position + rotation).")]
    public Transform topDownAnchor;
    [Tooltip("Toggle key for switching views.")]
    public KeyCode toggleKey = KeyCode.T;
    [Tooltip("Seconds for smoothing when switching views.")]
    public float switchDuration = 0.35f;

    private enum ViewMode { Diagonal, TopDown }
    private ViewMode mode = ViewMode.Diagonal;
    private Coroutine viewTween;

    [Header("Button Zoom")]
    [SerializeField] private float buttonZoomStep = 5f;
    [SerializeField] private float buttonZoomSpeed = 8f;
    private Coroutine zoomCoroutine;

    private bool canDrag;

    void Awake()
    {
        if (cam == null) cam = GetComponent<Camera>();
    }

    void Start()
    {
        Origin = transform.position;
        fixedZ = transform.position.z; // initialize to current camera Z
    }

    void LateUpdate()
    {
        // Mouse wheel zoom
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Abs(scrollDelta) > 0.0001f)
            Zoom(scrollDelta, MouseZoomSpeed);

        // Drag panning
        HandleDrag();
    }

    private void HandleDrag()
    {
        // Skip if over UI
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            // Pressing or holding over UI clears canDrag, so a drag cannot start or continue
            // through UI. The early return also skips the release handling below.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0)) canDrag = false;
            return;
        }

        // Start drag only if clicking valid plane/grid/village
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            // Drag needs a press that lands on a Grid collider. A press on empty space or on any
            // other collider turns it off.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.collider.CompareTag("Grid"))
                {
                    canDrag = true;
                    Origin = MousePos();
                }
                else canDrag = false;
            }
            else canDrag = false;
        }

        if (Input.GetMouseButton(0) && canDrag)
        {
            // Difference is the cursor's offset from the camera, and subtracting it from the
            // grabbed point keeps that point under the cursor. For example, Origin x=10, camera
            // x=0 and cursor mapping to x=13 give Difference 3 and newPos x=7. With the camera at
            // 7, the cursor again maps to 10.
            Difference = MousePos() - transform.position;
            Vector3 newPos = Origin - Difference;

            // Use ortho bounds (X,Y) depending on active camera mode
            float minX, maxX, minY, maxY;

            if (mode == ViewMode.TopDown)
            {
                minX = topXMin;  maxX = topXMax;
                minY = topYMin;  maxY = topYMax;
            }
            else // Diagonal
            {
                minX = XMinBound; maxX = XMaxBound;
                minY = YMinBound; maxY = YMaxBound;
            }

            newPos.x = Mathf.Clamp(newPos.x, minX, maxX);
            newPos.y = Mathf.Clamp(newPos.y, minY, maxY);
            // Z ignores the drag math and is forced to fixedZ, which StartViewTween keeps in step
            // with the active anchor.
            newPos.z = fixedZ; // keep ortho camera distance constant

            transform.position = newPos;

            currentMousePos = MousePos();
            isDragging = true;
        }

        if (Input.GetMouseButtonUp(0))
        {
            canDrag = false;
            isDragging = false;
        }
    }

    /// <summary>
    /// World point where the cursor sits on the camera's target Z plane.
    /// </summary>
    private Vector3 MousePos()
    {
        Vector3 mp = Input.mousePosition;

        // Keep picking point at the same depth as fixedZ
        mp.z = Mathf.Abs(fixedZ - cam.transform.position.z);
        // The depth is the gap between fixedZ and the camera's current Z. Once a drag has pinned
        // the camera to fixedZ, that gap is 0.
        return cam.ScreenToWorldPoint(mp);
    }

    #region Diagonal / TopDown

    public void ChangeCameraView()
    {
        if (mode == ViewMode.Diagonal) SetTopDown();
        else SetDiagonal();
    }

    private void Zoom(float deltaMagnitudeDiff, float speed)
    {
        // Wheel zoom is ignored over UI. A positive wheel delta grows the size, which zooms out,
        // so a delta of 0.1 at speed 10 adds 1.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

        cam.orthographicSize += deltaMagnitudeDiff * speed;

        // Keep zoom within bounds
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, 13, 90f);
    }

    private void SetTopDown(bool instant = false)
    {
        // Without an anchor, mode and size stay unchanged, so the next toggle tries the same view
        // again.
        if (!topDownAnchor) { Debug.LogWarning("TopDownAnchor not set."); return; }
        mode = ViewMode.TopDown;

        // The size changes at once, while the pose is tweened afterwards.
        cam.orthographicSize = orthoSizeTopDown;
        StartViewTween(topDownAnchor.position, topDownAnchor.rotation, instant);
    }

    private void SetDiagonal(bool instant = false)
    {
        if (!diagonalAnchor) { Debug.LogWarning("DiagonalAnchor not set."); return; }
        mode = ViewMode.Diagonal;

        cam.orthographicSize = orthoSizeDiagonal;
        StartViewTween(diagonalAnchor.position, diagonalAnchor.rotation, instant);
    }

    private void StartViewTween(Vector3 toPos, Quaternion toRot, bool instant)
    {
        // Stopping the running tween lets a quick second toggle start from the current mid-way
        // pose.
        if (viewTween != null) StopCoroutine(viewTween);

        // Align fixedZ to the target view so Z clamp uses the correct depth
        fixedZ = toPos.z;

        // A zero or negative switchDuration also snaps straight to the target.
        if (instant || switchDuration <= 0f)
        {
            transform.SetPositionAndRotation(toPos, toRot);
            return;
        }

        viewTween = StartCoroutine(TweenPose(toPos, toRot, switchDuration));
    }

    private System.Collections.IEnumerator TweenPose(Vector3 toPos, Quaternion toRot, float dur)
    {
        Vector3 fromPos = transform.position;
        Quaternion fromRot = transform.rotation;
        float t = 0f;

        // On the last frame t/dur can exceed 1, so the final pose is set exactly after the loop.
        while (t < dur)
        {
            t += Time.deltaTime;
            float k = Mathf.SmoothStep(0f, 1f, t / dur);
            transform.position = Vector3.Lerp(fromPos, toPos, k);
            transform.rotation = Quaternion.Slerp(fromRot, toRot, k);
            yield return null;
        }

        transform.SetPositionAndRotation(toPos, toRot);
    }
    #endregion

    #region Button Zoom
    /// <summary>
    /// Zoom in by a fixed step.
    /// </summary>
    public void ZoomIn()
    {
        // A size of 20 with step 5 targets 15, and a size of 14 clamps to 13.
        float target = Mathf.Clamp(cam.orthographicSize - buttonZoomStep, 13f, 90f);
        StartZoomTween(target);
    }

    /// <summary>
    /// Zoom out by a fixed step.
    /// </summary>
    public void ZoomOut()
    {
        float target = Mathf.Clamp(cam.orthographicSize + buttonZoomStep, 13f, 90f);
        StartZoomTween(target);
    }

    private void StartZoomTween(float targetSize)
    {
        // A new press replaces the running tween, so repeated presses step from the current,
        // possibly mid-tween, size.
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        zoomCoroutine = StartCoroutine(TweenZoom(targetSize));
    }

    private System.Collections.IEnumerator TweenZoom(float targetSize)
    {
        while (Mathf.Abs(cam.orthographicSize - targetSize) > 0.01f)
        {
            // Each frame closes a fraction of the remaining gap. At 60 fps with speed 8, that is
            // about 0.13 of the gap, an easing-out approach that ends within 0.01 and then snaps
            // to the target.
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetSize, Time.deltaTime * buttonZoomSpeed);
            yield return null;
        }
        cam.orthographicSize = targetSize;
    }
    #endregion
}

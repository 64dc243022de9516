/*
 * Toggles every Renderer under this object, cached once in Awake including inactive ones,
 * according to whether a given camera currently sees the object's position. It registers with
 * DistanceCullManager.Instance when enabled or started and unregisters when disabled.
 */
using UnityEngine;

public class DistanceCullItem : MonoBehaviour
{
    private Renderer[] renderers;
    private bool _isVisible = true;

    void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
    }

    void OnEnable()
    {
        if (DistanceCullManager.Instance != null)
        {
            DistanceCullManager.Instance.Register(this);
        }
    }

    // An item enabled before the manager's Awake registers here, once every Awake has run
    void Start()
    {
        if (DistanceCullManager.Instance != null)
        {
            DistanceCullManager.Instance.Register(this);
        }
    }

    void OnDisable()
    {
        if (DistanceCullManager.Instance != null)
        {
            DistanceCullManager.Instance.Unregister(this);
        }
    }

    public void ApplyVisibility(Camera cam)
    {
        if (cam == null)
            return;

        // If camera is too zoomed out, hide all objects
        float maxZoomLevel = 40f;
        if (cam.orthographicSize > maxZoomLevel)
        {
            if (_isVisible)
                SetVisible(false);
            return;
        }

        Vector3 screenPoint = cam.WorldToViewportPoint(transform.position);
        // Viewport x and y run 0 to 1 on screen; the 0.1 margin means x = 1.05 stays shown while x
        // = 1.2 hides.
        bool visibleNow =
            screenPoint.z > 0 &&          // In front of camera
            screenPoint.x > -0.1f &&      // With small margins
            screenPoint.x < 1.1f &&
            screenPoint.y > -0.1f &&
            screenPoint.y < 1.1f;

        // Renderers are only touched when the result differs from _isVisible, which starts true.
        if (visibleNow != _isVisible)
        {
            SetVisible(visibleNow);
        }
    }

    private void SetVisible(bool visible)
    {
        _isVisible = visible;

        foreach (var r in renderers)
        {
            // Destroyed renderers fail the Unity null check and are skipped.
            if (r) r.enabled = visible;
        }
    }
}

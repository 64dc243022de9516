/*
 * Lets the player delete a main road by holding Ctrl and left-clicking it. A ray from the camera
 * through the cursor hits a collider on roadLayer within 1000 units, and the MainRoadTile above
 * that collider gives the grid cell that MainRoadManager.Instance clears.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MainRoadRemovalInput : MonoBehaviour
{
    [Header("Raycast")]
    public Camera mainCamera;
    public LayerMask roadLayer;

    private MainRoadManager mainRoadManager;

    void Awake()
    {
        mainRoadManager = GetComponent<MainRoadManager>();
    }

    void Update()
    {
        // Ctrl + click to remove
        if (!Keyboard.current.ctrlKey.isPressed) return;
        if (!Mouse.current.leftButton.wasPressedThisFrame) return;

        TryRemoveRoad();
    }

    void TryRemoveRoad()
    {
        var ray = mainCamera.ScreenPointToRay(Mouse.current.position.ReadValue());

        if (Physics.Raycast(ray, out var hit, 1000f, roadLayer))
        {
            var tile = hit.collider.GetComponentInParent<MainRoadTile>();
            if (tile == null) return;

            MainRoadManager.Instance.RemoveRoadAt(tile.GridPosition);
        }
    }
}

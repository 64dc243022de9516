using UnityEngine;

//Een punt in de stad waar de cinematic camera langs reist
public class CinematicMarker : MonoBehaviour
{
    public string id;
    public Transform lookAt;
    /// <summary>
    /// A public field is serialized, so each marker's Inspector value overrides this default.
    /// </summary>
    public float fov = 60f;
}

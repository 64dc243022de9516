/*
 * Declares serialized references to a camera, an event system and an ObjectPanel, plus ray and hit
 * fields; Start has an empty body.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowObjectInfo_old : MonoBehaviour
{
    Ray ray;
    RaycastHit hit;

    [SerializeField]
    Camera cam;
    [SerializeField]
    EventSystem m_EventSystem;
    [SerializeField]
    ObjectPanel objectPanel;


    void Start()
    {
        
    }
}

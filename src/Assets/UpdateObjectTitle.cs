/*
 * Each frame copies the main camera's rotation onto this object, so it always faces the same way
 * as the camera.
 */
using UnityEngine;
using Photon.Pun;

public class UpdateObjectTitle : MonoBehaviour
{
    PhotonView _view;
    Camera cam;
    UpdateObjectData updateObjectData;

    void Start()
    {
        cam = Camera.main;
        updateObjectData = GameObject.FindWithTag("DataManager").GetComponent<UpdateObjectData>();
    }
    // Update is called once per frame
    void Update()
    {
        // Uses the camera cached in Start, so a main camera that changes later is not followed.
        transform.rotation = cam.transform.rotation;
    }
}

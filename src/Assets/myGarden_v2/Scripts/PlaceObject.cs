/*
 * While placement is active, each frame casts a ray from the mouse into the scene and moves a
 * preview tile over the object it hits. On a left-button press or hold, it spawns the selected
 * prefab there and plays smoke. FollowObject must run first: it turns following on and shows the
 * cancel button. From the selected object's name without "(Clone)", it also picks the preview
 * tile, saves that tile's start position and loads a same-named prefab from Resources.
 * PlaceNewObject instantiates over Photon when in a room and otherwise locally under
 * placedObjectParent, then may destroy currentTile. CancelTilePlacement stops following and puts
 * the preview back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Photon.Pun;
using Lean.Gui;
using UnityEngine.UI;

public class PlaceObject : MonoBehaviour
{
    [SerializeField]
    Camera cam;
    [HideInInspector]
    public bool activateTileFollow;

    Ray ray;

    [SerializeField] PlayerActionsUpdates playerActionsUpdates;

    [SerializeField]
    GameObject placedObjectParent;

    [SerializeField]
    GameObject cancelPlacementButton;

    GameObject currentTile;
    [HideInInspector]
    public GameObject selectedObject;
    string selectedObjectName;
    Vector3 previousPosition;
    string previousObjectName;


    GameObject tempTile;

    [SerializeField]
    GameObject tempTown;
    [SerializeField]
    GameObject tempIndustry;
    [SerializeField]
    GameObject tempFarm;
    [SerializeField]
    GameObject tempNature;
    [SerializeField]
    GameObject tempWater;
    Vector3 originalTempTilePos;
    GameObject selectedPrefab;

    [SerializeField]
    ParticleSystem smoke;
    PointerEventData m_PointerEventData;
    [SerializeField]
    EventSystem m_EventSystem;

    // Start is called before the first frame update
    void Start()
    {
        activateTileFollow = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (activateTileFollow)
        {
            ray = cam.ScreenPointToRay(Input.mousePosition);


            // This UI raycast at the mouse finds the UI element under the pointer, so its tag can
            // block moving the preview or placing.
            m_PointerEventData = new PointerEventData(m_EventSystem);
            //Set the Pointer Event Position to the mouse position
            m_PointerEventData.position = Input.mousePosition;

            //Create a list of Raycast Results
            List<RaycastResult> results = new List<RaycastResult>();

            //Raycast using the event system and mouse position
            EventSystem.current.RaycastAll(m_PointerEventData, results);

            string e = "empty";
            
            if(results.Count > 0)
            {

                // Every pass reads results[0], so e ends as the first result's tag, or "null" when
                // nothing is under the pointer.
                for (int i = 0; i < results.Count; i++)
                {
                    e = results[0].gameObject.tag;
                }
            }
            else
            {
                e = "null";
            }



            // Scene hits are limited to 100 units from the camera.
            if (Physics.Raycast(ray, out RaycastHit hit, 100f))
            {
                string name = hit.collider.gameObject.name.ToString().Replace("(Clone)", "");
                
                // currentTile changes only when the hit object's name differs from the selected
                // object's, so hovering over the same kind of object keeps the earlier tile.
                if(selectedObjectName != name)
                {
                    currentTile = hit.collider.gameObject;
                }
                

                // "None" gives the first name comparison a non-null value to compare against.
                if (previousObjectName == null)
                {
                    previousObjectName = "None";
                }

                if (currentTile != null)
                {
                    // The preview moves only when the tile name changes, so neighbouring tiles
                    // with the same name don't move it. It sits 0.05 above the hit object's
                    // position.
                    if (currentTile.name != previousObjectName && e != "NonInteractable")
                    {
                        Vector3 pos = new Vector3(hit.transform.position.x, hit.transform.position.y + 0.05f, hit.transform.position.z);
                        tempTile.transform.position = new Vector3(pos.x, pos.y, pos.z);
                        previousObjectName = currentTile.name;
                        previousPosition = pos;
                    }

                    // GetMouseButton is true while the button is held, so a held click can place
                    // on every frame that passes the checks. Smoke restarts only once it has
                    // stopped.
                    if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))
                    {
                        // Placement is refused over UI tagged NonInteractable or
                        // CancelTilePlacement and on objects tagged PlacedObject.
                        if (e != "NonInteractable" && hit.collider.tag != "PlacedObject" && hit.collider.name != null && e != "CancelTilePlacement" && e != null)
                        {
                            PlaceNewObject();

                            if (!smoke.isPlaying)
                            {
                                smoke.transform.position = new Vector3(hit.collider.transform.position.x, hit.collider.transform.position.y + 1, hit.collider.transform.position.z);
                                smoke.Play();
                            }

                        }
                    }
                }

            }
        }
    }

    public void FollowObject(GameObject selectedObj)
    {
        activateTileFollow = true;
        cancelPlacementButton.gameObject.SetActive(true);
        // Removing before adding keeps repeated FollowObject calls from stacking duplicate
        // listeners.
        cancelPlacementButton.GetComponent<LeanButton>().OnClick.RemoveListener(CancelTilePlacement);
        cancelPlacementButton.GetComponent<LeanButton>().OnClick.AddListener(CancelTilePlacement);

        selectedObjectName = selectedObj.name.ToString().Replace("(Clone)", "");
        selectedObject = selectedObj;

        // A name outside these five leaves tempTile and selectedPrefab from the previous
        // selection, or null on the first call.
        switch (selectedObjectName)
        {
            case "Wijk":
                tempTile = tempTown;
                originalTempTilePos = tempTown.transform.position;
                selectedPrefab = Resources.Load("Wijk") as GameObject;
                break;

            case "Industrie":
                tempTile = tempIndustry;
                originalTempTilePos = tempIndustry.transform.position;
                selectedPrefab = Resources.Load("Industrie") as GameObject;
                break;

            case "Boerderij":
                tempTile = tempFarm;
                originalTempTilePos = tempFarm.transform.position;
                selectedPrefab = Resources.Load("Boerderij") as GameObject;
                break;
            case "Natuur":
                tempTile = tempNature;
                originalTempTilePos = tempNature.transform.position;
                selectedPrefab = Resources.Load("Natuur") as GameObject;
                break;

            case "Water":
                tempTile= tempWater;
                originalTempTilePos = tempWater.transform.position;
                selectedPrefab = Resources.Load("Water") as GameObject;
                break;
        }
    }

    public void PlaceNewObject()
    {

        // This casts its own ray rather than reusing Update's hit, and places at the hit object's
        // position with no height offset.
        ray = cam.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out RaycastHit hit, 100f))
        {
            Vector3 pos = hit.transform.position;


            if (PhotonNetwork.InRoom)
            {
              
                // The networked copy is created by prefab name and is not parented under
                // placedObjectParent.
                PhotonNetwork.Instantiate(selectedPrefab.name, pos, Quaternion.identity);
                playerActionsUpdates.SetOwnPlayerActivityDisplay(selectedPrefab.name + " geplaatst");
            }
            else
            {
                Instantiate(selectedPrefab, pos, Quaternion.identity, placedObjectParent.transform);
                playerActionsUpdates.SetOwnPlayerActivityDisplay(selectedPrefab.name + " geplaatst");
            }

            // currentTile is kept when it already has the prefab's name or the hit is
            // NonInteractable. For example, placing Water over a Water tile leaves the old tile in
            // place.
            if(selectedPrefab.name != currentTile.name && hit.transform.tag != "NonInteractable")
            {
                Destroy(currentTile);
            }
        }
    }

    public void CancelTilePlacement()
    {
        activateTileFollow = false;
        cancelPlacementButton.gameObject.SetActive(false);
        // tempTile and originalTempTilePos are the ones set by the last FollowObject call.
        tempTile.transform.position = originalTempTilePos;
    }
}

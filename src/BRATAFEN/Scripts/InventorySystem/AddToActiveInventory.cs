/*
 * Answers the grid builder's build-condition events and records completed builds in the active
 * inventory. Each check handler searches the manager's static type list and sets a static response
 * flag: true if the queried type is in the list with its build condition enabled, false otherwise.
 * When a grid object is completed, its name is stored locally through the RPC method. In a Photon
 * room, the same name is then sent to the other players. Free objects are checked, but their
 * completion does nothing. The handlers are attached in OnEnable and detached in OnDisable.
 */
using Photon.Pun;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;

public class AddToActiveInventory : MonoBehaviour
{
    private UpdateObjectData updateObjectData;

    [SerializeField] private BaseGameManager baseGameManager;

    // Start is called before the first frame update
    void Start()
    {
        // Needs an active object tagged DataManager that carries UpdateObjectData, since the RPC
        // handler writes through this reference.
        updateObjectData = GameObject.FindWithTag("DataManager").GetComponent<UpdateObjectData>();
    }

    private void OnEnable()
    {
        MultiGridBuildConditionManager.OnBuildConditionCheckBuildableGridObject += CheckBuildConditionBuildableGridObject;
        MultiGridBuildConditionManager.OnBuildConditionCompleteBuildableGridObject += CompleteBuildConditionBuildableGridObject;

        MultiGridBuildConditionManager.OnBuildConditionCheckBuildableFreeObject += CheckBuildConditionBuildableFreeObject;
        MultiGridBuildConditionManager.OnBuildConditionCompleteBuildableFreeObject += CompleteBuildConditionBuildableFreeObject;
    }

    /// <summary>
    /// Detaches the same handlers so the static events stop calling this component after it is
    /// disabled or destroyed.
    /// </summary>
    private void OnDisable()
    {
        MultiGridBuildConditionManager.OnBuildConditionCheckBuildableGridObject-= CheckBuildConditionBuildableGridObject;
        MultiGridBuildConditionManager.OnBuildConditionCompleteBuildableGridObject -= CompleteBuildConditionBuildableGridObject;

        MultiGridBuildConditionManager.OnBuildConditionCheckBuildableFreeObject-= CheckBuildConditionBuildableFreeObject;
        MultiGridBuildConditionManager.OnBuildConditionCompleteBuildableFreeObject-= CompleteBuildConditionBuildableFreeObject;
    }

    private void CheckBuildConditionBuildableGridObject(BuildableGridObjectTypeSO buildableGridObjectTypeSO)
    {
        // A local variable that differs from the parameter only by capitalisation; the comparison
        // below matches by reference.
        foreach(BuildableGridObjectTypeSO BuildableGridObjectTypeSO in MultiGridBuildConditionManager.BuildableGridObjectTypeSOList)
        {
            if(BuildableGridObjectTypeSO == buildableGridObjectTypeSO && BuildableGridObjectTypeSO.enableBuildCondition == true)
            {
                MultiGridBuildConditionManager.BuidConditionResponseBuildableGridObject = true;
                return;
            }
        }

        // Also reached when the list is empty, or when the type is listed but its
        // enableBuildCondition is false.
        MultiGridBuildConditionManager.BuidConditionResponseBuildableGridObject = false;
    }

    private void CompleteBuildConditionBuildableGridObject(BuildableGridObjectTypeSO buildableGridObjectTypeSO)
    {
        foreach (BuildableGridObjectTypeSO BuildableGridObjectTypeSO in MultiGridBuildConditionManager.BuildableGridObjectTypeSOList)
        {
            if (BuildableGridObjectTypeSO == buildableGridObjectTypeSO)
            {
                // Called directly rather than over the network, so the builder's own inventory and
                // labels update even when not in a room.
                RPC_StoreInActiveInventory(BuildableGridObjectTypeSO.objectName);

                if (PhotonNetwork.InRoom)
                {
                    PhotonView photonView = PhotonView.Get(this);

                    if (photonView != null)
                    {
                        // OthersBuffered leaves out the sender, which already stored the item
                        // above, and keeps the call buffered so players who join later receive it
                        // too.
                        photonView.RPC(
                            "RPC_StoreInActiveInventory",
                            RpcTarget.OthersBuffered,
                            BuildableGridObjectTypeSO.objectName
                        );
                    }
                    else
                    {
                        Debug.LogWarning("[InventorySync] No PhotonView on AddToActiveInventory GameObject.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Photon finds this method by name, so it must match the string passed to photonView.RPC.
    /// </summary>
    [PunRPC]
    void RPC_StoreInActiveInventory(string objectName)
    {
        updateObjectData.StoreInActiveInventory(objectName);
        baseGameManager.CheckLabelStatusAndUpdate();
    }

    private void CheckBuildConditionBuildableFreeObject(BuildableFreeObjectTypeSO buildableFreeObjectTypeSO)
    {
        foreach (BuildableFreeObjectTypeSO BuildableFreeObjectTypeSO in MultiGridBuildConditionManager.BuildableFreeObjectTypeSOList)
        {
            if (BuildableFreeObjectTypeSO == buildableFreeObjectTypeSO && BuildableFreeObjectTypeSO.enableBuildCondition)
            {
                MultiGridBuildConditionManager.BuidConditionResponseBuildableFreeObject = true;
                return;
            }
        }

        MultiGridBuildConditionManager.BuidConditionResponseBuildableFreeObject = false;
    }

    private void CompleteBuildConditionBuildableFreeObject(BuildableFreeObjectTypeSO buildableFreeObjectTypeSO)
    {
    }
}

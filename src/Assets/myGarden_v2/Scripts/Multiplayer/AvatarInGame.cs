using UnityEngine;
using Photon.Pun;

public class AvatarInGame : MonoBehaviour
{
    void Start()
    {
        //instantiation data from PlayerActionsUpdates: avatar, nickName, x, y
        object[] data = GetComponent<PhotonView>().InstantiationData;
        string nickName = (string)data[1];

        gameObject.name = "avatar" + nickName;
        transform.localPosition = new Vector3((int)data[2], (int)data[3], 0);
    }
}

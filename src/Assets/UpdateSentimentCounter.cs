/*
 * Sends text to every client, the sender included, through a Photon RPC, and each client writes it
 * into the TextMeshProUGUI on this object.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class UpdateSentimentCounter : MonoBehaviour
{
    PhotonView _view;

    void Start()
    {
        _view = GetComponent<PhotonView>();
    }
    public void OnChangeUpdateText(string text)
    {
        // The PhotonView is fetched in Start, so this must not be called before Start has run.
        _view.RPC("UpdateText", RpcTarget.All, text);
    }

    [PunRPC]
    public void UpdateText(string text)
    {
        GetComponent<TextMeshProUGUI>().text = text;
    }
}

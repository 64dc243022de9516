using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.Debug;

public class GameManager : MonoBehaviourPunCallbacks
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public override void OnLeftRoom()
    {
        SceneManager.LoadScene(0);
    }

    public override void OnPlayerEnteredRoom(Player other)
    {
        LogFormat("OnPlayerEnteredRoom() {0}", other.NickName);
        if (PhotonNetwork.IsMasterClient)
        {
            LogFormat("OnPlayerEnteredRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
        }

    }

    public override void OnPlayerLeftRoom(Player other)
    {
        LogFormat("OnPlayerLeftRoom() {0}", other.NickName);
        if (PhotonNetwork.IsMasterClient)
        {
            LogFormat("OnPlayerLeftRoom IsMasterClient {0}", PhotonNetwork.IsMasterClient);
        }

    }

    public void LeaveRoom()
    {
        // if connected to the room, we disconnect (from the room only)
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom(true);
        }
        // if it's not connected, that probably means you pressed the back button and don't really want to join a room so we load back te launch screen
        else
        {
            SceneManager.LoadScene("Main");
        }

    }
}

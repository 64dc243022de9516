using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Com.garraro.esilience
{
    /// <summary>
    /// Takes a started session into its Photon room: the room is named by the session code
    /// (player: the joined session; coach: the active session), and the game scene loads once inside.
    /// </summary>
    public class Launcher : MonoBehaviourPunCallbacks
    {
        [SerializeField] private byte maxPlayersPerRoom = 30;
        [SerializeField] private string gameSceneName = "Main";

        private bool isConnecting;

        public void StartGame()
        {
            isConnecting = true;
            if (PhotonNetwork.IsConnected)
            {
                JoinSessionRoom();
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings();
            }
        }

        private string RoomName()
        {
            if (PlayerJoinManager.Instance != null && PlayerJoinManager.Instance.IsInSession)
                return PlayerJoinManager.Instance.SessionCode;
            return PlayerPrefs.GetString("active_session_code", "");
        }

        private void JoinSessionRoom()
        {
            isConnecting = false;
            string roomName = RoomName();
            Debug.Log($"[Launcher] Joining room {roomName}");
            PhotonNetwork.JoinOrCreateRoom(roomName, new RoomOptions { MaxPlayers = maxPlayersPerRoom }, TypedLobby.Default);
        }

        public override void OnConnectedToMaster()
        {
            if (isConnecting) JoinSessionRoom();
        }

        public override void OnJoinedRoom()
        {
            Debug.Log($"[Launcher] Joined room {PhotonNetwork.CurrentRoom.Name}");
            SceneManager.LoadScene(gameSceneName);
        }
    }
}

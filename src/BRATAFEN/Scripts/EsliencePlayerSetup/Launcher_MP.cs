using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Com.garraro.esilience
{
    /// <summary>
    /// The player's name and role for the Photon room, and the avatar shown for the player in the garden.
    /// </summary>
    public class Launcher_MP : MonoBehaviour
    {
        [SerializeField] private int avatar = 0;

        void Awake()
        {
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "avatar", avatar } });
        }

        public void SetPlayerName(string name)
        {
            PhotonNetwork.NickName = name;
        }

        public void SetPlayerRole(string role)
        {
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "role", role } });
        }
    }
}

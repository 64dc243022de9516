/*
 * On the master client, spawns one networked avatar for each player in the room and passes avatar
 * index, nickname and a screen position as instantiation data. The RPC lets any client send an
 * activity text to the avatar whose name matches its own local nickname.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class PlayerActionsUpdates : MonoBehaviour
{

    [SerializeField]
    GameObject playerListDisplay;
    [SerializeField]
    PlaceObject placeObject;

    void Start()
    {
        if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient)
        {
            AddAllActivePlayers();
        }


    }

 
    private void AddAllActivePlayers()
    {
        //must only run for master, or else every avatar gets duplicated for every player.

        Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;

        int yPos = 350;
        int xPos = -200;




        GameObject playerAvatar = Resources.Load("AvatarInGame") as GameObject;

        foreach (KeyValuePair<int, Player> p in players)
        {
            // Positions step down by 250 per player from y 350, giving 350, 100, -150; the avatar
            // property must be present and boxed as an int, or the cast throws.
            object[] instancedata = new object[4] { (int)p.Value.CustomProperties["avatar"], p.Value.NickName.ToString(), xPos, yPos };

            PhotonNetwork.Instantiate(playerAvatar.name, Vector3.zero, Quaternion.identity, 0, instancedata);

            yPos -= 250;
        }
    }

    [PunRPC]
    public void SetOwnPlayerActivityDisplay(string text)
    {
        string ownAvatarName = "avatar" + PhotonNetwork.LocalPlayer.NickName;


      
        // Any failure, such as a missing UpdatePlayerActivityDisplay component, is swallowed and
        // the text is not shown.
        try
        {
            GameObject[] allAvatars = GameObject.FindGameObjectsWithTag("AvatarInGame");

            foreach(GameObject avatar in allAvatars)
            {
                if(avatar.name == ownAvatarName)
                {
                    avatar.GetComponentInChildren<UpdatePlayerActivityDisplay>().OnChangeUpdateText(text);
                }
            }
        }
        catch(System.Exception)
        {
        }

    }

}

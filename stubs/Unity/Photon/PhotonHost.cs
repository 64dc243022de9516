// The host's side of the Photon PUN stand-in: what the Photon server and the other players would do.
// Nothing in src/ calls it; tests and tries do. Its events arrive at once (callbacks run inside the call).
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace UnityStandIn
{
    public static class PhotonHost
    {
        /// <summary>
        /// Opens a room on the pretend server with remote players already in it (the first is its master client).
        /// PhotonNetwork.JoinRoom / JoinOrCreateRoom with this name then join it, the local player not as master.
        /// </summary>
        public static Room OpenRoom(string name, params string[] remoteNickNames)
        {
            if (PhotonNetwork.rooms.ContainsKey(name)) throw new InvalidOperationException($"A room \"{name}\" is already open.");
            var room = new Room(name, null);
            foreach (string nick in remoteNickNames) room.AddPlayer(new Player(0, nick, false));
            PhotonNetwork.rooms[name] = room;
            return room;
        }

        /// <summary>
        /// A remote player joins the room the local player is in: it is in CurrentRoom.Players with the next actor
        /// number and every callback target gets OnPlayerEnteredRoom before this returns. Returns null (no callback)
        /// when the room is full or closed. Throws when the local player is not in a room.
        /// </summary>
        public static Player AddRemotePlayer(string nickName, Hashtable customProperties = null)
        {
            if (!PhotonNetwork.InRoom) throw new InvalidOperationException("AddRemotePlayer: the local player is not in a room.");
            Room room = PhotonNetwork.CurrentRoom;
            if (!room.IsOpen || room.IsFull) return null;
            var player = new Player(0, nickName, false);
            if (customProperties != null)
                foreach (var pair in customProperties) player.CustomProperties[pair.Key] = pair.Value;
            PhotonNetwork.Host_AddRemote(player);
            return player;
        }

        /// <summary>A remote player leaves the current room: OnPlayerLeftRoom, then OnMasterClientSwitched if it was master.</summary>
        public static void RemoveRemotePlayer(Player player)
        {
            if (player == null) throw new ArgumentNullException(nameof(player));
            if (player.IsLocal) throw new ArgumentException("RemoveRemotePlayer: that is the local player; the game leaves with PhotonNetwork.LeaveRoom.");
            Room room = PhotonNetwork.CurrentRoom;
            if (!PhotonNetwork.InRoom || room.GetPlayer(player.ActorNumber) != player)
                throw new InvalidOperationException($"RemoveRemotePlayer: {player} is not in the current room.");
            PhotonNetwork.Host_RemoveRemote(player);
        }

        /// <summary>The connection drops: OnLeftRoom if in a room, then OnDisconnected(cause).</summary>
        public static void DropConnection(DisconnectCause cause = DisconnectCause.ServerTimeout) => PhotonNetwork.DropConnection(cause);

        /// <summary>A fresh start: disconnected, no rooms, a new local player without name or properties, a new DefaultPool.
        /// Call from Host.Reset() after the world is cleared.</summary>
        public static void Reset() => PhotonNetwork.ResetState();
    }
}

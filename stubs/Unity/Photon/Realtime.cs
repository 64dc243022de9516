// Stand-in for Photon Realtime (Photon.Realtime), the matchmaking layer under PUN 2: Player, Room, RoomOptions,
// TypedLobby, DisconnectCause. Plain: it holds the state of the one local player and of the local room;
// PhotonNetwork (Photon/PhotonNetwork.cs) changes it and fires the callbacks.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    /// <summary>A player: the local one (PhotonNetwork.LocalPlayer, also outside a room) or a remote one in the room.</summary>
    public class Player
    {
        internal Room room;

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName ?? "";
            IsLocal = isLocal;
        }

        /// <summary>The number the room gave this player (1, 2, ...); -1 for the local player outside a room.</summary>
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public bool IsLocal { get; }
        public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber;
        /// <summary>The player's properties; a missing key reads as null. Change them with SetCustomProperties.</summary>
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>
        /// Merges the given properties into CustomProperties at once (a null value removes its key).
        /// In a room every PUN callback target gets OnPlayerPropertiesUpdate(this, changes) in the next frame, as the
        /// server's echo would bring it; outside a room the local player's properties are only set.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = new Hashtable();
            foreach (KeyValuePair<object, object> pair in propertiesToSet)
            {
                if (pair.Value == null) CustomProperties.Remove(pair.Key);
                else CustomProperties[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            if (room != null && PhotonNetwork.CurrentRoom == room)
                PhotonNetwork.Later(() =>
                {
                    if (room != null && PhotonNetwork.CurrentRoom == room)
                        PhotonNetwork.Callback(t => t.OnPlayerPropertiesUpdate(this, changed));
                });
            return true;
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    /// <summary>A room. Players is keyed by actor number and holds the local player while it is in the room.</summary>
    public class Room
    {
        internal int nextActorNumber = 1;

        internal Room(string name, RoomOptions options)
        {
            Name = name;
            MaxPlayers = options?.MaxPlayers ?? 0;
            IsOpen = options?.IsOpen ?? true;
            IsVisible = options?.IsVisible ?? true;
        }

        public string Name { get; }
        public int PlayerCount => Players.Count;
        /// <summary>0: no limit.</summary>
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }
        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player p) ? p : null;

        internal bool IsFull => MaxPlayers > 0 && Players.Count >= MaxPlayers;

        internal Player AddPlayer(Player player)
        {
            player.ActorNumber = nextActorNumber++;
            player.room = this;
            Players[player.ActorNumber] = player;
            if (GetPlayer(MasterClientId) == null) MasterClientId = player.ActorNumber;
            return player;
        }

        /// <summary>Takes the player out; returns the new master client when the master left and others stay, else null.</summary>
        internal Player RemovePlayer(Player player)
        {
            Players.Remove(player.ActorNumber);
            player.room = null;
            if (player.ActorNumber != MasterClientId) return null;
            Player next = Players.Values.OrderBy(p => p.ActorNumber).FirstOrDefault();
            MasterClientId = next?.ActorNumber ?? 0;
            return next;
        }

        public override string ToString() => $"Room: '{Name}' {PlayerCount}/{MaxPlayers} players";
    }

    public class RoomOptions
    {
        /// <summary>0: no limit.</summary>
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
    }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
        public string Name;
        public LobbyType Type;
        public TypedLobby() { }
        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
    }

    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout,
        DisconnectByServerLogic, DisconnectByClientLogic, MaxCcuReached
    }
}

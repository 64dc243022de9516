// Stand-in for Photon PUN 2's PhotonNetwork (Photon.Pun): connection, matchmaking, rooms, networked Instantiate.
// Offline, one local player: nothing is sent anywhere; rooms are local; remote players come only from the host
// (UnityStandIn.PhotonHost).
//
// Timing, as a server round trip would give it: every operation the game starts (ConnectUsingSettings,
// JoinOrCreateRoom, CreateRoom, JoinRoom, LeaveRoom, Disconnect) returns at once and its result -- the state change
// together with its callbacks -- comes in the NEXT frame's Update (Host.Step), one frame per round trip. So
// ConnectUsingSettings -> (frame) OnConnectedToMaster -> JoinOrCreateRoom -> (frame) OnCreatedRoom, OnJoinedRoom.
// LeaveRoom: InRoom is false at once, OnLeftRoom in the next frame, OnConnectedToMaster again in the frame after
// (PUN goes back to the master server). Like PUN, the stand-in keeps a hidden DontDestroyOnLoad GameObject
// "PhotonMono" whose Update delivers these results. Events the host injects (PhotonHost) arrive immediately.
//
// Callbacks go to every enabled MonoBehaviourPunCallbacks on an active GameObject in the scene.
// Outside a room the stand-in acts as PUN's offline mode for Instantiate and RPC (they work locally), while InRoom
// and IsMasterClient report false, so the game's "in a room?" branches take their offline path.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        enum State { Disconnected, Connecting, ConnectedToMaster, Joining, Joined, Leaving, ReturningToMaster, Disconnecting }

        static State state;
        static Player localPlayer;
        static Room currentRoom;
        static IPunPrefabPool prefabPool;
        static PhotonHandler handler;
        static int instantiatedViews;
        /// <summary>The pretend server's rooms: the local one, and rooms the host opened with remote players in them.</summary>
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static readonly List<GameObject> instantiatedInRoom = new List<GameObject>();
        static readonly List<(int frame, Action action)> pending = new List<(int, Action)>();

        public static string GameVersion { get; set; }
        /// <summary>Kept only: with one player there is no other client to follow the master's scene.</summary>
        public static bool AutomaticallySyncScene { get; set; }

        /// <summary>True from OnConnectedToMaster until the disconnect completes.</summary>
        public static bool IsConnected => state != State.Disconnected && state != State.Connecting;
        public static bool InRoom => state == State.Joined;
        public static Room CurrentRoom => currentRoom;
        public static bool IsMasterClient => InRoom && currentRoom.MasterClientId == LocalPlayer.ActorNumber;
        internal static Player MasterClient => currentRoom?.GetPlayer(currentRoom.MasterClientId);

        /// <summary>The local player; exists also outside a room (ActorNumber -1 there).</summary>
        public static Player LocalPlayer => localPlayer ??= new Player(-1, "", true);
        /// <summary>The local player's NickName.</summary>
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value ?? ""; }

        /// <summary>Resolves the prefab names of Instantiate; a DefaultPool unless the game sets another.</summary>
        public static IPunPrefabPool PrefabPool { get => prefabPool ??= new DefaultPool(); set => prefabPool = value; }

        // ---------- connection ----------

        /// <summary>"Connects" offline: OnConnectedToMaster in the next frame.</summary>
        public static bool ConnectUsingSettings()
        {
            if (state != State.Disconnected)
            {
                Debug.LogWarning($"ConnectUsingSettings() failed: the client is already connected or connecting ({state}).");
                return false;
            }
            state = State.Connecting;
            Later(() =>
            {
                if (state != State.Connecting) return;
                state = State.ConnectedToMaster;
                Callback(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Disconnects in the next frame: OnLeftRoom if in a room, then OnDisconnected(DisconnectByClientLogic).</summary>
        public static void Disconnect()
        {
            if (state == State.Disconnected || state == State.Disconnecting) return;
            state = State.Disconnecting;
            Later(() => { if (state == State.Disconnecting) DropConnection(DisconnectCause.DisconnectByClientLogic); });
        }

        internal static void DropConnection(DisconnectCause cause)
        {
            if (state == State.Disconnected) return;
            bool wasInRoom = currentRoom != null;
            if (wasInRoom) ExitRoom();
            state = State.Disconnected;
            if (wasInRoom) Callback(t => t.OnLeftRoom());
            Callback(t => t.OnDisconnected(cause));
        }

        // ---------- matchmaking ----------

        /// <summary>Joins the room of that name or, when there is none, creates it (the local player becomes its master client).</summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            if (!ReadyForMatchmaking(nameof(JoinOrCreateRoom))) return false;
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinOrCreateRoom failed: a room name is required.");
                return false;
            }
            state = State.Joining;
            Later(() =>
            {
                if (state != State.Joining) return;
                if (rooms.TryGetValue(roomName, out Room room)) Join(room, OnJoinFailed);
                else Create(roomName, roomOptions);
            });
            return true;
        }

        /// <summary>Creates a room (a null name gets a generated one); OnCreateRoomFailed when the name is taken.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!ReadyForMatchmaking(nameof(CreateRoom))) return false;
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            state = State.Joining;
            Later(() =>
            {
                if (state != State.Joining) return;
                if (rooms.ContainsKey(name))
                {
                    state = State.ConnectedToMaster;
                    Callback(t => t.OnCreateRoomFailed(ErrorGameIdAlreadyExists, "A game with the specified id already exist."));
                }
                else Create(name, roomOptions);
            });
            return true;
        }

        /// <summary>Joins an existing room (one the host opened with PhotonHost.OpenRoom); OnJoinRoomFailed otherwise.</summary>
        public static bool JoinRoom(string roomName)
        {
            if (!ReadyForMatchmaking(nameof(JoinRoom))) return false;
            state = State.Joining;
            Later(() =>
            {
                if (state != State.Joining) return;
                if (roomName != null && rooms.TryGetValue(roomName, out Room room)) Join(room, OnJoinFailed);
                else OnJoinFailed(ErrorGameDoesNotExist, "Game does not exist");
            });
            return true;
        }

        /// <summary>Leaves the room: InRoom false at once; next frame OnLeftRoom (the objects this client instantiated in
        /// the room are destroyed first, as PUN cleans them up), the frame after OnConnectedToMaster.
        /// becomeInactive has no effect: a room keeps no inactive players here.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (state != State.Joined)
            {
                Debug.LogWarning("LeaveRoom() failed: the client is not in a room.");
                return false;
            }
            state = State.Leaving;
            Later(() =>
            {
                if (state != State.Leaving) return;
                ExitRoom();
                state = State.ReturningToMaster;
                Callback(t => t.OnLeftRoom());
                Later(() =>
                {
                    if (state != State.ReturningToMaster) return;
                    state = State.ConnectedToMaster;
                    Callback(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        const short ErrorGameFull = 32765, ErrorGameClosed = 32764, ErrorGameDoesNotExist = 32758, ErrorGameIdAlreadyExists = 32766;

        static bool ReadyForMatchmaking(string operation)
        {
            if (state == State.ConnectedToMaster) return true;
            Debug.LogError($"{operation} failed: the client is not connected and ready for matchmaking (state: {state}). Wait for OnConnectedToMaster.");
            return false;
        }

        static void OnJoinFailed(short code, string message)
        {
            state = State.ConnectedToMaster;
            Callback(t => t.OnJoinRoomFailed(code, message));
        }

        static void Create(string name, RoomOptions options)
        {
            var room = new Room(name, options);
            rooms[name] = room;
            Enter(room);
            Callback(t => t.OnCreatedRoom());
            Callback(t => t.OnJoinedRoom());
        }

        static void Join(Room room, Action<short, string> fail)
        {
            if (!room.IsOpen) { fail(ErrorGameClosed, "Game closed"); return; }
            if (room.IsFull) { fail(ErrorGameFull, "Game full"); return; }
            Enter(room);
            Callback(t => t.OnJoinedRoom());
        }

        static void Enter(Room room)
        {
            room.AddPlayer(LocalPlayer);
            currentRoom = room;
            state = State.Joined;
        }

        /// <summary>The local player leaves the current room; the room stays while remote players are in it.</summary>
        static void ExitRoom()
        {
            Room room = currentRoom;
            currentRoom = null;
            foreach (GameObject go in instantiatedInRoom) if (go != null) Object.Destroy(go);
            instantiatedInRoom.Clear();
            if (room == null) return;
            room.RemovePlayer(LocalPlayer);
            LocalPlayer.ActorNumber = -1;
            if (room.PlayerCount == 0) rooms.Remove(room.Name);
        }

        // ---------- scenes ----------

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);
        public static void LoadLevel(int levelNumber) => SceneManager.LoadScene(levelNumber);

        // ---------- networked objects ----------

        /// <summary>
        /// Instantiates the prefab that PrefabPool finds under the name (DefaultPool: its ResourceCache, then Resources)
        /// at the position. Every PhotonView of the copy gets a new ViewID, this player as owner and the data as
        /// InstantiationData before the copy comes alive (a DefaultPool copy of a prefab asset: before its Awake;
        /// always before its Start). A prefab without a PhotonView is refused, as PUN does: an error, the copy is
        /// destroyed and null returned.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null)
            {
                Debug.LogError($"PhotonNetwork.Instantiate failed: the prefab pool found no prefab \"{prefabName}\".");
                return null;
            }
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Object.Destroy(go);
                Debug.LogError($"PhotonNetwork.Instantiate refused \"{prefabName}\": a networked prefab needs a PhotonView.");
                return null;
            }
            int owner = LocalPlayer.ActorNumber;
            foreach (PhotonView view in views)
            {
                view.ViewID = Math.Max(owner, 1) * PhotonView.ViewsPerPlayer + (++instantiatedViews % PhotonView.ViewsPerPlayer);
                view.ownerActorNumber = owner;
                view.isInstantiated = true;
                view.Group = group;
                view.InstantiationData = data;
            }
            if (!go.activeSelf) go.SetActive(true);
            if (InRoom) instantiatedInRoom.Add(go);
            return go;
        }

        /// <summary>Destroys a networked object through the PrefabPool.</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            instantiatedInRoom.Remove(targetGo);
            PrefabPool.Destroy(targetGo);
        }

        // ---------- delivery ----------

        /// <summary>Calls the callback on every enabled MonoBehaviourPunCallbacks in the scene; an exception is logged.</summary>
        internal static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (MonoBehaviourPunCallbacks target in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
            {
                if (target == null || !target.isActiveAndEnabled) continue;
                try { call(target); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs the action in the next frame's Update (a server round trip).</summary>
        internal static void Later(Action action)
        {
            pending.Add((Time.frameCount, action));
            if (handler == null)
            {
                var go = new GameObject("PhotonMono") { hideFlags = HideFlags.HideInHierarchy };
                Object.DontDestroyOnLoad(go);
                handler = go.AddComponent<PhotonHandler>();
            }
        }

        internal static void Dispatch()
        {
            var due = pending.Where(p => p.frame != Time.frameCount).ToList();
            if (due.Count == 0) return;
            pending.RemoveAll(p => p.frame != Time.frameCount);
            foreach (var p in due) p.action();
        }

        internal static void Host_AddRemote(Player player)
        {
            currentRoom.AddPlayer(player);
            Callback(t => t.OnPlayerEnteredRoom(player));
        }

        internal static void Host_RemoveRemote(Player player)
        {
            Room room = currentRoom;
            Player newMaster = room.RemovePlayer(player);
            Callback(t => t.OnPlayerLeftRoom(player));
            if (newMaster != null) Callback(t => t.OnMasterClientSwitched(newMaster));
        }

        internal static void ResetState()
        {
            pending.Clear();
            if (handler != null) Object.DestroyImmediate(handler.gameObject);
            handler = null;
            state = State.Disconnected;
            localPlayer = null;
            currentRoom = null;
            rooms.Clear();
            instantiatedInRoom.Clear();
            prefabPool = null;
            instantiatedViews = 0;
            GameVersion = null;
            AutomaticallySyncScene = false;
            PhotonView.ResetSceneViewIds();
        }
    }

    /// <summary>The hidden "PhotonMono" object's script: delivers the results of operations, one frame after they started.</summary>
    sealed class PhotonHandler : MonoBehaviour
    {
        void Update() => PhotonNetwork.Dispatch();
    }
}

// Stand-in for Photon PUN 2's PhotonView, [PunRPC], RpcTarget, MonoBehaviourPun and MonoBehaviourPunCallbacks
// (Photon.Pun). Offline, one local player: an RPC runs the [PunRPC] methods on the view's own GameObject at once
// when its target includes the local player, and nothing else happens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Marks a method that PhotonView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    public class PhotonView : MonoBehaviour
    {
        internal const int ViewsPerPlayer = 1000;
        static int nextSceneViewId = 1;
        internal static void ResetSceneViewIds() => nextSceneViewId = 1;

        [SerializeField] int viewId;
        internal int ownerActorNumber;
        internal bool isInstantiated;

        /// <summary>A scene view gets a number below 1000 when it wakes (the editor would have given it one);
        /// PhotonNetwork.Instantiate gives the copy's views owner * 1000 + n.</summary>
        public int ViewID { get => viewId; set => viewId = value; }
        public byte Group { get; set; }
        /// <summary>The data given to PhotonNetwork.Instantiate; null for scene views.</summary>
        public object[] InstantiationData { get; set; }

        /// <summary>The player who instantiated the object; for a scene view the room's master client (outside a room the local player).</summary>
        public Player Owner
        {
            get
            {
                Room room = PhotonNetwork.CurrentRoom;
                if (room == null) return PhotonNetwork.LocalPlayer;
                int actor = isInstantiated ? ownerActorNumber : room.MasterClientId;
                return room.GetPlayer(actor) ?? PhotonNetwork.LocalPlayer;
            }
        }
        /// <summary>True when the local player owns the view: always, unless a host-added remote player is master of a scene view.</summary>
        public bool IsMine => Owner.IsLocal;

        void Awake()
        {
            if (viewId == 0) viewId = nextSceneViewId++;
        }

        /// <summary>The PhotonView on the component's GameObject or the nearest parent that has one.</summary>
        public static PhotonView Get(Component component) => component == null ? null : component.GetComponentInParent<PhotonView>(true);
        public static PhotonView Get(GameObject gameObj) => gameObj == null ? null : gameObj.GetComponentInParent<PhotonView>(true);

        /// <summary>
        /// Runs the [PunRPC] methods of that name (and matching parameters) on every MonoBehaviour of this GameObject,
        /// in or out of a room, when the target includes the local player: All, AllBuffered, MasterClient (when the
        /// local player is master, or outside a room) at once; AllViaServer, AllBufferedViaServer in a room in the next
        /// frame (the server's echo), outside a room at once. Others, OthersBuffered: nothing runs here.
        /// An exception thrown by the method comes out of RPC, as it does for PUN's local call.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            object[] args = parameters ?? Array.Empty<object>();
            bool inRoom = PhotonNetwork.InRoom;
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    Execute(methodName, args);
                    break;
                case RpcTarget.MasterClient:
                    if (!inRoom || PhotonNetwork.IsMasterClient) Execute(methodName, args);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    if (inRoom) PhotonNetwork.Later(() => { if (this != null) Execute(methodName, args); });
                    else Execute(methodName, args);
                    break;
            }
        }

        void Execute(string methodName, object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindRpc(mb.GetType(), methodName, args);
                if (method == null) continue;
                found = true;
                object result = method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            if (!found)
            {
                string types = string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"));
                Debug.LogError($"PhotonView {ViewID} on \"{name}\" has no [PunRPC] method \"{methodName}\" taking ({types}) on its GameObject.");
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo[]> rpcCache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo FindRpc(Type type, string methodName, object[] args)
        {
            if (!rpcCache.TryGetValue((type, methodName), out MethodInfo[] candidates))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)));
                rpcCache[(type, methodName)] = candidates = list.ToArray();
            }
            return candidates.FirstOrDefault(m => Matches(m.GetParameters(), args));
        }

        static bool Matches(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null) { if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) return false; }
                else if (!pt.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        public override string ToString() => $"View {ViewID} on {name}";
    }

    /// <summary>A MonoBehaviour with a photonView property: the PhotonView on the same GameObject.</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView pvCache;
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>
    /// A MonoBehaviourPun that gets PUN's callbacks by overriding them. Every enabled one on an active GameObject in the
    /// scene receives them (PUN registers targets in OnEnable; the stand-in looks them up instead, so OnEnable and
    /// OnDisable here are only there for subclasses that override and call them).
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}

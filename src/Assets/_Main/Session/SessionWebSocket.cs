/*
 * Holds one websocket connection to a session and turns its JSON messages into C# events. Awake
 * keeps a single instance alive across scene loads. Connect opens a socket for the session code,
 * and Update pumps its queue each frame so incoming messages are delivered. Outgoing calls build a
 * payload and pass it to SendMessage, which wraps type, sender, target and payload into one
 * envelope. Incoming text is parsed by HandleMessage and dispatched by its type field to the
 * matching event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NativeWebSocket;

public class SessionWebSocket : MonoBehaviour
{
    public static SessionWebSocket Instance { get; private set; }

    /// <summary>
    /// Connect appends the session code and a slash, so code "AB12" connects to this base plus
    /// "AB12/".
    /// </summary>
    private const string WS_URL = "wss://game.sessions.example/ws/session/";

    /// <summary>
    /// The socket from the latest Connect call; Update, IsConnected, the send methods and
    /// Disconnect all use it.
    /// </summary>
    private WebSocket _socket;
    private string _sessionCode;

    // ========== EVENTS ==========

    public event Action<string> OnPlayerJoined;   // nickname
    public event Action OnSessionStarted;
    public event Action OnSessionEnded;
    public event Action<string> OnCoachMessage;    // text
    public event Action<string, int, int> OnMissionCompleted; // nickname, mission, score
    public event Action<List<LeaderboardEntry>> OnLeaderboardUpdate;
    public event Action OnCoachPause;
    public event Action<string> OnPlayerStatus;    // text
    /// <summary>
    /// Receives the session code the socket was opened for.
    /// </summary>
    public event Action<string> OnConnected;
    /// <summary>
    /// Receives the close code as text.
    /// </summary>
    public event Action<string> OnDisconnected;

    // ========== CONNECTION ==========

    void Awake()
    {
        // A second instance, for example from reloading a scene that contains one, destroys itself
        // so only the first owns the connection.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        // Queued socket callbacks are delivered from here, so the events below fire during Update.
        if (_socket != null)
            _socket.DispatchMessageQueue();
    }

    /// <summary>
    /// Connect to a session.
    /// </summary>
    public async void Connect(string sessionCode)
    {
        // Empty codes are rejected before any socket exists. The handlers capture the sessionCode
        // parameter, so OnConnected reports the code this socket was built for. Being async void,
        // the caller does not wait for the connection to open.
        if (string.IsNullOrEmpty(sessionCode))
        {
            Debug.LogError("[WS] Cannot connect - session code is empty!");
            return;
        }
        _sessionCode = sessionCode;
        string url = WS_URL + sessionCode + "/";
        Debug.Log($"[WS] Connecting to: {url}");

        _socket = new WebSocket(url);

        _socket.OnOpen += () =>
        {
            Debug.Log($"[WS] Connected to session: {sessionCode}");
            OnConnected?.Invoke(sessionCode);
        };

        _socket.OnMessage += (bytes) =>
        {
            // Incoming frames are decoded as UTF-8 before parsing.
            string json = System.Text.Encoding.UTF8.GetString(bytes);
            HandleMessage(json);
        };

        _socket.OnError += (error) =>
        {
            Debug.LogError($"[WS] Error: {error}");
        };

        _socket.OnClose += (code) =>
        {
            Debug.Log($"[WS] Disconnected: {code}");
            OnDisconnected?.Invoke(code.ToString());
        };

        await _socket.Connect();
    }

    /// <summary>
    /// Does nothing if Connect never created a socket. Being async void, it returns before the
    /// close completes.
    /// </summary>
    public async void Disconnect()
    {
        if (_socket != null)
            await _socket.Close();
    }

    public bool IsConnected =>
        _socket != null && _socket.State == WebSocketState.Open;

    // ========== SEND ==========

    public async void SendMessage(string type, string target, string sender, string payloadJson)
    {
        // Messages are dropped without notice unless the socket is open. payloadJson is inserted
        // as-is, so callers pass a complete JSON value. For example, SendSessionStart yields
        // {"type":"session_started","sender":"coach","target":"all","payload":{}}.
        if (!IsConnected) return;

        string json = "{\"type\":\"" + type + "\"," +
                      "\"sender\":\"" + sender + "\"," +
                      "\"target\":\"" + target + "\"," +
                      "\"payload\":" + payloadJson + "}";

        await _socket.SendText(json);
    }

    private static string EscapeJson(string value)
    {
        // Backslashes are replaced first so those added for quotes are not doubled: a"b becomes
        // a\"b. Null and empty both give an empty string.
        if (string.IsNullOrEmpty(value)) return "";
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"")
            .Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    /// <summary>
    /// Player announces themselves.
    /// </summary>
    public void AnnouncePlayerJoined(string nickname)
    {
        SendMessage("player_joined", "all", "server",
            "{\"nickname\":\"" + EscapeJson(nickname) + "\"}");
    }

    /// <summary>
    /// Coach sends: session has started.
    /// </summary>
    public void SendSessionStart()
    {
        SendMessage("session_started", "all", "coach", "{}");
    }

    /// <summary>
    /// Coach sends: session has ended.
    /// </summary>
    public void SendSessionEnd()
    {
        SendMessage("session_ended", "all", "coach", "{}");
    }

    /// <summary>
    /// Coach sends a message to all players.
    /// </summary>
    public void SendCoachMessage(string text)
    {
        SendMessage("coach_message", "all", "coach",
            "{\"text\":\"" + EscapeJson(text) + "\"}");
    }

    /// <summary>
    /// Player announces mission completion.
    /// </summary>
    public void SendMissionCompleted(string playerToken, string nickname, int mission, int score)
    {
        // Mission and score are written as bare numbers, and the trailing }}} closes the payload
        // object. Nickname Ann, mission 2 and score 150 give
        // {"nickname":"Ann","mission":2,"score":150}.
        SendMessage("mission_completed", "all", playerToken,
            "{\"nickname\":\"" + EscapeJson(nickname) + "\"," +
            $"\"mission\":{mission}," +
            $"\"score\":{score}}}");
    }

    /// <summary>
    /// Player sends updated score.
    /// </summary>
    public void SendScore(string playerToken, int score)
    {
        // The doubled braces produce literal ones, so a score of 40 gives {"score":40}.
        SendMessage("score_update", "all", playerToken,
            $"{{\"score\":{score}}}");
    }

    /// <summary>
    /// Coach sends: pause.
    /// </summary>
    public void SendPause()
    {
        SendMessage("coach_pause", "all", "coach", "{}");
    }

    // ========== RECEIVE ==========

    [Serializable]
    private class WSMessage
    {
        /// <summary>
        /// Field names match the JSON keys, because JsonUtility maps fields by name.
        /// </summary>
        public string type;
        public string sender;
        public string target;
        public WSPayload payload;
    }

    [Serializable]
    private class WSPayload
    {
        /// <summary>
        /// One payload shape covers every message type. Keys a message omits keep their defaults,
        /// so an empty payload leaves text null and mission and score at 0.
        /// </summary>
        public string nickname;
        public string text;
        public int mission;
        public int score;
        public List<LeaderboardEntry> leaderboard;
    }

    [Serializable]
    private class PlayerJoinedPayload
    {
        public string nickname;
    }

    [Serializable]
    public class LeaderboardEntry
    {
        /// <summary>
        /// Public because OnLeaderboardUpdate exposes lists of it.
        /// </summary>
        public string nickname;
        public int score;
    }

    private void HandleMessage(string json)
    {
        var msg = JsonUtility.FromJson<WSMessage>(json);
        // Unparseable-to-null messages are skipped, and types not listed in the switch are
        // ignored.
        if (msg == null) return;

        Debug.Log($"[WS] Received: {msg.type}");

        switch (msg.type)
        {
            case "player_joined":
                var joinedPayload = JsonUtility.FromJson<PlayerJoinedPayload>(
                    JsonUtility.ToJson(msg.payload));
                // The nickname is read from the envelope's payload.
                OnPlayerJoined?.Invoke(msg.payload.nickname);
                break;

            case "session_started":
                OnSessionStarted?.Invoke();
                break;

            case "session_ended":
                OnSessionEnded?.Invoke();
                break;

            case "coach_message":
                OnCoachMessage?.Invoke(msg.payload.text);
                break;

            case "mission_completed":
                OnMissionCompleted?.Invoke(msg.payload.nickname,
                    msg.payload.mission, msg.payload.score);
                break;

            case "leaderboard_update":
                // A leaderboard update without a list raises nothing.
                if (msg.payload.leaderboard != null)
                    OnLeaderboardUpdate?.Invoke(msg.payload.leaderboard);
                break;

            case "coach_pause":
                OnCoachPause?.Invoke();
                break;

            case "player_status":
                OnPlayerStatus?.Invoke(msg.payload.text);
                break;
        }
    }

    void OnApplicationQuit()
    {
        // Closes the socket when the application quits; the close is not awaited.
        Disconnect();
    }
}

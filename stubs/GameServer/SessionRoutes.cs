// Stand-in for the game's server (accounts with one-time codes, sessions, join, session websocket, old save backend).
// This file: classroom sessions (/api/sessions/...), joining, and the session websocket /ws/session/{code}/.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

sealed class Session
{
    public string Code;
    public int OwnerId;
    public string Status = "open";
    public int MaxPlayers = 30;
    public DateTime CreatedAt, ExpiresAt;
    public JsonObject Settings;
    // The fields below are guarded by lock (this).
    public readonly Dictionary<string, string> Players = new();   // player_token -> nickname
    public readonly List<ScoreEntry> Scores = new();               // in order of joining
    public readonly List<Peer> Peers = new();
    public readonly SemaphoreSlim Gate = new(1, 1);               // one frame of the session handled at a time
}

sealed class ScoreEntry { public string Nickname; public int Score; }

/// <summary>One websocket of a session; sends one frame at a time.</summary>
sealed class Peer
{
    public readonly WebSocket Socket;
    readonly SemaphoreSlim _gate = new(1, 1);
    public Peer(WebSocket socket) { Socket = socket; }

    public async Task Send(string text)
    {
        await _gate.WaitAsync();
        try
        {
            if (Socket.State == WebSocketState.Open)
                await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception) { /* a peer that went away is dropped by its own receive loop */ }
        finally { _gate.Release(); }
    }
}

static class SessionRoutes
{
    const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    static string Iso(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

    static object Data(Session s)
    {
        lock (s)
            return new
            {
                session_code = s.Code, status = s.Status, max_players = s.MaxPlayers, player_count = s.Players.Count,
                created_at = Iso(s.CreatedAt), expires_at = Iso(s.ExpiresAt), settings = s.Settings.ToJsonString(),
            };
    }

    static Session Find(ServerState state, string code)
    {
        code = (code ?? "").Trim().ToUpperInvariant();
        lock (state.Lock) return state.Sessions.FirstOrDefault(s => s.Code == code);
    }

    static List<Session> Mine(ServerState state, Account user)
    {
        lock (state.Lock) return state.Sessions.Where(s => s.OwnerId == user.UserId).OrderByDescending(s => s.CreatedAt).ToList();
    }

    public static void Map(WebApplication app, ServerState state)
    {
        app.MapPost("/api/sessions/create/", async Task<IResult> (HttpContext ctx) =>
        {
            var user = state.User(ctx);
            if (user == null) return Http.Err(401, "Niet ingelogd.");
            if (!user.CanRunSessions) return Http.Err(403, "Je account mag geen sessies starten.");
            var settings = (await Http.Body(ctx.Request))?["settings"] as JsonObject;
            var session = new Session
            {
                OwnerId = user.UserId,
                CreatedAt = DateTime.UtcNow,
                ExpiresAt = DateTime.UtcNow.AddHours(4),
                Settings = (JsonObject)(settings?.DeepClone() ?? new JsonObject()),
            };
            lock (state.Lock)
            {
                do session.Code = new string(Enumerable.Range(0, 6).Select(_ => CodeChars[RandomNumberGenerator.GetInt32(CodeChars.Length)]).ToArray());
                while (state.Sessions.Any(s => s.Code == session.Code));
                state.Sessions.Add(session);
            }
            return Results.Json(Data(session));
        });

        app.MapPost("/api/sessions/close/", async Task<IResult> (HttpContext ctx) =>
        {
            var user = state.User(ctx);
            if (user == null) return Http.Err(401, "Niet ingelogd.");
            var session = Find(state, Http.Str((await Http.Body(ctx.Request))?["session_code"]));
            if (session == null || session.OwnerId != user.UserId) return Http.Err(404, "Sessie niet gevonden.");
            lock (session) session.Status = "closed";
            return Results.Json(new { });
        });

        app.MapGet("/api/sessions/my/", IResult (HttpContext ctx) =>
        {
            var user = state.User(ctx);
            if (user == null) return Http.Err(401, "Niet ingelogd.");
            return Results.Json(Mine(state, user).Select(Data).ToList());
        });

        app.MapGet("/api/sessions/history/", IResult (HttpContext ctx) =>
        {
            var user = state.User(ctx);
            if (user == null) return Http.Err(401, "Niet ingelogd.");
            return Results.Json(Mine(state, user).Select(s =>
            {
                lock (s)
                    return new
                    {
                        session_code = s.Code, status = s.Status, project_name = Http.Str(s.Settings["projectNaam"]) ?? "",
                        player_count = s.Players.Count, created_at = Iso(s.CreatedAt),
                    };
            }).ToList());
        });

        app.MapPost("/api/sessions/join/", async Task<IResult> (HttpContext ctx) =>
        {
            var body = await Http.Body(ctx.Request);
            string code = Http.Str(body?["session_code"])?.Trim(), nickname = Http.Str(body?["nickname"])?.Trim();
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(nickname))
                return Http.Err(400, "Sessiecode en bijnaam zijn verplicht.");
            var session = Find(state, code);
            if (session == null) return Http.Err(404, "Sessie niet gevonden.");
            string token = "pt_" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            lock (session)
            {
                if (session.Status != "open") return Http.Err(404, "Sessie niet gevonden of gesloten.");
                if (session.Players.Count >= session.MaxPlayers) return Http.Err(400, "Sessie is vol.");
                session.Players[token] = nickname;
            }
            return Results.Json(new { player_token = token, nickname, session_code = session.Code, settings = session.Settings.DeepClone() });
        });

        app.Map("/ws/session/{code}/", async Task<IResult> (HttpContext ctx, string code) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest) return Http.Err(400, "Alleen websocket.");
            var session = Find(state, code);
            if (session == null || session.Status != "open") return Http.Err(404, "Sessie niet gevonden of gesloten.");
            using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
            var peer = new Peer(socket);
            lock (session) session.Peers.Add(peer);
            try { await Receive(session, peer, ctx.RequestAborted); }
            catch (Exception) { /* closed abruptly */ }
            finally { lock (session) session.Peers.Remove(peer); }
            return Results.Empty;
        });
    }

    static async Task Receive(Session session, Peer peer, CancellationToken cancel)
    {
        var buffer = new byte[8192];
        var frame = new MemoryStream();
        while (peer.Socket.State == WebSocketState.Open)
        {
            var result = await peer.Socket.ReceiveAsync(buffer, cancel);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await peer.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                return;
            }
            frame.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;
            string text = Encoding.UTF8.GetString(frame.ToArray());
            frame.SetLength(0);
            await session.Gate.WaitAsync(cancel);
            try { await Handle(session, peer, text); }
            finally { session.Gate.Release(); }
        }
    }

    /// <summary>Relays a frame to the session's other sockets and keeps the scores.</summary>
    static async Task Handle(Session session, Peer sender, string text)
    {
        JsonObject message;
        try { message = JsonNode.Parse(text) as JsonObject; }
        catch (Exception) { return; }
        if (message == null) return;
        string type = Http.Str(message["type"]);
        var payload = message["payload"] as JsonObject;

        if (type != "score_update")
            foreach (var other in Sockets(session, except: sender)) await other.Send(text);

        bool scored = false;
        string board = null;
        lock (session)
        {
            switch (type)
            {
                case "player_joined":
                    string joined = Http.Str(payload?["nickname"]);
                    if (!string.IsNullOrEmpty(joined) && !session.Scores.Any(e => e.Nickname == joined))
                        session.Scores.Add(new ScoreEntry { Nickname = joined });
                    scored = true;
                    break;
                case "score_update":
                    if (session.Players.TryGetValue(Http.Str(message["sender"]) ?? "", out string nickname))
                        scored = SetScore(session, nickname, Http.Int(payload?["score"]));
                    break;
                case "mission_completed":
                    scored = SetScore(session, Http.Str(payload?["nickname"]), Http.Int(payload?["score"]));
                    break;
            }
            if (scored) board = Leaderboard(session);
        }
        if (board == null) return;
        foreach (var peer in Sockets(session, except: null)) await peer.Send(board);
    }

    static bool SetScore(Session session, string nickname, int? score)
    {
        if (string.IsNullOrEmpty(nickname) || score == null) return false;
        var entry = session.Scores.FirstOrDefault(e => e.Nickname == nickname);
        if (entry == null) session.Scores.Add(entry = new ScoreEntry { Nickname = nickname });
        entry.Score = score.Value;
        return true;
    }

    static List<Peer> Sockets(Session session, Peer except)
    {
        lock (session) return session.Peers.Where(p => p != except).ToList();
    }

    static string Leaderboard(Session session)
    {
        var rows = new JsonArray();
        lock (session)
            foreach (var e in session.Scores.OrderByDescending(e => e.Score))
                rows.Add(new JsonObject { ["nickname"] = e.Nickname, ["score"] = e.Score });
        return new JsonObject
        {
            ["type"] = "leaderboard_update", ["sender"] = "server", ["target"] = "all",
            ["payload"] = new JsonObject { ["leaderboard"] = rows },
        }.ToJsonString();
    }
}

// Stand-in for the game's server (accounts with one-time codes, sessions, join, session websocket, old save backend).
// This file: the app itself, its in-memory state, the JWT-shaped tokens and the account routes (/api/auth/...).
// Written from the callers in src/ (AuthManager, SessionManager, PlayerJoinManager, SessionWebSocket, SaveManager).
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>Builds the game server stand-in. Tests: Create(url), StartAsync, then LastCode(app, email).</summary>
public static class GameServerApp
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>A not-yet-started app bound to <paramref name="url"/> (port 0 = a free port).</summary>
    public static WebApplication Create(string url, string accountsPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var state = new ServerState(LoadAccounts(accountsPath ?? Path.Combine(AppContext.BaseDirectory, "accounts.json")));
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        app.UseWebSockets();
        MapAuth(app, state);
        SessionRoutes.Map(app, state);
        SaveRoutes.Map(app, state);
        return app;
    }

    /// <summary>The last one-time code issued for this e-mail, or null.</summary>
    public static string LastCode(WebApplication app, string email) =>
        app.Services.GetRequiredService<ServerState>().LastCodes.TryGetValue(Norm(email), out var c) ? c : null;

    /// <summary>A signed access token for the account, valid for <paramref name="lifetime"/> (negative = already expired).</summary>
    public static string MakeAccessToken(WebApplication app, string email, TimeSpan lifetime)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        return state.Token(state.Find(email), "access", lifetime);
    }

    static List<Account> LoadAccounts(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("Game server stand-in: accounts file not found", path);
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        return JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(path), options);
    }

    static void MapAuth(WebApplication app, ServerState state)
    {
        app.MapPost("/api/auth/request-otp/", async Task<IResult> (HttpContext ctx) =>
        {
            string email = Http.Str((await Http.Body(ctx.Request))?["email"]);
            if (string.IsNullOrWhiteSpace(email)) return Http.Err(400, "E-mailadres is verplicht.");
            var account = state.Find(email);
            if (account == null) return Http.Err(404, "Onbekend e-mailadres.");
            string code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            state.Codes[Norm(email)] = (code, DateTime.UtcNow.AddMinutes(10));
            state.LastCodes[Norm(email)] = code;
            Console.WriteLine($"[GameServer] login code for {account.Email}: {code}");
            return Results.Json(new { });
        });

        app.MapPost("/api/auth/verify-otp/", async Task<IResult> (HttpContext ctx) =>
        {
            var body = await Http.Body(ctx.Request);
            string email = Http.Str(body?["email"]), code = Http.Str(body?["code"])?.Trim();
            var account = state.Find(email);
            if (account == null || string.IsNullOrEmpty(code)
                || !state.Codes.TryGetValue(Norm(email), out var pending)
                || pending.Code != code || pending.Expires < DateTime.UtcNow)
                return Http.Err(400, "Ongeldige of verlopen code.");
            state.Codes.TryRemove(Norm(email), out _);
            return Results.Json(new
            {
                access = state.Token(account, "access", TimeSpan.FromHours(1)),
                refresh = state.Token(account, "refresh", TimeSpan.FromDays(7)),
                user_id = account.UserId,
                email = account.Email,
                role = account.Role,
                plan = account.Plan,
                nickname = account.Nickname,
                can_run_sessions = account.CanRunSessions,
                can_access_speeltuin = account.CanAccessSpeeltuin,
            });
        });

        app.MapPost("/api/auth/logout/", async Task<IResult> (HttpContext ctx) =>
        {
            if (state.User(ctx) == null) return Http.Err(401, "Niet ingelogd.");
            state.Revoke(Http.BearerToken(ctx));
            state.Revoke(Http.Str((await Http.Body(ctx.Request))?["refresh"]));
            return Results.Json(new { });
        });
    }

    internal static string Norm(string email) => (email ?? "").Trim().ToLowerInvariant();
}

public sealed class Account
{
    public int UserId { get; set; }
    public string Email { get; set; }
    public string Role { get; set; }
    public string Plan { get; set; }
    public string Nickname { get; set; }
    public bool CanRunSessions { get; set; }
    public bool CanAccessSpeeltuin { get; set; }
}

/// <summary>Everything the server keeps, in memory, per app instance.</summary>
sealed class ServerState
{
    public readonly List<Account> Accounts;
    public readonly ConcurrentDictionary<string, (string Code, DateTime Expires)> Codes = new();
    public readonly ConcurrentDictionary<string, string> LastCodes = new();
    public readonly HashSet<string> Revoked = new();
    public readonly List<Session> Sessions = new();                         // under Lock
    public readonly Dictionary<(string User, int Slot), string> Saves = new(); // under Lock
    public readonly object Lock = new();
    readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

    public ServerState(List<Account> accounts) { Accounts = accounts; }

    public Account Find(string email) =>
        Accounts.FirstOrDefault(a => GameServerApp.Norm(a.Email) == GameServerApp.Norm(email));

    public string Token(Account account, string type, TimeSpan lifetime)
    {
        string header = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8);
        string payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new
        {
            token_type = type,
            user_id = account.UserId,
            email = account.Email,
            exp = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds(),
            jti = Guid.NewGuid().ToString("N"),
        }));
        return header + "." + payload + "." + Sign(header + "." + payload);
    }

    string Sign(string data) => Base64Url.EncodeToString(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(data)));

    /// <summary>The claims of a well-signed, unexpired, unrevoked token of this type; else null.</summary>
    public JsonObject Claims(string token, string type)
    {
        var parts = (token ?? "").Split('.');
        if (parts.Length != 3) return null;
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            return null;
        JsonObject claims;
        try { claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject; }
        catch (Exception) { return null; }
        if (claims == null || Http.Str(claims["token_type"]) != type) return null;
        if ((long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
        lock (Revoked) if (Revoked.Contains(Http.Str(claims["jti"]))) return null;
        return claims;
    }

    public void Revoke(string token)
    {
        var claims = Claims(token, "access") ?? Claims(token, "refresh");
        if (claims != null) lock (Revoked) Revoked.Add(Http.Str(claims["jti"]));
    }

    /// <summary>The account behind a valid Bearer access token, or null.</summary>
    public Account User(HttpContext ctx)
    {
        var claims = Claims(Http.BearerToken(ctx), "access");
        return claims == null ? null : Accounts.FirstOrDefault(a => a.UserId == (int)claims["user_id"]);
    }
}

/// <summary>Small request/response helpers.</summary>
static class Http
{
    public static IResult Err(int status, string message) => Results.Json(new { error = message }, statusCode: status);

    public static async Task<JsonObject> Body(HttpRequest request)
    {
        try { return await JsonNode.ParseAsync(request.Body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    public static string Str(JsonNode node) => node is JsonValue v && v.TryGetValue(out string s) ? s : null;

    public static int? Int(JsonNode node) =>
        node is JsonValue v && v.TryGetValue(out int i) ? i
        : int.TryParse(Str(node), out int j) ? j : null;

    public static string BearerToken(HttpContext ctx)
    {
        string header = ctx.Request.Headers.Authorization;
        return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
    }
}

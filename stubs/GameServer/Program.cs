// Stand-in for the game's server (accounts with one-time codes, sessions, join, session websocket, old save backend).
// This file: `dotnet run --project stubs/GameServer` -> listens on loopback (default http://127.0.0.1:5080;
// override with --urls <url> or the environment variable GAME_SERVER_URL). Issued login codes are printed here.

string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
    else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
}
if (string.IsNullOrWhiteSpace(url)) url = GameServerApp.DefaultUrl;

var app = GameServerApp.Create(url);
await app.StartAsync();
Console.WriteLine($"[GameServer] stand-in listening on {string.Join(", ", app.Urls)} (HTTP and /ws/session/{{code}}/). Ctrl+C stops.");
await app.WaitForShutdownAsync();

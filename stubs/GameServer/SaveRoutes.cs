// Stand-in for the game's server (accounts with one-time codes, sessions, join, session websocket, old save backend).
// This file: the old save backend used by SaveManager (SaveData_old.cs): six slots per user, kept in memory.
using System.Text.Json.Nodes;

static class SaveRoutes
{
    public static void Map(WebApplication app, ServerState state)
    {
        app.MapPost("/save", async Task<IResult> (HttpContext ctx) =>
        {
            var body = await Http.Body(ctx.Request);
            string username = Http.Str(body?["username"]);
            int? slot = Http.Int(body?["slot"]);
            var gameData = body?["game_data"];
            if (string.IsNullOrEmpty(username) || slot == null || gameData == null)
                return Http.Err(400, "username, slot and game_data are required.");
            if (slot < 1 || slot > 6) return Http.Err(400, "Slot must be between 1 and 6.");
            lock (state.Lock) state.Saves[(username, slot.Value)] = gameData.ToJsonString();
            return Results.Json(new { message = $"Saved in slot {slot}.", username, slot });
        });

        app.MapGet("/load", IResult (HttpContext ctx) =>
        {
            var (username, slot) = Query(ctx);
            string data = null;
            lock (state.Lock)
                if (username == null || slot == null || !state.Saves.TryGetValue((username, slot.Value), out data))
                    return Http.Err(404, "No save in this slot.");
            return Results.Json(new JsonObject { ["username"] = username, ["slot"] = slot, ["game_data"] = JsonNode.Parse(data) });
        });

        app.MapGet("/list_saves", IResult (HttpContext ctx) =>
        {
            var (username, _) = Query(ctx);
            if (string.IsNullOrEmpty(username)) return Http.Err(400, "username is required.");
            List<int> slots;
            lock (state.Lock) slots = state.Saves.Keys.Where(k => k.User == username).Select(k => k.Slot).Order().ToList();
            return Results.Json(new { saves = slots.Select(s => new { slot = s }) });
        });

        app.MapDelete("/delete", IResult (HttpContext ctx) =>
        {
            var (username, slot) = Query(ctx);
            lock (state.Lock)
                if (username == null || slot == null || !state.Saves.Remove((username, slot.Value)))
                    return Http.Err(404, "No save in this slot.");
            return Results.Json(new { message = $"Slot {slot} deleted." });
        });
    }

    static (string Username, int? Slot) Query(HttpContext ctx)
    {
        string username = ctx.Request.Query["username"];
        return (string.IsNullOrEmpty(username) ? null : username,
                int.TryParse(ctx.Request.Query["slot"], out int slot) ? slot : null);
    }
}

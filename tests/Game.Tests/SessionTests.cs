/*
 * Runs the game's UI components and managers end to end against a game server started inside each
 * test. Each test builds a component whose UI fields are filled by reflection, steps the host
 * loop, types text or clicks buttons, and then polls until the UI, the managers or the server
 * reach the expected state. UiTest supplies the object building and list reading. ServerTest adds
 * a per-test server on a loopback port, points the game at it, reruns the initializers, and offers
 * login, direct HTTP calls and a raw websocket Peer that records every frame it receives. The
 * server has to be running before Url is read and before the initializers run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Com.garraro.esilience;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandIn;
using Xunit;

/// <summary>Builds the scene objects of a panel: every UI field gets an object named after it.</summary>
public abstract class UiTest : GameTest
{
    /// <summary>
    /// Host.RunUntil returning false fails the test with "timed out". Every asynchronous wait below
    /// goes through this helper, for server replies, socket frames and scene loads alike.
    /// </summary>
    protected static void Until(Func<bool> condition) => Assert.True(Host.RunUntil(condition), "timed out");

    /// <summary>An object with the component; its empty UI fields (public or serialized) get new objects, prefab fields
    /// a row prefab with four texts, buttons a label. It wakes up (Awake, OnEnable) after <paramref name="setup"/>.</summary>
    protected static T Build<T>(Action<T> setup = null) where T : Component
    {
        // The object stays inactive while it is being filled. Unity only wakes components on
        // active objects, so AddComponent does not run Awake before the fields exist.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        // DeclaredOnly limits the filling to fields declared on T itself. Fields inherited from a
        // base class stay as they are.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            // Private fields without SerializeField are skipped. So is any field that already
            // holds a value, so a field initializer or AddComponent-time value is kept.
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
            Type t = f.FieldType;
            // A GameObject field whose name ends in "Prefab" gets the four-text row from Row().
            // Any other GameObject field gets a plain object named after the field.
            if (t == typeof(GameObject)) f.SetValue(c, f.Name.EndsWith("Prefab") ? Row() : new GameObject(f.Name));
            else if (t == typeof(Transform)) f.SetValue(c, new GameObject(f.Name).transform);
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                // Each component lives on its own new object named after the field, not on the
                // component's object. Deactivating such a field's object hides only that part.
                Component part = new GameObject(f.Name).AddComponent(t);
                // The Label child gives the button a text to find with GetComponentInChildren. The
                // pause test reads "Resume" through it.
                if (part is Button) Make<TextMeshProUGUI>("Label", part.transform);
                f.SetValue(c, part);
            }
        }
        // The setup runs while the object is still inactive. Panels the tests hide here are
        // therefore already hidden when the component first wakes, so a later activeSelf of true
        // proves the component turned them on.
        setup?.Invoke(c);
        // Activation is what wakes the component. The tests then call Host.Step before reading the
        // UI.
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Builds the row with children Text0 to Text3. Rows() later joins only the non-empty texts, so
    /// a row whose texts are "A", "", "B", "" reads "A | B".
    /// </summary>
    static GameObject Row()
    {
        var row = new GameObject("Row");
        for (int i = 0; i < 4; i++) Make<TextMeshProUGUI>("Text" + i, row.transform);
        return Host.MakePrefab(row);
    }

    /// <summary>The rows of a list: each row's non-empty texts joined by " | ".</summary>
    protected static List<string> Rows(Transform list) => list.Cast<Transform>().Where(t => t != null)
        .Select(t => string.Join(" | ", t.GetComponentsInChildren<TextMeshProUGUI>().Select(x => x.text).Where(s => s != ""))).ToList();
}

/// <summary>A fresh game server stand-in on a free loopback port for each test, the game pointed at it, managers up.</summary>
public abstract class ServerTest : UiTest
{
    /// <summary>
    /// The first account can create sessions and has the coach rights. The second is refused
    /// session creation, as the create-error and profile tests check.
    /// </summary>
    protected const string CoachEmail = "coach@example.com", PlayerEmail = "speler@example.com";
    /// <summary>
    /// A single client shared by every test instance. Api calls it synchronously through Send.
    /// </summary>
    static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// Port 0 lets the operating system choose a free port, so parallel or repeated runs do not
    /// collide. The real address is only known once the app has started.
    /// </summary>
    protected readonly Microsoft.AspNetCore.Builder.WebApplication App = GameServerApp.Create("http://127.0.0.1:0");
    protected readonly string Url;

    protected ServerTest()
    {
        // The start is awaited synchronously, so the listener is bound before App.Urls is read on
        // the next line.
        App.StartAsync().Wait();
        Url = App.Urls.First();
        // The address is set before the initializers run, so the managers they create can use this
        // test's server.
        ServerAddress.Override = Url;
        Host.RunInitializers(typeof(Bootstrapper).Assembly);
    }

    /// <summary>
    /// The game side is torn down first, then the address override is cleared. The server then gets
    /// 100 ms to stop; Task.Wait wraps the cancellation in an AggregateException, which is dropped
    /// so a slow shutdown does not fail the test.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        ServerAddress.Override = null;
        try { App.StopAsync(new CancellationTokenSource(100).Token).Wait(); } catch (AggregateException) { }
        App.DisposeAsync().AsTask().Wait();
    }

    /// <summary>
    /// Runs the full one-time-code login through AuthManager. It waits until the server has
    /// recorded a code for this email, verifies that code, and waits for UserSession to show the
    /// email. Calling it again with another email switches the logged-in user.
    /// </summary>
    protected void LogIn(string email)
    {
        AuthManager.Instance.RequestOTP(email);
        Until(() => GameServerApp.LastCode(App, email) != null);
        AuthManager.Instance.VerifyOTP(email, GameServerApp.LastCode(App, email));
        Until(() => UserSession.Instance.Email == email);
    }

    /// <summary>
    /// The access token is minted by the server app itself with the given lifetime. A negative
    /// value, such as -1 hour, yields a token that has already expired; the expired-session cases
    /// use this.
    /// </summary>
    protected string Token(string email, double hours = 1) => GameServerApp.MakeAccessToken(App, email, TimeSpan.FromHours(hours));

    /// <summary>Calls the server as another client would; the status and the JSON reply.</summary>
    protected (int Status, JsonNode Body) Api(string method, string path, string token, object body = null)
    {
        // The path is appended to the base address as given, so callers pass the server's
        // trailing-slash paths.
        var request = new HttpRequestMessage(new HttpMethod(method), Url + path);
        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null) request.Content = JsonContent.Create(body);
        using HttpResponseMessage response = http.Send(request);
        // The call blocks on Result. An empty body gives a null Body, so callers that index Body
        // count on a JSON reply.
        string text = response.Content.ReadAsStringAsync().Result;
        // The status comes back as a plain number, for example 401 for a token the server no
        // longer accepts.
        return ((int)response.StatusCode, text == "" ? null : JsonNode.Parse(text));
    }

    /// <summary>A session the coach opened elsewhere; its code.</summary>
    protected string Open() => (string)Api("POST", "/api/sessions/create/", Token(CoachEmail),
        new { settings = new { projectNaam = "Wijk Noord", energyPriceThreshold1 = 0.3, aantalSecLaatsteMissie = 120 } }).Body["session_code"];

    /// <summary>
    /// Lists the coach's sessions and picks the one with this code. Single throws when the code is
    /// missing or appears twice. The tests compare the result with "open" and "closed".
    /// </summary>
    protected string StatusOf(string code) =>
        (string)Api("GET", "/api/sessions/my/", Token(CoachEmail)).Body.AsArray().Single(s => (string)s["session_code"] == code)["status"];

    /// <summary>The game's own session socket connected to the code (as the lobby or the join leaves it).</summary>
    protected static void Connect(string code)
    {
        // The test framework's context is saved and restored around the Connect call, so later
        // awaits in the test run as before.
        SynchronizationContext xunit = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null); // xunit would wait for the socket's async void to end
        SessionWebSocket.Instance.Connect(code);
        SynchronizationContext.SetSynchronizationContext(xunit);
        // Only the game's own socket is waited for here. The sleep below covers the server side.
        Until(() => SessionWebSocket.Instance.IsConnected);
        Thread.Sleep(20); // the server registers the socket just after the handshake
    }

    /// <summary>The other side of a session: a plain websocket client that keeps what it receives.</summary>
    protected sealed class Peer : IDisposable
    {
        /// <summary>
        /// Each peer has its own socket. The received list is shared between the background receive
        /// loop and the test thread, so every access takes a lock on it.
        /// </summary>
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly List<JsonNode> received = new List<JsonNode>();

        public Peer(string url, string code)
        {
            // The http address becomes a ws address, and the session code goes into the socket
            // path. Wait blocks until the handshake is done.
            socket.ConnectAsync(new Uri(url.Replace("http://", "ws://") + "/ws/session/" + code + "/"), CancellationToken.None).Wait();
            // The receive loop runs in the background for the peer's whole life. The short sleep
            // gives the server time to register the socket, as in Connect.
            Task.Run(Receive);
            Thread.Sleep(20);
        }

        /// <summary>
        /// A message larger than the 8192-byte buffer arrives over several reads, and those reads
        /// are appended to frame until EndOfMessage. Only then is the whole message parsed and
        /// stored.
        /// </summary>
        async Task Receive()
        {
            var buffer = new byte[8192];
            var frame = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    // A close frame ends the loop. Any exception, including the one raised when
                    // Dispose closes the socket under a pending read, also ends it silently.
                    if (r.MessageType == WebSocketMessageType.Close) return;
                    frame.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    lock (received) received.Add(JsonNode.Parse(frame.ToArray()));
                    // The buffer is emptied so the next message starts from nothing.
                    frame.SetLength(0);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Frames are built by string formatting and the target is always "all". The payload is
        /// inserted as raw JSON, so it must itself be valid JSON; it defaults to an empty object.
        /// </summary>
        public void Send(string type, string sender, string payload = "{}") => socket.SendAsync(
            Encoding.UTF8.GetBytes($"{{\"type\":\"{type}\",\"sender\":\"{sender}\",\"target\":\"all\",\"payload\":{payload}}}"),
            WebSocketMessageType.Text, true, CancellationToken.None).Wait();

        /// <summary>The payload of the last frame of this type, or null.</summary>
        public JsonNode Got(string type) { lock (received) return received.LastOrDefault(m => (string)m["type"] == type)?["payload"]; }

        /// <summary>The last leaderboard, as "nick score, ...".</summary>
        public string Board => Got("leaderboard_update") is JsonNode p
            ? string.Join(", ", p["leaderboard"].AsArray().Select(e => $"{e["nickname"]} {e["score"]}")) : null;

        /// <summary>
        /// Disposing the socket is also what stops the background receive loop.
        /// </summary>
        public void Dispose() => socket.Dispose();
    }

    /// <summary>
    /// Connects a new peer to this test's server on the given session's socket path.
    /// </summary>
    protected Peer PeerOf(string code) => new Peer(Url, code);
}

public class AccountTests : ServerTest
{
    /// <summary>
    /// The code panel and the start buttons start hidden, so the tests can see the login UI turn
    /// them on. The step lets the screen's start-up logic run.
    /// </summary>
    OTPLoginUI LoginScreen()
    {
        var ui = Build<OTPLoginUI>(u => { u.otpPanel.SetActive(false); u.startButtons.SetActive(false); });
        Host.Step();
        return ui;
    }

    static void RequestCode(OTPLoginUI ui, string email)
    {
        ui.emailInput.Type(email);
        ui.requestOTPButton.onClick.Invoke();
        // Waiting for the code panel confirms that the server accepted the request.
        Until(() => ui.otpPanel.activeSelf);
    }

    [Fact]
    public void Requesting_a_code_opens_the_code_panel()
    {
        var ui = LoginScreen();
        RequestCode(ui, CoachEmail);
        Assert.Equal("Een login-code is naar je email adres verzonden.", ui.otpStatusText.text);
        Assert.False(ui.emailPanel.activeSelf);
        // The server keeps the last code per email, and it must be exactly six digits.
        Assert.Matches("^[0-9]{6}$", GameServerApp.LastCode(App, CoachEmail));
    }

    /// <summary>
    /// A blank email is refused before any request is sent, while an unknown address is refused by
    /// the server. In both cases the request button must be usable again.
    /// </summary>
    [Theory]
    [InlineData(" ", "Voer je email adres in.")]
    [InlineData("niemand@example.com", "Onbekend e-mailadres.")]
    public void Request_errors_stay_on_the_email_panel(string email, string error)
    {
        var ui = LoginScreen();
        ui.emailInput.Type(email);
        ui.requestOTPButton.onClick.Invoke();
        Until(() => ui.emailStatusText.text != "");
        Assert.Equal(error, ui.emailStatusText.text);
        Assert.False(ui.otpPanel.activeSelf);
        Assert.True(ui.requestOTPButton.interactable);
    }

    [Fact]
    public void Logging_in_with_the_code_opens_the_start_buttons()
    {
        var ui = LoginScreen();
        RequestCode(ui, CoachEmail);
        ui.otpInput.Type(GameServerApp.LastCode(App, CoachEmail));
        ui.verifyOTPButton.onClick.Invoke();
        Until(() => ui.startButtons.activeSelf);
        Assert.False(ui.loginCanvas.enabled);
        Assert.False(ui.otpPanel.activeSelf);
        // The nickname and plan come from the server's account record, not from the login form.
        Assert.Equal(("coach@example.com", "Coach", "extended"), (UserSession.Instance.Email, UserSession.Instance.Nickname, UserSession.Instance.Plan));
        Assert.True(GameModeManager.Instance.IsCoach);
    }

    [Fact]
    public void A_wrong_code_is_shown_and_back_returns_to_the_email_panel()
    {
        var ui = LoginScreen();
        RequestCode(ui, CoachEmail);
        // Seven digits can never match the six-digit codes, so the server always rejects this one.
        ui.otpInput.Type("0000000");
        ui.verifyOTPButton.onClick.Invoke();
        Until(() => ui.otpStatusText.text != "");
        Assert.Equal("Ongeldige of verlopen code.", ui.otpStatusText.text);
        Assert.False(UserSession.Instance.IsLoggedIn);

        ui.backButton.onClick.Invoke();
        Assert.True(ui.emailPanel.activeSelf);
        Assert.False(ui.otpPanel.activeSelf);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(-1, false)]
    public void A_returning_user_skips_the_login_until_the_token_expires(double hours, bool skips)
    {
        // A token valid for one more hour, or one that expired an hour ago, is stored before the
        // host is reset. Rerunning the initializers makes the managers start over from what
        // SetSession stored.
        UserSession.Instance.SetSession(Token(CoachEmail, hours), "refresh", 1, CoachEmail, "coach", "extended", "Coach", true, true);
        Host.Reset();
        Host.RunInitializers(typeof(Bootstrapper).Assembly);

        var ui = LoginScreen();
        Assert.Equal(skips, ui.startButtons.activeSelf);
        Assert.Equal(!skips, ui.loginCanvas.enabled);
        Assert.Equal(skips, UserSession.Instance.IsLoggedIn);
        // PlayerPrefs are reloaded so the check reads what was persisted. An expired session must
        // also remove the stored access key.
        Host.ReloadPlayerPrefs();
        Assert.Equal(skips, PlayerPrefs.HasKey("session_access"));
    }

    [Theory]
    [InlineData(CoachEmail, "Spelbegeleider", "Premium pakket", true)]
    [InlineData(PlayerEmail, "Speler", "Basispakket", false)]
    public void The_profile_shows_the_account_and_logout_clears_it(string email, string role, string plan, bool rights)
    {
        LogIn(email);
        string token = UserSession.Instance.AccessToken;
        // A saved session code and loaded session settings are put in place here, so the test can
        // show that logout clears both.
        PlayerPrefs.SetString("active_session_code", "ABC123");
        SessionSettings.Instance.LoadFromObject(new PlayerJoinManager.SessionSettingsData { projectNaam = "Wijk Noord" });
        var profile = Build<ProfilePanel>(p => { p.loginCanvas.enabled = false; p.preStartButtons.SetActive(false); });
        Host.Step();

        Assert.Equal(new[] { email, email == CoachEmail ? "Coach" : "Speler", role, plan },
            new[] { profile.emailText.text, profile.nicknameText.text, profile.roleText.text, profile.planText.text });
        Assert.Equal(new[] { rights, rights, rights }, new[] { profile.speeltuinBadge.activeSelf, profile.sessionsBadge.activeSelf, profile.sessionTab.activeSelf });

        profile.logoutButton.onClick.Invoke();
        Until(() => profile.loginCanvas.enabled);
        Assert.False(profile.startButtons.activeSelf);
        Assert.True(profile.preStartButtons.activeSelf);
        Assert.False(profile.gameObject.activeSelf);
        Assert.False(UserSession.Instance.IsLoggedIn);
        Assert.False(SessionSettings.Instance.HasSessionSettings);
        Assert.False(PlayerPrefs.HasKey("active_session_code"));
        Assert.True(GameModeManager.Instance.IsSoloMode);
        // The token captured before logout is refused with 401, so logging out also ends the
        // session on the server.
        Assert.Equal(401, Api("GET", "/api/sessions/my/", token).Status);
    }

    [Fact]
    public void Trainer_settings_are_shown_edited_sent_with_a_new_session_and_reset()
    {
        // The invariant culture makes the float fields format with a dot, for example "0.25"
        // rather than "0,25".
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        LogIn(CoachEmail);
        PlayerPrefs.SetString("projectNaam", "Wijk Noord");
        PlayerPrefs.SetFloat("energyPriceThreshold1", 0.25f);
        PlayerPrefs.SetInt("bandbreedteAfname", 40);
        var config = Build<TrainerConfig>();
        Host.Step();
        TMP_InputField Field(string name) => Read<TMP_InputField>(config, name);
        string[] names = { "projectNaamField", "targetEnergyPrice1Field", "targetEnergyPrice2Field", "aantalSecLaatsteMissie", "bandbreedteAfnameField", "bandbreedteTerugleveringField" };
        // Fields with no stored preference show their defaults. Price fields show two decimals
        // ("0.00"), and whole-number fields show "0".
        Assert.Equal(new[] { "Wijk Noord", "0.25", "0.00", "0", "40", "0" }, names.Select(n => Field(n).text));

        Field("projectNaamField").Type("Wijk Zuid");
        Field("targetEnergyPrice2Field").Type("0.4");
        Field("aantalSecLaatsteMissie").Type("120");
        Field("bandbreedteTerugleveringField").Type("30");
        SessionManager.SessionData created = null;
        // Create sends the config's values along with the new session, and the event exposes the
        // settings string that was sent.
        SessionManager.Instance.OnSessionCreated += s => created = s;
        SessionManager.Instance.CreateSession();
        Until(() => created != null);
        JsonNode sent = JsonNode.Parse(created.settings);
        // The first price keeps 0.25 from the stored preference, and the typed 0.4 replaces the
        // second. Rounding to three decimals is needed because the values pass through float: 0.4f
        // read as a double is 0.4000000059604645.
        Assert.Equal(("Wijk Zuid", 0.25, 0.4, 40, 30, 120), ((string)sent["projectNaam"], Math.Round((double)sent["energyPriceThreshold1"], 3),
            Math.Round((double)sent["energyPriceThreshold2"], 3), (int)sent["bandbreedteAfname"], (int)sent["bandbreedteTeruglevering"], (int)sent["aantalSecLaatsteMissie"]));

        config.ResetTrainerPrefs();
        // The reset returns every field to its default and also empties the stored project name.
        Assert.Equal(new[] { "", "0.00", "0.00", "0", "0", "0" }, names.Select(n => Field(n).text));
        Assert.Equal("", PlayerPrefs.GetString("projectNaam"));
    }
}

public class SessionTests : ServerTest
{
    /// <summary>
    /// The step after Build lets the panel check for an open session before the test looks at it.
    /// </summary>
    SessionPanel Lobby()
    {
        var panel = Build<SessionPanel>();
        Host.Step();
        return panel;
    }

    /// <summary>
    /// This status text is the lobby's sign that its socket to the new session is connected.
    /// </summary>
    static void WaitConnected(SessionPanel panel) => Until(() => panel.lobbyStatusText.text == "Verbonden. Wachten op spelers...");

    [Fact]
    public void Creating_a_session_opens_the_connected_lobby()
    {
        LogIn(CoachEmail);
        // The stored project name is what the lobby shows as the session's name.
        PlayerPrefs.SetString("projectNaam", "Wijk Noord");
        var panel = Lobby();
        Assert.True(panel.noSessionPanel.activeSelf);

        panel.createSessionButton.onClick.Invoke();
        WaitConnected(panel);
        Assert.True(panel.lobbyPanel.activeSelf);
        Assert.False(panel.noSessionPanel.activeSelf);
        Assert.Matches("^[A-Z0-9]{6}$", panel.lobbySessionCodeText.text);
        Assert.Equal("Wijk Noord", panel.lobbyProjectNameText.text);
        Assert.Equal("0 / 30 deelnemende spelers", panel.lobbyPlayerCountText.text);
        // Start stays disabled until at least one player has joined. The count reads "0 / 30" with
        // a cap of 30.
        Assert.False(panel.startSessionButton.interactable);
        Assert.Equal("open", StatusOf(panel.lobbySessionCodeText.text));
    }

    [Theory]
    [InlineData(CoachEmail, -1, "Sessie verlopen. Log opnieuw in.")]
    [InlineData(PlayerEmail, 1, "Je account mag geen sessies starten.")]
    public void Create_errors_show_on_the_no_session_panel(string email, double hours, string error)
    {
        // One case uses the coach account with an expired token and the other a valid token for
        // the account without session rights. Both must leave the create button usable.
        UserSession.Instance.SetSession(Token(email, hours), "refresh", 1, email, "coach", "extended", "Coach", true, true);
        var panel = Lobby();
        panel.createSessionButton.onClick.Invoke();
        Until(() => panel.createStatusText.text != "");
        Assert.Equal(error, panel.createStatusText.text);
        Assert.True(panel.noSessionPanel.activeSelf);
        Assert.True(panel.createSessionButton.interactable);
    }

    [Fact]
    public void A_player_joins_waits_and_follows_the_coachs_start_into_the_room()
    {
        // The session is opened directly through the API with fixed settings, and a peer listens
        // in the coach's place.
        string code = Open();
        using Peer coach = PeerOf(code);
        var ui = Build<PlayerJoinUI>(u => u.waitingRoomPanel.SetActive(false));
        Host.Step();

        // The code is typed in lower case, but the join must still reach the same session; the
        // room name checked below is the original code.
        ui.sessionCodeInput.Type(code.ToLowerInvariant());
        ui.nicknameInput.Type("Sanne");
        ui.joinButton.onClick.Invoke();
        Until(() => coach.Got("player_joined") != null);
        Assert.Equal("Doet mee als Sanne!", ui.statusText.text);
        Assert.False(ui.joinPanel.activeSelf);
        Assert.True(ui.waitingRoomPanel.activeSelf);
        Assert.Equal("Sanne", (string)coach.Got("player_joined")["nickname"]);
        // The settings given to Open reach the player through the join, for example 0.3 and 120.
        Assert.Equal(("Wijk Noord", 0.3f, 120), (SessionSettings.Instance.GetString("projectNaam"),
            SessionSettings.Instance.GetFloat("energyPriceThreshold1"), SessionSettings.Instance.GetInt("aantalSecLaatsteMissie")));
        Assert.True(GameModeManager.Instance.IsPlayer);

        // A session_started frame from the coach's side is all it takes to move the player into
        // Main and into the Photon room named after the code.
        coach.Send("session_started", "coach");
        Until(() => SceneManager.GetActiveScene().name == "Main");
        Assert.True(PhotonNetwork.InRoom);
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
    }

    [Theory]
    [InlineData("", "Sanne", "Voer sessiecode in.")]
    [InlineData("open", " ", "Voer bijnaam in.")]
    [InlineData("ZZZZZZ", "Sanne", "Sessie niet gevonden.")]
    [InlineData("closed", "Sanne", "Sessie niet gevonden of gesloten.")]
    public void Join_errors_are_shown_on_the_join_panel(string code, string nickname, string error)
    {
        // "open" and "closed" are markers for a real session code. The second also closes the
        // session through the API before the join is tried.
        if (code == "open" || code == "closed")
        {
            string opened = Open();
            if (code == "closed") Api("POST", "/api/sessions/close/", Token(CoachEmail), new { session_code = opened });
            code = opened;
        }
        var ui = Build<PlayerJoinUI>();
        Host.Step();
        ui.sessionCodeInput.Type(code);
        ui.nicknameInput.Type(nickname);
        ui.joinButton.onClick.Invoke();
        Until(() => ui.statusText.text != "");
        Assert.Equal(error, ui.statusText.text);
        Assert.True(ui.joinPanel.activeSelf);
        // Every error case must leave the player outside any session.
        Assert.False(PlayerJoinManager.Instance.IsInSession);
    }

    [Fact]
    public void Starting_takes_the_coach_into_the_room_with_the_in_session_panel()
    {
        LogIn(CoachEmail);
        var panel = Lobby();
        panel.createSessionButton.onClick.Invoke();
        WaitConnected(panel);
        string code = panel.lobbySessionCodeText.text;
        Assert.False(panel.startSessionButton.interactable);
        panel.startSessionButton.onClick.Invoke();
        // Pressing start with no players only shows a message and does not start anything.
        Assert.Equal("Nog geen spelers.", panel.lobbyStatusText.text);

        using Peer player = PeerOf(code);
        // The peer announces a player with sender "server", which the lobby takes as a join. The
        // row shows the nickname, and start becomes enabled.
        player.Send("player_joined", "server", "{\"nickname\":\"Sanne\"}");
        Until(() => Rows(panel.lobbyPlayerListContainer).Count == 1);
        Assert.Equal("Sanne", Rows(panel.lobbyPlayerListContainer)[0]);
        Assert.Equal("1 / 30 deelnemende spelers", panel.lobbyPlayerCountText.text);
        Assert.True(panel.startSessionButton.interactable);

        InSessionCoachPanel inSession = null;
        // Loading Main builds the in-session panel through this hook. The test waits both for that
        // and for the peer's session_started frame.
        SceneManager.SceneBuilders["Main"] = () => inSession = Build<InSessionCoachPanel>();
        panel.startSessionButton.onClick.Invoke();
        Until(() => inSession != null && player.Got("session_started") != null);
        Host.Step();
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
        // Starting stores the session code as the active one, and the Photon room takes the same
        // name.
        Assert.Equal(code, PlayerPrefs.GetString("active_session_code"));
        Assert.True(inSession.gameObject.activeSelf);
        Assert.Equal("Session: " + code, inSession.sessionCodeText.text);
    }

    [Fact]
    public void Cancel_closes_the_resumed_open_session_and_empties_the_lobby()
    {
        LogIn(CoachEmail);
        // The session is opened before the lobby exists, so the lobby resumes it and connects
        // without the create button.
        string code = Open();
        var panel = Lobby();
        WaitConnected(panel);
        Assert.Equal(code, panel.lobbySessionCodeText.text);
        Assert.True(panel.lobbyPanel.activeSelf);
        using Peer player = PeerOf(code);
        player.Send("player_joined", "server", "{\"nickname\":\"Sanne\"}");
        Until(() => Rows(panel.lobbyPlayerListContainer).Count == 1);

        panel.cancelSessionButton.onClick.Invoke();
        Until(() => panel.noSessionPanel.activeSelf);
        Host.Step();
        Assert.False(panel.lobbyPanel.activeSelf);
        // The step after the panel switch lets removed rows go away before the list is read.
        Assert.Empty(Rows(panel.lobbyPlayerListContainer));
        Assert.Equal("closed", StatusOf(code));
        // Cancelling also closes the server session and drops the game's socket.
        Until(() => !SessionWebSocket.Instance.IsConnected);
    }

    [Fact]
    public void The_coach_messages_pauses_follows_the_leaderboard_and_ends_the_session()
    {
        LogIn(CoachEmail);
        string code = Open();
        // The active code is stored and the socket connected before the panel is built, as the
        // lobby would leave them.
        PlayerPrefs.SetString("active_session_code", code);
        Connect(code);
        var panel = Build<InSessionCoachPanel>();
        Host.Step();
        using Peer sanne = PeerOf(code), bram = PeerOf(code);
        // The join API returns a player token. Using it as the sender ties the score update to
        // that second player.
        string bramToken = (string)Api("POST", "/api/sessions/join/", null, new { session_code = code, nickname = "Bram" }).Body["player_token"];
        sanne.Send("player_joined", "server", "{\"nickname\":\"Sanne\"}");
        bram.Send("player_joined", "server", "{\"nickname\":\"Bram\"}");
        bram.Send("score_update", bramToken, "{\"score\":12}");
        // The leaderboard is ordered by score, highest first: 12 comes before 0.
        Until(() => Rows(panel.leaderboardContainer).SequenceEqual(new[] { "1. Bram | 12", "2. Sanne | 0" }));
        Assert.Equal("2 players", panel.playerCountText.text);
        // The score update is not relayed to other peers as a score_update frame.
        Assert.Null(sanne.Got("score_update"));

        panel.messageInput.Type("Kijk naar de prijs");
        panel.sendMessageButton.onClick.Invoke();
        Assert.Equal("Message sent.", panel.messageStatusText.text);
        Assert.Equal("", panel.messageInput.text);
        panel.pauseButton.onClick.Invoke();
        Assert.Equal("Resume", panel.pauseButton.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal("Session paused.", panel.controlStatusText.text);
        Until(() => sanne.Got("coach_pause") != null && bram.Got("coach_pause") != null);
        Assert.Equal("Kijk naar de prijs", (string)sanne.Got("coach_message")["text"]);
        // After a short run, the coach's own socket must not have logged receiving its own
        // message.
        Host.Run(0.1f);
        Assert.DoesNotContain("[WS] Received: coach_message", Host.Messages());

        bool closed = false;
        SessionManager.Instance.OnSessionClosed += () => closed = true;
        panel.endSessionButton.onClick.Invoke();
        // Ending the session raises OnSessionClosed and returns to Main. Peers receive
        // session_ended, the saved code is removed, and the server marks the session closed.
        Until(() => closed && SceneManager.GetActiveScene().name == "Main");
        Assert.NotNull(sanne.Got("session_ended"));
        Assert.False(PlayerPrefs.HasKey("active_session_code"));
        Assert.Equal("closed", StatusOf(code));
    }

    [Fact]
    public void Session_events_show_as_a_toast_that_fades_in_holds_and_hides()
    {
        string code = Open();
        using Peer coach = PeerOf(code);
        Connect(code);
        var toast = Build<ToastNotification>();
        // The fade is driven through the panel's CanvasGroup alpha.
        CanvasGroup fade = toast.toastPanel.GetComponent<CanvasGroup>();
        Assert.False(toast.toastPanel.activeSelf);

        coach.Send("coach_message", "coach", "{\"text\":\"Let op de prijs\"}");
        Until(() => toast.toastPanel.activeSelf);
        Assert.Equal("?? Coach: Let op de prijs", toast.toastText.text);
        // In time: under half visible at once, fully visible after 1 s, still shown at 3 s, and
        // hidden by 4.1 s.
        Assert.True(fade.alpha < 0.5f);
        Host.Run(1f);
        Assert.Equal(1f, fade.alpha);
        Host.Run(2f);
        Assert.True(toast.toastPanel.activeSelf);
        Host.Run(1.1f);
        Assert.False(toast.toastPanel.activeSelf);

        // Each event type produces its own toast text. Every send waits for its text, so the
        // toasts are checked one after another.
        foreach (var (type, payload, shown) in new[] {
            ("mission_completed", "{\"nickname\":\"Sanne\",\"mission\":2,\"score\":17}", "?? Sanne completed Mission 2! (17 pts)"),
            ("coach_pause", "{}", "? Coach paused the session."),
            ("session_ended", "{}", "Session ended by coach.") })
        {
            coach.Send(type, "coach", payload);
            Until(() => toast.toastText.text == shown && toast.toastPanel.activeSelf);
        }
    }

    /// <summary>The city scene's GameFlowManager, asleep (its scene set-up is the city core's), with what the points and
    /// the mission window touch.</summary>
    static GameFlowManager CityFlow()
    {
        // The city object stays inactive, so GameFlowManager never wakes. Each Wire call pairs a
        // field name with the object built for it.
        var city = new GameObject("City");
        city.SetActive(false);
        var flow = city.AddComponent<GameFlowManager>();
        var dashboard = city.AddComponent<UI_UpdateDashboard>();
        var points = Make<TextMeshProUGUI>("Punten", city.transform);
        points.gameObject.AddComponent<PulseRingEffect>();
        Wire(dashboard, "gamePunten", points);
        Wire(dashboard, "gamePunten_MissiePanel", Make<TextMeshProUGUI>("PuntenMissie", city.transform));
        var objectInfo = city.AddComponent<UI_ShowObjectInfo>();
        Wire(objectInfo, "animator", city.AddComponent<Animator>());
        var window = Make<Ricimi.Popup>("MissionCompleted");
        // The completion window gets three texts; the test reads the second one for the mission
        // title.
        for (int i = 0; i < 3; i++) Make<TextMeshProUGUI>("Text" + i, window.transform);
        Wire(flow, "ui_UpdateDashboard", dashboard);
        Wire(flow, "baseGame", city.AddComponent<BaseGameManager>());
        Wire(flow, "ui_ObjectPanel", objectInfo);
        Wire(flow, "audioManager", AudioManager.Instance);
        Wire(flow, "missionCompletedWindow", window.gameObject);
        Wire(flow, "continueButton_inside", Make<Button>("Continue", city.transform));
        Wire(flow, "missionCompletedToelichting_text", Make<TextMeshProUGUI>("Toelichting", city.transform));
        return flow;
    }

    [Fact]
    public void A_session_players_points_and_missions_reach_the_coach()
    {
        string code = Open();
        using Peer coach = PeerOf(code);
        // The player joins through the manager, not the UI, and only then is the game's socket
        // connected.
        PlayerJoinManager.Instance.JoinSession(code, "Sanne");
        Until(() => PlayerJoinManager.Instance.IsInSession);
        Connect(code);
        var flow = CityFlow();

        // Setting the points to 5 alone sends a leaderboard update to the coach.
        flow.gamePunten = 5;
        Until(() => coach.Board == "Sanne 5");
        flow.ShowMissionCompletedWindow(1);
        // Completing mission 1 raises the score from 5 to 12 here, and the mission_completed frame
        // reports that 12.
        Until(() => coach.Got("mission_completed") != null && coach.Board == "Sanne 12");
        JsonNode mission = coach.Got("mission_completed");
        Assert.Equal(("Sanne", 1, 12), ((string)mission["nickname"], (int)mission["mission"], (int)mission["score"]));
        Assert.Equal("Missie 1 afgerond!", Read<GameObject>(flow, "missionCompletedWindow").GetComponentsInChildren<TextMeshProUGUI>()[1].text);
    }

    [Fact]
    public void The_old_session_panel_lists_creates_and_closes_sessions()
    {
        LogIn(CoachEmail);
        var list = Build<SessionPanel_old>();
        Host.Step();
        // A freshly logged-in coach with no sessions sees "No active session" and a disabled close
        // button.
        Until(() => list.sessionCodeText.text == "No active session");
        Assert.False(list.closeSessionButton.interactable);

        list.createSessionButton.onClick.Invoke();
        Until(() => Rows(list.sessionListContainer).Count == 1);
        string code = list.sessionCodeText.text;
        // A row joins the code with its status and player count, for example "<code> | open · 0
        // players".
        Assert.Equal(code + " | open · 0 players", Rows(list.sessionListContainer)[0]);
        Assert.Equal(("Open", "0 / 30 players"), (list.sessionStatusText.text, list.playerCountText.text));
        Assert.True(list.closeSessionButton.interactable);

        list.closeSessionButton.onClick.Invoke();
        // After closing, the row stays listed but with status "closed", and the panel falls back
        // to no active session.
        Until(() => Rows(list.sessionListContainer).SequenceEqual(new[] { code + " | closed · 0 players" }));
        Assert.Equal("No active session", list.sessionCodeText.text);
        Assert.False(list.closeSessionButton.interactable);
    }

    [Fact]
    public void The_history_lists_past_sessions_or_says_there_are_none()
    {
        LogIn(PlayerEmail);
        // The empty text starts hidden, so its activation shows that the panel found no history
        // for the player account.
        var history = Build<SessionHistoryPanel>(h => h.emptyText.gameObject.SetActive(false));
        Until(() => history.emptyText.gameObject.activeSelf);
        Assert.Empty(Rows(history.historyContainer));

        LogIn(CoachEmail);
        string code = Open();
        // Switching the panel off and on again makes it reload, now for the coach's new session.
        history.gameObject.SetActive(false);
        history.gameObject.SetActive(true);
        Until(() => Rows(history.historyContainer).Count == 1);
        // A row reads as a UTC timestamp in the form 0000-00-00T00:00:00Z, then the project name,
        // the code and the player count.
        Assert.Matches($@"^\d{{4}}-\d\d-\d\dT\d\d:\d\d:\d\dZ \| Wijk Noord \| {code} \| 0 players$", Rows(history.historyContainer)[0]);
        Assert.False(history.emptyText.gameObject.activeSelf);
    }
}

public class FrontDoorTests : UiTest
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void The_splash_loads_Main_at_the_video_end_or_a_key(bool key)
    {
        // The splash plays its video at once but stays in Start after the next step. Only the
        // video's end or a key press loads Main.
        var loader = Build<StartupLoader>();
        Host.Step();
        VideoPlayer video = Read<VideoPlayer>(loader, "videoPlayer");
        Assert.True(video.isPlaying);
        Assert.EndsWith("logo_animation_small.mp4", video.url);
        Host.Step();
        Assert.Equal("Start", SceneManager.GetActiveScene().name);

        if (key) { Input.Press(KeyCode.Space); Host.Step(); }
        else video.ReachEnd();
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void The_game_room_logs_players_and_leaving_returns_to_the_first_scene()
    {
        // Leaving while not in any room still lands in Main.
        Make<GameManager>("GameManager").LeaveRoom();
        Assert.Equal("Main", SceneManager.GetActiveScene().name);

        // The stored session code becomes the name of the Photon room the launcher joins.
        PlayerPrefs.SetString("active_session_code", "ABC123");
        GameManager game = null;
        SceneManager.SceneBuilders["Main"] = () => game = Make<GameManager>("GameManager");
        Make<Launcher>("Launcher").StartGame();
        Until(() => PhotonNetwork.InRoom && game != null);
        Assert.Equal("ABC123", PhotonNetwork.CurrentRoom.Name);

        // A remote player joins and leaves, and the local player remains master client throughout.
        PhotonHost.RemoveRemotePlayer(PhotonHost.AddRemotePlayer("Bram"));
        Assert.Equal(new[] { "OnPlayerEnteredRoom() Bram", "OnPlayerEnteredRoom IsMasterClient True", "OnPlayerLeftRoom() Bram", "OnPlayerLeftRoom IsMasterClient True" },
            Host.Messages().Where(m => m.StartsWith("OnPlayer")));

        // Leaving the room takes effect at once, and after a step the scene is the one with build
        // index 0.
        game.LeaveRoom();
        Assert.False(PhotonNetwork.InRoom);
        Host.Step();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void Name_and_role_fields_set_the_photon_player()
    {
        // The input components are added during setup, so they already exist when the scripts
        // wake.
        var name = Build<UpdatePlayerName>(u => u.gameObject.AddComponent<TMP_InputField>());
        var title = Build<UpdatePlayerTitle>(u => u.gameObject.AddComponent<TMP_Dropdown>().AddOptions(new List<string> { "Bewoner", "Wethouder" }));
        Host.Step();
        name.GetComponent<TMP_InputField>().Type("Sanne");
        // Choosing index 1 picks the second option, and its text becomes the player's role
        // property.
        title.GetComponent<TMP_Dropdown>().Choose(1);
        Assert.Equal("Sanne", PhotonNetwork.NickName);
        Assert.Equal("Wethouder", PhotonNetwork.LocalPlayer.CustomProperties["role"]);
    }
}

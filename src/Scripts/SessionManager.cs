/*
 * Talks to the session server for a coach: it creates a session from settings stored in
 * PlayerPrefs, closes one by code and lists the caller's sessions. Each public method starts a
 * coroutine that sends a request carrying the access token from UserSession. The outcome is
 * reported only through a pair of success and failure events, so callers subscribe before calling.
 * ParseError turns error bodies into a user message, and one instance lives on across scene loads.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class SessionManager : MonoBehaviour
{
    private const string BASE_URL = "https://server.example";

    // Singleton
    public static SessionManager Instance { get; private set; }

    // Events for UI updates
    public event System.Action<SessionData> OnSessionCreated;
    public event System.Action<string> OnSessionCreateFailed;
    public event System.Action OnSessionClosed;
    public event System.Action<string> OnSessionCloseFailed;
    public event System.Action<SessionData[]> OnSessionsLoaded;
    public event System.Action<string> OnSessionsLoadFailed;

    private void Awake()
    {
        // A second copy destroys its whole GameObject, so the first instance keeps serving events.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // --- Create Session ---
    public void CreateSession()
    {
        // Collect current coach settings from PlayerPrefs
        var settings = new CoachSettings
        {
            projectNaam = PlayerPrefs.GetString("projectNaam", ""),
            energyPriceThreshold1 = PlayerPrefs.GetFloat("energyPriceThreshold1"),
            energyPriceThreshold2 = PlayerPrefs.GetFloat("energyPriceThreshold2"),
            bandbreedteAfname = PlayerPrefs.GetInt("bandbreedteAfname"),
            bandbreedteTeruglevering = PlayerPrefs.GetInt("bandbreedteTeruglevering"),
            aantalSecLaatsteMissie = PlayerPrefs.GetInt("aantalSecLaatsteMissie"),
        };

        // Missing PlayerPrefs keys read as empty text or 0, so an unset threshold is sent as 0
        // rather than left out.
        StartCoroutine(CreateSessionCoroutine(settings));
    }

    private IEnumerator CreateSessionCoroutine(CoachSettings settings)
    {
        string settingsJson = JsonUtility.ToJson(settings);
        // Wrap the settings in a "settings" object
        string jsonBody = "{\"settings\":" + settingsJson + "}";

        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest www = new UnityWebRequest(BASE_URL + "/api/sessions/create/", "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        // The token is read when the request is built, so a login made just before the call is the
        // one used.
        www.SetRequestHeader("Authorization", "Bearer " + UserSession.Instance.AccessToken);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            var response = JsonUtility.FromJson<SessionData>(www.downloadHandler.text);
            OnSessionCreated?.Invoke(response);
        }
        else
        {
            Debug.LogError("[SessionManager] Create session failed: " +
                www.responseCode + " - " + www.downloadHandler.text);

            // A 401 is checked before ParseError, so an expired login gets a fixed re-login
            // message instead of the server's text. yield break then skips the generic failure
            // call.
            if (www.responseCode == 401)
            {
                OnSessionCreateFailed?.Invoke("Sessie verlopen. Log opnieuw in.");
                yield break;
            }

            string errorMsg = ParseError(www.downloadHandler.text);
            OnSessionCreateFailed?.Invoke(errorMsg);
        }
    }

    // --- Close Session ---
    public void CloseSession(string sessionCode)
    {
        StartCoroutine(CloseSessionCoroutine(sessionCode));
    }

    private IEnumerator CloseSessionCoroutine(string sessionCode)
    {
        string jsonBody = "{\"session_code\":\"" + sessionCode + "\"}";
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest www = new UnityWebRequest(
            BASE_URL + "/api/sessions/close/", "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("Authorization", "Bearer " + UserSession.Instance.AccessToken);

        yield return www.SendWebRequest();

        // A successful close carries no payload; only the failure path reads the body.
        if (www.result == UnityWebRequest.Result.Success)
            OnSessionClosed?.Invoke();
        else
        {
            string errorMsg = ParseError(www.downloadHandler.text);
            OnSessionCloseFailed?.Invoke(errorMsg);
        }
    }

    // --- Load My Sessions ---
    public void LoadMySessions()
    {
        StartCoroutine(LoadMySessionsCoroutine());
    }

    private IEnumerator LoadMySessionsCoroutine()
    {
        using UnityWebRequest www = UnityWebRequest.Get(
            BASE_URL + "/api/sessions/my/");
        www.SetRequestHeader("Authorization",
            "Bearer " + UserSession.Instance.AccessToken);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            var wrapper = JsonUtility.FromJson<SessionListWrapper>(
                "{\"sessions\":" + www.downloadHandler.text + "}");
            OnSessionsLoaded?.Invoke(wrapper.sessions);
        }
        else
        {
            string errorMsg = ParseError(www.downloadHandler.text);
            OnSessionsLoadFailed?.Invoke(errorMsg);
        }
    }

    // --- Helpers ---
    private string ParseError(string responseText)
    {
        try
        {
            var err = JsonUtility.FromJson<ErrorResponse>(responseText);
            // A body without an error field gives null here and falls back to the generic message;
            // text that is not JSON throws and is caught below.
            return err.error ?? "Onbekende fout.";
        }
        catch
        {
            return "Onbekende fout.";
        }
    }

    // --- Data structures ---
    [System.Serializable]
    public class SessionData
    {
        public string session_code;
        public string status;
        public int max_players;
        public int player_count;
        public string created_at;
        public string expires_at;
        public string settings;
    }

    [System.Serializable]
    public class CoachSettings
    {
        public string projectNaam;
        public float energyPriceThreshold1;
        public float energyPriceThreshold2;
        public int bandbreedteAfname;
        public int bandbreedteTeruglevering;
        public int aantalSecLaatsteMissie;
    }

    [System.Serializable]
    private class SessionListWrapper
    {
        /// <summary>
        /// The field name must match the "sessions" key built in LoadMySessionsCoroutine.
        /// </summary>
        public SessionData[] sessions;
    }

    [System.Serializable]
    private class ErrorResponse
    {
        /// <summary>
        /// The field name must match the server's "error" key for ParseError to find a message.
        /// </summary>
        public string error;
    }
}

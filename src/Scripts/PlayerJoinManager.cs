/*
 * Joins a session on the server and keeps the returned player token, nickname and session code for
 * the rest of the game. JoinSession starts a coroutine that POSTs the session code and nickname as
 * JSON. On success it stores the reply's values, passes any included settings to SessionSettings
 * and raises OnJoinSuccess. On failure it raises OnJoinFailed with a message read from the error
 * body. ClearSession wipes this state and the loaded settings, and IsInSession goes false again.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerJoinManager : MonoBehaviour
{
    private const string BASE_URL = "https://server.example";

    // Singleton
    public static PlayerJoinManager Instance { get; private set; }

    // Current session state
    public string PlayerToken { get; private set; }
    public string Nickname { get; private set; }
    public string SessionCode { get; private set; }
    /// <summary>
    /// True only while a token is stored, so it turns false once ClearSession nulls the token.
    /// </summary>
    public bool IsInSession => !string.IsNullOrEmpty(PlayerToken);

    // Events
    public event System.Action<JoinResponse> OnJoinSuccess;
    public event System.Action<string> OnJoinFailed;

    private void Awake()
    {
        // The first instance is kept, and any later copy destroys its own GameObject and returns
        // before it can replace Instance.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Joins the session with the given code under the given nickname.
    /// </summary>
    public void JoinSession(string sessionCode, string nickname)
    {
        // Returns at once, and the outcome arrives later through OnJoinSuccess or OnJoinFailed
        // after the request completes.
        StartCoroutine(JoinSessionCoroutine(sessionCode, nickname));
    }

    private IEnumerator JoinSessionCoroutine(string sessionCode, string nickname)
    {
        // The JSON body is built by hand, so both values go through EscapeJson to keep a quote in
        // a nickname from ending the string early.
        string jsonBody = "{\"session_code\":\"" + EscapeJson(sessionCode) + "\",\"nickname\":\"" + EscapeJson(nickname) + "\"}";
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest www = new UnityWebRequest(BASE_URL + "/api/sessions/join/", "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            // The success body is parsed with Newtonsoft into JoinResponse, whose fields are named
            // after the reply's JSON keys.
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<JoinResponse>(www.downloadHandler.text);
            PlayerToken = response.player_token;
            Nickname = response.nickname;
            SessionCode = response.session_code;

            // Apply the coach's session settings
            if (response.settings != null)
            {
                // Settings are applied before OnJoinSuccess fires, so listeners already see the
                // loaded values.
                SessionSettings.Instance.LoadFromObject(response.settings);
            }

            OnJoinSuccess?.Invoke(response);
        }
        else
        {
            // Every result other than Success, including connection errors, ends here, and the
            // body text goes to ParseError.
            string errorMsg = ParseError(www.downloadHandler.text);
            OnJoinFailed?.Invoke(errorMsg);
        }
    }

    public void ClearSession()
    {
        PlayerToken = null;
        Nickname = null;
        SessionCode = null;
        // Reset local settings so startup values don't bleed
        // into the next game start
        SessionSettings.Instance.ClearSettings();
    }

    private static string EscapeJson(string value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        // Backslashes are doubled before quotes are escaped; in the reverse order the backslashes
        // added for quotes would be doubled too. For example, a"b\c becomes a\"b\\c, and null or
        // empty input becomes an empty JSON string.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    private string ParseError(string responseText)
    {
        try
        {
            var err = JsonUtility.FromJson<ErrorResponse>(responseText);
            // A body with no error key leaves the field null and falls back to the generic
            // message, and the catch gives the same text when the body isn't JSON.
            return err.error ?? "An unknown error occurred.";
        }
        catch
        {
            return "An unknown error occurred.";
        }
    }

    [System.Serializable]
    public class JoinResponse
    {
        public string player_token;
        public string nickname;
        public string session_code;
        public SessionSettingsData settings;
    }

    [System.Serializable]
    public class SessionSettingsData
    {
        public string projectNaam;
        public int aantalSecLaatsteMissie;
        public float energyPriceThreshold1;
        public float energyPriceThreshold2;
        public int bandbreedteAfname;
        public int bandbreedteTeruglevering;
    }

    [System.Serializable]
    private class ErrorResponse
    {
        public string error;
    }
}

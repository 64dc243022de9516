/*
 * Persistent singleton that runs the email one-time-code login and the logout as JSON POST
 * requests to a backend. Each public method only starts a coroutine, and the outcome comes back
 * through the events below instead of a return value, so callers must subscribe before calling. A
 * successful verify writes the returned tokens and user fields into UserSession. Logout clears
 * UserSession, SessionSettings, PlayerJoinManager and the stored session code whatever the server
 * replies. Error bodies are reduced to one message by ParseError.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class AuthManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static AuthManager Instance { get; private set; }

    private const string BASE_URL = "https://game.example";

    /// <summary>
    /// Success for a code request passes a fixed confirmation text; each Failed event passes the
    /// text produced by ParseError.
    /// </summary>
    public event Action<string> OnRequestOTPSuccess;
    public event Action<string> OnRequestOTPFailed;
    public event Action         OnVerifyOTPSuccess;
    public event Action<string> OnVerifyOTPFailed;
    public event Action         OnLogoutSuccess;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        // Kept across scene loads so subscribers in later scenes reach the same object and events.
        DontDestroyOnLoad(this.gameObject);
    }

    // ── REQUEST OTP ───────────────────────────────────────────────────────────
    public void RequestOTP(string email)
    {
        StartCoroutine(RequestOTPCoroutine(email));
    }

    IEnumerator RequestOTPCoroutine(string email)
    {
        string jsonBody = $"{{\"email\":\"{email}\"}}";
        byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);

        using (UnityWebRequest request = new UnityWebRequest($"{BASE_URL}/api/auth/request-otp/", "POST"))
        {
            request.uploadHandler   = new UploadHandlerRaw(bodyBytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            // Execution resumes here once the request finishes; a non-2xx status or a network
            // failure leaves result unequal to Success and takes the else branch.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                OnRequestOTPSuccess?.Invoke("Een login-code is naar je email adres verzonden.");
            }
            else
            {
                string error = ParseError(request.downloadHandler.text);
                OnRequestOTPFailed?.Invoke(error);
            }
        }
    }

    // ── VERIFY OTP ────────────────────────────────────────────────────────────
    public void VerifyOTP(string email, string code)
    {
        StartCoroutine(VerifyOTPCoroutine(email, code));
    }

    IEnumerator VerifyOTPCoroutine(string email, string code)
    {
        string jsonBody = $"{{\"email\":\"{email}\",\"code\":\"{code}\"}}";
        byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);

        using (UnityWebRequest request = new UnityWebRequest($"{BASE_URL}/api/auth/verify-otp/", "POST"))
        {
            request.uploadHandler   = new UploadHandlerRaw(bodyBytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // JsonUtility matches fields by exact name, so any key absent from the reply
                // leaves its field at null, 0 or false.
                VerifyOTPResponse response = JsonUtility.FromJson<VerifyOTPResponse>(request.downloadHandler.text);

                // Arguments are positional and must follow SetSession's parameter order.
                UserSession.Instance.SetSession(
    response.access,
    response.refresh,
    response.user_id,
    response.email,
    response.role,
    response.plan,
	response.nickname,
    response.can_run_sessions,
	response.can_access_speeltuin
);

                // Raised only after SetSession, so handlers such as GameModeManager.DetectMode
                // read the new login state.
                OnVerifyOTPSuccess?.Invoke();
            }
            else
            {
                string error = ParseError(request.downloadHandler.text);
                OnVerifyOTPFailed?.Invoke(error);
            }
        }
    }

    // ── LOGOUT ────────────────────────────────────────────────────────────────
    public void Logout()
    {
        StartCoroutine(LogoutCoroutine());
    }

    IEnumerator LogoutCoroutine()
    {
        string jsonBody = $"{{\"refresh\":\"{UserSession.Instance.RefreshToken}\"}}";
        byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);

        using (UnityWebRequest request = new UnityWebRequest($"{BASE_URL}/api/auth/logout/", "POST"))
        {
            request.uploadHandler   = new UploadHandlerRaw(bodyBytes);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            // The current access token goes in as a bearer token, alongside the refresh token in
            // the body.
            request.SetRequestHeader("Authorization", $"Bearer {UserSession.Instance.AccessToken}");

            yield return request.SendWebRequest();

            // Runs after any result, so local logout completes even when the server is unreachable
            // or rejects the request.
            UserSession.Instance.ClearSession();
            SessionSettings.Instance.ClearSettings();
            PlayerJoinManager.Instance.ClearSession();
            PlayerPrefs.DeleteKey("active_session_code");
            PlayerPrefs.Save();

            // Raised after all clearing, so subscribers see the logged-out state.
            OnLogoutSuccess?.Invoke();
        }
    }

    // ── ERROR PARSING ─────────────────────────────────────────────────────────
    [Serializable]
    class ErrorResponse
    {
        public string error;
    }

    [Serializable]
    class VerifyOTPResponse
    {
        /// <summary>
        /// Names must match the verify reply's JSON keys exactly, underscores included, for
        /// JsonUtility to fill them.
        /// </summary>
        public string access;
        public string refresh;
        public int    user_id;
        public string email;
        public string role;
        public string plan;
		public string nickname;
        public bool   can_run_sessions;
		public bool   can_access_speeltuin;
    }

    /// <summary>
    /// Returns the error field of a JSON body, e.g. {"error":"Invalid code"} gives "Invalid code";
    /// a body without that key gives null and falls back to the generic text, and an empty or
    /// non-JSON body makes parsing throw, which the catch turns into the same generic text.
    /// </summary>
    string ParseError(string responseText)
    {
        try
        {
            ErrorResponse err = JsonUtility.FromJson<ErrorResponse>(responseText);
            return err.error ?? "An unknown error occurred.";
        }
        catch
        {
            return "An unknown error occurred.";
        }
    }
}

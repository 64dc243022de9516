/*
 * Keeps the logged-in user's tokens, profile and two permission flags in one instance that
 * survives scene loads, and mirrors every change to PlayerPrefs so the login outlasts a restart.
 * Awake keeps the first instance and restores from PlayerPrefs; SetSession and ClearSession write
 * or erase memory and prefs together. IsTokenLikelyExpired reads the expiry from the access
 * token's middle, base64url-encoded JSON part.
 */
using System;
using System.Text;
using UnityEngine;

public class UserSession : MonoBehaviour
{
    public static UserSession Instance { get; private set; }

    // PlayerPrefs keys: the login is kept across restarts
    private const string PrefAccess = "session_access";
    private const string PrefRefresh = "session_refresh";
    private const string PrefUserId = "session_user_id";
    private const string PrefEmail = "session_email";
    private const string PrefRole = "session_role";
    private const string PrefPlan = "session_plan";
    private const string PrefNickname = "session_nickname";
    private const string PrefCanRunSessions = "session_can_run_sessions";
    private const string PrefCanAccessSpeeltuin = "session_can_access_speeltuin";

    public string AccessToken { get; private set; }
    public string RefreshToken { get; private set; }
    public string Email { get; private set; }
    public string Nickname { get; private set; }
    public string Role { get; private set; }
    public string Plan { get; private set; }
    public bool CanRunSessions { get; private set; }
    public bool CanAccessSpeeltuin { get; private set; }
    private int _userId;

    public bool IsLoggedIn => !string.IsNullOrEmpty(AccessToken);

    void Awake()
    {
        // A second copy, such as one in a scene loaded again, destroys itself before touching
        // Instance or reloading, so the first copy's state is the one kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        LoadSession();
    }

    public void SetSession(string access, string refresh, int userId, string email, string role, string plan,
        string nickname, bool canRunSessions, bool canAccessSpeeltuin)
    {
        AccessToken = access;
        RefreshToken = refresh;
        _userId = userId;
        Email = email;
        Role = role;
        Plan = plan;
        Nickname = nickname;
        CanRunSessions = canRunSessions;
        CanAccessSpeeltuin = canAccessSpeeltuin;

        // Nulls are stored as empty strings; LoadSession then restores "" rather than null, and
        // IsLoggedIn treats both as logged out.
        PlayerPrefs.SetString(PrefAccess, access ?? "");
        PlayerPrefs.SetString(PrefRefresh, refresh ?? "");
        PlayerPrefs.SetInt(PrefUserId, userId);
        PlayerPrefs.SetString(PrefEmail, email ?? "");
        PlayerPrefs.SetString(PrefRole, role ?? "");
        PlayerPrefs.SetString(PrefPlan, plan ?? "");
        PlayerPrefs.SetString(PrefNickname, nickname ?? "");
        PlayerPrefs.SetInt(PrefCanRunSessions, canRunSessions ? 1 : 0);
        PlayerPrefs.SetInt(PrefCanAccessSpeeltuin, canAccessSpeeltuin ? 1 : 0);
        // Writes the prefs to disk now instead of waiting for a normal quit.
        PlayerPrefs.Save();
    }

    public void ClearSession()
    {
        AccessToken = RefreshToken = Email = Role = Plan = Nickname = null;
        _userId = 0;
        CanRunSessions = CanAccessSpeeltuin = false;

        // Deleting the access key is what stops LoadSession from restoring anything on the next
        // start.
        foreach (string key in new[] { PrefAccess, PrefRefresh, PrefUserId, PrefEmail, PrefRole, PrefPlan, PrefNickname, PrefCanRunSessions, PrefCanAccessSpeeltuin })
            PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True when the access token's own expiry ("exp" in its payload) has passed, or cannot be read.
    /// </summary>
    public bool IsTokenLikelyExpired()
    {
        if (!IsLoggedIn) return true;
        // A JWT-style token is header.payload.signature; fewer than two parts leaves no payload to
        // read.
        string[] parts = AccessToken.Split('.');
        if (parts.Length < 2) return true;
        try
        {
            // Turns base64url into standard base64 so Convert.FromBase64String accepts it.
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a 10-character payload gets (4 - 2) % 4 = 2 '=' signs, a
            // 12-character one gets (4 - 0) % 4 = 0.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            TokenPayload token = JsonUtility.FromJson<TokenPayload>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            // Counts the token as expired from 30 seconds before exp; a payload with no exp leaves
            // it 0, so such a token always counts as expired.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= token.exp - 30;
        }
        catch (Exception)
        {
            return true;
        }
    }

    private void LoadSession()
    {
        // With no saved access key every field keeps its default and the user is logged out; a
        // saved empty key still passes this check.
        if (!PlayerPrefs.HasKey(PrefAccess)) return;
        AccessToken = PlayerPrefs.GetString(PrefAccess);
        RefreshToken = PlayerPrefs.GetString(PrefRefresh);
        _userId = PlayerPrefs.GetInt(PrefUserId);
        Email = PlayerPrefs.GetString(PrefEmail);
        Role = PlayerPrefs.GetString(PrefRole);
        Plan = PlayerPrefs.GetString(PrefPlan);
        Nickname = PlayerPrefs.GetString(PrefNickname);
        // Flags are stored as 1 and 0, so only an exact 1 reads back as true.
        CanRunSessions = PlayerPrefs.GetInt(PrefCanRunSessions) == 1;
        CanAccessSpeeltuin = PlayerPrefs.GetInt(PrefCanAccessSpeeltuin) == 1;
    }

    [Serializable]
    private class TokenPayload
    {
        public long exp;
    }
}

/*
 * Persistent singleton that classifies the app as player session, coach session or solo by reading
 * PlayerJoinManager and UserSession. It classifies once in Awake and again whenever a login,
 * logout or join event fires. Those handlers are attached only if the source singletons already
 * exist when this Awake runs.
 */
using UnityEngine;

public class GameModeManager : MonoBehaviour
{
    public static GameModeManager Instance { get; private set; }

    public GameMode CurrentMode { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this.gameObject);
        DetectMode();

        // Detect again when a login, logout or join changes the mode
        if (AuthManager.Instance != null)
        {
            // If AuthManager has not yet run its Awake, no handler is attached here and later
            // logins or logouts do not update the mode.
            AuthManager.Instance.OnVerifyOTPSuccess += DetectMode;
            AuthManager.Instance.OnLogoutSuccess    += DetectMode;
        }
        // The join response is discarded; only the fact that a join happened triggers
        // re-detection.
        if (PlayerJoinManager.Instance != null)
            PlayerJoinManager.Instance.OnJoinSuccess += response => DetectMode();
    }

    void DetectMode()
    {
        // Order sets precedence: being in a joined session outranks a coach-capable login, so a
        // coach who joined as a player counts as PlayerSession.
        if (PlayerJoinManager.Instance != null && PlayerJoinManager.Instance.IsInSession)
        {
            CurrentMode = GameMode.PlayerSession;
        }
        else if (UserSession.Instance != null && UserSession.Instance.IsLoggedIn && UserSession.Instance.CanRunSessions)
        {
            CurrentMode = GameMode.CoachSession;
        }
        else
        {
            CurrentMode = GameMode.Solo;
        }

        Debug.Log($"[GameModeManager] Mode detected: {CurrentMode}");
    }

    /// <summary>
    /// Derived from CurrentMode on every read, so they stay consistent after each DetectMode.
    /// </summary>
    public bool IsSessionMode => CurrentMode == GameMode.CoachSession || CurrentMode == GameMode.PlayerSession;
    public bool IsSoloMode    => CurrentMode == GameMode.Solo;
    public bool IsCoach       => CurrentMode == GameMode.CoachSession;
    public bool IsPlayer      => CurrentMode == GameMode.PlayerSession;
}

/*
 * Shows the signed-in user's details from UserSession each time the panel is enabled. Logout asks
 * AuthManager to log out, and only its success event returns the UI to the login state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfilePanel : MonoBehaviour
{
    [Header("Profile Info")]
    public TextMeshProUGUI emailText;
    public TextMeshProUGUI roleText;
    public TextMeshProUGUI planText;
    public TextMeshProUGUI validUntilText;
    public TextMeshProUGUI nicknameText;

    [Header("Feature Badges")]
    public GameObject speeltuinBadge;
    public GameObject sessionsBadge;

    [Header("Buttons")]
    public Button logoutButton;
    public Canvas loginCanvas; // To re-enable when logging out

    public GameObject startButtons;
    public GameObject preStartButtons;
    public GameObject sessionTab;

    private void Start()
    {
        logoutButton.onClick.AddListener(OnLogoutClicked);
        AuthManager.Instance.OnLogoutSuccess += HandleLogoutSuccess;
    }

    private void OnDestroy()
    {
        if (AuthManager.Instance != null)
        {
            AuthManager.Instance.OnLogoutSuccess -= HandleLogoutSuccess;
        }
    }

    private void OnEnable()
    {
        // Filling the fields on every enable keeps the panel in step with whatever session is
        // current when it is shown.
        PopulateProfile();
    }

    private void PopulateProfile()
    {
        UserSession session = UserSession.Instance;

        if (emailText) emailText.text = session.Email;
        if (nicknameText) nicknameText.text = string.IsNullOrEmpty(session.Nickname) ? "Geen bijnaam" : session.Nickname;
        // Only the exact values "coach" and "extended" pick the first label; anything else,
        // including null, falls to the second.
        if (roleText) roleText.text = session.Role == "coach" ? "Spelbegeleider" : "Speler";
        if (planText) planText.text = session.Plan == "extended" ? "Premium pakket" : "Basispakket";

        if (speeltuinBadge) speeltuinBadge.SetActive(session.CanAccessSpeeltuin);
        if (sessionsBadge) sessionsBadge.SetActive(session.CanRunSessions);
        // The session tab follows the same permission as the sessions badge.
        if (sessionTab) sessionTab.SetActive(session.CanRunSessions);
    }

    private void OnLogoutClicked()
    {
        AuthManager.Instance.Logout();
    }

    private void HandleLogoutSuccess()
    {
        startButtons.SetActive(false);
        loginCanvas.enabled = true;
        preStartButtons.SetActive(true);
        // Hiding this panel last means the next enable reads the session again.
        gameObject.SetActive(false);
    }
}

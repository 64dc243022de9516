/*
 * Two-step login screen: the player enters an email to request a code, then enters that code to
 * verify it. Button handlers validate input, call AuthManager and switch to loading. AuthManager's
 * events switch loading off and either move to the next panel or show the error. A still-valid
 * stored session skips the screen entirely; any other stored session is cleared on Start.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OTPLoginUI : MonoBehaviour
{
    public Canvas loginCanvas;
    public GameObject startButtons;
    public AudioSource audioStart;

    [Header("Email Panel")]
    public GameObject startPanel;
    public GameObject emailPanel;
    public TMP_InputField emailInput;
    public Button requestOTPButton;
    public TextMeshProUGUI emailStatusText;

    [Header("OTP Panel")]
    public GameObject otpPanel;
    public TMP_InputField otpInput;
    public Button verifyOTPButton;
    public Button backButton;
    public TextMeshProUGUI otpStatusText;

    [Header("Loading")]
    public GameObject loadingIndicator;

    /// <summary>
    /// Saved when a code is requested and reused by the verify step, so the code is checked against
    /// that same address.
    /// </summary>
    private string _currentEmail;

    void Start()
    {
        AuthManager.Instance.OnRequestOTPSuccess += HandleOTPSent;
        AuthManager.Instance.OnRequestOTPFailed  += HandleOTPRequestFailed;
        AuthManager.Instance.OnVerifyOTPSuccess  += HandleVerifySuccess;
        AuthManager.Instance.OnVerifyOTPFailed   += HandleVerifyFailed;

        // Drops listeners added at runtime by an earlier Start so each click makes one call;
        // listeners wired in the Inspector are not removed.
        requestOTPButton.onClick.RemoveAllListeners();
        verifyOTPButton.onClick.RemoveAllListeners();
        backButton.onClick.RemoveAllListeners();

        requestOTPButton.onClick.AddListener(OnRequestOTPClicked);
        verifyOTPButton.onClick.AddListener(OnVerifyOTPClicked);
        backButton.onClick.AddListener(ShowEmailPanel);

        // A logged-in session whose token is judged likely expired is treated as logged out and
        // wiped, forcing a fresh login.
        if (UserSession.Instance.IsLoggedIn && !UserSession.Instance.IsTokenLikelyExpired())
        {
            ProceedToGame();
        }
        else
        {
            UserSession.Instance.ClearSession();
        }
    }

    void OnDestroy()
    {
        if (AuthManager.Instance == null) return;

        AuthManager.Instance.OnRequestOTPSuccess -= HandleOTPSent;
        AuthManager.Instance.OnRequestOTPFailed  -= HandleOTPRequestFailed;
        AuthManager.Instance.OnVerifyOTPSuccess  -= HandleVerifySuccess;
        AuthManager.Instance.OnVerifyOTPFailed   -= HandleVerifyFailed;
    }

    void OnRequestOTPClicked()
    {
        string email = emailInput.text.Trim();

        if (string.IsNullOrEmpty(email))
        {
            emailStatusText.text = "Voer je email adres in.";
            return;
        }

        _currentEmail = email;
        SetLoading(true);
        emailStatusText.text = "";

        AuthManager.Instance.RequestOTP(email);
    }

    void OnVerifyOTPClicked()
    {
        string code = otpInput.text.Trim();

        if (string.IsNullOrEmpty(code))
        {
            otpStatusText.text = "Voer de login code in.";
            return;
        }

        // The verify button stays disabled until a success or failure event calls
        // SetLoading(false).
        SetLoading(true);
        otpStatusText.text = "";

        AuthManager.Instance.VerifyOTP(_currentEmail, code);
    }

    void HandleOTPSent(string message)
    {
        SetLoading(false);
        // ShowOTPPanel empties the code field first, then the server's confirmation message is
        // shown on the new panel.
        ShowOTPPanel();
        otpStatusText.text = message;
    }

    void HandleOTPRequestFailed(string error)
    {
        SetLoading(false);
        emailStatusText.text = error;
    }

    void HandleVerifySuccess()
    {
        SetLoading(false);
        ProceedToGame();
    }

    void HandleVerifyFailed(string error)
    {
        SetLoading(false);
        otpStatusText.text = error;
    }

    void ShowEmailPanel()
    {
        emailPanel.SetActive(true);
        otpPanel.SetActive(false);
        emailStatusText.text = "";
    }

    void ShowOTPPanel()
    {
        emailPanel.SetActive(false);
        otpPanel.SetActive(true);
        otpInput.text = "";
        otpInput.Select();
    }

    void SetLoading(bool isLoading)
    {
        if (loadingIndicator != null)
            loadingIndicator.SetActive(isLoading);

        // Only the request and verify buttons are locked; the back button stays usable while a
        // request is pending.
        requestOTPButton.interactable = !isLoading;
        verifyOTPButton.interactable  = !isLoading;
    }

    void ProceedToGame()
    {
	    // Hides the login canvas instead of changing scene and reveals the start buttons on the
	    // same screen.
	    loginCanvas.enabled = false;
        otpPanel.SetActive(false);
        startButtons.SetActive(true);
    }
}

using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class FoundationTests : GameTest
{
    static void Bootstrap() => Host.RunInitializers(typeof(Bootstrapper).Assembly);

    static string Token(DateTimeOffset expires)
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + B64("{\"exp\":" + expires.ToUnixTimeSeconds() + "}") + ".sig";
    }

    [Fact]
    public void Start_creates_the_managers_once_and_they_survive_a_scene_load()
    {
        Bootstrap();
        Host.Step();
        GameObject managers = GameObject.Find("Managers");
        Assert.NotNull(managers.GetComponent<UserSession>());
        Assert.NotNull(managers.GetComponent<AuthManager>());
        Assert.NotNull(managers.GetComponent<SessionManager>());
        Assert.NotNull(managers.GetComponent<SessionSettings>());
        Assert.NotNull(managers.GetComponent<PlayerJoinManager>());
        Assert.NotNull(managers.GetComponent<SessionWebSocket>());
        Assert.NotNull(managers.GetComponent<GameModeManager>());
        Assert.NotNull(GameObject.Find("AudioManager").GetComponent<AudioManager>());
        var sceneObject = new GameObject("SceneOnly");

        SceneManager.LoadScene("Main");
        Bootstrap();
        Host.Step();

        Assert.True(sceneObject == null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UserSession>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioManager>());
        Assert.True(UserSession.Instance != null && AudioManager.Instance != null);
    }

    [Fact]
    public void Bootstrap_keeps_an_AudioManager_that_the_scene_already_has()
    {
        var sceneAudio = Make<AudioManager>("AudioManager");
        Bootstrap();
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioManager>());
        Assert.Same(sceneAudio, AudioManager.Instance);
    }

    [Fact]
    public void Game_mode_is_solo_coach_or_player()
    {
        Bootstrap();
        Assert.Equal(GameMode.Solo, GameModeManager.Instance.CurrentMode);
        Assert.Contains("[GameModeManager] Mode detected: Solo", Host.Messages());

        UserSession.Instance.SetSession(Token(DateTimeOffset.UtcNow.AddHours(1)), "r", 1, "coach@example.com", "coach", "extended", "Coach", true, true);
        Host.Reset();
        Bootstrap();
        Assert.Equal(GameMode.CoachSession, GameModeManager.Instance.CurrentMode);

        Host.Reset();
        var managers = new GameObject("Managers");
        var join = managers.AddComponent<PlayerJoinManager>();
        typeof(PlayerJoinManager).GetProperty("PlayerToken").SetValue(join, "player-token");
        managers.AddComponent<GameModeManager>();
        Assert.Equal(GameMode.PlayerSession, GameModeManager.Instance.CurrentMode);
        Assert.True(GameModeManager.Instance.IsPlayer);
    }

    [Fact]
    public void Audio_settings_are_restored_bound_and_saved()
    {
        PlayerPrefs.SetFloat("Audio_GlobalVolume", 0.4f);
        PlayerPrefs.SetInt("Audio_Muted", 1);
        Bootstrap();
        Assert.Equal(0.4f, AudioListener.volume, 3);
        Assert.True(AudioListener.pause);

        var ui = new GameObject("Settings").AddComponent<AudioSettingsUI>();
        var slider = Make<Slider>("Volume");
        var toggle = Make<Toggle>("Mute");
        Wire(ui, "volumeSlider", slider);
        Wire(ui, "muteToggle", toggle);
        Host.Step();
        Assert.Equal(0.4f, slider.value, 3);
        Assert.True(toggle.isOn);

        slider.value = 0.75f;
        toggle.isOn = false;
        Assert.Equal(0.75f, AudioListener.volume, 3);
        Assert.False(AudioListener.pause);
        Host.ReloadPlayerPrefs();
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("Audio_GlobalVolume"), 3);
        Assert.Equal(0, PlayerPrefs.GetInt("Audio_Muted"));
    }

    [Fact]
    public void The_login_is_kept_across_a_restart_until_cleared()
    {
        Bootstrap();
        string fresh = Token(DateTimeOffset.UtcNow.AddHours(1));
        UserSession.Instance.SetSession(fresh, "refresh", 7, "coach@example.com", "coach", "extended", "Coach", true, false);
        Assert.False(UserSession.Instance.IsTokenLikelyExpired());

        Host.Reset();
        Bootstrap();
        UserSession restarted = UserSession.Instance;
        Assert.True(restarted.IsLoggedIn);
        Assert.Equal(fresh, restarted.AccessToken);
        Assert.Equal("refresh", restarted.RefreshToken);
        Assert.Equal(("coach@example.com", "coach", "extended", "Coach"), (restarted.Email, restarted.Role, restarted.Plan, restarted.Nickname));
        Assert.True(restarted.CanRunSessions);
        Assert.False(restarted.CanAccessSpeeltuin);

        restarted.SetSession(Token(DateTimeOffset.UtcNow.AddMinutes(-5)), "r", 7, "a", "b", "c", "d", false, false);
        Assert.True(restarted.IsTokenLikelyExpired());

        restarted.ClearSession();
        Assert.False(restarted.IsLoggedIn);
        Host.Reset();
        Bootstrap();
        Assert.False(UserSession.Instance.IsLoggedIn);
    }
}

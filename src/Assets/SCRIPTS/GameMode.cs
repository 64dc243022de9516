/// <summary>
/// Three modes: solo, or a session as coach or player.
/// </summary>
public enum GameMode
{
    Solo,
    CoachSession,
    PlayerSession
}

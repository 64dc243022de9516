/// <summary>
/// Implementers react when pausing turns on (true) or off (false).
/// </summary>
public interface IPausable
{
    void OnPauseChanged(bool paused);
}

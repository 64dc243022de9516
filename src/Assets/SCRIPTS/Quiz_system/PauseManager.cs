/*
 * Freezes and restores play by zeroing Time.timeScale, pausing audio, particles and animators,
 * then telling listed IPausable scripts and static event subscribers. A static IsPaused flag is
 * shared by all instances, and the timescale saved on pause is restored on resume.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PauseManager : MonoBehaviour
{
    // --- Optional: assign these in the Inspector ---
    [Header("Optional: World objects to explicitly pause")]
    [SerializeField] List<ParticleSystem> worldParticles = new List<ParticleSystem>();
    [SerializeField] List<Animator> worldAnimators = new List<Animator>();

    [Header("Optional: UI animators that should KEEP moving when paused")]
    [SerializeField] List<Animator> uiAnimatorsUnscaled = new List<Animator>();

    [Header("Optional: Water or moving scripts that need a multiplier")]
    [SerializeField] List<MonoBehaviour> pauseAwareScripts = new List<MonoBehaviour>();

    public static bool IsPaused { get; private set; }
    public static event Action OnPaused;
    public static event Action OnResumed;

    private float _prevTimeScale = 1f;

    void Awake()
    {
        // Make UI animators unaffected by timeScale
        foreach (var a in uiAnimatorsUnscaled)
        {
            // Unscaled animators keep playing while timeScale is zero, so pause menus can still
            // animate.
            if (a) a.updateMode = AnimatorUpdateMode.UnscaledTime;
        }
    }

    public void TogglePause()
    {
        if (IsPaused) ResumeGame();
        else PauseGame();
    }

    public void PauseGame()
    {
        // This guard stops a second pause from overwriting the saved timescale with zero.
        if (IsPaused) return;

        _prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        AudioListener.pause = true;              // mutes most sources URP/Built-in

        // Pause world FX
        foreach (var p in worldParticles)
            if (p && p.isPlaying) p.Pause();

        foreach (var a in worldAnimators)
            if (a) a.speed = 0f;

        // Let the rest of your scripts decide how to react
        foreach (var obj in pauseAwareScripts)
            if (obj is IPausable pausable) pausable.OnPauseChanged(true);

        // The flag is set only after IPausable scripts are told, so during their
        // OnPauseChanged(true) IsPaused still reads false.
        IsPaused = true;
        OnPaused?.Invoke();
    }

    public void ResumeGame()
    {
        if (!IsPaused) return;

        // A saved scale of zero or less would leave the game frozen, so it falls back to 1.
        Time.timeScale = _prevTimeScale <= 0f ? 1f : _prevTimeScale;
        AudioListener.pause = false;

        // Resume world FX
        foreach (var p in worldParticles)
            if (p && p.isPaused) p.Play();

        // Speed is reset to 1, not to whatever it was before pausing.
        foreach (var a in worldAnimators)
            if (a) a.speed = 1f;

        foreach (var obj in pauseAwareScripts)
            if (obj is IPausable pausable) pausable.OnPauseChanged(false);

        IsPaused = false;
        OnResumed?.Invoke();
    }
}

// Stand-in for the Unity engine (UnityEngine): AudioListener, AudioSource and AudioClip hold their state; no sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Fixed at 48000 here; Unity reports the output device's rate.
        /// </summary>
        public static int outputSampleRate => 48000;
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public float[] samples = new float[0];
        /// <summary>
        /// Ignores offsetSamples and replaces all samples, unlike Unity, which writes the data
        /// starting at that offset.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples) { samples = (float[])data.Clone(); return true; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Clips played at a point (PlayClipAtPoint), newest last; the host reads it.</summary>
        public static readonly List<(AudioClip clip, Vector3 position)> ClipsPlayedAtPoint = new List<(AudioClip, Vector3)>();
        /// <summary>Clips this source played with PlayOneShot, newest last; the host reads it.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;
        public int priority = 128;
        public bool ignoreListenerPause;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; time = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void Stop() { isPlaying = false; time = 0f; }
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
        public void PlayOneShot(AudioClip c) => OneShots.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => OneShots.Add(c);
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) => ClipsPlayedAtPoint.Add((c, position));
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) => ClipsPlayedAtPoint.Add((c, position));
    }
}

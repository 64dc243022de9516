// Stand-in for Unity's video module (UnityEngine.Video): a VideoPlayer that holds its source and play state.
// Nothing is decoded; the host says when the video reached its end (ReachEnd), which raises loopPointReached.
namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public string url;
        public VideoClip clip;
        public bool isLooping;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>Host: the video played to its end (it stops unless looping) and loopPointReached is raised.</summary>
        public void ReachEnd()
        {
            if (!isLooping) isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}

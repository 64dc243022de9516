// Stand-in for Unity's Playables/Timeline module (UnityEngine.Playables). The game only names the namespace in a
// `using` line, so it holds one empty marker type for the `using` to compile.
namespace UnityEngine.Playables
{
    /// <summary>
    /// Empty here; Unity's PlayableDirector has Play and Stop.
    /// </summary>
    public class PlayableDirector : Behaviour { }
}

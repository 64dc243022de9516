// Stand-in for the Feel asset (MoreMountains.Feedbacks): MMF_Player counts the times its feedbacks were played.
// No feedback (shake, vignette, sound) is rendered.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        /// <summary>How many times PlayFeedbacks ran (the host reads it).</summary>
        public int TimesPlayed { get; private set; }
        /// <summary>
        /// Only counts; nothing plays.
        /// </summary>
        public void PlayFeedbacks() => TimesPlayed++;
    }
}

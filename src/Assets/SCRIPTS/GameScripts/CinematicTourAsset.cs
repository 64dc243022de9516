/*
 * Editor-made data asset: an ordered list of shots, each with start and end marker IDs, a duration
 * (default 5), a field of view (default 60) and a 0-to-1 ease curve.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Cinematic Tour", menuName = "Cinematic/Tour")]
public class CinematicTourAsset : ScriptableObject
{
    [System.Serializable]
    public class Shot
    {
        public string startMarkerId;
        public string endMarkerId;
        public bool faceLookAtOfEndMarker;
        public float duration = 5f;
        public float fov = 60f;
        public AnimationCurve ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    }

    public List<Shot> shots = new List<Shot>();
}

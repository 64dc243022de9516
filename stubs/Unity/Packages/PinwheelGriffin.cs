// Stand-in for the Pinwheel Polaris/Griffin terrain asset (Pinwheel.Griffin): GStylizedTerrain with the world
// bounds the game reads; the host sets them (no terrain is built or drawn).
using UnityEngine;

namespace Pinwheel.Griffin
{
    public class GStylizedTerrain : MonoBehaviour
    {
        public Bounds Bounds { get; set; }
    }
}

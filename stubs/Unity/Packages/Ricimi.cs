// Stand-in for the Ricimi UI asset's Popup (namespace Ricimi): Open() shows the popup's panel (activates it if it
// was closed or inactive), Close() hides it (deactivates it). The panel is never destroyed, so it can open again.
using UnityEngine;

namespace Ricimi
{
    public class Popup : MonoBehaviour
    {
        public void Open() => gameObject.SetActive(true);
        public void Close() => gameObject.SetActive(false);
    }
}

/*
 * Each toggle flips buildActive, enabling the Image at index 1 of GetComponentsInChildren while
 * active and the one at index 2 while inactive; SetBuildActiveToFalse forces the inactive state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildButton_ToggleBehaviour : MonoBehaviour
{
    bool buildActive;

    public void ToggleBuildActive()
    {
        buildActive = !buildActive;
        GetComponentsInChildren<Image>()[1].enabled = buildActive;
        GetComponentsInChildren<Image>()[2].enabled = !buildActive;
    }

    public void SetBuildActiveToFalse()
    {
        buildActive = false;
        GetComponentsInChildren<Image>()[1].enabled = buildActive;
        GetComponentsInChildren<Image>()[2].enabled = !buildActive;
    }
}

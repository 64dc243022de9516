/*
 * Drives a panel's Animator through its bool parameters. The toggle methods flip "open" or
 * "openSpeeltuin", while the one-way methods set a flag only when it is not already in the wanted
 * state. Every call uses the Animator cached in Awake, so none may run before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_UitklappenKPIPanel : MonoBehaviour
{
    private Animator animator;
    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Reads the current flag and writes its inverse, so each call flips the panel; both branches
    /// perform the same write.
    /// </summary>
    public void OpenClosePanel()
    {
        bool isOpen = animator.GetBool("open");
        if (!isOpen)
        {
            animator.SetBool("open", !isOpen);
        }
        else if (isOpen)
        {
            animator.SetBool("open", !isOpen);
        }
    }
    public void OpenClosePanelSpeeltuin()
    {
        bool isOpen = animator.GetBool("openSpeeltuin");
        if (!isOpen)
        {
            animator.SetBool("openSpeeltuin", !isOpen);
        }
        else if (isOpen)
        {
            animator.SetBool("openSpeeltuin", !isOpen);
        }
    }

    public void OpenPanel()
    {
        bool isOpen = animator.GetBool("open");
        if (!isOpen)
        {
            animator.SetBool("open", !isOpen);
        }
    }
    public void ClosePanel()
    {
        bool isOpen = animator.GetBool("open");
        if (isOpen)
        {
            animator.SetBool("open", !isOpen);
            print("setting");
        }
    }

    /// <summary>
    /// Only ever sets "openHalf" to true, and no method here clears it; the same holds for "open3Q"
    /// below.
    /// </summary>
    public void OpenPanelHalf()
    {
        bool isOpen = animator.GetBool("openHalf");
        if (!isOpen)
        {
            animator.SetBool("openHalf", !isOpen);
        }
    }

    public void OpenPanel3Q()
    {
        bool isOpen = animator.GetBool("open3Q");
        if (!isOpen)
        {
            animator.SetBool("open3Q", !isOpen);
        }
    }
}

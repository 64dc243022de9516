/*
 * Toggles two menu panels through the "open" bool on Animators assigned in the inspector, and
 * closes the object panel together with its removal hint.
 */
using SoulGames.EasyGridBuilderPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_UitklappenMenu : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Animator animator_objectpanel;
    [SerializeField] private MultiGridUIManager multiGridUIManager;

    [SerializeField] private GameObject removalTextInfo;

    private void Start()
    {
    }
    public void OpenPanel()
    {
        bool isOpen = animator.GetBool("open");

        if (!isOpen)
        {
            animator.SetBool("open", true);
        }
        else if (isOpen)
        {
            animator.SetBool("open", false);
        }

    }

    /// <summary>
    /// Works like OpenPanel but on the object panel's Animator, flipping its "open" flag on each
    /// call.
    /// </summary>
    public void OpenObjectPanel()
    {
        bool isOpen = animator_objectpanel.GetBool("open");

        if (!isOpen)
        {
            animator_objectpanel.SetBool("open", true);
        }
        else if (isOpen)
        {
            animator_objectpanel.SetBool("open", false);
        }

    }

    /// <summary>
    /// Forces the flag to false without reading it first, so repeated calls leave the panel closed,
    /// and also hides removalTextInfo.
    /// </summary>
    public void CloseObjectPanel()
    {
        animator_objectpanel.SetBool("open", false);
        removalTextInfo.SetActive(false);
    }

}

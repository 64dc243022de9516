/*
 * Controls a side panel that starts hidden, becomes visible through ActivatePanel, and opens or
 * closes via the Animator's "open" bool. Each state change also swaps the arrow sprite: it points
 * left when the panel is open and right when it is closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_UitklappenPIPanel : MonoBehaviour
{
    private Animator animator;
    [SerializeField] private Sprite arrowRight;
    [SerializeField] private Sprite arrowLeft;
    [SerializeField] private Image arrow;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        // Hides the panel right after caching the Animator, so it stays invisible until
        // ActivatePanel is called.
        transform.gameObject.SetActive(false);
    }

    public void ActivatePanel()
    {
        transform.gameObject.SetActive(true);
    }

    public void OpenClosePanel()
    {
        bool isOpen = animator.GetBool("open");
        if (!isOpen)
        {
            arrow.sprite = arrowLeft;
            animator.SetBool("open", !isOpen);
        }
        else if (isOpen)
        {
            arrow.sprite = arrowRight;
            animator.SetBool("open", !isOpen);
        }
    }
    public void OpenPanel()
    {
        bool isOpen = animator.GetBool("open");
        if (!isOpen)
        {
            arrow.sprite = arrowLeft;
            animator.SetBool("open", !isOpen);
        }
    }
    /// <summary>
    /// Does nothing if the panel is already closed, so in that case the arrow keeps its current
    /// sprite.
    /// </summary>
    public void ClosePanel()
    {
        bool isOpen = animator.GetBool("open");
        {
            if (isOpen)
            {
                arrow.sprite = arrowRight;
                animator.SetBool("open", !isOpen);
            }
        }
    }
}

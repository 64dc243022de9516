/*
 * Public methods set the Animator's "open" bool to true or false.
 */
using UnityEngine;

public class AnimatorBoolSetter : MonoBehaviour
{
    public Animator animator;

    public void SetBoolTrue()
    {
        animator.SetBool("open", true);
    }
    public void SetBoolFalse()
    {
        animator.SetBool("open", false);
    }
}

/*
 * Makes the toggle open and close the panel by flipping the open bool on the first Animator found
 * on the panel or its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectPanel : MonoBehaviour
{
    [SerializeField]
    Toggle toggleButton;
    [SerializeField]
    GameObject panel;
    [SerializeField]
    GraphFeedChart graph;

    void Start()
    {
        // The toggle's new value is ignored; every change inverts the animator's current state.
        toggleButton.onValueChanged.AddListener((a) =>
        {
            OpenPanel();
        }); ;
    }



    public void OpenPanel()
    {
        Animator anim = panel.gameObject.transform.GetComponentInChildren<Animator>();
        bool open = anim.GetBool("open");
        anim.SetBool("open", !open);
    }
}

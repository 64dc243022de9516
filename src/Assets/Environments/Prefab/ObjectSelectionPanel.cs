/*
 * Flips the open bool on the panel's first Animator, found on the panel or its children, each time
 * the toggle changes, whatever its new value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectSelectionPanel : MonoBehaviour
{
    [SerializeField]
    Toggle toggleButton;
    [SerializeField]
    GameObject panel;

    void Start()
    {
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

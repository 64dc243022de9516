/*
 * Keeps one of two graph panels visible, either the week panel or the year panel, and sets the
 * switch button's label to match. The isOn field records which one is shown: true means week.
 * OnValueChanged flips that flag, while ShowWeek and ShowYear set the view directly. The button
 * image is hidden in Awake and stays hidden until ShowButton is called. The hover handlers save
 * the image colour on enter and restore it on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GraphSwitcher : MonoBehaviour
{
    [Header("Panels")]
    public GameObject weekPanel;   // de PopupWeek
    public GameObject jaarPanel;   // de PopupJaar

    [Header("Button")]
    public Button switchButton;
    public Image switchButtonImage;

    [Header("Colors")]
    public Color activeColor = new Color32(240, 187, 120, 255);
    public Color inactiveColor = new Color32(255, 255, 255, 60);
    public Color hoverColor = new Color32(0, 0, 0, 40);

    /// <summary>
    /// Starts as true, but neither panel is switched on or off until ShowWeek, ShowYear or
    /// OnValueChanged runs.
    /// </summary>
    bool isOn = true;
    Color colorBeforeHover;

    void Awake()
    {
        HideButton();
    }

    public void ShowButton()
    {
        switchButtonImage.gameObject.SetActive(true);
    }

    void HideButton()
    {
        switchButtonImage.gameObject.SetActive(false);
    }

    public void OnValueChanged()
    {
        isOn = !isOn;
        if(isOn)
        {
            ShowWeek();
        }
        else
        {
            ShowYear();
        }
    }

    public void ShowWeek()
    {
        isOn = true;
        weekPanel.SetActive(true);
        jaarPanel.SetActive(false);
        switchButton.GetComponentInChildren<TextMeshProUGUI>().text = "Weekoverzicht";
    }

    public void ShowYear()
    {
        isOn = false;
        weekPanel.SetActive(false);
        jaarPanel.SetActive(true);
        switchButton.GetComponentInChildren<TextMeshProUGUI>().text = "Jaaroverzicht";
    }

    public void OnHoverEnter()
    {
        // OnHoverExit restores this saved colour, so an exit without a prior enter sets the
        // default Color, which is all zeros and fully transparent.
        colorBeforeHover = switchButtonImage.color;
        switchButtonImage.color = hoverColor;
    }

    public void OnHoverExit()
    {
        switchButtonImage.color = colorBeforeHover;
    }

}

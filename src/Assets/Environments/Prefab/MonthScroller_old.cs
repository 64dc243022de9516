/*
 * Steps a month index through a list of twelve month names and shows the current name in the month
 * label, wrapping from the last month to the first and back.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MonthScroller_old : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI month;
    [SerializeField]
    TextMeshProUGUI consumptiePerMaand;
    List<string> monthsList;
    int selectedMonth;

    void Start()
    {
        monthsList = new List<string>{"januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december"};
        // Starts at index 1; the label is only written once NextMonth or PrevMonth runs.
        selectedMonth = 1;
    }

    public void NextMonth()
    {
        selectedMonth++;
        if(selectedMonth == 12)
        {
            selectedMonth = 0;
        }
        month.text = monthsList[selectedMonth];
    }

    public void PrevMonth()
    {
        selectedMonth--;
        if (selectedMonth == -1)
        {
            selectedMonth = 11;
        }
        month.text = monthsList[selectedMonth];
    }
}

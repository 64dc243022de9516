/*
 * Lets UI controls drive a sun simulation. The season dropdown picks a month (3, 6, 9 or 12), the
 * position dropdown turns the sun's parent about the vertical axis, and AddHour and ReduceHour
 * step the clock. Each clock or season change passes the current month and hour to
 * sun.UpdatingSky, and the clock changes also refresh the "H:00" label. hour and month are shared
 * state starting at 14 and 4, so the month stays 4 until the season dropdown is first used.
 */
using UnityEngine;
using TMPro;

public class SunPositionCheck : MonoBehaviour
{
    [SerializeField]
    SunPosition sun;
    [SerializeField]
    GameObject sunParent;
    [SerializeField]
    TMP_Dropdown positionDropdown;
    [SerializeField]
    TMP_Dropdown seasonDropdown;

    [SerializeField]
    TextMeshProUGUI timeValueDisplay;

    int hour = 14;
    int month = 4;

    public int orientation;

    // Start is called before the first frame update
    void Start()
    {
        // The listeners ignore the index they receive and read the dropdown's value instead.
        seasonDropdown.onValueChanged.AddListener((a) =>
        {
            SeasonDropdownValueChanged(seasonDropdown);
        }); ;

        positionDropdown.onValueChanged.AddListener((a) =>
        {
            PositionDropdownValueChanged(positionDropdown);
        }); ;

        timeValueDisplay.text = string.Format("{0}:00", hour);
    }

    private void SeasonDropdownValueChanged(TMP_Dropdown change)
    {
        print(string.Format("value changed to {0}", change.value));
        // Any value outside 0 to 3 leaves month unchanged and does not update the sky.
        switch (change.value)
        {
            case 0:
                sun.UpdatingSky(3, hour);
                month = 3;
                break;
            case 1:
                sun.UpdatingSky(6, hour);
                month = 6;
                break;
            case 2:
                sun.UpdatingSky(9, hour);
                month = 9;
                break;
            case 3:
                sun.UpdatingSky(12, hour);
                month = 12;
                break;
        }

    }

    private void PositionDropdownValueChanged(TMP_Dropdown change)
    {
        switch (change.value)
        {
            case 0:
                // Only the Y angle comes from the dropdown; X and Z are copied from this
                // component's own transform, not from sunParent's.
                sunParent.transform.eulerAngles = new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z);
                orientation = 0;
                break;
            case 1:
                sunParent.transform.eulerAngles = new Vector3(transform.eulerAngles.x, 90, transform.eulerAngles.z);
                orientation = 1;
                break;
            case 2:
                sunParent.transform.eulerAngles = new Vector3(transform.eulerAngles.x, 180, transform.eulerAngles.z);
                orientation = 2;
                break;
            case 3:
                sunParent.transform.eulerAngles = new Vector3(transform.eulerAngles.x, -90, transform.eulerAngles.z);
                orientation = 3;
                break;
        }
    }

    public void AddHour()
    {
        // The modulo wraps the clock forward, so 23 becomes 0.
        hour = (hour + 1) % 24;
        timeValueDisplay.text = string.Format("{0}:00", hour);
        sun.UpdatingSky(month, hour);
    }

    public void ReduceHour()
    {
        // Adding 23 instead of subtracting 1 keeps the result non-negative, so 0 becomes (0 + 23)
        // % 24 = 23.
        hour = (hour + 23) % 24;
        timeValueDisplay.text = string.Format("{0}:00", hour);
        sun.UpdatingSky(month, hour);
    }
}

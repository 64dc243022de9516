/*
 * Runs the side panel for one selected object: ShowInfo finds the object by ID in the active
 * inventory, fills in its texts and KPIs, and picks which measure controls to show from the
 * object's type and the measures the game flow has unlocked. It then stores the object's peak use
 * and passes the holon view's current week to UpdateSeizoenExt. That method picks an hourly series
 * and calls UpdateGrafiek, which cuts one ISO week out with GetWeeklyData and redraws the chart.
 * The selected ID and peak stay in fields, so later week changes redraw the same object.
 * PauseManager events switch the measures group's interactivity.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Globalization;
using System;
using System.Linq;
using ChartAndGraph;
using UnityEngine.UI;
using static UI_ShowHolonInfo;

public class UI_ShowObjectInfo : MonoBehaviour
{
    [SerializeField] private UpdateObjectData updateObjectData;
    [SerializeField] private InventoryObject activeInventory;
    [SerializeField] private EnergyProfileData energyProfileData;
    [SerializeField] private GameObject infoArea;
    [SerializeField] private GameObject table;
    [SerializeField] private GameObject financeKPI;
    [SerializeField] private TextMeshProUGUI verbruikKPI;
    [SerializeField] private TextMeshProUGUI opwekKPI;
    [SerializeField] private TMP_InputField objectTitle;
    [SerializeField] private TextMeshProUGUI objectSubtitle;
    [SerializeField] private TextMeshProUGUI objectDescription;
    [SerializeField] private GameObject curtBattDescription;
    [SerializeField] private GameObject measures;
    [SerializeField] private GameObject measures_Energiehuis;
    [SerializeField] private GameObject measures_Buurtbatterij;
    [SerializeField] private GameObject measures_BuurtbatterijSlider;
    [SerializeField] private GameFlowManager gameFlowManager;
    [SerializeField] private UI_ShowHolonInfo ui_ShowHolonInfo;

    /// <summary>
    /// Canvas group on the measures panel, made sure to exist in Awake so the pause handlers always
    /// have a target.
    /// </summary>
    private CanvasGroup _measuresCG;

    private TMP_Dropdown holonDropdown;
    /// <summary>
    /// Written by ShowInfo and read by UpdateGrafiek and UpdateSeizoenExt to find the same
    /// inventory entry again.
    /// </summary>
    private int _selectedObjectID;

    public int selectedObjectID { get { return _selectedObjectID; } set { _selectedObjectID = value; } }
    /// <summary>
    /// The assignment inside the initializer also sets CultureInfo.CurrentCulture for the running
    /// thread to nl-NL when the component is constructed, so number formatting elsewhere on that
    /// thread changes too, not only the strings built with this field.
    /// </summary>
    private CultureInfo culture = CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("nl-NL");  // Specify the correct culture name

    private Animator animator;

    public GraphChart graphChart;
    /// <summary>
    /// Peak use of the selected object, set in ShowInfo before the chart is drawn; it scales the
    /// battery series and sets the vertical range in UpdateGrafiek.
    /// </summary>
    double viewMax_TotaalVermogen;

    [SerializeField] public TMP_Dropdown seizoenSelectieDropDown;
    [SerializeField] private Button batteryToggle;
    private bool batteryIsOn;

    [SerializeField] private TMP_Dropdown batteryInput;
    [SerializeField] private Button thermostatToggle;
    private bool thermostatIsOn;

    [SerializeField] private Button applyMeasuresToAllButton;

    //aangepaste Tb-lading
    private Dictionary<DateTime, double> aangepasteTblading = new Dictionary<DateTime, double>(8760);

    private void Awake()
    {
        // Adds a CanvasGroup when the measures panel lacks one. Awake runs before OnEnable, so the
        // group exists before any pause event can reach HandlePaused or HandleResumed.
        _measuresCG = measures.GetComponent<CanvasGroup>();
        if (_measuresCG == null) { _measuresCG = measures.AddComponent<CanvasGroup>(); }
    }

    void Start()
    {
        animator = GetComponent<Animator>();


        // A season change is passed to the holon view rather than handled here.
        seizoenSelectieDropDown.onValueChanged.AddListener(delegate
        {
            ui_ShowHolonInfo.UpdateSeizoen(seizoenSelectieDropDown.value);
        });

        applyMeasuresToAllButton.onClick.AddListener(delegate
        {
            updateObjectData.UpdateMaatregelenConfigNaarVergelijkbareObjecten();
        });



        // The three special measure panels start hidden; ShowInfo turns on only the one that fits
        // the selected object's type.
        measures_Energiehuis.SetActive(false);
        measures_Buurtbatterij.SetActive(false);
        measures_BuurtbatterijSlider.SetActive(false);
    }

    /// <summary>
    /// Does a linear search of the inventory and acts on the first entry whose ID matches. If
    /// nothing matches, only the ID is stored, the info area is shown and the battery caption
    /// hidden, and the rest of the panel keeps its old content.
    /// </summary>
    public void ShowInfo(int ID)
    {
        selectedObjectID = ID;
        if (!infoArea.activeSelf)
        {
            infoArea.SetActive(true);
        }

        curtBattDescription.SetActive(false);

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (ID == activeInventory.Container[i].ID)
            {
                objectSubtitle.text = activeInventory.Container[i].systemObjectName;
                objectTitle.text = activeInventory.Container[i].givenObjectName;
                objectDescription.text = activeInventory.Container[i].beschrijving;

                // The index [1] counts inactive children as well, because true is passed, so the
                // amount lands on the second text element under the finance KPI object.
                financeKPI.GetComponentsInChildren<TextMeshProUGUI>(true)[1].text = "€ " + activeInventory.Container[i].totaleInvestering.ToString("N0", culture);

                verbruikKPI.GetComponentInChildren<TextMeshProUGUI>().text = activeInventory.Container[i].jaarlijkseVerbruikTotaal.ToString("N0", culture) + " kWh";
                opwekKPI.GetComponentInChildren<TextMeshProUGUI>().text = activeInventory.Container[i].jaarlijkseOpwekTotaal.ToString("N0", culture) + " kWh";

                // The four dwelling types get the standard measure set: solar, home battery and
                // thermostat.
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning
                    || activeInventory.Container[i].objectType == objectType.TweeOnderEenKap
                    || activeInventory.Container[i].objectType == objectType.Vrijstaand
                    || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    measures_Energiehuis.SetActive(false);
                    measures_Buurtbatterij.SetActive(false);
                    measures_BuurtbatterijSlider.SetActive(false);

                    measures.SetActive(true);
                    // The measure buttons are found by child position: first solar, second
                    // battery, third thermostat. Reordering them in the hierarchy would wire the
                    // wrong measure.
                    GameObject measureContent = measures.transform.GetChild(0).gameObject;
                    GameObject zon = measureContent.transform.GetChild(0).gameObject;
                    GameObject batterij = measureContent.transform.GetChild(1).gameObject;
                    GameObject thermostaat = measureContent.transform.GetChild(2).gameObject;

                    applyMeasuresToAllButton.GetComponentInChildren<TextMeshProUGUI>().text = "Pas maatregelen toe op alle woningen van dit type";


                    // Each measure is clickable only once the game flow has unlocked its key. When
                    // it is unlocked, the toggle is reset from the object's stored panel count,
                    // battery capacity or thermostat behaviour flag.
                    if (gameFlowManager.IsUnlocked("zonOpDak"))
                    {
                        zon.transform.GetChild(zon.transform.childCount - 1).gameObject.SetActive(false);
                        zon.GetComponent<MeasureToggle>().ResetMeasureUI("Maatregel_Tech_Zon", activeInventory.Container[i].aantalPanelenPerWooneenheid, 0, false);
                        zon.GetComponent<Button>().interactable = true;
                    }
                    else
                    {
                        zon.GetComponent<Button>().interactable = false;
                    }

                    if (gameFlowManager.IsUnlocked("thuisbatterij"))
                    {
                        batterij.transform.GetChild(zon.transform.childCount - 1).gameObject.SetActive(false);
                        batterij.GetComponent<MeasureToggle>().ResetMeasureUI("Maatregel_Tech_Batterij", 0, activeInventory.Container[i].thuisbatterijCapaciteit, false);
                        batterij.GetComponent<Button>().interactable = true;
                    }
                    else
                    {
                        batterij.GetComponent<Button>().interactable = false;
                    }

                    if (gameFlowManager.IsUnlocked("graadjeLager"))
                    {
                        thermostaat.transform.GetChild(zon.transform.childCount - 1).gameObject.SetActive(false);
                        thermostaat.GetComponent<MeasureToggle>().ResetMeasureUI("Maatregel_Gedrag_Verwarming", 0, 0, activeInventory.Container[i].gedrag_thermostaat);
                        thermostaat.GetComponent<Button>().interactable = true;
                    }
                    else
                    {
                        thermostaat.GetComponent<Button>().interactable = false;
                    }
                }

                else if (activeInventory.Container[i].objectType == objectType.Energiehuis)
                {
                    // Energy houses hide the info area and show their own measure panel on top of
                    // the general measures panel.
                    infoArea.SetActive(false);
                    measures.SetActive(true);
                    measures_Energiehuis.SetActive(true);
                    measures_BuurtbatterijSlider.SetActive(false);
                }
                else if (activeInventory.Container[i].objectType == objectType.Buurtbatterij)
                {
                    // The neighbourhood battery swaps the measures panel for a caption and a
                    // slider, and the slider starts from the object's stored battery capacity.
                    infoArea.SetActive(false);

                    curtBattDescription.SetActive(true);
                    curtBattDescription.GetComponent<TextMeshProUGUI>().text = "Buurtbatterij\nactief";

                    measures_Energiehuis.SetActive(false);
                    measures_BuurtbatterijSlider.SetActive(true);
                    measures_BuurtbatterijSlider.GetComponent<UI_BuurtbatterijSlider>().UpdateValueOnOpen(activeInventory.Container[i].thuisbatterijCapaciteit);

                    measures.SetActive(false);
                }
                else
                {
                    measures_Energiehuis.SetActive(false);
                    measures_Buurtbatterij.SetActive(false);
                    measures_BuurtbatterijSlider.SetActive(false);
                    measures.SetActive(false);
                }

                // Finance is shown in game mode 0 always, and in game mode 1 only once the mission
                // completion values add up to at least 3. For example, {1, 0, 1, 1} sums to 3 and
                // shows it.
                if ((gameFlowManager.missionsCompleted.Sum() >= 3 && gameFlowManager.gameModeActive == 1) || gameFlowManager.gameModeActive == 0) 
                    financeKPI.SetActive(true);
                else
                    financeKPI.SetActive(false);

                // A dropdown value of -1 is replaced by 1 without firing onValueChanged, so the
                // season listener in Start is not triggered from here.
                if (seizoenSelectieDropDown.value == -1)
                {
                    seizoenSelectieDropDown.SetValueWithoutNotify(1);
                }
                // The peak must be stored before UpdateSeizoenExt runs, because UpdateGrafiek
                // reads it to scale the chart.
                viewMax_TotaalVermogen = activeInventory.Container[i].maxVerbruik;
                UpdateSeizoenExt(ui_ShowHolonInfo.weekToShow);

                break;


            }

        }



    }
    /// <summary>
    /// Shows the neighbourhood battery panel without an inventory lookup: the title and description
    /// are cleared and the slider opens at a fixed value instead of a stored capacity.
    /// </summary>
    public void ShowInfoBuurtBatterij()
    {
        if (!infoArea.activeSelf)
        {
            infoArea.SetActive(true);
        }

        curtBattDescription.SetActive(false);

        objectSubtitle.text = "Buurtbatterij";
        objectTitle.text = "";
        objectDescription.text = "";

        infoArea.SetActive(false);
        curtBattDescription.SetActive(true);
        curtBattDescription.GetComponent<TextMeshProUGUI>().text = "Buurtbatterij\nactief";

        measures_Energiehuis.SetActive(false);
        measures_BuurtbatterijSlider.SetActive(true);
        measures_BuurtbatterijSlider.GetComponent<UI_BuurtbatterijSlider>().UpdateValueOnOpen(50000);

        measures.SetActive(false);
    }


    /// <summary>
    /// Takes one of two paths. With battery data, it draws household net use plus battery charge,
    /// rescaled to the peak-use range. Without it, it draws only the one series, with the view
    /// fitted to that week's extremes. The year is fixed at 2024.
    /// </summary>
    public void UpdateGrafiek(Dictionary<DateTime, double> data, Dictionary<DateTime, double> tb_data, int weekNumber, int aantalEenheden)
    {
        if (tb_data != null)
        {
            List<double> weeklyData = GetWeeklyData(data, 2024, weekNumber); //haal de waardes van je aangekozen woning op
            List<double> weeklyDataThuisbatterij = GetWeeklyData(tb_data, 2024, weekNumber);
            bool TB_actief = false;
            // The battery series is drawn only if its weekly values sum to something other than
            // zero.
            if (weeklyDataThuisbatterij.Sum() != 0)
                TB_actief = true;

            double batterijCapaciteit = 0;
            var woningID = selectedObjectID;
            // Looks up the selected object's battery capacity to turn the charge into a fraction
            // of it.
            for (int i = 0; i < activeInventory.Container.Count; i++)
            {
                if (woningID == activeInventory.Container[i].ID)
                {
                    batterijCapaciteit = activeInventory.Container[i].thuisbatterijCapaciteit;
                    break;
                }
            }
            // Guard against division by zero
            if (batterijCapaciteit <= 0.000001)
                batterijCapaciteit = 1.0;

            // A local copy of the peak, floored to 1, so a zero or negative peak still gives a
            // visible scale.
            double viewMax_TotaalVermogenSafe = viewMax_TotaalVermogen;
            if (viewMax_TotaalVermogenSafe <= 0.000001)
                viewMax_TotaalVermogenSafe = 1.0;

            graphChart.DataSource.StartBatch();

            graphChart.DataSource.ClearCategory("Energie Huishouden");
            graphChart.DataSource.ClearCategory("Thuisbatterij");
            graphChart.DataSource.ClearCategory("Player 1");
            graphChart.DataSource.ClearCategory("Player 2");
            for (int i = 0; i < weeklyData.Count; i++)
            {
                double value = (weeklyData[i]);
                // Indexes the battery list at the same position as the household list, so tb_data
                // needs at least as many entries in that week as data. For example, 5 kWh charge
                // with capacity 10 gives 0.5, and with a peak of 4 it is plotted at 2.
                double batterijLading = weeklyDataThuisbatterij[i] / batterijCapaciteit; // converts naar factor tussen 0-1
                if(batterijLading < 0)
                {
                    batterijLading = 0;
                }
                if (batterijLading > 1)
                {
                    batterijLading = 1;
                }

                double batterijLadingTotaal = viewMax_TotaalVermogenSafe * batterijLading;

                graphChart.DataSource.AddPointToCategory("Energie Huishouden", i, value);
                if (TB_actief == true)
                {
                    graphChart.DataSource.AddPointToCategory("Thuisbatterij", i, batterijLadingTotaal); //kan niet negatief zijn
                }
            }

            graphChart.DataSource.EndBatch();

            // The view is symmetric around zero and 5% wider than the peak. For example, a peak of
            // 4 gives 4.2, so the axis runs from -4.2 to 4.2.
            double viewMax_TotaalVermogenPerVierdag = 1 * viewMax_TotaalVermogen * 1.05;
            if (viewMax_TotaalVermogenPerVierdag <= 0.000001)
                viewMax_TotaalVermogenPerVierdag = 1.0;
            graphChart.DataSource.VerticalViewSize = viewMax_TotaalVermogenPerVierdag * 2;
            graphChart.DataSource.VerticalViewOrigin = -viewMax_TotaalVermogenPerVierdag;
        }
        else
        {
            // Draws when data is null (only to print the error) or when its values do not sum to
            // zero. A zero total skips to the branch that just clears the two series.
            if (data == null || data.Values.Sum() != 0)
            {
                if (data != null)
                {
                    List<double> weeklyData = GetWeeklyData(data, 2024, weekNumber); //haal de waardes van je aangekozen woning op
                    graphChart.DataSource.StartBatch();
                    graphChart.DataSource.ClearCategory("Energie Huishouden");
                    graphChart.DataSource.ClearCategory("Thuisbatterij");
                    graphChart.DataSource.ClearCategory("Player 1");
                    graphChart.DataSource.ClearCategory("Player 2");
                    for (int i = 0; i < weeklyData.Count; i++)
                    {
                        double value = (weeklyData[i]);

                        graphChart.DataSource.AddPointToCategory("Energie Huishouden", i, value);

                    }

                    graphChart.DataSource.EndBatch();
                    // Uses the larger of the highest value and the size of the lowest. For
                    // example, -3 to 5 gives 5, a view size of 11 and an origin of -5.5. Max and
                    // Min need at least one entry in the week.
                    double max = weeklyData.Max();
                    if ((weeklyData.Min() * -1) > max)
                    {
                        max = (weeklyData.Min() * -1);
                    }
                    graphChart.DataSource.VerticalViewSize = max * 2.2;
                    graphChart.DataSource.VerticalViewOrigin = graphChart.DataSource.VerticalViewSize * -0.5;
                }
                else
                    print("FOUT: geen data beschikbaar voor grafiekweergave");
            }
            else
            {
                // This branch clears the categories without StartBatch/EndBatch and does not touch
                // the vertical view.
                graphChart.DataSource.ClearCategory("Energie Huishouden");
                graphChart.DataSource.ClearCategory("Thuisbatterij");
            }
        }

    }


    /// <summary>
    /// Redraws the selected object for another week. Dwellings pass their hourly net series and
    /// battery charge. Any other type passes its hourly generation series through MultiplyData with
    /// -1 and gives null battery data, which sends UpdateGrafiek to the single-series branch.
    /// </summary>
    public void UpdateSeizoenExt(int weekNumber)
    {
        var woningID = selectedObjectID;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (woningID == activeInventory.Container[i].ID)
            {
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning
                    || activeInventory.Container[i].objectType == objectType.TweeOnderEenKap
                    || activeInventory.Container[i].objectType == objectType.Vrijstaand
                    || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    UpdateGrafiek(activeInventory.Container[i].totaalNettoPerUur, activeInventory.Container[i].tb_lading, weekNumber, activeInventory.Container[i].aantalEenheden);
                }
                else
                {
                    var nieuweInvoer = energyProfileData.MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);
                    UpdateGrafiek(nieuweInvoer, null, weekNumber, activeInventory.Container[i].aantalEenheden);

                }

                break;
            }
        }
    }

    /// <summary>
    /// Zet de dropdown op de gegeven waarde zonder een wijzigingsevent te versturen.
    /// </summary>
    public void RefreshDropdownValue(int value)
    {
        if(seizoenSelectieDropDown == null)
        {
            return;
        }
        seizoenSelectieDropDown.SetValueWithoutNotify(value);
        seizoenSelectieDropDown.RefreshShownValue();
    }

    /// <summary>
    /// Returns the values whose date falls between the Monday and Sunday of the given ISO week, in
    /// the dictionary's enumeration order, not sorted by key. Hourly data for a full week yields
    /// 168 values.
    /// </summary>
    public List<double> GetWeeklyData(Dictionary<DateTime, double> data, int year, int weekNumber)
    {
        List<double> weeklyData = new List<double>();

        // Calculate the start and end date of the week
        DateTime startOfWeek = ISOWeek.ToDateTime(year, weekNumber, DayOfWeek.Monday);
        DateTime endOfWeek = startOfWeek.AddDays(6);

        // Iterate through the dictionary and filter entries within the week range
        foreach (var kvp in data)
        {
            // Comparing only the Date parts keeps every hour of the Sunday, because endOfWeek is
            // that Sunday at midnight.
            if (kvp.Key.Date >= startOfWeek && kvp.Key.Date <= endOfWeek)
            {
                weeklyData.Add(kvp.Value);
            }
        }

        return weeklyData;
    }

    /// <summary>
    /// Sets the animator's "open" flag only when it is not already set; ClosePanel mirrors this for
    /// clearing it.
    /// </summary>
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
        }
    }
    /// <summary>
    /// Shared helper that toggles a whole canvas group. Its opacity is always reset to fully
    /// visible, so paused controls look the same but do not react.
    /// </summary>
    public static class UIUtils
    {
        public static void SetCanvasGroupInteractable(CanvasGroup cg, bool interactable)
        {
            // Unity's bool conversion also treats a destroyed group as absent, so calls after
            // teardown do nothing.
            if (!cg) return;
            cg.alpha = 1f; // keep visuals unless you want to dim
            cg.interactable = interactable; // buttons/sliders/inputs honor this
            // Turning off raycast blocking also lets clicks pass through the group to whatever
            // lies beneath it.
            cg.blocksRaycasts = interactable; // optional
        }
    }
    /// <summary>
    /// While paused, the measures panel stays visible but does not take input.
    /// </summary>
    private void HandlePaused() => UIUtils.SetCanvasGroupInteractable(_measuresCG, false);
    private void HandleResumed() => UIUtils.SetCanvasGroupInteractable(_measuresCG, true);

    private void OnEnable()
    {
        // The subscriptions are on static events, so they are added while enabled and removed in
        // OnDisable. Otherwise a disabled or destroyed panel would keep receiving pause callbacks.
        PauseManager.OnPaused += HandlePaused;
        PauseManager.OnResumed += HandleResumed;
    }

    private void OnDisable()
    {
        PauseManager.OnPaused -= HandlePaused;
        PauseManager.OnResumed -= HandleResumed;
    }
}

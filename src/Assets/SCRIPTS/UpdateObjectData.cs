/*
 * Keeps a list of placed objects, the active inventory, in step with the energy model. Placing an
 * object copies a template slot from the available inventory, gives it a new ID and fills its
 * hourly consumption and generation series, costs and totals from EnergyProfileData. Most UI
 * handlers read the selected ID from UI_ShowObjectInfo, change one setting on the matching slot
 * and then recompute that slot through UpdateObjectActiveInventoryData, which also refreshes the
 * info panel and reruns the holon calculation. A quieter variant does the same recompute without
 * that refresh, so a batch can update many slots and refresh once at the end. Removal and reset
 * destroy scene objects and rebuild the neighbourhood battery total that HolonManager reads.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityEngine;


/// <summary>
/// Most public methods act on the slot whose ID equals showObjectInfo.selectedObjectID, so that
/// selection must be set before a UI handler fires. Slots are matched by ID value, and the
/// recompute loops do not stop at the first hit, so two slots sharing an ID would both be
/// recomputed.
/// </summary>
public class UpdateObjectData : MonoBehaviour
{
    /// <summary>
    /// Placed objects, one InventorySlot each. Every calculation below reads and writes these slots
    /// in place, and the list is also scanned for Buurtbatterij slots to total the shared battery
    /// capacity.
    /// </summary>
    [SerializeField]
    public InventoryObject activeInventory;
    /// <summary>
    /// Template slots, looked up by systemObjectName when an object is placed. Name, type,
    /// description, investment and unit count are copied from the matching template into the new
    /// active slot, and the template itself is only read.
    /// </summary>
    [SerializeField]
    InventoryObject availableInventory;
    /// <summary>
    /// Used only in Start, to reach the GameObject that carries HolonManager.
    /// </summary>
    DataManager dataManager;
    /// <summary>
    /// Told to lock the Energiehuis when one is placed or rebuilt, and to unlock it when one is
    /// removed.
    /// </summary>
    [SerializeField]
    private GameFlowManager gameFlowManager;
    /// <summary>
    /// Receives the summed Buurtbatterij capacity and is asked to recalculate holons after changes
    /// that affect them.
    /// </summary>
    HolonManager holonManager;
    /// <summary>
    /// Source of every profile, factor and cost formula used here. All hourly series are
    /// dictionaries keyed by DateTime and are combined per key by its helpers.
    /// </summary>
    EnergyProfileData energyProfileData;
    /// <summary>
    /// Holds the currently selected object's ID and draws the info panel and the graphs.
    /// </summary>
    UI_ShowObjectInfo showObjectInfo;

    /// <summary>
    /// Wired in Start so that every edit renames the selected object.
    /// </summary>
    [SerializeField]
    TMP_InputField objectNameInputField;
    [SerializeField]
    TMP_Dropdown holonDropDown;
    [SerializeField]
    TMP_InputField batterijInput;
    /// <summary>
    /// Switched off when an Energiehuis is removed.
    /// </summary>
    [SerializeField]
    MeasureToggleGebied measureToggleGebied;

    /// <summary>
    /// Highlight colours for holon dropdown values 0 to 3, applied in UpdateHolon. Any other
    /// dropdown value falls back to white there.
    /// </summary>
    private Color holon1Color = new Color(0.384f, 0.435f, 0.278f, 1f);
    private Color holon2Color = new Color(0.941f, 0.743f, 0.47f, 1f);
    private Color holon3Color = new Color(0.643f, 0.706f, 0.396f, 1f);
    private Color holon4Color = new Color(0.96f, 0.925f, 0.835f, 1f);

    /// <summary>
    /// Looks up its collaborators once. DataManager and EnergyProfileData must sit on this same
    /// GameObject, and a GameObject tagged ObjectPanel must exist with UI_ShowObjectInfo. If one is
    /// absent, Start itself fails at that lookup. Every other method relies on these fields, so
    /// none of them should run before Start.
    /// </summary>
    private void Start()
    {
        dataManager = GetComponent<DataManager>();
        holonManager = dataManager.gameObject.GetComponent<HolonManager>();
        energyProfileData = GetComponent<EnergyProfileData>();

        // Zoek het object dat het bevat
        showObjectInfo = GameObject.FindWithTag("ObjectPanel").GetComponent<UI_ShowObjectInfo>();

        // The anonymous delegate ignores the string the event supplies and reads the field's text
        // itself, so each keystroke rewrites the selected slot's stored name and its label.
        objectNameInputField.onValueChanged.AddListener(delegate { UpdateInventoryObjectTitle(objectNameInputField); });
    }

    //Retourneert het hoogste ID in de inventaris
    public int CheckHighestIdInventory()
    {
        // Starting from 0 means an empty inventory returns 0 and IDs of zero or below never win.
        // For slot IDs 3, 7 and 5 the loop returns 7.
        int highestID = 0;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (highestID < activeInventory.Container[i].ID)
                highestID = activeInventory.Container[i].ID;
        }

        return highestID;
    }

    /// <summary>
    /// Counter behind slot IDs. StoreInActiveInventory increments it before use, so the first
    /// placed object gets 1 and ID 0 stays free to mark a slot that has not been filled yet.
    /// ResetCurrentGameBeforeLoad sets it back to 0.
    /// </summary>
    public int lastGivenID = 0;
    /// <summary>
    /// Set when an Energiehuis slot is created or rebuilt and cleared when one is removed. It
    /// mirrors the lock state sent to gameFlowManager.
    /// </summary>
    public bool energiehuisPlaced = false;

    /// <summary>
    /// Returns the counter as it stands. After a placement that equals the ID just handed out, not
    /// the next one: after the first placement it returns 1.
    /// </summary>
    public int GetNextObjectId()
    {
        return lastGivenID;
    }
    //Deze functie wordt gebruikt om Placeable objecten te verwerken in de inventaris
    public void StoreInActiveInventory(string itemName)
    {
        // The counter goes up and a new slot is appended before the template search. The inner
        // loop below then fills the first slot whose ID is 0.
        lastGivenID = lastGivenID+1;
        activeInventory.Container.Add(new InventorySlot());

        // Compares the requested name with each template's systemObjectName as text. Only the
        // first matching template is used, because the method returns right after filling a slot.
        for (int i = 0; i < availableInventory.Container.Count; i++)
        {
            if (itemName == availableInventory.Container[i].systemObjectName.ToString())
            {
                for (int j = 0; j < activeInventory.Container.Count; j++)
                {
                    // An ID of 0 marks a slot that has not been filled yet.
                    if (activeInventory.Container[j].ID == 0)
                    {
                        //Dit is belangrijke statistiek die wordt gebruikt om te bepalen welk object in de inventaris moet worden verwerkt
                        activeInventory.Container[j].systemObjectName = availableInventory.Container[i].systemObjectName;
                        //Object ID wordt gebruik om elk geplaatste object uniek in de inventory te krijgen, zodat ze correct te onderscheiden zijn
                        // id gaat 0,1,2,3,4,5,6, max van een heel getal
                        activeInventory.Container[j].ID = lastGivenID;
                        // New objects start in holon 0, which is the first dropdown entry handled
                        // in UpdateHolon.
                        activeInventory.Container[j].holonID = 0;
                        activeInventory.Container[j].objectType = availableInventory.Container[i].objectType;

                        //Grafieken worden geupdate in de UI panel(ui_showinfoproperty)
                        activeInventory.Container[j].beschrijving = availableInventory.Container[i].beschrijving;
                        // Investment and unit count start from the template values. The recompute
                        // at the end of this branch overwrites totaleInvestering with the sum of
                        // the slot's own investment fields.
                        activeInventory.Container[j].totaleInvestering = availableInventory.Container[i].totaleInvestering;
                        activeInventory.Container[j].aantalEenheden = availableInventory.Container[i].aantalEenheden;

                        //=======LOGICA VOOR ELKE OBJECT IN HET SCRIPT: ENERGIEPROFIEL=======\\
                        //Verbruiks Profiel
                        if (activeInventory.Container[j].objectType == objectType.Tussenwoning || activeInventory.Container[j].objectType == objectType.AppartementenComplex)
                        {
                            
                            //totaal verbruik per woning: verbruiksprofiel * tussenwoning factor + warmtepomp verbruik fractie * tussenwoning factor
                            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                            // For each timestamp, house consumption is the base household fraction
                            // times the house-type factor plus the heat-pump fraction times its
                            // own factor. For example, 0.5 × 2 plus 0.1 × 10 gives 2 for that
                            // hour. No thermostat factor is applied here, but the recompute at the
                            // end rebuilds this series and applies it when gedrag_thermostaat is
                            // set.
                            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningTussen_Factor);
                            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Tussenwoning_Factor);

                            verbruiksprofielen.Add(weekenddag);
                            verbruiksprofielen.Add(warmtepompDag);

                            activeInventory.Container[j].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);

                        }
                        else if (activeInventory.Container[j].objectType == objectType.TweeOnderEenKap)
                        {
                            //totaal verbruik per woning: verbruiksprofiel * tweeonder1kap factor + warmtepomp verbruik fractie * tweeonder1kap factor
                            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                            // The same two-part sum as above, using woning21Kap_Factor and
                            // warmtepomp_21Kap_Factor.
                            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woning21Kap_Factor);
                            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_21Kap_Factor);

                            verbruiksprofielen.Add(weekenddag);
                            verbruiksprofielen.Add(warmtepompDag);

                            activeInventory.Container[j].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                        }
                        else if (activeInventory.Container[j].objectType == objectType.Vrijstaand)
                        {

                            //totaal verbruik per woning: verbruiksprofiel * vrijstaande factor + warmtepomp verbruik fractie * vrijstaande factor
                            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                            // The same two-part sum, using woningVrijstaand_Factor and
                            // warmtepomp_Vrijstaand_Factor.
                            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningVrijstaand_Factor);
                            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Vrijstaand_Factor);

                            verbruiksprofielen.Add(weekenddag);
                            verbruiksprofielen.Add(warmtepompDag);

                            activeInventory.Container[j].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                        }


                        //Opwek Profiel

                        //KLEIN TURBINE Profiel

                        else if (activeInventory.Container[j].objectType == objectType.WindmolenKlein)
                        {
                            //totaal opwek per windmolen = windmolenvermogen fractie * windmolenklein factor
                            activeInventory.Container[j].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenKlein_Factor);

                            // Investment is the price per kW times the configured capacity, and
                            // yearly maintenance is a percentage of that investment. For example,
                            // 1000 per kW × 10 kW gives 10000, and 0.02 of that gives 200. The
                            // recompute at the end replaces both with CalcWindmolenInvestering,
                            // which also takes the unit count.
                            activeInventory.Container[j].windmolenK_investering = energyProfileData.windmolenKlein_InvesteringPerKw * energyProfileData.windmolenKCapaciteit;
                            activeInventory.Container[j].windmolenK_onderhoud = energyProfileData.windmolenKlein_OnderhoudsPercentage * activeInventory.Container[j].windmolenK_investering;
                        }


                        else if (activeInventory.Container[j].objectType == objectType.WindmolenGroot)
                        {
                            //totaal opwek per windmolen = windmolenvermogen fractie * windmolengroot factor
                            activeInventory.Container[j].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenGroot_Factor);

                            // The same investment and maintenance rule as the small turbine, using
                            // the WindmolenGroot price, capacity and percentage.
                            activeInventory.Container[j].windmolenG_investering = energyProfileData.windmolenGroot_InvesteringPerKw * energyProfileData.windmolenGCapaciteit;
                            activeInventory.Container[j].windmolenG_onderhoud = energyProfileData.windmolenGroot_OnderhoudsPercentage * activeInventory.Container[j].windmolenG_investering;
                        }

                        //Zonnepark thurinvalt Profiel
                        else if (activeInventory.Container[j].objectType == objectType.ZonneparkT)
                        {
                            //totaal opwek per zonnepark = zonneenergie fractie * factor panelen per hectare = * attributes van zonnepaneel(WP * PR)
                            activeInventory.Container[j].opwekPerUur = energyProfileData.MultiplyData
                                (energyProfileData.zonneEnergieFracties, 
                                energyProfileData.zonnePark_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                            // opwekPerUur holds the output of one hectare. The yearly total sums
                            // that series and scales it by the hectare count: 1200 per hectare
                            // over 3 hectares gives 3600. The hourly total is the same series
                            // scaled by 3 through the local MultiplyData.
                            activeInventory.Container[j].jaarlijkseOpwekTotaal = activeInventory.Container[j].opwekPerUur.Values.Sum() * activeInventory.Container[j].zonneparkT_aantalHectare;
                            activeInventory.Container[j].totaalOpwekPerUur = MultiplyData(activeInventory.Container[j].opwekPerUur, activeInventory.Container[j].zonneparkT_aantalHectare);
                        }

                        //Zonnepark Niet Insvaltend Profiel
                        else if (activeInventory.Container[j].objectType == objectType.ZonneparkNI)
                        {
                            //totaal opwek per zonnepark = zonneenergie fractie * factor panelen per hectare = * attributes van zonnepaneel(WP * PR)
                            activeInventory.Container[j].opwekPerUur = energyProfileData.MultiplyData
                                (energyProfileData.zonneEnergieFracties, 
                                energyProfileData.zonneParkNI_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                            // The same hectare scaling, using zonneparkNI_aantalHectare and the
                            // ZonneparkNI panel density.
                            activeInventory.Container[j].jaarlijkseOpwekTotaal = activeInventory.Container[j].opwekPerUur.Values.Sum() * activeInventory.Container[j].zonneparkNI_aantalHectare;
                            activeInventory.Container[j].totaalOpwekPerUur = MultiplyData(activeInventory.Container[j].opwekPerUur, activeInventory.Container[j].zonneparkNI_aantalHectare);
                        }

                        //Buurtbatterij Capaciteit
                        else if (activeInventory.Container[j].objectType == objectType.Buurtbatterij)
                        {
                            // The capacity is cast to int, so any fractional part is dropped. It
                            // is stored in thuisbatterijCapaciteit, the field that the battery
                            // totals below add up per Buurtbatterij slot.
                            activeInventory.Container[j].thuisbatterijCapaciteit = (int)energyProfileData.buurtBatterij_Capaciteit; 
                        }

                        else if (activeInventory.Container[j].objectType == objectType.Energiehuis)
                        {
                            // This only flags the placement and locks it. The Energiehuis gets no
                            // energy series in this method.
                            energiehuisPlaced = true;
                            gameFlowManager.LockEnergiehuis(true);
                        }

                        //Optelling van alle opwek en verbruik per huishouden per jaar
                        activeInventory.Container[j].jaarlijkseVerbruikPerHuishouden = activeInventory.Container[j].verbruikPerUur.Values.Sum();
                        // Generation is added onto the slot's existing value with += rather than
                        // assigned. The recompute that follows assigns this field again for
                        // housing and wind slots, but not for solar parks.
                        activeInventory.Container[j].jaarlijkseOpwekPerHuishouden += activeInventory.Container[j].opwekPerUur.Values.Sum();


                        // Recomputes totals, costs and net series for the new slot, shows its ID
                        // in the info panel and reruns holons. It must come after the fields above
                        // are filled, because it reads them.
                        UpdateObjectActiveInventoryData(activeInventory.Container[j].ID);


                        // Stops after the first filled slot, so a second template match or a
                        // second slot with ID 0 is not touched.
                        return;
                    }
                }

            }
        }
    }
    
    //Functie voor het updaten van de data in de inventaris object die in gebruik is
    //Zie het als een variafunctie op de eerste functie, waar bij het plaatsen voor de eerste keer deze andere data berekend,
    //kan de gebruiker door deze functie de aantal woning aanpassen bij de woning blokken en metingen weergeven die gepast zijn
    //bij het aantal woningen
    public void UpdateObjectActiveInventoryData(int id)
    {

        // The loop does not break, so every slot carrying this ID is recomputed. A slot type
        // outside the branches below, such as Buurtbatterij or Energiehuis, only gets its
        // investment and maintenance totals summed again.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (id == activeInventory.Container[i].ID)
            {

                if (activeInventory.Container[i].objectType == objectType.Tussenwoning || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {

                    //totaal verbruik per woning: verbruiksprofiel * tussenwoning factor + warmtepomp verbruik fractie * tussenwoning factor

                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> weekend = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningTussen_Factor);
                    verbruiksprofielen.Add(weekend);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Tussenwoning_Factor);
                    // The thermostat option scales only the heat-pump part, by
                    // energyProfileData.gedrag_thermostaat. With a factor of 0.9, a heat-pump hour
                    // of 1.0 becomes 0.9, while base household use is unchanged.
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);

                }
                else if (activeInventory.Container[i].objectType == objectType.TweeOnderEenKap)
                {

                    //totaal verbruik per woning: verbruiksprofiel * twee onder 1 kap factor + warmtepomp verbruik fractie * twee onder 1 kap factor
                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> weekend = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woning21Kap_Factor);
                    verbruiksprofielen.Add(weekend);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_21Kap_Factor);
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                }
                else if (activeInventory.Container[i].objectType == objectType.Vrijstaand)
                {

                    //totaal verbruik per woning: verbruiksprofiel * vrijstaande factor + warmtepomp verbruik fractie * vrijstaande factor
                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> test = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningVrijstaand_Factor);
                    verbruiksprofielen.Add(test);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Vrijstaand_Factor);
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                }

                // All housing types share everything after their consumption series. This block
                // turns per-household values into totals by multiplying by aantalEenheden, so 40
                // homes using 3000 each give a jaarlijkseVerbruikTotaal of 120000.
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning || activeInventory.Container[i].objectType == objectType.TweeOnderEenKap ||
                    activeInventory.Container[i].objectType == objectType.Vrijstaand || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    activeInventory.Container[i].jaarlijkseVerbruikPerHuishouden = activeInventory.Container[i].verbruikPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseVerbruikTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseVerbruikPerHuishouden;
                    activeInventory.Container[i].totaalVerbruikPerUur = MultiplyData(activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].aantalEenheden);

                    //totaal opwek per woning = zonneenergie fractie * factor panelen per woning = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData
                        (energyProfileData.zonneEnergieFracties, 
                        activeInventory.Container[i].aantalPanelenPerWooneenheid * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    // Rooftop output per home scales with aantalPanelenPerWooneenheid. With 0
                    // panels the factor passed in is 0, and with 6 panels it is six times the
                    // single-panel factor. The yearly figure is the sum of the hourly values.
                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);

                    //totaal netto = data verbruik en opwek van totaal nettoverbruik bij woning
                    activeInventory.Container[i].nettoPerUur = energyProfileData.SubtractDictionaries(activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].opwekPerUur);
                    (activeInventory.Container[i].nettoPerUur, activeInventory.Container[i].tb_lading) = energyProfileData.NetElectricityCalculation(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].thuisbatterijCapaciteit);
                    // nettoPerUur here is the per-home series returned by
                    // NetElectricityCalculation, together with the battery charge series
                    // tb_lading, computed from the home's thuisbatterijCapaciteit. Multiplying it
                    // by aantalEenheden gives the whole block's net series, which the monthly
                    // balance and the season graph use.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].nettoPerUur, activeInventory.Container[i].aantalEenheden);

                    //data voor hoeveel geld de buurt uitgeeft/krijgt
                    activeInventory.Container[i].zeroOnBalancePerMaand = energyProfileData.CalculateZeroBalancePerMonth(activeInventory.Container[i].totaalNettoPerUur);

                    //Investering Processing

                    //Puur Buurt Opwek Voorziening

                    (activeInventory.Container[i].zonneEnergie_investering, activeInventory.Container[i].zonneEnergie_onderhoud) = energyProfileData.CalcZonnepanelenInvestering(activeInventory.Container[i].aantalPanelenPerWooneenheid, activeInventory.Container[i].aantalEenheden);

                    //de is investeren in thuisbatterijen voor deze woningen en dus meetellen bij de totale investering
                    (activeInventory.Container[i].thuisbatterij_investering, activeInventory.Container[i].thuisbatterij_onderhoud) = energyProfileData.CalcThuisBatterijInvestering(activeInventory.Container[i].thuisbatterijCapaciteit, activeInventory.Container[i].aantalEenheden);

                    // Yearly cost spreads each investment over its depreciation term and adds
                    // yearly maintenance. For example, 20000 / 20 + 6000 / 10 + 100 + 50 gives
                    // 1750. The investments and maintenance come from the two Calc calls just
                    // above, which take the panel count or battery capacity together with the
                    // number of homes.
                    activeInventory.Container[i].jaarlijkseKosten = (
                        activeInventory.Container[i].zonneEnergie_investering / energyProfileData.zonneEnergie_Afschrijvingstermijn + //geld voor zonnepanelen per jaar uitgeven
                        activeInventory.Container[i].thuisbatterij_investering / energyProfileData.thuisBatterij_Afschrijvingstermijn +
                        activeInventory.Container[i].zonneEnergie_onderhoud +
                        activeInventory.Container[i].thuisbatterij_onderhoud);

                    //Grafieken worden geupdate in de UI panel(ui_showinfoproperty)

                    //berekeningen voor de grafieken 
                    activeInventory.Container[i].maxVerbruik = energyProfileData.BerekenTotaalVermogen(activeInventory.Container[i].totaalVerbruikPerUur);

                }
                else if (activeInventory.Container[i].objectType == objectType.WindmolenKlein)
                {
                    //totaal opwek per windmolen = windmolenvermogen fractie * windmolenklein factor
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenKlein_Factor);

                    // Per-turbine output is summed into the per-unit yearly figure and then scaled
                    // by aantalEenheden. For example, 3 turbines at 50000 each give a
                    // jaarlijkseOpwekTotaal of 150000.
                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);
                    // Generators have no consumption here, so their net series is the total output
                    // negated. An hour with 12 generated becomes -12 in totaalNettoPerUur.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].windmolenK_investering, activeInventory.Container[i].windmolenK_onderhoud) = energyProfileData.CalcWindmolenInvestering(energyProfileData.windmolenKCapaciteit, activeInventory.Container[i].aantalEenheden, true);

                    // Yearly cost is investment divided by the depreciation term, plus
                    // maintenance. With 100000 over 15 years and 2000 maintenance, that gives
                    // about 8667. The true passed to CalcWindmolenInvestering marks the small
                    // turbine.
                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].windmolenK_investering / energyProfileData.windmolenKlein_Afschrijvingstermijn) +
                        (activeInventory.Container[i].windmolenK_onderhoud);

                }

                else if (activeInventory.Container[i].objectType == objectType.WindmolenGroot)
                {
                    //totaal opwek per windmolen = windmolenvermogen fractie * windmolengroot factor
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenGroot_Factor);

                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);
                    // The same negation as for the small turbine: large-turbine output enters the
                    // net series with a minus sign.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].windmolenG_investering, activeInventory.Container[i].windmolenG_onderhoud) = energyProfileData.CalcWindmolenInvestering(energyProfileData.windmolenGCapaciteit, activeInventory.Container[i].aantalEenheden, false);

                    // The same cost rule, using the large-turbine depreciation term and the values
                    // from CalcWindmolenInvestering called with false.
                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].windmolenG_investering / energyProfileData.windmolenGroot_Afschrijvingstermijn) +
                        (activeInventory.Container[i].windmolenG_onderhoud);
                }

                else if (activeInventory.Container[i].objectType == objectType.ZonneparkT)
                {
                    //totaal opwek per park = zonneenergie fractie * factor panelen per park = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData
                        (energyProfileData.zonneEnergieFracties, 
                        energyProfileData.zonnePark_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    //Optelling van alle opwek en verbruik per huishouden per jaar
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].opwekPerUur.Values.Sum() * activeInventory.Container[i].zonneparkT_aantalHectare;
                    // Hours are scaled by zonneparkT_aantalHectare instead of aantalEenheden, so
                    // the hectare count set on the slot drives both the output and
                    // CalcZonneparkInvestering below.
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].zonneparkT_aantalHectare);
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].zonneparkT_investering, activeInventory.Container[i].zonneparkT_onderhoud) = energyProfileData.CalcZonneparkInvestering(activeInventory.Container[i].zonneparkT_aantalHectare, true);

                    // The boolean passed to CalcZonneparkInvestering is true for ZonneparkT and
                    // false for ZonneparkNI, and each park type divides by its own depreciation
                    // term.
                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].zonneparkT_investering / energyProfileData.zonnePark_Afschrijvingstermijn) +
                        (activeInventory.Container[i].zonneparkT_onderhoud);
                }

                else if (activeInventory.Container[i].objectType == objectType.ZonneparkNI)
                {
                    //totaal opwek per park = zonneenergie fractie * factor panelen per park = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData
                        (energyProfileData.zonneEnergieFracties, 
                        energyProfileData.zonneParkNI_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    //Optelling van alle opwek en verbruik per huishouden per jaar
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].opwekPerUur.Values.Sum() * activeInventory.Container[i].zonneparkNI_aantalHectare;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].zonneparkNI_aantalHectare);
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].zonneparkNI_investering, activeInventory.Container[i].zonneparkNI_onderhoud) = energyProfileData.CalcZonneparkInvestering(activeInventory.Container[i].zonneparkNI_aantalHectare, false);

                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].zonneparkNI_investering / energyProfileData.zonneParkNI_Afschrijvingstermijn) +
                        (activeInventory.Container[i].zonneparkNI_onderhoud);
                }

                // All six investment fields are summed whatever the slot type, so any field a type
                // never writes adds whatever it holds. For a housing block, this method fills only
                // the solar panel and home battery parts.
                activeInventory.Container[i].totaleInvestering = activeInventory.Container[i].zonneEnergie_investering +
                    activeInventory.Container[i].thuisbatterij_investering + activeInventory.Container[i].windmolenK_investering +
                    activeInventory.Container[i].windmolenG_investering +
                    activeInventory.Container[i].zonneparkT_investering + activeInventory.Container[i].zonneparkNI_investering;

                // Maintenance is summed across the same six categories, with the same rule as the
                // investment total above.
                activeInventory.Container[i].totaalOnderhoudPerJaar = activeInventory.Container[i].zonneEnergie_onderhoud +
                    activeInventory.Container[i].thuisbatterij_onderhoud + activeInventory.Container[i].windmolenK_onderhoud +
                    activeInventory.Container[i].windmolenG_onderhoud + activeInventory.Container[i].zonneparkT_onderhoud +
                    activeInventory.Container[i].zonneparkNI_onderhoud;
            }
        }

        //Totale buurtbatterij
        int buurtBatterijCapaciteit = 0;
        // After the per-slot work, the neighbourhood battery capacity is rebuilt from scratch over
        // all slots. Two Buurtbatterij slots of 200 and 300 give 500. Rebuilding the total,
        // instead of adjusting it, keeps it correct after any capacity edit.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].objectType == objectType.Buurtbatterij)
            {
                buurtBatterijCapaciteit = buurtBatterijCapaciteit + activeInventory.Container[i].thuisbatterijCapaciteit;
            }
        }
        holonManager.buurtbatterijCapaciteit = buurtBatterijCapaciteit;
        // The panel is refreshed for the ID passed in. Holons are recalculated only after
        // HolonManager has the new battery total.
        showObjectInfo.ShowInfo(id);

        holonManager.CalculateHolons();
    }
    
    //Zelfde berekening als UpdateObjectActiveInventoryData, maar zonder de UI bij te werken of de holons opnieuw te berekenen
    public void UpdateObjectActiveInventoryData_ONLY(int id)
    {

        // Does the same per-slot and battery-total work as UpdateObjectActiveInventoryData. Batch
        // callers use it for each secondary slot and end with one full call, so the panel and
        // holons refresh once.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (id == activeInventory.Container[i].ID)
            {

                if (activeInventory.Container[i].objectType == objectType.Tussenwoning || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {

                    //totaal verbruik per woning: verbruiksprofiel * tussenwoning factor + warmtepomp verbruik fractie * tussenwoning factor

                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> weekend = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningTussen_Factor);
                    verbruiksprofielen.Add(weekend);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Tussenwoning_Factor);
                    // The same thermostat scaling as the full update. The two methods must be
                    // changed together, since the batch path runs this one and the single-object
                    // path runs the other.
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);

                }
                else if (activeInventory.Container[i].objectType == objectType.TweeOnderEenKap)
                {

                    //totaal verbruik per woning: verbruiksprofiel * twee onder 1 kap factor + warmtepomp verbruik fractie * twee onder 1 kap factor
                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> weekend = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woning21Kap_Factor);
                    verbruiksprofielen.Add(weekend);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_21Kap_Factor);
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                }
                else if (activeInventory.Container[i].objectType == objectType.Vrijstaand)
                {

                    //totaal verbruik per woning: verbruiksprofiel * vrijstaande factor + warmtepomp verbruik fractie * vrijstaande factor
                    List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
                    Dictionary<System.DateTime, double> test = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningVrijstaand_Factor);
                    verbruiksprofielen.Add(test);
                    Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Vrijstaand_Factor);
                    if (activeInventory.Container[i].gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
                    verbruiksprofielen.Add(warmtepompDag);

                    activeInventory.Container[i].verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
                }

                // The housing totals, rooftop output, net series and costs below repeat the full
                // update step for step, including the aantalEenheden scaling.
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning || activeInventory.Container[i].objectType == objectType.TweeOnderEenKap ||
                    activeInventory.Container[i].objectType == objectType.Vrijstaand|| activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    activeInventory.Container[i].jaarlijkseVerbruikPerHuishouden = activeInventory.Container[i].verbruikPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseVerbruikTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseVerbruikPerHuishouden;
                    activeInventory.Container[i].totaalVerbruikPerUur = MultiplyData(activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].aantalEenheden);

                    //totaal opwek per woning = zonneenergie fractie * factor panelen per woning = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData
                        (energyProfileData.zonneEnergieFracties, 
                        activeInventory.Container[i].aantalPanelenPerWooneenheid * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);

                    //totaal netto = data verbruik en opwek van totaal nettoverbruik bij woning
                    activeInventory.Container[i].nettoPerUur = energyProfileData.SubtractDictionaries(activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].opwekPerUur);
                    (activeInventory.Container[i].nettoPerUur, activeInventory.Container[i].tb_lading) = energyProfileData.NetElectricityCalculation(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].verbruikPerUur, activeInventory.Container[i].thuisbatterijCapaciteit);
                    // The block's net series is the per-home net times aantalEenheden, as in the
                    // full update.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].nettoPerUur, activeInventory.Container[i].aantalEenheden);

                    //data voor hoeveel geld de buurt uitgeeft/krijgt
                    activeInventory.Container[i].zeroOnBalancePerMaand = energyProfileData.CalculateZeroBalancePerMonth(activeInventory.Container[i].totaalNettoPerUur);

                    //Investering Processing

                    //Puur Buurt Opwek Voorziening

                    (activeInventory.Container[i].zonneEnergie_investering, activeInventory.Container[i].zonneEnergie_onderhoud) = energyProfileData.CalcZonnepanelenInvestering(activeInventory.Container[i].aantalPanelenPerWooneenheid, activeInventory.Container[i].aantalEenheden);

                    //de is investeren in thuisbatterijen voor deze woningen en dus meetellen bij de totale investering
                    (activeInventory.Container[i].thuisbatterij_investering, activeInventory.Container[i].thuisbatterij_onderhoud) = energyProfileData.CalcThuisBatterijInvestering(activeInventory.Container[i].thuisbatterijCapaciteit, activeInventory.Container[i].aantalEenheden);

                    // Yearly cost is each investment divided by its depreciation term, plus both
                    // maintenance amounts, as in the full update.
                    activeInventory.Container[i].jaarlijkseKosten = (
                        activeInventory.Container[i].zonneEnergie_investering / energyProfileData.zonneEnergie_Afschrijvingstermijn + //geld voor zonnepanelen per jaar uitgeven
                        activeInventory.Container[i].thuisbatterij_investering / energyProfileData.thuisBatterij_Afschrijvingstermijn +
                        activeInventory.Container[i].zonneEnergie_onderhoud +
                        activeInventory.Container[i].thuisbatterij_onderhoud);

                    //Grafieken worden geupdate in de UI panel(ui_showinfoproperty)

                    //berekeningen voor de grafieken 
                    activeInventory.Container[i].maxVerbruik = energyProfileData.BerekenTotaalVermogen(activeInventory.Container[i].totaalVerbruikPerUur);

                }
                else if (activeInventory.Container[i].objectType == objectType.WindmolenKlein)
                {
                    //totaal opwek per windmolen = windmolenvermogen fractie * windmolenklein factor
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenKlein_Factor);

                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);
                    // Generator output is negated into the net series here too.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].windmolenK_investering, activeInventory.Container[i].windmolenK_onderhoud) = energyProfileData.CalcWindmolenInvestering(energyProfileData.windmolenKCapaciteit, activeInventory.Container[i].aantalEenheden, true);

                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].windmolenK_investering / energyProfileData.windmolenKlein_Afschrijvingstermijn) +
                        (activeInventory.Container[i].windmolenK_onderhoud);
                }

                else if (activeInventory.Container[i].objectType == objectType.WindmolenGroot)
                {
                    //totaal opwek per windmolen = windmolenvermogen fractie * windmolengroot factor
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenGroot_Factor);

                    activeInventory.Container[i].jaarlijkseOpwekPerHuishouden = activeInventory.Container[i].opwekPerUur.Values.Sum();
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].aantalEenheden * activeInventory.Container[i].jaarlijkseOpwekPerHuishouden;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].aantalEenheden);
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);

                    (activeInventory.Container[i].windmolenG_investering, activeInventory.Container[i].windmolenG_onderhoud) = energyProfileData.CalcWindmolenInvestering(energyProfileData.windmolenGCapaciteit, activeInventory.Container[i].aantalEenheden, false);

                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].windmolenG_investering / energyProfileData.windmolenGroot_Afschrijvingstermijn) +
                        (activeInventory.Container[i].windmolenG_onderhoud);
                }

                else if (activeInventory.Container[i].objectType == objectType.ZonneparkT)
                {



                    //totaal opwek per park = zonneenergie fractie * factor panelen per park = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.zonneEnergieFracties, 
                        energyProfileData.zonnePark_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    //Optelling van alle opwek en verbruik per huishouden per jaar
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].opwekPerUur.Values.Sum() * activeInventory.Container[i].zonneparkT_aantalHectare;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].zonneparkT_aantalHectare);
                    // The park's net series is its hectare-scaled output negated.
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);


                    (activeInventory.Container[i].zonneparkT_investering, activeInventory.Container[i].zonneparkT_onderhoud) = energyProfileData.CalcZonneparkInvestering(activeInventory.Container[i].zonneparkT_aantalHectare, true);

                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].zonneparkT_investering / energyProfileData.zonnePark_Afschrijvingstermijn) +
                        (activeInventory.Container[i].zonneparkT_onderhoud);
                }

                else if (activeInventory.Container[i].objectType == objectType.ZonneparkNI)
                {
                    

                    //totaal opwek per park = zonneenergie fractie * factor panelen per park = * attributes van zonnepaneel(WP * PR)
                    activeInventory.Container[i].opwekPerUur = energyProfileData.MultiplyData(energyProfileData.zonneEnergieFracties, 
                        energyProfileData.zonneParkNI_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

                    //Optelling van alle opwek en verbruik per huishouden per jaar
                    activeInventory.Container[i].jaarlijkseOpwekTotaal = activeInventory.Container[i].opwekPerUur.Values.Sum() * activeInventory.Container[i].zonneparkNI_aantalHectare;
                    activeInventory.Container[i].totaalOpwekPerUur = MultiplyData(activeInventory.Container[i].opwekPerUur, activeInventory.Container[i].zonneparkNI_aantalHectare);
                    activeInventory.Container[i].totaalNettoPerUur = MultiplyData(activeInventory.Container[i].totaalOpwekPerUur, -1);


                    (activeInventory.Container[i].zonneparkNI_investering, activeInventory.Container[i].zonneparkNI_onderhoud) = energyProfileData.CalcZonneparkInvestering(activeInventory.Container[i].zonneparkNI_aantalHectare, false);

                    activeInventory.Container[i].jaarlijkseKosten =
                        (activeInventory.Container[i].zonneparkNI_investering / energyProfileData.zonneParkNI_Afschrijvingstermijn) +
                        (activeInventory.Container[i].zonneparkNI_onderhoud);
                }

                activeInventory.Container[i].totaleInvestering = activeInventory.Container[i].zonneEnergie_investering +
                    activeInventory.Container[i].thuisbatterij_investering + activeInventory.Container[i].windmolenK_investering +
                    activeInventory.Container[i].windmolenG_investering +
                    activeInventory.Container[i].zonneparkT_investering + activeInventory.Container[i].zonneparkNI_investering;
 
                activeInventory.Container[i].totaalOnderhoudPerJaar = activeInventory.Container[i].zonneEnergie_onderhoud +
                    activeInventory.Container[i].thuisbatterij_onderhoud + activeInventory.Container[i].windmolenK_onderhoud +
                    activeInventory.Container[i].windmolenG_onderhoud + activeInventory.Container[i].zonneparkT_onderhoud +
                    activeInventory.Container[i].zonneparkNI_onderhoud;
            }
        }

        //Totale buurtbatterij
        int buurtBatterijCapaciteit = 0;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].objectType == objectType.Buurtbatterij)
            {
                buurtBatterijCapaciteit = buurtBatterijCapaciteit + activeInventory.Container[i].thuisbatterijCapaciteit;
            }
        }
        // Only the capacity field is set. Holons are not recalculated and the panel is not
        // refreshed, so a caller that needs them must make a full update afterwards.
        holonManager.buurtbatterijCapaciteit = buurtBatterijCapaciteit;
    }

    //Herberekent de afgeleide velden van het inventarisslot op index i
    private void RebuildSlotDerivedFields(int i)
    {
        // Rebuilds one slot by list index, not by ID. slot refers to the same object stored in the
        // list, so writes through it change the stored slot.
        print($"Rebuilding slot derived fields for {i}");
        var slot = activeInventory.Container[i];

        //=======LOGICA VOOR ELKE OBJECT IN HET SCRIPT: ENERGIEPROFIEL=======\\
        //Verbruiks Profiel
        lastGivenID++;

        if (slot.objectType == objectType.Tussenwoning || slot.objectType == objectType.AppartementenComplex)
        {
            //totaal verbruik per woning: verbruiksprofiel * tussenwoning factor + warmtepomp verbruik fractie * tussenwoning factor
            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningTussen_Factor);
            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Tussenwoning_Factor);

            // Unlike StoreInActiveInventory, this path applies the thermostat factor to the
            // heat-pump part before summing.
            if (slot.gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
            verbruiksprofielen.Add(weekenddag);
            verbruiksprofielen.Add(warmtepompDag);

            slot.verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);

        }
        else if (slot.objectType == objectType.TweeOnderEenKap)
        {
            //totaal verbruik per woning: verbruiksprofiel * tweeonder1kap factor + warmtepomp verbruik fractie * tweeonder1kap factor
            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woning21Kap_Factor);
            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_21Kap_Factor);

            if (slot.gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
            verbruiksprofielen.Add(weekenddag);
            verbruiksprofielen.Add(warmtepompDag);

            slot.verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
        }
        else if (slot.objectType == objectType.Vrijstaand)
        {

            //totaal verbruik per woning: verbruiksprofiel * vrijstaande factor + warmtepomp verbruik fractie * vrijstaande factor
            List<Dictionary<System.DateTime, double>> verbruiksprofielen = new List<Dictionary<System.DateTime, double>>();
            Dictionary<System.DateTime, double> weekenddag = energyProfileData.MultiplyData(energyProfileData.woningVerbruikFracties, energyProfileData.woningVrijstaand_Factor);
            Dictionary<System.DateTime, double> warmtepompDag = energyProfileData.MultiplyData(energyProfileData.woningWarmtepompFracties, energyProfileData.warmtepomp_Vrijstaand_Factor);

            if (slot.gedrag_thermostaat) warmtepompDag = energyProfileData.MultiplyData(warmtepompDag, energyProfileData.gedrag_thermostaat);
            verbruiksprofielen.Add(weekenddag);
            verbruiksprofielen.Add(warmtepompDag);

            slot.verbruikPerUur = energyProfileData.SumDictionaries(verbruiksprofielen);
        }


        //Opwek Profiel

        //KLEIN TURBINE Profiel

        else if (slot.objectType == objectType.WindmolenKlein)
        {
            //totaal opwek per windmolen = windmolenvermogen fractie * windmolenklein factor
            slot.opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenKlein_Factor);

            // The same price-per-kW and maintenance-percentage rule as at placement. The quiet
            // recompute at the end replaces both values through CalcWindmolenInvestering.
            slot.windmolenK_investering = energyProfileData.windmolenKlein_InvesteringPerKw * energyProfileData.windmolenKCapaciteit;
            slot.windmolenK_onderhoud = energyProfileData.windmolenKlein_OnderhoudsPercentage * slot.windmolenK_investering;
        }


        else if (slot.objectType == objectType.WindmolenGroot)
        {
            //totaal opwek per windmolen = windmolenvermogen fractie * windmolengroot factor
            slot.opwekPerUur = energyProfileData.MultiplyData(energyProfileData.windmolenFracties, energyProfileData.windmolenGroot_Factor);

            slot.windmolenG_investering = energyProfileData.windmolenGroot_InvesteringPerKw * energyProfileData.windmolenGCapaciteit;
            slot.windmolenG_onderhoud = energyProfileData.windmolenGroot_OnderhoudsPercentage * slot.windmolenG_investering;
        }

        //Zonnepark thurinvalt Profiel
        else if (slot.objectType == objectType.ZonneparkT)
        {
            //totaal opwek per zonnepark = zonneenergie fractie * factor panelen per hectare = * attributes van zonnepaneel(WP * PR)
            slot.opwekPerUur = energyProfileData.MultiplyData
                (energyProfileData.zonneEnergieFracties, energyProfileData.zonnePark_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

            // Per-hectare output is scaled by zonneparkT_aantalHectare, as at placement.
            slot.jaarlijkseOpwekTotaal = slot.opwekPerUur.Values.Sum() * slot.zonneparkT_aantalHectare;
            slot.totaalOpwekPerUur = MultiplyData(slot.opwekPerUur, slot.zonneparkT_aantalHectare);
        }

        //Zonnepark Niet Insvaltend Profiel
        else if (slot.objectType == objectType.ZonneparkNI)
        {
            //totaal opwek per zonnepark = zonneenergie fractie * factor panelen per hectare = * attributes van zonnepaneel(WP * PR)
            slot.opwekPerUur = energyProfileData.MultiplyData
                (energyProfileData.zonneEnergieFracties, 
                energyProfileData.zonneParkNI_PanelenPerHectare * energyProfileData.zonneEnergie_WattPiekPerPaneel * energyProfileData.zonneEnergie_Yield);

            slot.jaarlijkseOpwekTotaal = slot.opwekPerUur.Values.Sum() * slot.zonneparkNI_aantalHectare;
            slot.totaalOpwekPerUur = MultiplyData(slot.opwekPerUur, slot.zonneparkNI_aantalHectare);
        }

        //Buurtbatterij Capaciteit
        else if (slot.objectType == objectType.Buurtbatterij)
        {
            // The capacity is truncated to int and stored in the field that the battery total adds
            // up.
            slot.thuisbatterijCapaciteit = (int)energyProfileData.buurtBatterij_Capaciteit; 
        }

        else if (slot.objectType == objectType.Energiehuis)
        {
            // Rebuilding an Energiehuis slot sets the flag and locks the Energiehuis again, the
            // same as a new placement.
            energiehuisPlaced = true;
            gameFlowManager.LockEnergiehuis(true);
        }

        //Optelling van alle opwek en verbruik per huishouden per jaar
        slot.jaarlijkseVerbruikPerHuishouden = slot.verbruikPerUur.Values.Sum();
        // As at placement, generation is added onto the stored value rather than assigned.
        slot.jaarlijkseOpwekPerHuishouden += slot.opwekPerUur.Values.Sum();

        // Finishes with the quiet recompute, which leaves the info panel and holons for the caller
        // to refresh.
        UpdateObjectActiveInventoryData_ONLY(activeInventory.Container[i].ID);
    }


    //Functie om object uit de inventaris te halen 
    public void RemoveFromActiveInventory()
    {
        // Removes the object currently selected in the info panel, both from the scene and from
        // the inventory.
        int idToRemove = showObjectInfo.selectedObjectID;

        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("PlacedObject");

        for (int i = 0; i < gameObjects.Length; i++)
        {
            // Every tagged placed object with a matching ObjectStats.ID is destroyed. Unity
            // performs the destruction at the end of the frame, so these objects can still be
            // found until then.
            if (idToRemove == gameObjects[i].GetComponent<ObjectStats>().ID) Destroy(gameObjects[i]);
        }

        // FirstOrDefault gives null when no slot has this ID. List.Remove(null) then removes
        // nothing and returns false, so the battery and holon recompute below still run.
        InventorySlot itemToRemove = activeInventory.Container.FirstOrDefault(x => x.ID == idToRemove);

        if (itemToRemove != null)
        {
            // Removing an Energiehuis clears the flag, unlocks it in the game flow and switches
            // the measure toggle off.
            if (itemToRemove.objectType == objectType.Energiehuis)
            {
                energiehuisPlaced = false;
                gameFlowManager.LockEnergiehuis(false);
                measureToggleGebied.ToggleValueChanged(false);
            }
        }
        activeInventory.Container.Remove(itemToRemove);

        // The battery total is rebuilt from the remaining slots. With batteries of 200 and 300 and
        // the 300 one removed, HolonManager gets 200.
        int buurtBatterijCapaciteit = 0;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].objectType == objectType.Buurtbatterij)
            {
                buurtBatterijCapaciteit = buurtBatterijCapaciteit + activeInventory.Container[i].thuisbatterijCapaciteit;
            }
        }
        holonManager.buurtbatterijCapaciteit = buurtBatterijCapaciteit;
        // Holons are recalculated here, but the info panel is not refreshed.
        holonManager.CalculateHolons();
    }

    //Functie voor het opschonen van de wereldruimte, deze functie wordt gebruikt wanneer een lading geladen wordt in het verwijderen
    //huidige plaatsing en zijn ingevulde statistieken.
    public void ResetCurrentGameBeforeLoad()
    {
        // Clears the selection and restarts ID numbering at 0, so the next placement gets ID 1
        // again. The activeInventory list is not changed by this method.
        print("Resetting current game state before loading new game...");
        showObjectInfo.selectedObjectID = 0;
        lastGivenID = 0;

        // 1. Destroy all placed objects
        var allPlaced = FindObjectsOfType<ObjectStats>();
        // Only ObjectStats objects tagged PlacedObject are destroyed. Objects with ObjectStats
        // under another tag stay in the scene.
        foreach (var stats in allPlaced)
        {
            if (stats.CompareTag("PlacedObject"))
                Destroy(stats.gameObject);
        }

        // 2. Destroy all roads
        var allRoads = GameObject.FindGameObjectsWithTag("Road");
        // Every GameObject tagged Road is destroyed, whatever components it has.
        foreach (var road in allRoads)
        {
            Destroy(road);
        }

        // 3. Clear registry
        PlacedObjectRegistry.Instance?.ClearAll();

        // 4. Reset batterij capaciteit
        holonManager.buurtbatterijCapaciteit = 0;
    }


    //Deze zijn UI calls
    public void UpdateAantalWoningen(TMP_InputField input)
    {
        // int.TryParse leaves the unit count unchanged for input such as "abc" or an empty field,
        // but the recompute below still runs. Input "12" sets 12, and negative numbers parse and
        // are stored as they are.
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                if (int.TryParse(input.text, out int aantal))
                    activeInventory.Container[i].aantalEenheden = aantal;
                break;
            }
        }

        // This runs even when no slot has the selected ID. In that case it only rebuilds the
        // battery total, refreshes the panel and reruns holons.
        UpdateObjectActiveInventoryData(idToSearch);
    }

    //This only updates when the level is loaded
    public void UpdateObjectTitleAfterLoad(string name, int id)
    {
        // Shows a saved name on the label of placed object id after a load. It changes only the
        // label, not the slot's givenObjectName. A missing registry, object or label logs a
        // message and returns.
        if (PlacedObjectRegistry.Instance == null) { Debug.LogError("[UpdateObjectTitleAfterLoad] Registry Instance is null"); return; }

        if (!PlacedObjectRegistry.Instance.TryGet(id, out var obj) || obj == null)
        {
            Debug.LogWarning($"[TitleLoad] No object found for id={id}");
            return;
        }

        if (obj.Label == null)
        {
            Debug.LogWarning($"[UpdateObjectTitleAfterLoad] Found object id={id} but Label is null. obj={obj.gameObject.name}");
            return;
        }

        obj.ShowObjectName(name);               //Calls ShowObjectName so the label’s canvas knows we’re going active name
        obj.Label.ForceMeshUpdate();            //Tells that the container is active to show this name
        // The log reports whether the label's parent container ended up active.
        Debug.Log($"[AfterLoad] ID={id} name='{name}' stats.ID={obj.ID} containerActive={obj.Label.transform.parent.gameObject.activeSelf}");

    }


    /// <summary>
    /// Plays the upgrade effect on the selected object's scene instance. A missing registry, object
    /// or BuildingUpgradeEffect component logs a message and returns without throwing.
    /// </summary>
    public void TriggerBuildingUpgradeAnimation(BuildingUpgradeEffect.UpgradeType upgradeType)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        if (PlacedObjectRegistry.Instance == null)
        {
            Debug.LogError("[TriggerBuildingUpgradeAnimation] Registry Instance is null");
            return;
        }

        if (!PlacedObjectRegistry.Instance.TryGet(idToSearch, out var obj) || obj == null)
        {
            Debug.LogWarning($"[TriggerBuildingUpgradeAnimation] No placed object found for id={idToSearch}");
            return;
        }

        var effect = obj.gameObject.GetComponent<BuildingUpgradeEffect>();
        if (effect == null)
        {
            Debug.LogWarning($"[TriggerBuildingUpgradeAnimation] No BuildingUpgradeEffect on object id={idToSearch} ({obj.gameObject.name})");
            return;
        }

        effect.Trigger(upgradeType);
    }

    /// <summary>
    /// Runs on every change of the name field. The slot's givenObjectName is written first, so the
    /// stored name changes even if the registry lookup that follows fails and the label is not
    /// updated.
    /// </summary>
    public void UpdateInventoryObjectTitle(TMP_InputField input)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                activeInventory.Container[i].givenObjectName = input.text;//Gives the data a name: Its a string
                break;
            }
        }

        // The label update needs the registry instance, the object registered under the selected
        // ID and its Label. Each one that is absent logs a message and returns.
        if (PlacedObjectRegistry.Instance == null) { Debug.LogError("[UpdateInventoryObjectTitle] Registry Instance is null"); return; }

        if (!PlacedObjectRegistry.Instance.TryGet(idToSearch, out var obj) || obj == null)
        {
            Debug.LogWarning($"[UpdateInventoryObjectTitle] No placed object found for id={idToSearch}");
            return;
        }

        if (obj.Label == null)
        {
            Debug.LogWarning($"[UpdateInventoryObjectTitle] Found object id={idToSearch} but Label is null. obj={obj.gameObject.name}");
            return;
        }

        obj.ShowObjectName(input.text);     //Calls this method so the label’s canvas knows we’re going active name
        obj.Label.ForceMeshUpdate();        //Tells that the container is active to show this name
    }

    /// <summary>
    /// When off is true, the panel count is forced to 0. Otherwise the per-type table
    /// ZonOptiesPerType decides the count, and index picks an entry from it.
    /// </summary>
    public void UpdateAantalZonnepanelen(int index, bool off)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                if (off)
                {
                    activeInventory.Container[i].aantalPanelenPerWooneenheid = 0;
                }
                else
                {
                    // kijk op welk type object dit inventoryslot zit
                    var type = activeInventory.Container[i].objectType;

                    EnergyProfileData.ZonOpties opties;
                    // Types with no entry get 0 panels. An out-of-range index falls back to the
                    // first option: with Waarden of length 3, index 5 or -1 becomes 0, and the
                    // first value is used.
                    if (!EnergyProfileData.ZonOptiesPerType.TryGetValue(type, out opties))
                    {
                        // geen upgradebare zon voor dit type → geen panelen
                        activeInventory.Container[i].aantalPanelenPerWooneenheid = 0;
                    }
                    else
                    {
                        // veiligheid: clamp index
                        if (index < 0 || index >= opties.Waarden.Length)
                            index = 0;

                        // schrijf het juiste aantal panelen voor dit type
                        activeInventory.Container[i].aantalPanelenPerWooneenheid = opties.Waarden[index];
                    }
                }

                // Recomputes and returns at the first matching slot. If the selected ID matches no
                // slot, nothing is recomputed.
                UpdateObjectActiveInventoryData(idToSearch);
                return;
            }
        }
    }


    /// <summary>
    /// Sets the home battery capacity of the selected slot from the per-type table
    /// BatterijOptiesPerType. When off is true, the capacity is forced to 0.
    /// </summary>
    public void UpdateBatterijCapaciteit(int index, bool off)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                if (off)
                {
                    activeInventory.Container[i].thuisbatterijCapaciteit = 0;
                }
                else
                {
                    var type = activeInventory.Container[i].objectType;

                    EnergyProfileData.BatterijOpties opties;
                    // The same fallback rules as the panel options: no entry gives capacity 0, and
                    // an index outside Waarden uses the first entry.
                    if (!EnergyProfileData.BatterijOptiesPerType.TryGetValue(type, out opties))
                    {
                        activeInventory.Container[i].thuisbatterijCapaciteit = 0;
                    }
                    else
                    {
                        if (index < 0 || index >= opties.Waarden.Length)
                            index = 0;

                        activeInventory.Container[i].thuisbatterijCapaciteit = opties.Waarden[index];
                    }
                }

                // Recomputing feeds the new capacity into NetElectricityCalculation and
                // CalcThuisBatterijInvestering for housing slots.
                UpdateObjectActiveInventoryData(idToSearch);
                return;
            }
        }
    }


    /// <summary>
    /// Writes the raw input as the selected slot's capacity, with no range check. The recompute
    /// that follows sums all Buurtbatterij slots again, so HolonManager sees the change. The value
    /// goes into thuisbatterijCapaciteit, the same field that housing slots use for home batteries.
    /// </summary>
    public void UpdateBuurtBatterijCapaciteit(int input)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                activeInventory.Container[i].thuisbatterijCapaciteit = input;
                break;
            }
        }

        UpdateObjectActiveInventoryData(idToSearch);
    }

    /// <summary>
    /// Only the housing branches read gedrag_thermostaat, so the flag has no effect on the results
    /// of other types.
    /// </summary>
    public void UpdateGedragThermostaat(bool isOn)
    {
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                activeInventory.Container[i].gedrag_thermostaat = isOn;
                break;
            }
        }

        UpdateObjectActiveInventoryData(idToSearch);
    }

    /// <summary>
    /// Copies the selected slot's panel count, battery capacity and thermostat flag to every other
    /// slot of the same type. Each of those is recomputed quietly, and the selected slot gets a
    /// full update at the end, so the panel and holons refresh once. If the selected ID is not
    /// found, the defaults set here (Tussenwoning, 0, 0, false) are copied to every Tussenwoning
    /// slot.
    /// </summary>
    public void UpdateMaatregelenConfigNaarVergelijkbareObjecten()
    {
        int idToSearch = showObjectInfo.selectedObjectID;
        objectType type = objectType.Tussenwoning;
        int aantalPanelen = 0, thuisbatterijCapaciteit = 0;
        bool gedragThermostaat = false;
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                type = activeInventory.Container[i].objectType;
                aantalPanelen = activeInventory.Container[i].aantalPanelenPerWooneenheid;
                thuisbatterijCapaciteit = activeInventory.Container[i].thuisbatterijCapaciteit;
                gedragThermostaat = activeInventory.Container[i].gedrag_thermostaat;
                break;
            }
        }
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            // Skips the selected slot itself. Every other slot of that type gets the three values
            // before its recompute.
            if (activeInventory.Container[i].ID != idToSearch && activeInventory.Container[i].objectType == type)
            {
                activeInventory.Container[i].aantalPanelenPerWooneenheid = aantalPanelen;
                activeInventory.Container[i].thuisbatterijCapaciteit = thuisbatterijCapaciteit;
                activeInventory.Container[i].gedrag_thermostaat = gedragThermostaat;

                UpdateObjectActiveInventoryData_ONLY(activeInventory.Container[i].ID);

            }
        }
        UpdateObjectActiveInventoryData(idToSearch);
    }

    /// <summary>
    /// Stores the dropdown index as holonID on every slot with the selected ID, recolours the
    /// matching scene object and reruns the holon calculation. No energy values are recomputed
    /// here.
    /// </summary>
    public void UpdateHolon(TMP_Dropdown dropdown)
    {

        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++) //gets the value of the dropdown and inputs it into the inventory
        {
            if (idToSearch == activeInventory.Container[i].ID)
            {
                activeInventory.Container[i].holonID = dropdown.value;
            }
        }

        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("PlacedObject");

        Color holonColor = Color.white;
        // Dropdown values 0 to 3 map to the four holon colours. Any other value keeps white.
        switch (dropdown.value)
        {
            case 0: holonColor = holon1Color; break;
            case 1: holonColor = holon2Color; break;
            case 2: holonColor = holon3Color; break;
            case 3: holonColor = holon4Color; break;
        }

        for (int i = 0; i < gameObjects.Length; i++)
        {
            // The colour goes to the first Image found on or under the object's first child, so a
            // placed object must have at least one child for this line to work.
            if (idToSearch == gameObjects[i].GetComponent<ObjectStats>().ID)
                gameObjects[i].transform.GetChild(0).GetComponentInChildren<Image>().color = holonColor;
        }

        holonManager.CalculateHolons();
    }

    /// <summary>
    /// Redraws the selected object's graph for one season. Housing types pass their block net
    /// series and battery charge, while other types pass their total output and no charge series.
    /// </summary>
    public void UpdateSeizoen(TMP_Dropdown dropdown)
    {
        //selectedObjectID is set when the object is clicked therefor, the id is known on click
        int idToSearch = showObjectInfo.selectedObjectID;

        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            //if the selected objectID is the same as the <cur>ID attribute
            if (idToSearch == activeInventory.Container[i].ID)
            {
                // The third argument is 14, 27 or 41 for the first three dropdown entries in both
                // branches. For the winter entry, housing passes 3 and other types pass 1. A
                // dropdown value outside 0 to 3 draws nothing.
                if (activeInventory.Container[i].objectType == objectType.Tussenwoning || activeInventory.Container[i].objectType == objectType.TweeOnderEenKap ||
                    activeInventory.Container[i].objectType == objectType.Vrijstaand || activeInventory.Container[i].objectType == objectType.AppartementenComplex)
                {
                    //switch case for seasons in grafiek
                    switch (dropdown.value)
                    {
                        //voorjaar
                        case 0:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalNettoPerUur, activeInventory.Container[i].tb_lading, 14, activeInventory.Container[i].aantalEenheden);
                            break;
                        //zomer
                        case 1:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalNettoPerUur, activeInventory.Container[i].tb_lading, 27, activeInventory.Container[i].aantalEenheden);
                            break;
                        //herfst
                        case 2:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalNettoPerUur, activeInventory.Container[i].tb_lading, 41, activeInventory.Container[i].aantalEenheden);
                            break;
                        //winter
                        case 3:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalNettoPerUur, activeInventory.Container[i].tb_lading, 3, activeInventory.Container[i].aantalEenheden); //hier begon winter te tellen vanaf week 3 ipv week 1
                            break;
                    }
                }
                else
                {
                    //switch case for seasons in grafiek
                    switch (dropdown.value)
                    {
                        //voorjaar
                        case 0:
                            // Generator graphs pass null in place of the battery charge series,
                            // since only housing slots get tb_lading.
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalOpwekPerUur, null, 14, activeInventory.Container[i].aantalEenheden);
                            break;
                        //zomer
                        case 1:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalOpwekPerUur, null, 27, activeInventory.Container[i].aantalEenheden);
                            break;
                        //herfst
                        case 2:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalOpwekPerUur, null, 41, activeInventory.Container[i].aantalEenheden);
                            break;
                        //winter
                        case 3:
                            showObjectInfo.UpdateGrafiek(activeInventory.Container[i].totaalOpwekPerUur, null, 1, activeInventory.Container[i].aantalEenheden);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a new dictionary with each value times factor and leaves the input unchanged. An
    /// empty input gives an empty result, and a null input throws when enumerated. For example,
    /// {t1: 2.0, t2: 0.5} with factor 3 gives {t1: 6.0, t2: 1.5}, and factor -1 turns an output
    /// series into a negative net series.
    /// </summary>
    public Dictionary<System.DateTime, double> MultiplyData(Dictionary<System.DateTime, double> originalData, double factor)
    {
        Dictionary<System.DateTime, double> multipliedData = new Dictionary<System.DateTime, double>();

        foreach (var kvp in originalData)
        {
            multipliedData[kvp.Key] = kvp.Value * factor;
        }


        return multipliedData;
    }

    // ---------- HELPERS: ZON- EN BATTERIJOPTIES PER TYPE ----------

    private bool TryGetSelectedType(int id, out objectType type)
    {
        // Returns the type of the first slot with this ID. When none matches, it reports false and
        // sets Tussenwoning, because an out parameter must be assigned before returning.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].ID == id)
            {
                type = activeInventory.Container[i].objectType;
                return true;
            }
        }

        // fallback als iets mis is
        type = objectType.Tussenwoning;
        return false;
    }

    /// <summary>
    /// Looks up the panel options for the selected object's type. A result of false means either
    /// that no slot has the selected ID or that the type has no entry in ZonOptiesPerType, and
    /// opties is then the default value.
    /// </summary>
    public bool TryGetZonOptiesForSelectedObject(out EnergyProfileData.ZonOpties opties)
    {
        int id = showObjectInfo.selectedObjectID;
        objectType type;

        if (!TryGetSelectedType(id, out type))
        {
            opties = default;
            return false;
        }

        return EnergyProfileData.ZonOptiesPerType.TryGetValue(type, out opties);
    }

    /// <summary>
    /// The same lookup as for the panel options, against BatterijOptiesPerType. A result of false
    /// again leaves opties at its default value.
    /// </summary>
    public bool TryGetBatterijOptiesForSelectedObject(out EnergyProfileData.BatterijOpties opties)
    {
        int id = showObjectInfo.selectedObjectID;
        objectType type;

        if (!TryGetSelectedType(id, out type))
        {
            opties = default;
            return false;
        }

        return EnergyProfileData.BatterijOptiesPerType.TryGetValue(type, out opties);
    }

}

/*
 * Defines a ScriptableObject asset that holds a list of HolonSlot records, together with the
 * serializable slot type. Each slot carries an identity and totals for investment and yearly
 * maintenance. It also holds yearly consumption, generation and power figures, and an investment
 * and a maintenance cost for each energy measure. The Header attributes group these fields in
 * Unity's inspector. Hourly profiles are kept as dictionaries keyed by DateTime and marked
 * JsonIgnore, so Newtonsoft.Json leaves them out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "New Holon", menuName = "Inventory System/Holon")]
public class HolonObject : ScriptableObject
{
    public List<HolonSlot> Container = new List<HolonSlot>();
}

[System.Serializable]
public class HolonSlot
{
    [Header("Algemeen")]
    public string holonName;
    public int ID;
    public double totaleInvestering;
    public double totaalOnderhoudPerJaar;

    [Header("Energieprofiel Jaar")]
    public double jaarlijkseVerbruikTotaal;
    public double jaarlijkseOpwekTotaal;
    public double totaalVermogen;

    [Header("Energie-maatregelen")]
    public double zonneEnergie_investering;
    public double zonneEnergie_onderhoud;

    public double thuisbatterij_investering;
    public double thuisbatterij_onderhoud;

    public int buurtbatterijCapaciteit;
    public bool buurtbatterij_regime;
    public double buurtbatterij_investering;
    public double buurtbatterij_onderhoud;

    public bool curtailmentIsOn;
    public double curtailment_investering;
    public double curtailment_onderhoud;

    public double curtailment_overschotPerJaar;

    public double jaarlijkseKosten;

    public double windmolenK_investering;
    public double windmolenK_onderhoud;

    public double windmolenG_investering;
    public double windmolenG_onderhoud;

    [Header("ZonneparkT info en opties")]
    public double zonneparkT_aantalHectare;
    public double zonneparkT_investering;
    public double zonneparkT_onderhoud;

    [Header("ZonneparkNI info en opties")]
    public double zonneparkNI_aantalHectare;
    public double zonneparkNI_investering;
    public double zonneparkNI_onderhoud;

    [Header("Energieprofiel op Uurbasis")]
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalVerbruikPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalOpwekPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalNettoPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> bb_lading = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> curtailment_overschotPerUur = new Dictionary<DateTime, double>(8760);

    [Header("Windmolen Klein info en opties")]
    public int windmolenKCapaciteit = 15;

    [Header("Windmolen Groot info en opties")]
    public int windmolenGCapaciteit = 15;
}

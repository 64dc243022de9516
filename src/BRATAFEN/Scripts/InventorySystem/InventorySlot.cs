/*
 * Defines the ten kinds of placeable object and the record kept per object. The record holds
 * identity fields, yearly totals, investment and upkeep figures per measure, two park areas that
 * start at one hectare, and seven hourly series keyed by DateTime. The hourly series carry
 * [JsonIgnore], so Newtonsoft.Json leaves them out of the JSON it writes; all other public fields
 * are written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Members take the values 0 to 9 in declaration order; a serializer that writes enums as numbers
/// ties saved data to this order, so add new members at the end.
/// </summary>
public enum objectType
{
    Tussenwoning,
    TweeOnderEenKap,
    Vrijstaand,
    AppartementenComplex,
    WindmolenKlein,
    WindmolenGroot,
    ZonneparkT,
    ZonneparkNI,
    Buurtbatterij,
    Energiehuis
}

[System.Serializable]
public class InventorySlot
{
    [Header("Algemeen")]
    public int ID;
    public int holonID;
    public string systemObjectName;
    public string givenObjectName;
    public string beschrijving;
    public objectType objectType;
    public int aantalEenheden;

    [Header("Energieprofiel Jaar")]
    public double jaarlijkseVerbruikPerHuishouden;
    public double jaarlijkseVerbruikTotaal;
    public double jaarlijkseOpwekPerHuishouden;
    public double jaarlijkseOpwekTotaal;
    public double jaarlijkseKosten;
    public double totaleInvestering;
    public double totaalOnderhoudPerJaar;
    public double maxVerbruik;
    /// <summary>
    /// Starts as an empty list, so a newly made slot never holds null here.
    /// </summary>
    public List<double> zeroOnBalancePerMaand = new List<double>();

    [Header("Energie-maatregelen")]
    public int aantalPanelenPerWooneenheid;
    public double zonneEnergie_investering;
    public double zonneEnergie_onderhoud;

    public int thuisbatterijCapaciteit;
    public double thuisbatterij_investering;
    public double thuisbatterij_onderhoud;

    public bool gedrag_thermostaat;

    public double windmolenK_investering;
    public double windmolenK_onderhoud;

    public double windmolenG_investering;
    public double windmolenG_onderhoud;

    [Header("ZonneparkT info en opties")]
    public double zonneparkT_aantalHectare = 1;
    public double zonneparkT_investering;
    public double zonneparkT_onderhoud;

    [Header("ZonneparkNI info en opties")]
    public double zonneparkNI_aantalHectare = 1;
    public double zonneparkNI_investering;
    public double zonneparkNI_onderhoud;

    [Header("Energieprofiel op Uurbasis")]
    [JsonIgnore]
    public Dictionary<DateTime, double> verbruikPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> opwekPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> nettoPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalVerbruikPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalOpwekPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> totaalNettoPerUur = new Dictionary<DateTime, double>(8760);
    [JsonIgnore]
    public Dictionary<DateTime, double> tb_lading = new Dictionary<DateTime, double>(8760);
}

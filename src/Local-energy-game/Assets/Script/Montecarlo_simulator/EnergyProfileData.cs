using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class EnergyProfileData : MonoBehaviour
{
    // Dictionary to store (hour, zonneEnergie, windmolen, verbruik_woning, verbruik_warmtepomp)
    public Dictionary<DateTime, double> zonneEnergieFracties = new Dictionary<DateTime, double>(); //per wattpiek
    public Dictionary<DateTime, double> windmolenFracties = new Dictionary<DateTime, double>(); //per kwh opgesteld vermogen
    public Dictionary<DateTime, double> woningVerbruikFracties = new Dictionary<DateTime, double>(); // per gem jaarverbruik (woning_factor)
    public Dictionary<DateTime, double> woningWarmtepompFracties = new Dictionary<DateTime, double>(); // per gem jaarverbruik (warmtepomp_factor)

    [Header("Woningtype factoren")]
    [SerializeField] public int woningTussen_Factor = 3000;
    [SerializeField] public int woning21Kap_Factor = 3500;
    [SerializeField] public int woningVrijstaand_Factor = 4000;

    [Header("Zon factoren en budget")]
    [SerializeField] public double zonneEnergie_Yield = 0.96; // derating factor, verandert per locatie in NL
    [SerializeField] public double zonneEnergie_InvesteringPerWattPiek = 0.8f; //euro per wattpiek in economie
    [SerializeField] public double zonneEnergie_WattPiekPerPaneel = 450; //gemiddelde wattpiek van een paneel voor berekening aantal panelen voor gemiddelde huis (6300 wattpiek)
    [SerializeField] public double zonneEnergie_OnderhoudsPercentage = 0.02f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven
    [SerializeField] public double zonneEnergie_Afschrijvingstermijn = 25;
    [SerializeField] public int zonneEnergie_Budget;

    [SerializeField] public double zonnePark_InvesteringPerWattPiek = 0.3f; //euro per wattpiek in economie
    [SerializeField] public double zonnePark_WattPiekPerPaneel = 450; //gemiddelde wattpiek van een paneel voor berekening aantal panelen voor gemiddelde huis (6300 wattpiek)
    [SerializeField] public double zonnePark_OnderhoudsPercentage = 0.01f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven
    [SerializeField] public double zonnePark_PanelenPerHectare = 3000; //op basis van onderzoek
    [SerializeField] public double zonnePark_Afschrijvingstermijn = 25;
    [SerializeField] public int zonnePark_Budget;

    [SerializeField] public double zonneParkNI_InvesteringPerWattPiek = 0.5f; //euro per wattpiek in economie
    [SerializeField] public double zonneParkNI_WattPiekPerPaneel = 450; //gemiddelde wattpiek van een paneel voor berekening aantal panelen voor gemiddelde huis (6300 wattpiek)
    [SerializeField] public double zonneParkNI_OnderhoudsPercentage = 0.01f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven
    [SerializeField] public double zonneParkNI_PanelenPerHectare = 1000; //op basis van onderzoek
    [SerializeField] public double zonneParkNI_Afschrijvingstermijn = 25;
    [SerializeField] public int zonneParkNI_Budget;

    [Header("Wind factoren en budget")]
    [SerializeField] public int windmolenGroot_Factor = 2188594;
    [SerializeField] public int windmolenGroot_Budget = 1402500;
    [SerializeField] public int windmolenGCapaciteit = 850;             // turbine capaciteit voor berekening aantal turbines per budget
    [SerializeField] public double windmolenGroot_InvesteringPerKw = 1650;
    [SerializeField] public double windmolenGroot_OnderhoudsPercentage = 0.02f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven
    [SerializeField] public double windmolenGroot_Afschrijvingstermijn = 15f;

    [SerializeField] public int windmolenKlein_Factor = 41454;
    [SerializeField] public double windmolenKlein_InvesteringPerKw = 9000;
    [SerializeField] public int windmolenKCapaciteit = 15;             // turbine capaciteit voor berekening aantal kleine turbines per budget
    [SerializeField] public double windmolenKlein_OnderhoudsPercentage = 0.005f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven
    [SerializeField] public double windmolenKlein_Afschrijvingstermijn = 15f;

    [SerializeField] public int windmolenKlein_Budget = 135000;

    [Header("Batterij factoren en budget")]
    [SerializeField] public double thuisBatterij_InvesteringPerKwh = 500; //euro's per kwh opslag capaciteit; bronnen: https://www.sonnenbatterie.com/en-de/blog/cost-to-install-a-sonnen-battery , https://en.wikipedia.org/wiki/Sonnen_(company), https://www.hometower.com.au/how-much-does-home-battery-cost/#:~:text=For%20a%2010kWh%20battery%E2%80%94usually%20enough%20for,batteries%20around%20%247%2C000%20and%20%2010%2C000.
    [SerializeField] public double thuisBatterij_OnderhoudsPercentage = 0.015f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven; gebaseerd op artikel Tesla: https://www.utilitydive.com/news/big-battery-maintenance-cost-fire-safety-risk/737190/#:~:text=The%20cost%20of%20long,Coll%20said.
    [SerializeField] public double thuisBatterij_Afschrijvingstermijn = 15f;
    [SerializeField] public double thuisBatterij_CFactor = 0.5; //max in- en uitvoersnelheid, ter indicatie van hoe grote batterij relatief tegenover verbruik staat. bron: https://www.eaton.com/ie/en-gb/markets/utility/grid-modernisation/battery-storage-systems/c-rating.html#:~:text=If%20a%20battery%20has%20a,is%20just%20over%20two%20hours.
    [SerializeField] public double thuisBatterij_Capaciteit = 10; // kWh - opslagcapaciteit thuisbatterij

    [SerializeField] public double buurtBatterij_InvesteringPerKwh = 150; //euro's per kwh opslag capaciteit; bronnen: https://www.pv-tech.org/big-batteries-to-play-key-role-in-supporting-uk-renewables-uptake/#:~:text=With%20an%201%20GW,reducing%20battery%20capital%20costs.
    [SerializeField] public double buurtBatterij_OnderhoudsPercentage = 0.015f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven; gebaseerd op artikel Tesla: https://www.utilitydive.com/news/big-battery-maintenance-cost-fire-safety-risk/737190/#:~:text=The%20cost%20of%20long,Coll%20said.
    [SerializeField] public double buurtBatterij_Afschrijvingstermijn = 15f;
    [SerializeField] public double buurtBatterij_CFactor = 0.5; //max in- en uitvoersnelheid, ter indicatie van hoe grote batterij relatief tegenover verbruik staat. bron: https://www.eaton.com/ie/en-gb/markets/utility/grid-modernisation/battery-storage-systems/c-rating.html#:~:text=If%20a%20battery%20has%20a,is%20just%20over%20two%20hours.
    [SerializeField] public double buurtBatterij_Capaciteit = 1000; // kWh - opslagcapaciteit buurtbatterij

    [Header("Warmtepomp factoren en budget")]
    [SerializeField] public int warmtepomp_Tussenwoning_Factor = 1000;
    [SerializeField] public int warmtepomp_Tussenwoning_Budget = 5000;
    [SerializeField] public int warmtepomp_21Kap_Factor = 1600;
    [SerializeField] public int warmtepomp_21Kap_Budget = 5500;
    [SerializeField] public int warmtepomp_Vrijstaand_Factor = 2000;
    [SerializeField] public int warmtepomp_Vrijstaand_Budget = 6000;

    [Header("Gedragsfactoren")]
    public double gedrag_thermostaat = 0.93;  // maakt thermostaat niet legeler dan 17 graden in warmteperiode

    [Header("Overige")]
    [SerializeField] public float elektriciteitPrijs = 0.35f; //euro kwh elektriciteit
    [SerializeField] public int curtailmentInvestering = 5000; //slimme meter met AI om curtailment te monitoren
    [SerializeField] public double curtailment_OnderhoudsPercentage = 0.01f; //procent van totale investering dat jaarlijks aan onderhoud wordt uitgegeven; gebaseerd op gemiddelde onderhoudskosten netbeheerders: https://www.netbeheernederland.nl/storage/files/nb/8da2522a-308f-4079-96a5-1d7b9746fe67/onderhoudsstrategie-netbeheerders-2018-2030-reguliere-onderhoudskosten.pdf
    [SerializeField] public double curtailment_Afschrijvingstermijn = 20f;
    public struct BatterijOpties
    {
        public string[] Labels;
        public int[] Waarden;
    }

    //ZonOpties en BatterijOpties variabelen opgenomen in tabel met labels en bijhorend zonpanelen of batterij capaciteit
    [Serializable]
    public struct ZonOpties
    {
        public string[] Labels;
        public int[] Waarden;
    }

    public static readonly Dictionary<objectType, ZonOpties> ZonOptiesPerType = new()
    {
        { objectType.Tussenwoning,       new ZonOpties { Labels=new[]{"5","10","15"}, Waarden=new[]{5,10,15} } },
        { objectType.TweeOnderEenKap,    new ZonOpties { Labels=new[]{"10","20","40"}, Waarden=new[]{10,20,40} } },
        { objectType.Vrijstaand,         new ZonOpties { Labels=new[]{"15","30","60"}, Waarden=new[]{15,30,60} } },
        { objectType.AppartementenComplex, new ZonOpties { Labels=new[]{"5","10","15"}, Waarden=new[]{5,10,15} } },
    };

    public static readonly Dictionary<objectType, BatterijOpties> BatterijOptiesPerType = new()
    {
        { objectType.Tussenwoning,       new BatterijOpties { Labels=new[]{"5","10"}, Waarden=new[]{5,10} } },
        { objectType.TweeOnderEenKap,    new BatterijOpties { Labels=new[]{"5","15"}, Waarden=new[]{5,15} } },
        { objectType.Vrijstaand,         new BatterijOpties { Labels=new[]{"5","15"}, Waarden=new[]{5,15} } },
        { objectType.AppartementenComplex, new BatterijOpties { Labels=new[]{"5","10"}, Waarden=new[]{5,10} } },
    };

    public int curtailmentThreshold;

    void Start()
    {
        LoadCSV();

        if (SessionSettings.Instance != null)
        {
            curtailmentThreshold = SessionSettings.Instance.GetInt("bandbreedteTeruglevering", 0) * -1;
        }
        else
        {
            curtailmentThreshold = PlayerPrefs.GetInt("bandbreedteTeruglevering") * -1;
        }
    }
    void LoadCSV()
    {
        TextAsset csvFile = Resources.Load<TextAsset>("ProfielenLocalEnergyGame");
        if (csvFile == null)
        {
            Debug.LogError("CSV file not found in Resources folder.");
            return;
        }
       
        string[] lines = csvFile.text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        

        // start at 00:00, 1 januari
        DateTime baseDate = new DateTime(2024, 1, 1);

        // in ons CSV is de komma een decimal seperator
        var nlCulture = new CultureInfo("nl-NL");

        for (int i = 1; i < lines.Length; i++) // Skip header
        {
            var tokens = lines[i].Split(';');
            if (tokens.Length >= 5 && int.TryParse(tokens[0], out int uur))
            {
                DateTime ts = baseDate.AddHours(uur - 1);
                zonneEnergieFracties[ts] = ParseDouble(tokens[1], nlCulture);
                windmolenFracties[ts] = ParseDouble(tokens[2], nlCulture);
                woningVerbruikFracties[ts] = ParseDouble(tokens[3], nlCulture);
                woningWarmtepompFracties[ts] = ParseDouble(tokens[4], nlCulture);
            }
        }
    }
    public (double, double) CalcZonnepanelenInvestering(double aantalPanelenPerWooneenheid, double aantalEenheden)
    {
        double investering = 0;
        double onderhoudskosten = 0;
        investering = (aantalPanelenPerWooneenheid * aantalEenheden) * (zonneEnergie_WattPiekPerPaneel * zonneEnergie_InvesteringPerWattPiek);
        onderhoudskosten = zonneEnergie_OnderhoudsPercentage * investering;
        return (investering, onderhoudskosten);
    }

    public (double, double) CalcZonneparkInvestering(double aantalHectare, bool traditioneel)
    {
        double investering = 0;
        double onderhoudskosten = 0;
        if (traditioneel)
        {
            investering = zonnePark_PanelenPerHectare * aantalHectare * (zonnePark_WattPiekPerPaneel * zonnePark_InvesteringPerWattPiek);
            onderhoudskosten = zonnePark_OnderhoudsPercentage * investering;
        }
        else
        {
            investering = zonneParkNI_PanelenPerHectare * aantalHectare * (zonneParkNI_WattPiekPerPaneel * zonneParkNI_InvesteringPerWattPiek);
            onderhoudskosten = zonneParkNI_OnderhoudsPercentage * investering;
        }
        return (investering, onderhoudskosten);
    }

    public (double, double) CalcThuisBatterijInvestering(double capaciteit, double aantalEenheden)
    {
        double investering = 0;
        double onderhoudsKosten = 0;
        investering = capaciteit * thuisBatterij_InvesteringPerKwh * aantalEenheden; //in euros
        onderhoudsKosten = thuisBatterij_OnderhoudsPercentage * investering; // in euros
        return (investering, onderhoudsKosten);
    }

    public (double, double) CalcBuurtBatterijInvestering(int capaciteit)
    {
        double investering = 0;
        double onderhoudsKosten = 0;
        investering = capaciteit * buurtBatterij_InvesteringPerKwh; //in euros
        onderhoudsKosten = buurtBatterij_OnderhoudsPercentage * investering; // in euros
        return (investering, onderhoudsKosten);
    }

    public (double, double) CalcCurtailmentInvestering()
    {
        double investering = curtailmentInvestering;
        double onderhoudsKosten = 0;
        onderhoudsKosten = curtailment_OnderhoudsPercentage * investering; // in euros
        return (investering, onderhoudsKosten);
    }

    public (double, double) CalcWindmolenInvestering(double capaciteit, double aantalEenheden, bool klein)
    {
        double investering = 0;
        double onderhoudsKosten = 0;
        if (klein)
        {
            investering = capaciteit * aantalEenheden * windmolenKlein_InvesteringPerKw; //eenheden zijn hier turbines, investering per watt moet nog vermenigvuldigd worden met het opgesteld vermogen (kW)
            onderhoudsKosten = windmolenKlein_OnderhoudsPercentage * investering;
        }
        else
        {
            investering = capaciteit * aantalEenheden * windmolenGroot_InvesteringPerKw;
            onderhoudsKosten = windmolenGroot_OnderhoudsPercentage * investering;
        }
        
        return (investering, onderhoudsKosten);
    }

    public (Dictionary<DateTime, double>, Dictionary<DateTime, double>) CalcCurtailment(Dictionary<DateTime, double> totaalNettoPerUur)
    {
        Dictionary<DateTime, double> gecurtailedVoluit = new Dictionary<DateTime, double>(8760);
        Dictionary<DateTime, double> gecurtailedLimited = new Dictionary<DateTime, double>(8760);
        curtailmentThreshold = PlayerPrefs.GetInt("bandbreedteTerugleveringRuntime") * -1;
        foreach (var entry in totaalNettoPerUur)
        {
            // Apply maximum threshold
            if (entry.Value <= curtailmentThreshold)
            {
                gecurtailedVoluit[entry.Key] = (entry.Value - curtailmentThreshold) + curtailmentThreshold;
                gecurtailedLimited[entry.Key] = curtailmentThreshold;
            }
            else
            {
                gecurtailedVoluit[entry.Key] = curtailmentThreshold;
                gecurtailedLimited[entry.Key] = entry.Value;
            }
        }
        
        return (gecurtailedVoluit, gecurtailedLimited);
    }

        public Dictionary<DateTime, double> GenerateEmptyProfile(Dictionary<DateTime, double> referenceProfile)
    {
        var emptyProfile = new Dictionary<DateTime, double>(8760);
        DateTime start = new DateTime(2024, 1, 1, 0, 0, 0);

        for (int i = 0; i < 8760; i++)
        {
            DateTime timestamp = start.AddHours(i);
            emptyProfile[timestamp] = 0f;
        }

        return emptyProfile;
    }

    private double ParseDouble(string value, CultureInfo culture)
    {
        if (double.TryParse(value, NumberStyles.Any, culture, out double result))
            return result;

        Debug.LogWarning($"Failed to parse: {value}");
        return 0f;
    }

    public Dictionary<DateTime, double> MultiplyData(Dictionary<DateTime, double> originalData, double factor)
    {
        var newData = new Dictionary<DateTime, double>();

        foreach (var entry in originalData)
        {
            newData[entry.Key] = entry.Value * factor;
        }

        return newData;
    }

    public List<double> GetMonthlySums(Dictionary<DateTime, double> data)
    {
        List<double> monthlySums = new List<double>(new double[12]); // Initialize list with 12 months

        foreach (var entry in data)
        {
            DateTime time = entry.Key;
            int month = time.Month - 1; // Month index (0 to 11)
            monthlySums[month] += entry.Value;
        }

        return monthlySums;
    }

    List<double> GetWeeklyData(Dictionary<DateTime, double> data, int weekNumber)
    {
        List<double> weeklyData = new List<double>();
        DateTime startDate = new DateTime(2024, 1, 1).AddDays(weekNumber * 7);
        DateTime endDate = startDate.AddDays(6);

        foreach (var entry in data)
        {
            if (entry.Key.Date >= startDate && entry.Key.Date <= endDate)
            {
                weeklyData.Add(entry.Value);
            }
        }
        return weeklyData;
    }

    public Dictionary<DateTime, double> SumDictionaries(List<Dictionary<DateTime, double>> dictionaries)
    {
        Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();

        foreach (var dict in dictionaries)
        {
            foreach (var kvp in dict)
            {
                if (result.ContainsKey(kvp.Key))
                {
                    result[kvp.Key] += kvp.Value; // Sum if key exists
                }
                else
                {
                    result[kvp.Key] = kvp.Value; // Add new key
                }
            }
        }

        return result;
    }

    public Dictionary<DateTime, double> SubtractDictionaries(Dictionary<DateTime, double> dictionaryOne, Dictionary<DateTime, double> dictionaryTwo)
    {
        Dictionary<DateTime, double> result = new Dictionary<DateTime, double>(dictionaryOne);

        foreach (var kvp in dictionaryTwo)
        {
            if (result.ContainsKey(kvp.Key))
            {
                result[kvp.Key] -= kvp.Value;
            }
        }

        return result;
    }
    public List<double> SubtractLists(List<double> listOne, List<double> listTwo)
    {
        if (listOne.Count != listTwo.Count)
        {
            throw new ArgumentException("Both lists must have the same length.");
        }
        List<double> result = new List<double>();

        for (int i = 0; i < listOne.Count; i++)
        {
            result.Add(listOne[i] - listTwo[i]);
        }   
        return result;
    }

    public (Dictionary<DateTime, double>, Dictionary<DateTime, double>) NetElectricityCalculation(Dictionary<DateTime, double> opwekPerUur, Dictionary<DateTime, double> verbruikPerUur, double batteryCapacity)
    {
        // Resultaten
        var netToGridPerHour = new Dictionary<DateTime, double>();
        var socPerHour = new Dictionary<DateTime, double>();
        
        // -----------------------------
        // 1) Lees de parameters
        // -----------------------------
        double initialCharge = batteryCapacity * 0.5;  // batterij start halfvol
        double maxChargePerH = batteryCapacity * thuisBatterij_CFactor;         //max laad/ontlaad ratio op uurbasis. ter indicatie hoe groot de batterij is relatief tegenover het verbruik. bron: https://www.eaton.com/ie/en-gb/markets/utility/grid-modernisation/battery-storage-systems/c-rating.html#:~:text=If%20a%20battery%20has%20a,is%20just%20over%20two%20hours.
        double currentCharge = initialCharge;  // opgeslagen als "kWh in batterij"
        
        // Voor debug/trackering:
        double minSoc = initialCharge;
        double maxSoc = initialCharge;

        // Zorg dat de uren gesorteerd worden.
        var sortedHours = opwekPerUur.OrderBy(kv => kv.Key);

        // -----------------------------
        // 2) Loop het uur voor uur af
        // -----------------------------
        foreach (var item in sortedHours)
        {
            DateTime hour = item.Key;
            double production = item.Value;       // [kWh] wat er in dit uur tot stand is gekomen
            verbruikPerUur.TryGetValue(hour, out double consumption);
           

            // Netto = (wat we produceren) - (wat we verbruiken)
            double gridFlow = production - consumption;

            // -------------------------------------
            // 2a) Als er overproductie is (gridFlow > 0):
            //     => We proberen de overproductie in de batterij te stoppen (tot maxChargePerH/u én batterijcapaciteit).
            //     => Wat er "over" blijft, gaat pas naar het net ( = die gridFlow-waarde blijft positief ).
            //
            // 2b) Als er ondercapaciteit is (gridFlow < 0):
            //     => We proberen het gehele of een deel van het tekort uit de batterij te halen (tot maxChargePerH/u én wat er in de batterij zit).
            //     => Wat niet lukt, gaat van het net (gridFlow negatief).
            //
            // 2c) Als gridFlow == 0, doen we eigenlijk niets (direct balans).
            // -------------------------------------
            if (gridFlow > 0)
            {
                // Batterij kan *maximaal* maxChargePerH in dit uur opnemen,
                // en batterij kan sowieso niet over capaciteit heen.

                // 1) aantal kWh dat we maximaal in de batterij kunnen proppen:
                double chargable = Math.Min(gridFlow, maxChargePerH);

                // 2) hoeveel ruimte is er nog in de batterij?
                double freeSpace = batteryCapacity - currentCharge;

                // 3) de effectieve charge is de minimale van deze twee
                double actualCharge = Math.Min(chargable, freeSpace);

                // Pas batterijstand aan
                currentCharge += actualCharge;
                // Het "gridFlow" vermindert nu met wat we in de batterij hebben gestopt
                gridFlow -= actualCharge;
                // Nu blijft "gridFlow" >= 0, dat zal dan richting net vloeien
            }
            else if (gridFlow < 0)
            {
                // gridFlow is negatief => er komt soms tekort.
                double deficit = -gridFlow;

                // Batterij kan *maximaal* deficit uitgeven, maar het is ook beperkt door de oplaadsnelheid in/uit (maxChargePerH).
                // En bovendien kan de batterij niet meer uitgeven dan wat erin zit (currentCharge).
                double dischargable = Math.Min(deficit, maxChargePerH);
                double actualDischarge = Math.Min(dischargable, currentCharge);

                // Pas batterijstand aan
                currentCharge -= actualDischarge;
                deficit -= actualDischarge;
                // Het resterende tekort (nu nog positief) loopt dit uur over het net
                // En we noteren het als 'netNeg' => gridFlow blijft negatief
                // We updaten dus gridFlow zó dat het altijd het tekort (als >0) vertegenwoordigt
                gridFlow = -deficit;
                // Nu blijft gridFlow <= 0, wat betekent dat we uit het net moeten putten
            }

            // Netto op dit uur (tekort positief, overschot negatief)
            netToGridPerHour[hour] = -gridFlow;
            // SoC bijhouden (voor analyse of grafiekjes)
            socPerHour[hour] = currentCharge;

            // updaten min/max
            minSoc = Math.Min(minSoc, currentCharge);
            maxSoc = Math.Max(maxSoc, currentCharge);


            //2c) Als gridflow == 0 gebeurd er niets (direct balans)
        }
        if (netToGridPerHour.Count > 0)
        {
            double maxNet = netToGridPerHour.Values.Max();
            double minNet = netToGridPerHour.Values.Min();
        }
        return (netToGridPerHour, socPerHour);
    }

    /// <summary>
    /// Alleen voor debuggen: rekent het verschil uit dat een batterij maakt
    /// op het NET‐effect in een specifiek uur.
    /// </summary>
    public void DebugBatteryEffect(
        Dictionary<DateTime, double> opwekPerUur,
        Dictionary<DateTime, double> verbruikPerUur,
        double batteryCapacity)
    {
        // 1) Verzamel alle uren (union van opwek en verbruik)
        var allHours = opwekPerUur.Keys
            .Union(verbruikPerUur.Keys)
            .Distinct()
            .OrderBy(t => t)
            .ToList();      // als List<DateTime> voor eenvoudiger slicing

        // 2) We maken eerst, voor theoretische vergelijking, 
        //    de netbalans ZÓNDER batterij (batteryCapacity=0).
        var (netWithout, _) = NetElectricityCalculation(
            opwekPerUur,
            verbruikPerUur,
            batteryCapacity: 0.0);

        // 3) De netbalans MÉT batterij (met batteryCapacity=jouw gewenste capaciteit).
        var (netWith, socWith) = NetElectricityCalculation(
            opwekPerUur,
            verbruikPerUur,
            batteryCapacity);

        // 4) Zoek het uur met de hoogste netwaarde (zonder batterij)
        //    en vergelijk met hetzelfde uur in (met batterij)
        var worstNoBatt = netWithout.OrderByDescending(kv => kv.Value).First();
        var worstWithBatt = netWith.OrderByDescending(kv => kv.Value).First();

        Debug.Log($"[BatteryDebug] Worst WITHOUT battery: " +
                   $"{worstNoBatt.Key:yyyy-MM-dd HH}: net={worstNoBatt.Value:F2} kW");
        Debug.Log($"[BatteryDebug] Worst WITH    battery: " +
                   $"{worstWithBatt.Key:yyyy-MM-dd HH}: net={worstWithBatt.Value:F2} kW");

        // 5) Ga nu een uur omhoog en omlaag rond dat "worstWithBatt.Key" om te kijken wat er gebeurt.
        var center = worstWithBatt.Key;
        var debugWindow = allHours.Where(
            t => t >= center.AddHours(-3) && t <= center.AddHours(3)
        ).ToList();

        Debug.Log($"[BatteryDebug] --- Window around worst hour (met batterij) ---");
        foreach (var h in debugWindow)
        {
            opwekPerUur.TryGetValue(h, out double p);
            verbruikPerUur.TryGetValue(h, out double c);
            netWithout.TryGetValue(h, out double noBatt);
            netWith.TryGetValue(h,    out double withBatt);
            socWith.TryGetValue(h,    out double battSOC);

            Debug.Log(
                $"[BatteryDebug] {h:yyyy-MM-dd HH}: " +
                $"prod={p:F2}, verbruik={c:F2}, " +
                $"net0={noBatt:F2}, netBatt={withBatt:F2}, SOC={battSOC:F2}"
            );
        }
    }


    public (Dictionary<DateTime, double>, Dictionary<DateTime, double>) NetElectricityCalculationBB(
        Dictionary<DateTime, double> netEnergyPerHour,
        double batteryCapacity,
        int bandBreedteAfname,
        bool regimeNetbudget)
    {
        // Wie het signaal geeft, stel je hier een batterijcapaciteit beschikbaar (in kWh)
        // Hiermee kan verbruik later worden gepiekt. In ons model fungeerst deze alleen als netAfnameProfiel
        // Er is geen batterij variant voor opwek uitgevoerd
        var netToGridPerHour = new Dictionary<DateTime, double>();

        var socPerHour = new Dictionary<DateTime, double>();

        double initialCharge = batteryCapacity * 0.5; // Start at 50% of capacity
        double maxChargePerH = batteryCapacity * buurtBatterij_CFactor; // Max in- en uitvoer per uur
        double currentCharge = initialCharge;

        foreach (var hourData in netEnergyPerHour)
        {
            DateTime hour = hourData.Key;
            double netEnergy = hourData.Value;

            if (regimeNetbudget)
            {
                // Invert sign voor gebruik in deze blok-logica
                double deficit = -netEnergy; // let op: hier wordt naar een tekort gekeken

                if (deficit > bandBreedteAfname) // Ontlaad wanneer het tekort de bandbreedte overschrijdt
                {
                    double usedExcess = Math.Min(Math.Min(deficit - bandBreedteAfname, maxChargePerH), currentCharge);
                    currentCharge -= usedExcess;
                    netEnergy += usedExcess;
                }
                else
                {
                    double needed = bandBreedteAfname - deficit;
                    double freeSpace = batteryCapacity - currentCharge;
                    double storable = Math.Min(Math.Min(needed, maxChargePerH), freeSpace);
                    currentCharge += storable;
                    netEnergy -= storable;
                }
            }
            // Klassieke modus
            else
            {
                if (netEnergy > 0) // Only charge when there's excess power
                {
                    double availableCharge = Math.Min(netEnergy, maxChargePerH);
                    double freeSpace = batteryCapacity - currentCharge;
                    double chargeUsed = Math.Min(availableCharge, freeSpace);

                    currentCharge += chargeUsed;
                    netEnergy -= chargeUsed;
                }
                else if (netEnergy < 0) // Trek van de batterij af als energie tekort
                {
                    double dischargeAvailable = Math.Min(Math.Min(-netEnergy, maxChargePerH), currentCharge);
                    currentCharge -= dischargeAvailable;
                    netEnergy += dischargeAvailable;
                }
            }

            // Store net energy and updated charge level
            netToGridPerHour[hour] = -netEnergy; // Negatief houden (net naar beneden) series blijft negatief, zodat weergegeven kan worden tot hoever batterij grid draagt 
            socPerHour[hour] = currentCharge;
        }

        return (netToGridPerHour , socPerHour);
    }

    /// <summary>
    /// Oude/alternatieve functie die twee profielen ([verbruik], [opwek]) 
    /// samenvoegt en via de batterijlogica in uur-fracties het net laadt/ontlaadt.
    /// </summary>
    public (Dictionary<DateTime, double>, Dictionary<DateTime, double>) NetElectricityCalculationBB_old(
        Dictionary<DateTime, double> dictionaryOne,
        Dictionary<DateTime, double> dictionaryTwo,
        double batteryCapacity)
    {
        // Wie het signaal geeft, stel je hier een batterijcapaciteit beschikbaar (in kWh)
        // Hiermee kan verbruik later worden gepiekt. In ons model fungeerst deze alleen als netAfnameProfiel
        // Er is geen batterij variant voor opwek uitgevoerd
        var netToGridPerHour = new Dictionary<DateTime, double>();

        var socPerHour = new Dictionary<DateTime, double>();

        double currentCharge = 0.0; // Start met lege batterij
        double maxChargePerH = batteryCapacity * buurtBatterij_CFactor; // Max in- en uitvoer per uur

        foreach (var hourData in dictionaryOne)
        {
            DateTime hour = hourData.Key;
            double netEnergy = hourData.Value - (dictionaryTwo.ContainsKey(hour) ? dictionaryTwo[hour] : 0);

            if (netEnergy > 0) // Only charge when there's excess power
            {
                double availableCharge = Math.Min(netEnergy, maxChargePerH);
                double freeSpace = batteryCapacity - currentCharge;
                double chargeUsed = Math.Min(availableCharge, freeSpace);

                currentCharge += chargeUsed;
                netEnergy -= chargeUsed;
            }
            else if (netEnergy < 0) // Discharge if deficit
            {
                double dischargeAvailable = Math.Min(Math.Min(-netEnergy, maxChargePerH), currentCharge);
                currentCharge -= dischargeAvailable;
                netEnergy += dischargeAvailable;
            }

            // Store net energy and updated charge level
            netToGridPerHour[hour] = -netEnergy; // Negatief houden (net naar beneden) series blijft negatief, zodat weergegeven kan worden tot hoever batterij grid draagt 
            socPerHour[hour] = currentCharge;
        }

        return (netToGridPerHour, socPerHour);
    }

    /// <summary>
    /// Specifieke, vereenvoudigde netBB voor buurtbatterij, 
    /// waarin je hierin een dictionary (met "net"-tekorten) verwerkt.
    /// </summary>
    public (Dictionary<DateTime, double>, Dictionary<DateTime, double>) NetElectricityCalculation_Buurtbatterij(
        Dictionary<DateTime, double> netEnergyDict,
        double batteryCapacity)
    {
        var netToGridPerHour = new Dictionary<DateTime, double>();
        var socPerHour = new Dictionary<DateTime, double>();

        double initialCharge = batteryCapacity * 0.5; // Start at 50% of capacity
        double maxChargePerH = batteryCapacity * buurtBatterij_CFactor; // Max in- en uitvoer per uur
        double currentCharge = initialCharge;
        int count = 0;
        foreach (var hourData in netEnergyDict) 
        {
            count++;
            DateTime hour = hourData.Key;
            double netEnergy = hourData.Value;
            

            if (netEnergy > 0) // tekort wordt uit de batterij gehaald
            {
                double chargeUsed = Math.Min(Math.Min(netEnergy, maxChargePerH), currentCharge);
                currentCharge -= chargeUsed;
                netEnergy -= chargeUsed;
            }
            else if (netEnergy < 0) // overschot wordt in de batterij opgeslagen
            {
                double dischargeAvailable = Math.Min(-netEnergy, maxChargePerH);
                double freeSpace = batteryCapacity - currentCharge;
                double dischargeUsed = Math.Min(dischargeAvailable, freeSpace);
                
                currentCharge += dischargeUsed;
                netEnergy += dischargeUsed;
            }

            // Store net energy and updated charge level
            netToGridPerHour[hour] = netEnergy; // series hoeft niet negatief, wordt hier verwacht (ppd)
            socPerHour[hour] =  currentCharge;
        }
        return (netToGridPerHour, socPerHour);
    }
    public double CalculateZeroBalance(Dictionary<DateTime, double> data)
    {
        int totalHours = 0;
        int zeroCount = 0;
        foreach (var value in data.Values)
        {
            totalHours++;

            if (value == 0)
            {
                zeroCount++;
            }
        }

        if (totalHours == 0)
            return 0.0;

        return ((double)zeroCount / totalHours) * 100.0;
    }

    public List<double> CalculateZeroBalancePerMonth(Dictionary<DateTime, double> data)
    {
        // 12 maanden
        int[] totalPerMonth = new int[12];
        int[] zeroPerMonth = new int[12];

        foreach (var kvp in data)
        {
            var time = kvp.Key;
            int monthIndex = time.Month - 1;

            totalPerMonth[monthIndex]++;

            // eventueel afronden om "bijna nul" te vangen:
            if (Math.Abs(kvp.Value) < 0.0001)
                zeroPerMonth[monthIndex]++;
        }

        // Bereken ratio voor elke maand
        List<double> result = new List<double>(12);
        for (int i = 0; i < 12; i++)
        {
            if (totalPerMonth[i] == 0)
            {
                // geen data in die maand
                result.Add(0f);
            }
            else
            {
                double ratio = ((double)zeroPerMonth[i] / totalPerMonth[i]) * 100.0;
                result.Add(ratio);
            }
        }

        return result;
    }
    public double BerekenTotaalVermogen(Dictionary<DateTime, double> data)
    {
        double maxValue = double.MinValue;
        
        foreach (var kvp in data)
        {
            // Negeer waardes die (bijna) 0 zijn
            if (Math.Abs(kvp.Value) < 0.0001)
                continue;

            // Bewaar de hoogste waarde
            if (kvp.Value > maxValue)
                maxValue = kvp.Value;
        }
        if (maxValue != double.MinValue)
        {
            return maxValue;
        }
        return 0.0;
    }
}

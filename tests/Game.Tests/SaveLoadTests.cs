using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>Save and load: the scenario file, the old save backend, name labels and build/select mode.</summary>
public class SaveLoadTests : GameTest
{
    const string Dialog = "GAME_FILE_DIALOG_PATH";
    readonly string cwd = Directory.GetCurrentDirectory();
    WebApplication server;

    public SaveLoadTests() => PlayerPrefs.SetString("projectNaam", "Wijk");

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable(Dialog, null);
        Directory.SetCurrentDirectory(cwd);
        ServerAddress.Override = null;
        server?.DisposeAsync().AsTask().Wait();
        base.Dispose();
    }

    static void Answer(string path) => Environment.SetEnvironmentVariable(Dialog, path);
    static bool Logged(string message) => Host.Messages().Contains(message);
    static string Shown(Component owner, string field) => Read<TMP_Text>(owner, field).text;

    /// <summary>Place, name homes and the windmill, save into the folder; returns the scene and the file.</summary>
    (CityScene city, string file) SavedCity()
    {
        var city = new CityScene();
        Name(city, city.Place("Tussenwoning", 0, 0), "Zonnehof");
        city.Place("Buurtbatterij", 2, 0);
        Name(city, city.Place("WindmolenKlein", 4, 0), "Molen");
        Answer(Folder);
        city.BaseGame.SaveGame();
        return (city, Path.Combine(Folder, DateTime.Now.ToString("yyyyMMdd") + "_Wijk_scenario.localheroes"));
    }

    static void Name(CityScene city, ObjectStats building, string name)
    {
        city.Click(building);
        city.NameInput.Type(name);
    }

    /// <summary>The player picks the file in the load panel; frames run until the load is done. Returns the progress texts seen.</summary>
    static List<string> Load(CityScene city, string file)
    {
        Answer(file);
        city.SaveManager.LoadGame();
        TMP_Text progress = Read<TMP_Text>(city.BaseGame, "loadProgressText");
        var seen = new List<string>();
        for (int i = 0; i < 30; i++)
        {
            Host.Step();
            if (progress.gameObject.activeSelf && !seen.Contains(progress.text)) seen.Add(progress.text);
        }
        return seen;
    }

    [Fact]
    public void Save_writes_the_scenario_file_and_loading_it_brings_back_the_city_names_and_totals()
    {
        var (city, file) = SavedCity();
        Host.Run(0.25f);
        string consumption = Shown(city.Dashboard, "consumptie_Quickview");
        var saved = city.ActiveInventory.Container.Select(s => (s.ID, s.systemObjectName, s.givenObjectName, s.jaarlijkseVerbruikTotaal, s.jaarlijkseOpwekTotaal)).ToList();
        double holonUse = city.Holons.Container[0].jaarlijkseVerbruikTotaal;

        string text = File.ReadAllText(file);
        Assert.StartsWith("LH_SAVE_V1:", text);
        JObject json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(11))));
        Assert.Equal(new[] { 1, 2, 3 }, json["inventory"]["container"].Select(s => (int)s["ID"]));
        Assert.Equal("Holon 1", (string)json["holon"]["container"][0]["holonName"]);
        Assert.Contains("\"objectName\":\"WindmolenKlein\"", (string)json["gridJson"]);
        Assert.True(Logged("Game saved to: " + file));
        Assert.False(Read<GameObject>(city.BaseGame, "menuPanel").activeSelf);

        // the player changes the city: removes the windmill, renames the homes, builds a house elsewhere
        Name(city, city.Grid.PlacedObjects[0].GetComponent<ObjectStats>(), "Anders");
        city.Click(city.Grid.PlacedObjects[2].GetComponent<ObjectStats>());
        city.RemoveButton.onClick.Invoke();
        city.Place("Vrijstaand", 6, 6);
        Read<GameObject>(city.BaseGame, "removalTextInfo").SetActive(true);

        List<string> progress = Load(city, file);
        Host.Run(0.25f);

        Assert.Equal(saved, city.ActiveInventory.Container.Select(s => (s.ID, s.systemObjectName, s.givenObjectName, s.jaarlijkseVerbruikTotaal, s.jaarlijkseOpwekTotaal)));
        Assert.Equal((8760, 8760), (city.Slot(1).totaalVerbruikPerUur.Count, city.Slot(3).totaalOpwekPerUur.Count));
        var standing = city.Grid.PlacedObjects.Select(b => (b.GetBuildableGridObjectTypeSO().objectName, b.GetGridOrigin(), b.GetComponent<ObjectStats>().ID, b.GetComponent<ObjectStats>().Label.text));
        Assert.Equal(new[] { ("Tussenwoning", new Vector2Int(0, 0), 1, "Zonnehof"), ("Buurtbatterij", new Vector2Int(2, 0), 2, ""), ("WindmolenKlein", new Vector2Int(4, 0), 3, "Molen") }, standing);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ObjectStats>().Length);
        Assert.True(city.Registry.TryGet(3, out ObjectStats mill) && mill.Label.transform.parent.gameObject.activeSelf);
        Assert.Equal(holonUse, city.Holons.Container[0].jaarlijkseVerbruikTotaal, 2);
        Assert.Equal(consumption, Shown(city.Dashboard, "consumptie_Quickview"));
        Assert.Equal(3, city.UpdateObjectData.lastGivenID);
        Assert.Equal("Klaar! 100%", progress.Last());
        Assert.False(Read<TMP_Text>(city.BaseGame, "loadProgressText").gameObject.activeSelf);
        Assert.False(Read<GameObject>(city.BaseGame, "menuPanel").activeSelf);
        Assert.False(Read<GameObject>(city.BaseGame, "removalTextInfo").activeSelf);
        Assert.Equal(GridMode.SelectMode, city.Grid.GetActiveGridMode());
        Assert.True(city.DataManager.gameLoaded);
        Assert.Empty(CityScene.Errors());
    }
}

/*
 * Exercises saving and loading a city: the file save BaseGame writes to a path taken from the
 * GAME_FILE_DIALOG_PATH environment variable, SaveManager's load and delete of such files, the
 * HTTP backend run in-process, and the labels and build or select mode a load touches. SavedCity
 * builds three buildings, names two and saves them to the test folder; Load answers the load
 * dialog, runs 30 frames and gathers each progress text shown. The files tested hold "LH_SAVE_V1:"
 * followed by Base64 of the JSON, which Decoded strips and decodes. Dispose restores the
 * environment variable, working directory and server address and stops the server, since these are
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MoreMountains.Feedbacks;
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
    /// <summary>
    /// The dialogs read their answer from this environment variable; an empty value acts as cancel.
    /// </summary>
    const string Dialog = "GAME_FILE_DIALOG_PATH";
    readonly string cwd = Directory.GetCurrentDirectory();
    WebApplication server;

    /// <summary>
    /// The project name becomes part of the file name the save panel offers.
    /// </summary>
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
        // Answering with a folder makes the save use the offered file name inside it.
        city.BaseGame.SaveGame();
        return (city, Offered);
    }

    // the save panel's offered name in the test's folder
    string Offered => Path.Combine(Folder, DateTime.Now.ToString("yyyyMMdd") + "_Wijk_scenario.localheroes");
    /// <summary>
    /// Substring(11) skips the 11 characters of "LH_SAVE_V1:" before Base64 decoding.
    /// </summary>
    static string Decoded(string file) => Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file).Substring(11)));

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
        // A load runs over several frames; 30 steps give it room, and each distinct text seen
        // while the progress label is visible is kept in order.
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
        // The same 0.25 s wait runs after the load, so both dashboard readings are taken at the
        // same point.
        Host.Run(0.25f);
        string consumption = Shown(city.Dashboard, "consumptie_Quickview");
        var saved = city.ActiveInventory.Container.Select(s => (s.ID, s.systemObjectName, s.givenObjectName, s.jaarlijkseVerbruikTotaal, s.jaarlijkseOpwekTotaal)).ToList();
        double holonUse = city.Holons.Container[0].jaarlijkseVerbruikTotaal;

        string text = File.ReadAllText(file);
        Assert.StartsWith("LH_SAVE_V1:", text);
        JObject json = JObject.Parse(Decoded(file));
        // IDs 1 to 3 follow placement order.
        Assert.Equal(new[] { 1, 2, 3 }, json["inventory"]["container"].Select(s => (int)s["ID"]));
        Assert.Equal("Holon 1", (string)json["holon"]["container"][0]["holonName"]);
        Assert.Contains("\"objectName\":\"WindmolenKlein\"", (string)json["gridJson"]);
        Assert.True(Logged("Game saved to: " + file));
        Assert.False(Read<GameObject>(city.BaseGame, "menuPanel").activeSelf);

        // the player changes the city: removes the windmill, renames the homes, builds a house elsewhere
        Name(city, city.Grid.PlacedObjects[0].GetComponent<ObjectStats>(), "Anders");
        // Index 2 is the windmill, the third building placed.
        city.Click(city.Grid.PlacedObjects[2].GetComponent<ObjectStats>());
        city.RemoveButton.onClick.Invoke();
        city.Place("Vrijstaand", 6, 6);
        // Shown on purpose, so the check can confirm the load hides it.
        Read<GameObject>(city.BaseGame, "removalTextInfo").SetActive(true);

        List<string> progress = Load(city, file);
        Host.Run(0.25f);

        Assert.Equal(saved, city.ActiveInventory.Container.Select(s => (s.ID, s.systemObjectName, s.givenObjectName, s.jaarlijkseVerbruikTotaal, s.jaarlijkseOpwekTotaal)));
        // Each hourly profile is restored with 8760 values.
        Assert.Equal((8760, 8760), (city.Slot(1).totaalVerbruikPerUur.Count, city.Slot(3).totaalOpwekPerUur.Count));
        var standing = city.Grid.PlacedObjects.Select(b => (b.GetBuildableGridObjectTypeSO().objectName, b.GetGridOrigin(), b.GetComponent<ObjectStats>().ID, b.GetComponent<ObjectStats>().Label.text));
        Assert.Equal(new[] { ("Tussenwoning", new Vector2Int(0, 0), 1, "Zonnehof"), ("Buurtbatterij", new Vector2Int(2, 0), 2, ""), ("WindmolenKlein", new Vector2Int(4, 0), 3, "Molen") }, standing);
        // The building placed after the save is gone, not just hidden.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<ObjectStats>().Length);
        // ID 3 is registered again, and its label shows because the windmill has a name.
        Assert.True(city.Registry.TryGet(3, out ObjectStats mill) && mill.Label.transform.parent.gameObject.activeSelf);
        Assert.Equal(holonUse, city.Holons.Container[0].jaarlijkseVerbruikTotaal, 2);
        Assert.Equal(consumption, Shown(city.Dashboard, "consumptie_Quickview"));
        // The ID counter resumes at the highest loaded ID.
        Assert.Equal(3, city.UpdateObjectData.lastGivenID);
        Assert.Equal("Klaar! 100%", progress.Last());
        Assert.False(Read<TMP_Text>(city.BaseGame, "loadProgressText").gameObject.activeSelf);
        Assert.False(Read<GameObject>(city.BaseGame, "menuPanel").activeSelf);
        Assert.False(Read<GameObject>(city.BaseGame, "removalTextInfo").activeSelf);
        Assert.Equal(GridMode.SelectMode, city.Grid.GetActiveGridMode());
        Assert.True(city.DataManager.gameLoaded);
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void A_session_that_has_not_saved_yet_loads_the_file_all_the_same()
    {
        var (city, file) = SavedCity();
        city.Place("Vrijstaand", 6, 6);
        Wire(city.BaseGame, "inventoryObject", null);   // as in a session that never saved: the first save assigns it

        Assert.Equal("Klaar! 100%", Load(city, file).Last());
        Assert.Equal(3, city.ActiveInventory.Container.Count);
        Assert.Equal(3, city.Grid.PlacedObjects.Count);
        Assert.True(city.DataManager.gameLoaded);
    }

    [Fact]
    public void Delete_removes_the_chosen_file_and_a_missing_one_is_reported()
    {
        var city = new CityScene();
        string file = Path.Combine(Folder, "oud.localheroes");
        // Only the prefix; deleting does not read the content.
        File.WriteAllText(file, "LH_SAVE_V1:");
        Answer(file);

        city.SaveManager.DeleteSave();
        Assert.False(File.Exists(file));
        Assert.True(Logged("Save deleted: " + file));

        // The file is already gone, so the second delete warns instead.
        city.SaveManager.DeleteSave();
        Assert.Contains("Save file not found: " + file, Host.Messages(LogType.Warning));
    }

    [Fact]
    public void The_labels_button_shows_and_hides_the_named_labels_click_after_click()
    {
        var city = new CityScene();
        ObjectStats named = city.Place("Tussenwoning", 0, 0);
        Name(city, named, "Zonnehof");
        ObjectStats unnamed = city.Place("Vrijstaand", 2, 0);   // a build sets every label to the state Start left: hidden
        static bool Shown(ObjectStats b) => b.Label.transform.parent.gameObject.activeSelf;
        Assert.Equal(1, city.BaseGame.GetComponent<MMF_Player>().TimesPlayed);
        Assert.False(Shown(named));

        // Each call flips the named labels; the unnamed building's label stays hidden throughout.
        foreach (bool on in new[] { true, false, true })
        {
            city.BaseGame.ActivateLabels();
            Assert.Equal((on, false), (Shown(named), Shown(unnamed)));
        }
        ObjectStats third = city.Place("Tussenwoning", 4, 0);
        // With labels on, a new build shows every label, unnamed and new ones included.
        Assert.True(Shown(named) && Shown(unnamed) && Shown(third));
        Assert.Empty(CityScene.Errors());
    }

    [Fact]
    public void The_build_button_switches_grid_mode_object_panel_and_its_images_and_select_mode_can_be_forced()
    {
        var city = new CityScene();
        var menu = city.BuildButton.GetComponent<UI_UitklappenMenu>();
        Animator panel = Read<Animator>(menu, "animator_objectpanel");
        Image[] images = city.BuildButton.transform.GetChild(0).GetComponentsInChildren<Image>();
        (GridMode, bool, bool, bool) State() => (city.Grid.GetActiveGridMode(), panel.GetBool("open"), images[1].enabled, images[2].enabled);
        var building = (GridMode.BuildMode, true, true, false);
        var selecting = (GridMode.SelectMode, false, false, true);

        city.BuildButton.onClick.Invoke();
        Assert.Equal(building, State());
        city.BuildButton.onClick.Invoke();
        Assert.Equal(selecting, State());

        city.BuildButton.onClick.Invoke();
        city.BaseGame.ForceSelectMode();
        Assert.Equal(selecting, State());

        city.BuildButton.onClick.Invoke();
        // The delayed switch still leaves build mode at 0.4 s and has moved to select mode by 0.6
        // s.
        city.BaseGame.ForceSelectMode_Delayed();
        Host.Run(0.4f);
        Assert.Equal(building, State());
        Host.Run(0.2f);
        Assert.Equal(selecting, State());

        city.BuildButton.onClick.Invoke();
        Read<GameObject>(menu, "removalTextInfo").SetActive(true);
        // Closing the object panel hides the removal hint but keeps build mode.
        city.BaseGame.CloseObjectPanel();
        Assert.Equal((GridMode.BuildMode, false, true, false), State());
        Assert.False(Read<GameObject>(menu, "removalTextInfo").activeSelf);
    }

    [Fact]
    public async Task The_backend_keeps_a_save_per_user_and_slot_and_loads_lists_and_deletes_it()
    {
        // Port 0 lets the system pick a free port; the actual address is read back from the
        // server's Urls.
        server = GameServerApp.Create("http://127.0.0.1:0");
        await server.StartAsync();
        ServerAddress.Override = server.Urls.First();
        var city = new CityScene();
        Name(city, city.Place("Tussenwoning", 0, 0), "Zonnehof");
        var backend = city.BaseGame.gameObject.AddComponent<SaveManager>();
        // The grid's current state as a JSON string, compared unchanged after the round trip.
        string grid = city.Grid.TriggerGridSave_esilience();

        backend.StartCoroutine(backend.SaveGame("speler", 2, city.ActiveInventory, city.Holons, grid));
        Assert.True(Host.RunUntil(() => Logged("Game saved successfully in slot 2.")));
        SaveSlotData loaded = null;
        List<int> slots = null, others = null;
        backend.StartCoroutine(backend.LoadGame("speler", 2, d => loaded = d));
        backend.StartCoroutine(backend.ListSaveSlots("speler", s => slots = s));
        backend.StartCoroutine(backend.ListSaveSlots("coach", s => others = s));
        // Load and both listings run at once; frames advance until all three callbacks have fired.
        Assert.True(Host.RunUntil(() => loaded != null && slots != null && others != null));
        Assert.Equal(("speler", 2, grid), (loaded.username, loaded.slot, loaded.game_data.gridJson));
        Assert.Equal("Zonnehof", Assert.Single(loaded.game_data.inventory.Container).givenObjectName);
        Assert.Equal("Holon 1", Assert.Single(loaded.game_data.holon.Container).holonName);
        Assert.Equal(new[] { 2 }, slots);
        // Saves are kept per user, so another user sees no slots.
        Assert.Empty(others);

        backend.StartCoroutine(backend.DeleteSaveSlot("speler", 2));
        Assert.True(Host.RunUntil(() => Logged("Save slot 2 deleted.")));
        slots = null;
        bool called = false;
        backend.StartCoroutine(backend.ListSaveSlots("speler", s => slots = s));
        backend.StartCoroutine(backend.LoadGame("speler", 2, _ => called = true));
        // Once the slot is deleted, loading it fails with a 404 logged as an error and the
        // callback is never called.
        Assert.True(Host.RunUntil(() => slots != null && CityScene.Errors().Any()));
        Assert.Empty(slots);
        Assert.False(called);
        Assert.Equal("Error loading game: HTTP/1.1 404 Not Found", Assert.Single(CityScene.Errors()));
    }

    [Fact]
    public void The_inspector_check_reads_the_raw_json_save_at_its_desktop_path()
    {
        var (city, file) = SavedCity();
        var check = city.BaseGame.gameObject.AddComponent<TestDeserializer>();
        Directory.SetCurrentDirectory(Folder);   // outside Windows the path is relative
        // Forward slashes and no drive letter outside Windows, so this resolves under the changed
        // working directory.
        const string path = "C:/Users/player/Desktop/savegame.json";

        check.TestDeserialize();
        Assert.Equal("File not found: " + path, Assert.Single(CityScene.Errors()));

        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Decoded(file));
        check.TestDeserialize();
        Assert.True(Logged("JSON: " + Decoded(file)) && Logged("Deserialized: Success"));
    }

    // ---- rules ----

    [Theory]
    [InlineData("json")]
    [InlineData("base64")]
    [InlineData("LH_SAVE_V1:%%%")]
    [InlineData("aGVsbG8=")]   // Base64 of a text that is no JSON
    public void Raw_json_and_plain_base64_files_load_and_any_other_file_changes_nothing(string form)
    {
        var (city, file) = SavedCity();
        string json = Decoded(file);
        // Writes the file as raw JSON, as plain Base64 of it, or as the given text unchanged.
        File.WriteAllText(file, form == "json" ? json : form == "base64" ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : form);
        city.Place("Vrijstaand", 6, 6);

        Load(city, file);

        // Only "json" and "base64" are shorter than 7 characters; the other two forms must fail.
        bool loads = form.Length < 7;
        // A failed load leaves the fourth building standing.
        Assert.Equal(loads ? 3 : 4, city.ActiveInventory.Container.Count);
        Assert.Equal(loads ? 3 : 4, city.Grid.PlacedObjects.Count);
        Assert.Equal(loads ? new string[0] : new[] { "Onbekend of corrupt save-bestand (geen JSON/Base64 save)." }, CityScene.Errors());
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("mijnstad", "mijnstad.localheroes")]
    [InlineData("mijnstad.LocalHeroes", "mijnstad.LocalHeroes")]
    public void The_save_panel_answer_names_the_file_with_its_extension_or_cancels(string answer, string written)
    {
        var city = new CityScene();
        city.Place("Tussenwoning", 0, 0);
        string folder = Directory.CreateDirectory(Path.Combine(Folder, "saves")).FullName;
        // An empty answer cancels the save.
        Answer(answer == "" ? "" : Path.Combine(folder, answer));

        city.BaseGame.SaveGame();

        // The extension is added when missing and kept, whatever its case, when already present.
        Assert.Equal(written == null ? new string[0] : new[] { Path.Combine(folder, written) }, Directory.GetFiles(folder));
        Assert.True(written == null ? Logged("Save canceled.") : Logged("Game saved to: " + Path.Combine(folder, written)));
    }

    [Fact]
    public void Cancelling_the_load_or_delete_panel_changes_nothing()
    {
        var (city, file) = SavedCity();
        city.Place("Vrijstaand", 6, 6);

        // The empty answer cancels the load, and stays set, so the delete is cancelled as well.
        Load(city, "");
        city.SaveManager.DeleteSave();

        Assert.Equal(4, city.ActiveInventory.Container.Count);
        Assert.True(File.Exists(file));
        Assert.True(Logged("File selection canceled by user.") && Logged("Delete canceled."));
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(3, 4)]
    public void After_a_load_the_next_building_takes_the_ID_after_the_highest_saved_one(int buildings, int next)
    {
        var city = new CityScene();
        for (int i = 0; i < buildings; i++) city.Place("Tussenwoning", 2 * i, 0);
        Answer(Folder);
        city.BaseGame.SaveGame();
        // Buildings placed after the save must disappear on load.
        city.Place("Vrijstaand", 8, 8);
        city.Place("Vrijstaand", 8, 10);

        Assert.Equal("Klaar! 100%", Load(city, Offered).Last());
        Assert.Equal(buildings, city.Grid.PlacedObjects.Count);
        Assert.Equal(buildings, city.UpdateObjectData.lastGivenID);

        ObjectStats added = city.Place("Vrijstaand", 8, 8);
        // The new ID is one past the highest saved ID, and 1 when nothing was saved.
        Assert.Equal(next, added.ID);
        Assert.Equal(objectType.Vrijstaand, city.Slot(next).objectType);
        Assert.True(city.Registry.TryGet(next, out ObjectStats found) && found == added);
        Assert.Empty(CityScene.Errors());
    }

    [Theory]
    [InlineData("save", 0, "Invalid save slot! Must be between 1 and 6.")]
    [InlineData("load", 7, "Invalid load slot! Must be between 1 and 6.")]
    [InlineData("delete", 0, "Invalid slot! Must be between 1 and 6.")]
    public void A_backend_slot_outside_1_to_6_is_refused_before_anything_is_sent(string call, int slot, string error)
    {
        var backend = Make<SaveManager>("SaveManager");
        var inventory = ScriptableObject.CreateInstance<InventoryObject>();
        var holons = ScriptableObject.CreateInstance<HolonObject>();
        // Only creates the iterator; nothing runs until MoveNext, so the first step performs just
        // the slot check.
        System.Collections.IEnumerator run = call == "save" ? backend.SaveGame("speler", slot, inventory, holons, "")
            : call == "load" ? backend.LoadGame("speler", slot, _ => { }) : backend.DeleteSaveSlot("speler", slot);

        // MoveNext returning false at once means the routine ended on the slot check without
        // yielding.
        Assert.False(run.MoveNext());   // ends at once: no request was sent to wait for
        Assert.Equal(error, Assert.Single(CityScene.Errors()));
    }
}

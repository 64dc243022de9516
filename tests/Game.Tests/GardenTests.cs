using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.garraro.esilience;
using ExitGames.Client.Photon;
using Lean.Gui;
using Photon.Pun;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>myGarden: tile placement, avatars in a Photon room, synced widgets, the prefab registrar, clock and sky.</summary>
public class GardenTests : GameTest
{
    static readonly Vector3 Lift = new Vector3(0, 0.05f, 0);
    Camera cam;
    EventSystem events;
    PlaceObject place;
    GameObject placed;
    LeanButton cancel;
    ParticleSystem smoke;

    /// <summary>The garden scene: the tile grid InitializeGrid lays from the shipped tiles, a camera looking down on it, the event system,
    /// PlaceObject with its previews. One frame runs (the grid's Start).</summary>
    void BuildGarden()
    {
        new GameObject("Grid").AddComponent<InitializeGrid>();
        cam = Make<Camera>("Main Camera");
        cam.orthographic = true;
        cam.transform.position = new Vector3(0, 10, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        events = Make<EventSystem>("EventSystem");
        var actions = Make<PlayerActionsUpdates>("PlayerActions");
        place = Make<PlaceObject>("PlaceObject");
        placed = new GameObject("PlacedObjects");
        cancel = Make<LeanButton>("CancelPlacement");
        cancel.gameObject.SetActive(false);
        smoke = Make<ParticleSystem>("Smoke");
        Wire(actions, "placeObject", place);
        Wire(place, "cam", cam);
        Wire(place, "playerActionsUpdates", actions);
        Wire(place, "placedObjectParent", placed);
        Wire(place, "cancelPlacementButton", cancel.gameObject);
        Wire(place, "smoke", smoke);
        Wire(place, "m_EventSystem", events);
        string[] previews = { "tempTown", "tempIndustry", "tempFarm", "tempNature", "tempWater" };
        for (int i = 0; i < previews.Length; i++)
            Wire(place, previews[i], new GameObject(previews[i]) { transform = { position = new Vector3(i * 3, -5, 20) } });
        Host.Step();
    }

    static GameObject Tile(string name) => GameObject.Find(name);

    void Point(GameObject tile) => Input.mousePosition = cam.WorldToScreenPoint(tile.transform.position);

    /// <summary>Enters the garden as a tile button does: FollowObject with the menu's tile of that type.</summary>
    void Follow(string type) => place.FollowObject(new GameObject(type));

    GameObject Preview(string field) => Read<GameObject>(place, field);

    /// <summary>Joins the session's room as the accounts issue's code does: Launcher_MP's name and avatar, Launcher.StartGame.</summary>
    static void JoinRoom(string nickName)
    {
        PlayerPrefs.SetString("active_session_code", "TUIN42");
        var mp = Make<Launcher_MP>("Launcher");
        mp.SetPlayerName(nickName);
        mp.gameObject.AddComponent<Launcher>().StartGame();
        Assert.True(Host.RunUntil(() => PhotonNetwork.InRoom, 1f));
    }

    static GameObject[] Avatars() => GameObject.FindGameObjectsWithTag("AvatarInGame");

    [Theory]
    [InlineData("Wijk", "tempTown")]
    [InlineData("Industrie", "tempIndustry")]
    [InlineData("Boerderij", "tempFarm")]
    [InlineData("Natuur", "tempNature")]
    [InlineData("Water", "tempWater")]
    public void Picking_a_tile_type_shows_its_preview_over_the_tile_under_the_pointer(string type, string previewField)
    {
        BuildGarden();
        GameObject a = Tile("Default0-0"), b = Tile("Default2-0");
        Follow(type);
        Assert.True(cancel.gameObject.activeSelf);

        Point(a);
        Host.Step();
        Assert.Equal(a.transform.position + Lift, Preview(previewField).transform.position);
        Point(b);
        Host.Step();
        Assert.Equal(b.transform.position + Lift, Preview(previewField).transform.position);
        Assert.Single(new[] { "tempTown", "tempIndustry", "tempFarm", "tempNature", "tempWater" }, f => Preview(f).transform.position.y > -5);
    }

    [Fact]
    public void The_preview_stays_while_the_top_UI_element_under_the_pointer_is_NonInteractable()
    {
        BuildGarden();
        GameObject a = Tile("Default0-0"), b = Tile("Default2-0");
        Follow("Wijk");
        Point(a);
        Host.Step();

        var panel = new GameObject("Panel") { tag = "NonInteractable" };
        events.UnderPointer.Add(panel);
        Point(b);
        Host.Step();
        Assert.Equal(a.transform.position + Lift, Preview("tempTown").transform.position);

        events.UnderPointer.Insert(0, new GameObject("Tooltip"));
        Host.Step();
        Assert.Equal(b.transform.position + Lift, Preview("tempTown").transform.position);
    }

    [Fact]
    public void A_click_places_the_tile_offline_replaces_the_tile_under_it_and_smokes_once_while_held()
    {
        BuildGarden();
        GameObject a = Tile("Default0-0"), b = Tile("Default2-0");
        Vector3 at = a.transform.position;
        Follow("Industrie");
        Point(a);
        Input.Press(KeyCode.Mouse0);
        Host.Step();

        Transform tile = placed.transform.GetChild(0);
        Assert.Equal("Industrie(Clone)", tile.name);
        Assert.Equal(at, tile.position);
        Assert.True(a == null);
        Assert.True(smoke.isPlaying);
        Assert.Equal(at + Vector3.up, smoke.transform.position);

        Point(b);   // held: the next tile is placed too, the smoke that still plays is not moved
        Host.Step();
        Assert.Equal(2, placed.transform.childCount);
        Assert.True(b == null);
        Assert.Equal(at + Vector3.up, smoke.transform.position);

        Input.Release(KeyCode.Mouse0);
        Host.Step();
        Follow("Water");   // a placed tile is replaced by the next pick placed on it
        Point(tile.gameObject);
        Input.Press(KeyCode.Mouse0);
        Host.Step();
        Assert.True(tile == null);
        Assert.Equal(("Water(Clone)", at), (placed.transform.GetChild(1).name, placed.transform.GetChild(1).position));
        Assert.Empty(Host.Messages(LogType.Error).Concat(Host.Messages(LogType.Exception)));
    }

    [Theory]
    [InlineData("CancelTilePlacement", "Untagged")]
    [InlineData("NonInteractable", "Untagged")]
    [InlineData(null, "PlacedObject")]
    public void Nothing_is_placed_over_blocking_UI_or_on_a_PlacedObject(string uiTag, string tileTag)
    {
        BuildGarden();
        GameObject a = Tile("Default0-0");
        a.tag = tileTag;
        if (uiTag != null) events.UnderPointer.Add(new GameObject("Button") { tag = uiTag });
        Follow("Boerderij");
        Point(a);
        Input.Press(KeyCode.Mouse0);
        Host.Step();

        Assert.Equal(0, placed.transform.childCount);
        Assert.True(a != null);
        Assert.False(smoke.isPlaying);
    }

    [Fact]
    public void Cancel_hides_the_button_puts_the_preview_back_and_stops_placing()
    {
        BuildGarden();
        GameObject a = Tile("Default0-0");
        Follow("Water");
        Vector3 home = Preview("tempWater").transform.position;
        Point(a);
        Host.Step();

        cancel.OnPointerClick(new PointerEventData(events));
        Assert.False(cancel.gameObject.activeSelf);
        Assert.Equal(home, Preview("tempWater").transform.position);
        Input.Press(KeyCode.Mouse0);
        Host.Step();
        Assert.Equal(0, placed.transform.childCount);
        Assert.True(a != null);
    }

    [Fact]
    public void The_master_client_shows_an_avatar_per_room_player()
    {
        JoinRoom("Anna");
        PhotonHost.AddRemotePlayer("Bram", new Hashtable { { "avatar", 2 } });
        BuildGarden();
        Host.Step();
        Host.Step();

        GameObject[] avatars = Avatars().OrderBy(a => a.name).ToArray();
        Assert.Equal(new[] { "avatarAnna", "avatarBram" }, avatars.Select(a => a.name));
        Assert.Equal(new Vector3(-200, 350, 0), avatars[0].transform.localPosition);
        Assert.Equal(new Vector3(-200, 100, 0), avatars[1].transform.localPosition);
        Assert.Equal(new object[] { 0, "Anna", -200, 350 }, avatars[0].GetComponent<PhotonView>().InstantiationData);
        Assert.Equal(2, avatars[1].GetComponent<PhotonView>().InstantiationData[0]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void No_avatars_appear_outside_a_room_or_for_a_player_who_is_not_master(bool joinAsGuest)
    {
        if (joinAsGuest)
        {
            PhotonHost.OpenRoom("TUIN42", "Coach");
            JoinRoom("Anna");
            Assert.False(PhotonNetwork.IsMasterClient);
        }
        BuildGarden();
        Host.Step();
        Host.Step();
        Assert.Empty(Avatars());
    }

    [Fact]
    public void In_a_room_the_tile_is_spawned_at_the_root_and_my_avatar_shows_my_last_action()
    {
        JoinRoom("Anna");
        PhotonHost.AddRemotePlayer("Bram", new Hashtable { { "avatar", 1 } });
        BuildGarden();
        GameObject a = Tile("Default0-0");
        Vector3 at = a.transform.position;
        Host.Step();
        Host.Step();
        Follow("Wijk");
        Point(a);
        Input.Press(KeyCode.Mouse0);
        Host.Step();

        GameObject tile = GameObject.Find("Wijk(Clone)");
        Assert.Null(tile.transform.parent);
        Assert.Equal(at, tile.transform.position);
        Assert.Equal(0, placed.transform.childCount);
        Assert.True(a == null);
        string Shown(string avatar) => GameObject.Find(avatar).GetComponentInChildren<TextMeshProUGUI>().text;
        Assert.Equal("Wijk geplaatst", Shown("avatarAnna"));
        Assert.Equal("", Shown("avatarBram") ?? "");
    }

    [Fact]
    public void The_sentiment_counter_shows_the_text()
    {
        var counter = new GameObject("Sentiment", typeof(PhotonView), typeof(TextMeshProUGUI)).AddComponent<UpdateSentimentCounter>();
        Host.Step();
        counter.OnChangeUpdateText("7 blij");
        Assert.Equal("7 blij", counter.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void The_sentiment_particle_plays_and_stops()
    {
        var particle = new GameObject("Hearts", typeof(PhotonView), typeof(ParticleSystem)).AddComponent<UpdateSentimentParticle>();
        Host.Step();
        particle.UpdatePlayParticle();
        Assert.True(particle.GetComponent<ParticleSystem>().isPlaying);
        particle.UpdateStopParticle();
        Assert.False(particle.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void The_registrar_makes_grid_prefabs_spawnable_by_name_once_and_survives_a_scene_load()
    {
        typeof(PhotonPrefabRegistrar).GetField("_registeredOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        static GameObject Prefab(string name, params System.Type[] parts) => Host.MakePrefab(new GameObject(name, parts.Append(typeof(PhotonView)).ToArray()));
        var pool = new DefaultPool();
        pool.ResourceCache["Huis"] = Prefab("Huis");
        PhotonNetwork.PrefabPool = pool;
        var windmill = ScriptableObject.CreateInstance<BuildableGridObjectTypeSO>();
        windmill.name = "Windmolen";
        windmill.objectPrefab = new[] { Prefab("Windmolen").transform, Prefab("Huis").transform, Prefab("").transform };
        windmill.objectGridCanvas = Prefab("GridCanvas", typeof(Canvas)).GetComponent<Canvas>();
        var registrar = Make<PhotonPrefabRegistrar>("PhotonPrefabRegistrar");
        registrar.allTypes = new[] { windmill };
        registrar.extraPrefabs = new[] { Prefab("Zonnepaneel"), Prefab("Windmolen") };
        Host.Step();

        Assert.Same(pool, PhotonNetwork.PrefabPool);
        Assert.Equal(new[]
        {
            "[PhotonPrefabRegistrar] Duplicate prefab name 'Huis' detected from SO:Windmolen/objectPrefab:Huis. Skipping this one.",
            "[PhotonPrefabRegistrar] Empty key from SO:Windmolen/objectPrefab:. Skipping.",
            "[PhotonPrefabRegistrar] Duplicate prefab name 'Windmolen' detected from extra:Windmolen. Skipping this one.",
        }, Host.Messages(LogType.Warning));

        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        var second = Make<PhotonPrefabRegistrar>("PhotonPrefabRegistrar");
        Host.Step();
        Assert.True(registrar != null);
        Assert.True(second == null);
        foreach (string name in new[] { "Windmolen", "GridCanvas", "Zonnepaneel", "Huis" })
        {
            GameObject spawned = PhotonNetwork.Instantiate(name, new Vector3(4, 0, 6), Quaternion.identity);
            Assert.Equal(name + "(Clone)", spawned.name);
            Assert.Equal(new Vector3(4, 0, 6), spawned.transform.position);
        }
        Assert.NotNull(GameObject.Find("GridCanvas(Clone)").GetComponent<Canvas>());
        Assert.Empty(Host.Messages(LogType.Error));
    }

    [Fact]
    public void When_the_garden_has_loaded_clock_and_sky_are_set()
    {
        Make<AudioManager>("AudioManager");
        var city = Make<DataManager>("DataManager");
        var time = Make<TimeManagement>("TimeManagement");
        var weatherObject = new GameObject("Weather");
        for (int i = 0; i < 7; i++) new GameObject("Effect" + i).transform.SetParent(weatherObject.transform);
        var weather = weatherObject.AddComponent<WeatherManagement>();
        Wire(weather, "timeManagement", time);
        Wire(weather, "weatherIcon", Make<Image>("WeatherIcon"));
        Wire(weather, "sunPercentEachMonth", Enumerable.Repeat(40, 12).ToList());
        Wire(weather, "nRainyDaysEachMonth", Enumerable.Repeat(10, 12).ToList());
        var sky = Make<SunPosition>("Sky");
        GameObject sun = Make<Light>("Sun").gameObject, moon = Make<Light>("MoonLight").gameObject;
        Wire(sky, "cam", Make<Camera>("Main Camera"));
        Wire(sky, "sunObject", sun);
        Wire(sky, "moonLightObject", moon);
        Wire(sky, "dataManager", city);
        Wire(sky, "weatherManagement", weather);
        Wire(time, "dataManager", city);
        Wire(time, "sunPosition", sky);
        Wire(time, "weatherManagement", weather);
        var garden = Make<DataManager_myGarden>("DataManager_myGarden");
        Wire(garden, "timeManagement", time);
        Wire(garden, "sunPosition", sky);

        garden.gameLoaded = true;

        Assert.InRange(time.currentMonth, 1, 12);
        Assert.InRange(time.currentHour, 1, 24);
        Assert.Equal(time.currentMonth, sky.gameTime.Month);
        Assert.Equal(time.currentHour % 24, sky.gameTime.Hour);
        Quaternion expected = Quaternion.Euler(sky.CalculateSunPosition(sky.gameTime, 52.2, 4.5));
        Assert.True(Quaternion.Angle(expected, sun.transform.localRotation) < 0.01f);
        Assert.True(sun.activeSelf != moon.activeSelf);
    }
}

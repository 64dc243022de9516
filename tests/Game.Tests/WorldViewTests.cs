/*
 * Exercises the city's camera, culling, birds, fog, road tiling, hex grid, month label and pulse
 * effects on the UnityStandIn host. Each test builds its objects with Make, Host.MakePrefab or
 * WorldTests.Off, advances time with Host.Step or Host.Run, and checks transforms, renderer flags
 * and texts. Components that need fields before they wake are added through WorldTests.Off, wired,
 * and only then activated with SetActive(true). Shared helpers give a straight-down orthographic
 * camera, road tiles holding five named variant prefabs, and a grid whose main-road prefab carries
 * its tile on a child.
 */
using System.Collections;
using System.Linq;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>The city around the player: camera, culling, birds, fog, roads, hex grid and effects.</summary>
public class WorldViewTests : GameTest
{
    /// <summary>
    /// Instances of these prefabs are named with a "(Clone)" suffix, which Shape strips and the
    /// ring test matches on.
    /// </summary>
    static GameObject Prefab(string name) => Host.MakePrefab(new GameObject(name));

    /// <summary>
    /// Pitched 90 degrees at height 50, the camera looks straight down, so world x runs along
    /// screen x and world z along screen y. The MainCamera tag lets components find it by tag.
    /// </summary>
    static Camera TopCamera(float size)
    {
        var cam = Make<Camera>("Main Camera");
        cam.tag = "MainCamera"; cam.orthographic = true; cam.orthographicSize = size;
        cam.transform.SetPositionAndRotation(new Vector3(0, 50, 0), Quaternion.Euler(90, 0, 0));
        return cam;
    }

    /// <summary>
    /// SetShape instantiates one of these five prefabs as a child of the tile, and Shape reads that
    /// child back.
    /// </summary>
    static MainRoadTile Tile(GameObject go)
    {
        var tile = go.AddComponent<MainRoadTile>();
        (tile.straightPrefab, tile.curvePrefab, tile.deadEndPrefab, tile.tJunctionPrefab, tile.crossingPrefab) =
            (Prefab("Straight"), Prefab("Curve"), Prefab("DeadEnd"), Prefab("TJunction"), Prefab("Crossing"));
        return tile;
    }

    static string Shape(MainRoadTile tile)
    {
        // The last child is the variant placed most recently.
        Transform v = tile.transform.GetChild(tile.transform.childCount - 1);
        // Gives for example "Curve 90". eulerAngles.y lies in 0–360, so a quarter turn the other
        // way reads as 270.
        return v.name.Replace("(Clone)", "") + " " + Mathf.RoundToInt(v.eulerAngles.y);
    }

    /// <summary>A grid with a main-road type: the prefab's child "Tile" (layer 8, collider) holds the MainRoadTile.</summary>
    static (EasyGridBuilderPro, BuildableGridObjectTypeSO, MainRoadManager) Roads()
    {
        GameObject go = WorldTests.Off("MainRoads");
        var manager = go.AddComponent<MainRoadManager>();
        // RemovalInfo starts inactive. GameObject.Find only returns active objects, so the first
        // test's Find check shows the manager turned it on.
        var info = new GameObject("RemovalInfo"); info.SetActive(false);
        Wire(manager, "removalTextInfo", info);
        go.SetActive(true);
        var root = new GameObject("MainRoad");
        // Layer 8 matters to the removal test, whose raycast mask first leaves it out (1 << 9) and
        // then includes it (1 << 8).
        var tile = new GameObject("Tile") { layer = 8 };
        tile.transform.SetParent(root.transform, false);
        // The half-cell offset centres the tile in its cell. The removal test aims at (1.5, 0,
        // 0.5) for cell (1,0).
        tile.transform.localPosition = new Vector3(0.5f, 0, 0.5f);
        tile.AddComponent<BoxCollider>();
        Tile(tile);
        var type = ScriptableObject.CreateInstance<BuildableGridObjectTypeSO>();
        // The prefab's root has no MainRoadTile, so tests reach the tile with
        // GetComponentInChildren.
        type.objectPrefab = new[] { Host.MakePrefab(root).transform };
        var grid = Make<EasyGridBuilderPro>("Grid");
        grid.buildableGridObjectTypeSOList.Add(type);
        return (grid, type, manager);
    }

    [Fact]
    public void Main_roads_take_the_shape_of_their_neighbours_when_built_in_a_row()
    {
        var (grid, road, _) = Roads();
        MainRoadTile[] tiles = Enumerable.Range(0, 3).Select(x => grid.Build(road, new Vector2Int(x, 0)).GetComponentInChildren<MainRoadTile>()).ToArray();
        // One step is enough for the row to retile. Each end becomes a dead end turned toward the
        // middle (90 and 270), and the middle becomes an east-west straight at 90.
        Host.Step();
        Assert.Equal("DeadEnd 90|Straight 90|DeadEnd 270", string.Join("|", tiles.Select(Shape)));
        Assert.True(GameObject.Find("RemovalInfo") != null);
    }

    /// <summary>
    /// The mask is a 4-bit neighbour set. 5 (bits 1 and 4) gives a straight, so those two bits are
    /// opposite sides, and so are bits 2 and 8. 3 and 12 are opposite corners, 180 degrees apart. 7
    /// lacks bit 8 and 13 lacks bit 2, so their T-junctions also differ by 180.
    /// </summary>
    [Theory]
    [InlineData(1, "DeadEnd 0")]
    [InlineData(5, "Straight 0")]
    [InlineData(3, "Curve 90")]
    [InlineData(12, "Curve 270")]
    [InlineData(7, "TJunction 180")]
    [InlineData(13, "TJunction 0")]
    [InlineData(15, "Crossing 0")]
    public void Main_road_mask_picks_variant_and_rotation(int mask, string shape)
    {
        // A bare tile with no grid or manager still picks its variant from the mask alone.
        MainRoadTile tile = Tile(new GameObject("Tile"));
        tile.SetShape(mask);
        Assert.Equal(shape, Shape(tile));
    }

    [Fact]
    public void Ctrl_click_on_a_road_removes_it_and_the_neighbours_retile()
    {
        var (grid, road, manager) = Roads();
        MainRoadTile[] tiles = Enumerable.Range(0, 3).Select(x => grid.Build(road, new Vector2Int(x, 0)).GetComponentInChildren<MainRoadTile>()).ToArray();
        manager.gameObject.SetActive(false);
        var input = manager.gameObject.AddComponent<MainRoadRemovalInput>();
        // The removal component is wired while the object is inactive. The first mask deliberately
        // leaves out the tile's layer 8.
        input.mainCamera = TopCamera(5); input.roadLayer = 1 << 9;
        manager.gameObject.SetActive(true);
        // The pointer sits over the middle tile's centre.
        Input.mousePosition = input.mainCamera.WorldToScreenPoint(new Vector3(1.5f, 0, 0.5f));
        void Click(bool ctrl)
        {
            if (ctrl) Input.Press(KeyCode.LeftControl);
            // Mouse0 is held for one step and then released, with a second step, so the next Click
            // is a fresh press. LeftControl is released even when it was not pressed.
            Input.Press(KeyCode.Mouse0); Host.Step(); Input.Release(KeyCode.Mouse0); Input.Release(KeyCode.LeftControl); Host.Step();
        }
        Click(true);                       // the road is not on roadLayer
        input.roadLayer = 1 << 8;
        Click(false);                      // no Ctrl
        // Neither the click that missed the layer nor the click without Ctrl removed anything.
        Assert.True(tiles[1] != null);
        Click(true);
        // Unity's == reports a destroyed object as null, which is why this is not Assert.Null.
        Assert.True(tiles[1] == null);
        // The two former dead ends now show mask 5's "Straight 0" rather than their old shapes.
        Assert.Equal("Straight 0|Straight 0", Shape(tiles[0]) + "|" + Shape(tiles[2]));
        // The manager's own record of the cell is cleared as well.
        Assert.False(manager.HasRoadAt(new Vector2Int(1, 0)));
    }

    [Fact]
    public void Any_build_gets_a_ring_of_16_small_roads_with_straights_along_each_side()
    {
        var grid = Make<EasyGridBuilderPro>("Grid");
        GameObject go = WorldTests.Off("RoadRing");
        var ring = go.AddComponent<BuildingRoadRingManager>();
        ring.gridSystem = grid;
        (ring.straightPrefab, ring.curvePrefab, ring.deadEndPrefab, ring.tJunctionPrefab, ring.crossingPrefab) =
            (Prefab("Straight"), Prefab("Curve"), Prefab("DeadEnd"), Prefab("TJunction"), Prefab("Crossing"));
        go.SetActive(true);
        var house = ScriptableObject.CreateInstance<BuildableGridObjectTypeSO>();
        house.objectPrefab = new[] { Prefab("House").transform };
        grid.buildableGridObjectTypeSOList.Add(house);
        grid.Build(house, new Vector2Int(2, 2));
        // Time is run for 0.2 s rather than a single step, giving the ring manager time to lay its
        // pieces.
        Host.Run(0.2f);

        // The ring's pieces are the direct children of the ring manager.
        Transform[] pieces = ring.transform.Cast<Transform>().ToArray();
        // 16 pieces, 4 of them curves, leaves 12 for the other variants.
        Assert.Equal(16, pieces.Length);
        Assert.Equal(4, pieces.Count(p => p.name == "Curve(Clone)"));
        foreach (Transform p in pieces.Where(p => p.name == "Straight(Clone)"))
        {
            // Row centres lie at (row + 0.5) / 3, so 5.5/3 ≈ 1.833 and 9.5/3 ≈ 3.167. Straights in
            // those rows must have yaw 90, and any other straight yaw 0.
            bool eastWest = Mathf.Abs(p.position.z - 5.5f / 3) < 0.01f || Mathf.Abs(p.position.z - 9.5f / 3) < 0.01f;   // micro rows 5 and 9
            Assert.Equal(eastWest ? 90 : 0, Mathf.RoundToInt(p.eulerAngles.y));
        }
    }

    [Fact]
    public void Birds_cross_the_view_in_flocks_of_7_every_minute_and_are_pooled()
    {
        // A fixed seed makes the flock's random spawn points repeat on every run.
        Random.InitState(7);
        Camera cam = TopCamera(20);
        var birds = Make<BirdsManager>("Birds");
        Host.Run(2.1f, 0.05f);
        BirdAgent[] flock = Object.FindObjectsOfType<BirdAgent>();
        Assert.Equal(7, flock.Length);
        foreach (BirdAgent b in flock)
        {
            Vector3 vp = cam.WorldToViewportPoint(b.transform.position);
            // Birds fly at a height of 12, within 0.1.
            Assert.InRange(b.transform.position.y, 11.9f, 12.1f);
            // Each bird lies within 0.3 of a viewport width or height outside the camera's view.
            Assert.True(vp.x > -0.3f && vp.x < 1.3f && vp.y > -0.3f && vp.y < 1.3f);
        }
        Host.Run(40f, 0.05f);
        // After about 42 s the first flock has left and is no longer active.
        Assert.Empty(Object.FindObjectsOfType<BirdAgent>());
        Host.Run(21f, 0.05f);
        // At about 63 s a second flock is active. The total including inactive objects is still 7,
        // so it reuses the first flock's seven birds instead of adding new ones.
        Assert.Equal((7, 7), (Object.FindObjectsOfType<BirdAgent>().Length, Object.FindObjectsOfType<BirdAgent>(true).Length));
        birds.SpawnNow();
        // SpawnNow adds a full flock at once, on top of the one in flight.
        Assert.Equal(14, Object.FindObjectsOfType<BirdAgent>().Length);
    }

    [Fact]
    public void Fog_walls_stand_outside_each_terrain_edge_up_to_the_curtain_height_and_can_face_the_camera()
    {
        var terrain = Make<Pinwheel.Griffin.GStylizedTerrain>("Terrain");
        // The terrain spans x 0–100, y 0–10 and z 0–60.
        terrain.Bounds = new Bounds(new Vector3(50, 5, 30), new Vector3(100, 10, 60));
        GameObject go = WorldTests.Off("Fog");
        var fog = go.AddComponent<FogEdgeCurtain>();
        fog.targetTerrain = terrain;
        go.SetActive(true);
        // Each wall stands 5 units outside its edge (z 65 and -5, x 105 and -5) and is 4 units
        // wider than that edge (104 and 64). It is 120 tall, running from y 0.2 to 120.2.
        foreach (var (name, center, size) in new[] {
            ("FogNorth", new Vector3(50, 60.2f, 65), new Vector3(104, 120, 0)), ("FogSouth", new Vector3(50, 60.2f, -5), new Vector3(104, 120, 0)),
            ("FogEast", new Vector3(105, 60.2f, 30), new Vector3(0, 120, 64)), ("FogWest", new Vector3(-5, 60.2f, 30), new Vector3(0, 120, 64)) })
        {
            Transform wall = go.transform.Find(name);
            // Mapping opposite corners of the unit quad into world space gives the wall's world
            // extent. The extent is zero along the axis the wall faces, whichever way it is
            // turned.
            Vector3 a = wall.TransformPoint(new Vector3(-0.5f, -0.5f, 0)), b = wall.TransformPoint(new Vector3(0.5f, 0.5f, 0));
            Vector3 extent = new Vector3(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y), Mathf.Abs(b.z - a.z));
            Assert.True((wall.position - center).magnitude < 0.01f && (extent - size).magnitude < 0.01f, $"{name}: {wall.position} {extent}");
        }

        fog.faceCamera = true;
        TopCamera(10).transform.position = new Vector3(50, 100, -200);
        Host.Step();
        foreach (Transform wall in go.transform)
        {
            // The target is taken at the wall's own height, so only yaw is compared. Turning to
            // face the camera is about the vertical axis.
            Vector3 toCamera = new Vector3(50, wall.position.y, -200) - wall.position;
            Assert.True(Vector3.Angle(wall.forward, toCamera) < 0.1f);
        }
    }

    [Fact]
    public void Wheel_and_buttons_zoom_within_13_and_90_unless_the_pointer_is_over_UI()
    {
        Camera cam = TopCamera(50);
        var view = cam.gameObject.AddComponent<CameraBehavior>();
        void Wheel(float v) { Input.SetAxis("Mouse ScrollWheel", v); Host.Step(); Input.SetAxis("Mouse ScrollWheel", 0); }
        // Positive wheel input grows the size by 10 per unit: 50 + 0.5 × 10 = 55.
        Wheel(0.5f);
        Assert.Equal(55f, cam.orthographicSize);
        // 50 + 10 × 10 = 150, clamped to the upper limit of 90.
        Wheel(10f);
        Assert.Equal(90f, cam.orthographicSize);
        var ui = Make<EventSystem>("EventSystem");
        // While anything is under the pointer, wheel input is ignored.
        ui.UnderPointer.Add(new GameObject("Panel"));
        Wheel(-10f);
        Assert.Equal(90f, cam.orthographicSize);
        ui.UnderPointer.Clear();
        Wheel(-10f);
        // 90 - 100 is clamped to the lower limit of 13.
        Assert.Equal(13f, cam.orthographicSize);

        view.ZoomOut();
        Host.Step();
        // The buttons tween rather than jump: after one step the size is between 13 and 18, and it
        // ends at 18 after 2 s, a step of 5.
        Assert.InRange(cam.orthographicSize, 13.01f, 17.99f);
        Host.Run(2f);
        Assert.Equal(18f, cam.orthographicSize);
        // Two steps in from 18 would reach 8 but are clamped to 13.
        view.ZoomIn(); view.ZoomIn();
        Host.Run(2f);
        Assert.Equal(13f, cam.orthographicSize);
    }

    [Fact]
    public void A_drag_that_starts_on_the_grid_pans_the_camera_within_its_bounds()
    {
        var cam = Make<Camera>("Main Camera");
        cam.orthographic = true; cam.orthographicSize = 10;
        // With its default rotation the camera looks along +z at the ground collider.
        cam.transform.position = new Vector3(0, 0, -20);
        cam.gameObject.AddComponent<CameraBehavior>();
        var ground = Make<BoxCollider>("Ground");
        // The collider is large enough that a ray from any pointer position hits it.
        ground.size = new Vector3(5000, 5000, 1);
        Host.Step();
        void Drag(float fromX, float toX)
        {
            Input.mousePosition = new Vector3(fromX, 540); Input.Press(KeyCode.Mouse0); Host.Step();
            Input.mousePosition = new Vector3(toX, 540); Host.Step(); Input.Release(KeyCode.Mouse0); Host.Step();
        }
        Drag(960, 1056);
        // The drag started on an untagged collider, so the camera did not move.
        Assert.Equal(new Vector3(0, 0, -20), cam.transform.position);
        ground.tag = "Grid";
        Drag(960, 1056);                                  // 96 px = 5 % of a 35.6-unit wide view
        // On a 1920×1080 screen, size 10 gives a view 20 × 16/9 ≈ 35.56 wide. The camera moves
        // 1.778 against the drag direction, so the ground follows the pointer.
        Assert.Equal(-1.778f, cam.transform.position.x, 2);
        cam.transform.position = new Vector3(-390, 0, -20);
        Drag(0, 1920);
        // A full-width drag would move the camera to about -425.6, but x is clamped at -400.
        Assert.Equal(new Vector3(-400, 0, -20), cam.transform.position);
    }

    [Fact]
    public void Change_camera_view_tweens_between_diagonal_and_top_down_anchors()
    {
        Camera cam = TopCamera(65);
        var view = cam.gameObject.AddComponent<CameraBehavior>();
        view.diagonalAnchor = new GameObject("Diagonal").transform;
        view.diagonalAnchor.SetPositionAndRotation(new Vector3(0, 80, -80), Quaternion.Euler(45, 0, 0));
        view.topDownAnchor = new GameObject("TopDown").transform;
        view.topDownAnchor.SetPositionAndRotation(new Vector3(0, 150, 0), Quaternion.Euler(90, 0, 0));
        // Switching to top-down sets the size to 90 at once, while the pose is tweened.
        view.ChangeCameraView();
        Assert.Equal(90f, cam.orthographicSize);
        Host.Step();
        Assert.NotEqual(new Vector3(0, 150, 0), cam.transform.position);
        Host.Run(0.5f);
        // The tween to the top-down anchor finishes within 0.5 s.
        Assert.Equal(new Vector3(0, 150, 0), cam.transform.position);
        view.ChangeCameraView();
        Host.Run(0.5f);
        // Switching back restores the previous size of 65 and the diagonal anchor's pose.
        Assert.Equal((65f, new Vector3(0, 80, -80)), (cam.orthographicSize, cam.transform.position));
        Assert.True(Quaternion.Angle(view.diagonalAnchor.rotation, cam.transform.rotation) < 0.01f);
    }

    [Fact]
    public void Culling_hides_items_outside_the_view_margin_or_when_zoomed_out_past_40()
    {
        Camera cam = TopCamera(20);
        Renderer early = Item(47);                            // enabled before the manager's Awake
        Make<DistanceCullManager>("DistanceCulling");
        Renderer Item(float x)
        {
            var go = new GameObject("Item");
            go.transform.position = new Vector3(x, 0, 0);
            var r = Make<MeshRenderer>("Mesh", go.transform);
            go.AddComponent<DistanceCullItem>();
            return r;
        }
        Renderer[] items = { Item(0), Item(39), Item(47), early };   // viewport x 0.5, 1.05, 1.16, 1.16
        string Shown() => string.Concat(items.Select(r => r.enabled ? "1" : "0"));
        // With size 20 the half-width is about 35.56. Items at viewport 1.05 stay visible and
        // those at 1.16 are hidden, so the margin lies between them. The early item is hidden too,
        // so items enabled before the manager are still culled.
        Host.Run(0.6f);
        Assert.Equal("1100", Shown());
        cam.orthographicSize = 41;
        Host.Run(0.5f);
        // Past size 40 every item is hidden, even the one in the centre.
        Assert.Equal("0000", Shown());
        cam.orthographicSize = 20;
        Host.Run(0.5f);
        // Zooming back in restores the result that depends on position.
        Assert.Equal("1100", Shown());
    }

    [Fact]
    public void Hex_grid_lays_175_tiles_at_start_and_CreateGrid_lays_HexDefault_tiles()
    {
        var grid = Make<InitializeGrid>("HexGrid");
        Host.Step();
        // 175 equals 25 × 7, matching a highest name of Default24-6 if indices start at 0.
        Assert.Equal(175, grid.transform.childCount);
        Assert.NotNull(grid.transform.Find("Default24-6"));
        grid.CreateGrid(3, 2);
        Host.Step();
        // CreateGrid(3, 2) leaves exactly 6 children, so the earlier 175 tiles are gone.
        Assert.Equal(6, grid.transform.childCount);
        Assert.Equal(new Vector3(0.51f, 0, 2.295f), grid.transform.Find("Default1-1").position);
    }

    [Fact]
    public void Month_scroller_steps_through_the_months_with_wrap()
    {
        GameObject go = WorldTests.Off("Months");
        var scroller = go.AddComponent<MonthScroller_old>();
        var label = Make<TextMeshProUGUI>("Month");
        Wire(scroller, "month", label);
        go.SetActive(true);
        // The step lets the scroller show its starting month, one before maart.
        Host.Step();
        string Press(System.Action a) { a(); return label.text; }
        Assert.Equal("maart", Press(scroller.NextMonth));
        // Stepping back from januari wraps to december.
        Assert.Equal("februari januari december", string.Join(" ", Enumerable.Range(0, 3).Select(_ => Press(scroller.PrevMonth))));
        Assert.Equal("januari", Press(scroller.NextMonth));
    }

    [Fact]
    public void Upgrade_shows_rising_particles_a_magic_circle_and_plays_the_chime_on_the_selected_building()
    {
        var city = new CityScene();
        ObjectStats home = city.Place("Tussenwoning", 0, 0);
        city.Click(home);
        GameObject building = home.gameObject;
        var effect = building.GetComponent<BuildingUpgradeEffect>();

        // The Batterij button upgrades the building selected by the click above.
        city.Batterij.GetComponent<Button>().onClick.Invoke();
        LineRenderer[] circles = { building.transform.Find("MagicCircle_Outer").GetComponent<LineRenderer>(), building.transform.Find("MagicCircle_Inner").GetComponent<LineRenderer>() };
        Assert.All(circles, c => Assert.True(c.enabled));
        // The chime plays exactly once, on the building's own AudioSource.
        Assert.Equal("UpgradeChime", building.GetComponent<AudioSource>().OneShots.Single().name);
        Host.Run(0.6f, 0.05f);
        // Particles are read by reflection through their public fields WorldPosition and
        // SpawnPosition. Rise is how far a particle has climbed since it spawned.
        float Rise(object p) => ((Vector3)p.GetType().GetField("WorldPosition").GetValue(p)).y - ((Vector3)p.GetType().GetField("SpawnPosition").GetValue(p)).y;
        IList particles = Read<IList>(effect, "_particles");
        // The effect holds 18 particles, and at least one has risen more than 5 units after 0.6 s.
        Assert.Equal(18, particles.Count);
        Assert.Contains(particles.Cast<object>(), p => Rise(p) > 5f);
        Host.Run(1.2f, 0.05f);                              // 1.2 x ParticleLifetime (1.4 s)
        // About 1.8 s after the upgrade, both circles are switched off.
        Assert.All(circles, c => Assert.False(c.enabled));
    }

    [Fact]
    public void Game_points_pulse_rings_grow_and_fade_with_a_chime_and_persistent_pulses_repeat_until_stopped()
    {
        UI_UpdateDashboard dash = WorldTests.Dashboard(out _);
        var points = new GameObject("GamePunten", typeof(RectTransform));
        ((RectTransform)points.transform).sizeDelta = new Vector2(100, 40);
        var label = points.AddComponent<TextMeshProUGUI>();
        var pulse = points.AddComponent<PulseRingEffect>();
        Wire(dash, "gamePunten", label); Wire(dash, "gamePunten_MissiePanel", Make<TextMeshProUGUI>("MissiePunten"));
        Host.Step();
        // Only active PulseRing children count, so rings left inactive are ignored.
        float[] Rings() => points.transform.Cast<Transform>().Where(t => t.name == "PulseRing" && t.gameObject.activeSelf)
            .Select(t => ((RectTransform)t).sizeDelta.x).OrderBy(x => x).ToArray();

        dash.UpdateGamePunten(12);
        Assert.Equal("12", label.text);
        // A single score update sets the label and starts one ring.
        Assert.Equal(new[] { 80f }, Rings());
        AudioSource audio = points.GetComponent<AudioSource>();
        Assert.Equal("PulseChime", audio.OneShots.Single().name);
        Host.Run(0.7f);
        // After 0.7 s the ring has grown to between 200 and 250 wide.
        Assert.InRange(Rings().Max(), 200f, 250f);
        Host.Run(0.5f);
        // By 1.2 s the ring has faded and is inactive.
        Assert.Empty(Rings());

        pulse.StartPersistent();
        Host.Run(0.5f);
        Assert.NotEmpty(Rings());
        Host.Run(1.4f);                                     // next pulse 1.5 s after the burst
        Assert.NotEmpty(Rings());
        pulse.StopPersistent();
        Host.Run(3f);
        // After StopPersistent no new pulse begins, and within 3 s none is active.
        Assert.Empty(Rings());
        // Persistent pulses play no chime, so only the score update's chime is recorded.
        Assert.Single(audio.OneShots);
    }

    [Fact]
    public void World_space_pulse_rings_go_when_the_effect_is_disabled_mid_pulse()
    {
        var ring = new GameObject("Ring");
        ring.AddComponent<SpriteRenderer>();
        GameObject go = WorldTests.Off("Marker");
        var pulse = go.AddComponent<PulseRingEffect>();
        (pulse.Mode, pulse.RingPrefab) = (PulseRingEffect.PulseMode.WorldSpace, Host.MakePrefab(ring));
        go.SetActive(true);
        pulse.TriggerOnce();
        Host.Run(0.3f);
        // One TriggerOnce gives two sprite rings at 0.3 s. Because the final check finds none,
        // both are spawned rings and not the prefab source.
        Assert.Equal(2, Object.FindObjectsOfType<SpriteRenderer>().Length);
        pulse.enabled = false;
        Host.Run(1f);
        // Disabling the effect mid-pulse removes every ring it spawned.
        Assert.Empty(Object.FindObjectsOfType<SpriteRenderer>());
    }
}

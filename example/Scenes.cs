/*
 * Builds the menu and city scenes in code and registers them with Host under indexes 0 and 1,
 * after naming the four custom layers that Build defines. Both scenes start from Global, which
 * adds the settings and the shop. Menu adds the panels and buttons of the main menu. City, in
 * order, adds the prefab sets, the fractions with their relation table, the named point sets, the
 * ground and houses, the camera, the two canvases, the three soldiers, the road points and the
 * parked car, and finally the traffic spawners. AI components and spawners find point sets by the
 * name strings that HumanWander, CarTraffic and GuardPatrol give them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CharacterSystem;
using static Build;

/// <summary>
/// Scene 0 (menu) and scene 1 (city), built in code as the scene files would hold them.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Layers are named before any scene is registered.
        LayerMask.SetLayerName(CharacterLayer, "Character");
        LayerMask.SetLayerName(VehicleLayer, "Vehicle");
        LayerMask.SetLayerName(WheelLayer, "Wheel");
        LayerMask.SetLayerName(CarBodyLayer, "CarBody");
        Host.RegisterScene(0, Menu);
        Host.RegisterScene(1, City);
    }

    /// <summary>Settings with one setting of each kind, and the shop's weapons in two categories.</summary>
    static void Global()
    {
        var go = Obj("Global");
        go.tag = "Global";
        // There is one setting of each kind. Elements is the cached template array from Prefabs,
        // indexed by the kind of setting.
        go.Add<Settings>(s => {
            s.FloatParameters = new List<FloatSetting> { new FloatSetting { name = "Volume", min = 0, max = 1, value = 0.5f } };
            s.IntParameters = new List<IntSetting> { new IntSetting { name = "Quality", text = "Quality", Icon = Blank } };
            s.BoolParameters = new List<BoolSetting> { new BoolSetting { name = "Music" } };
            s.EnumParameters = new List<EnumSetting> { new EnumSetting { name = "Language", values = new List<string> { "English", "Russian" } } };
            s.StringParameters = new List<StringSetting> { new StringSetting { name = "Nickname" } };
            s.SwitchParameters = new List<SwitchSetting> { new SwitchSetting { name = "Reset", text = "Reset progress", sprite = Blank } };
            s.Elements = Prefabs.Elements;
            s.EmptyLevelIcon = new Sprite { name = "empty" };
            s.FillLevelIcon = new Sprite { name = "fill" };
        });
        go.Add<Shop>(s => {
            // The items refer to their categories by id: AK and Uzi belong to Rifles (0), and
            // Shotgun to Heavy (1). Their names match entries in Prefabs.Weapons. M9 is not sold.
            s.categories = new List<Category> { new Category { name = "Rifles", id = 0 }, new Category { name = "Heavy", id = 1 } };
            s.items = new List<ShopItem> {
                new ShopItem { name = "AK", id = 1, price = 1000, categoryID = 0, icon = Blank },
                new ShopItem { name = "Uzi", id = 2, price = 600, categoryID = 0, icon = Blank },
                new ShopItem { name = "Shotgun", id = 3, price = 2500, categoryID = 1, icon = Blank },
            };
        });
    }

    static void Menu()
    {
        Global();
        // The tag is set on the AdController component, and through it on the object.
        Obj("AdController").Add<AdController>().tag = "AdController";
        var gm = Obj("GameManager");
        gm.Add<GameManager>();
        gm.Add<Immortal>();

        var canvas = UI("Canvas", null);
        var main = UI("MainMenuPanel", canvas.transform);
        // The settings panel starts hidden. The viewer inside it shows the six settings by the
        // names given in Global.
        var settings = UI("SettingsPanel", canvas.transform, false);
        var viewer = UI("Settings", settings.transform);
        viewer.Add<SettingsViewer>(v => v.selectedSettings = new List<string> { "Quality", "Volume", "Music", "Language", "Nickname", "Reset" });
        var menu = canvas.Add<MainMenu>(m => {
            m.mainMenuPanel = main;
            m.settingsPanel = settings;
            m.m_StartGameBtn = Btn(main.transform, "Start", "Start");
            m.m_SettingBtn = Btn(main.transform, "SettingsBtn", "Settings");
            m.m_ExitBtn = Btn(main.transform, "Exit", "Exit");
            m.m_ApplySettingBtn = Btn(settings.transform, "Apply", "Apply");
            // The load text starts hidden.
            m.m_LoadText = Label(canvas.transform, "LoadText");
            m.m_LoadText.gameObject.SetActive(false);
        });
        // Panels are referred to by their list index. From panel 0 (main) the Settings button
        // opens panel 1, and from panel 1 (settings) the Apply button leads back to panel 0.
        canvas.Add<AllPanels>(a => a.panels = new List<AllPanels.Panel> {
            new AllPanels.Panel { panel = main, friends = new List<int>(),
                refs = new List<AllPanels.Panel.Reference> { new AllPanels.Panel.Reference { to = 1, btn = menu.m_SettingBtn } } },
            new AllPanels.Panel { panel = settings, friends = new List<int>(),
                refs = new List<AllPanels.Panel.Reference> { new AllPanels.Panel.Reference { to = 0, btn = menu.m_ApplySettingBtn } } },
        });
    }

    static PointSet.Point Point(float x, float z)
    {
        // Points lie on the ground plane with y = 0.
        var p = new PointSet.Point { m_pos = new Vector3(x, 0, z) };
        p[0] = true;
        return p;
    }

    /// <summary>A 5 x 5 walking grid, 15 apart, joined both ways to its neighbours.</summary>
    static void HumanWander()
    {
        // Point i sits at x = -30 + 15·(i % 5), z = -30 + 15·(i / 5); for example, i = 7 gives (0,
        // -15).
        var set = Obj("HumanWander").Add<PointSet>(s => s.m_setname = "HumanWander");
        for (int i = 0; i < 25; i++)
        {
            set.m_points.Add(Point(-30 + 15 * (i % 5), -30 + 15 * (i / 5)));
            // Each point links to the one to its left (when it is not in the first column) and to
            // the one in the row before (from i = 5 on), in both directions. That makes 20 + 20
            // links, each doubled, for 80 joints.
            if (i % 5 > 0) { set.m_joints.Add(new PointSet.Joint { m_from = i, m_to = i - 1 }); set.m_joints.Add(new PointSet.Joint { m_from = i - 1, m_to = i }); }
            if (i >= 5) { set.m_joints.Add(new PointSet.Joint { m_from = i, m_to = i - 5 }); set.m_joints.Add(new PointSet.Joint { m_from = i - 5, m_to = i }); }
        }
    }

    /// <summary>A one-way square loop road of 8 points.</summary>
    static void CarTraffic()
    {
        var set = Obj("CarTraffic").Add<PointSet>(s => s.m_setname = "CarTraffic");
        // The corners and the midpoints of a square 80 on a side, in order around it.
        float[,] loop = { { -40, -40 }, { 0, -40 }, { 40, -40 }, { 40, 0 }, { 40, 40 }, { 0, 40 }, { -40, 40 }, { -40, 0 } };
        for (int i = 0; i < 8; i++)
        {
            set.m_points.Add(Point(loop[i, 0], loop[i, 1]));
            // (i + 1) % 8 links point 7 back to point 0 and closes the loop. There is no reverse
            // joint, so traffic moves only one way.
            set.m_joints.Add(new PointSet.Joint { m_from = i, m_to = (i + 1) % 8 });
        }
    }

    /// <summary>
    /// The editor's relation table, written where Resources/Relations.bytes is absent: Guard (2) and
    /// Player (1) are enemies both ways, the rest Neutral.
    /// </summary>
    static void RelationTable(AllFractions fractions)
    {
        // When the file exists, the relation table is left as it stands and nothing is written.
        if (System.IO.File.Exists(Application.dataPath + "/Resources/Relations.bytes")) return;
        // Indexes follow the fraction list in City: 0 Civil, 1 Player, 2 Guard. Only the two cells
        // between Player and Guard are set.
        fractions.m_relations = new AllFractions.Relation[3, 3];
        fractions.m_relations[1, 2] = fractions.m_relations[2, 1] = AllFractions.Relation.Enemy;
        fractions.Serialize();
    }

    /// <summary>The guard's patrol: a square loop of 4 points, over 80 from the player's start.</summary>
    static void GuardPatrol()
    {
        var set = Obj("GuardPatrol").Add<PointSet>(s => s.m_setname = "GuardPatrol");
        // A square 15 on a side. Its nearest corner, (60, 60), lies about 84.9 from the origin.
        float[,] loop = { { 60, 60 }, { 75, 60 }, { 75, 75 }, { 60, 75 } };
        for (int i = 0; i < 4; i++)
        {
            set.m_points.Add(Point(loop[i, 0], loop[i, 1]));
            set.m_joints.Add(new PointSet.Joint { m_from = i, m_to = (i + 1) % 4 });
            // Each edge is joined in both directions, so the patrol can go round either way.
            set.m_joints.Add(new PointSet.Joint { m_from = (i + 1) % 4, m_to = i });
        }
    }

    static void PlayerCanvasUI(GameObject carControlPanel)
    {
        // The car control panel is made first by CarCanvasUI and handed in, so PlayerCanvas can
        // show and hide it.
        var canvas = UI("PlayerCanvas", null);
        var shop = UI("ShopPanel", canvas.transform, false);
        // The shop panel starts hidden, with categoryIndex -1, so no category is chosen at first.
        shop.Add<ShopViewer>(v => { v.sellButton = Prefabs.SellButton; v.categoryIndex = -1; });
        var info = UI("WpnInfoPanel", canvas.transform);
        canvas.Add<PlayerCanvas>(c => {
            c.WpnInfoPanel = info;
            c.CarControlPanel = carControlPanel;
            c.WpnIcon = Img(info.transform, "WpnIcon");
            c.WpnNameTxt = Label(info.transform, "WpnName");
            c.AmmoNumTxt = Label(info.transform, "Ammo");
            c.MoneyTxt = Label(canvas.transform, "Money");
            c.HpBar = Img(canvas.transform, "HpBar");
            c.ShopPanel = shop;
            c.WpnChangeBtn = Btn(canvas.transform, "WpnChange", "Weapon");
            c.ToMenuBtn = Btn(canvas.transform, "ToMenu", "Menu");
            c.ShopButton = Btn(canvas.transform, "Shop", "Shop");
            c.AddFreeMoney = Btn(canvas.transform, "FreeMoney", "Free money");
            // The free money button starts hidden.
            c.AddFreeMoney.gameObject.SetActive(false);
        });
    }

    /// <summary>The driving controls; the panel stays hidden until the player sits in a car.</summary>
    static GameObject CarCanvasUI()
    {
        var canvas = UI("CarCanvas", null);
        // The panel starts hidden, while its canvas stays active.
        var panel = UI("CarControlPanel", canvas.transform, false);
        var dash = UI("Dashboard", panel.transform);
        dash.Add<RCCDashboardInputs>();
        dash.Add<RCCUIDashboardDisplay>(d => {
            d.RPMLabel = Label(dash.transform, "RPM");
            d.KMHLabel = Label(dash.transform, "KMH");
            d.GearLabel = Label(dash.transform, "Gear");
        });
        canvas.Add<CarCanvas>(c => {
            c.Gaz = Pedal(panel.transform, "Gas");
            c.Brake = Pedal(panel.transform, "Brake");
            c.Left = Pedal(panel.transform, "Left");
            c.Right = Pedal(panel.transform, "Right");
            c.KPPD = Pedal(panel.transform, "D");
            c.KPPR = Pedal(panel.transform, "R");
            c.RCCCanvas = dash.GetComponent<RCCDashboardInputs>();
            // The cast works because UI creates every object with a RectTransform.
            c.RPMNeedle = (RectTransform)UI("RPMNeedle", panel.transform).transform;
            c.KMHNeedle = (RectTransform)UI("KMHNeedle", panel.transform).transform;
        });
        return panel;
    }

    static void City()
    {
        // The prefab manager holds two sets: the weapons, found by the shop's names, and Other,
        // which holds only the dollar note.
        Global();
        Obj("Prefabs").Add<PrefabManager>(m => m.m_sets = new List<PrefabManager.PrefabSet> {
            Prefabs.Weapons,
            new PrefabManager.PrefabSet { m_name = "Other", m_list = new List<PrefabManager.ItemInfo> { new PrefabManager.ItemInfo { m_name = "Dollar", m_prefab = Prefabs.Dollar } } },
        });
        var fractions = Obj("Fractions").Add<AllFractions>(f => f.m_fractions = new List<AllFractions.Fraction> {
            new AllFractions.Fraction { m_name = "Civil" }, new AllFractions.Fraction { m_name = "Player" }, new AllFractions.Fraction { m_name = "Guard" } });
        // The fractions component has to exist before this call, because RelationTable fills that
        // component's matrix.
        RelationTable(fractions);
        // The point sets are made before the soldiers, the cars and the spawners that look them up
        // by name.
        HumanWander();
        CarTraffic();
        GuardPatrol();

        // The ground is 400 by 400 with its top surface at y = 0. The houses stand 10 high at
        // (±22, 0, ±8).
        Box(Obj("Ground"), new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        Box(Obj("House1", null, 22, 0, 8), new Vector3(0, 5, 0), new Vector3(8, 10, 8));
        Box(Obj("House2", null, -22, 0, -8), new Vector3(0, 5, 0), new Vector3(8, 10, 8));

        var cam = Obj("Camera", null, 0, 2, -4);
        cam.Add<Camera>();
        cam.Add<CameraRig>(r => {
            r.dist1 = 4; r.dist2 = 2; r.target_height = 1.6f; r.horizontal_offset = 0.5f;
            // The camera collides with the Default layer only, while aiming uses HitMask.
            r.mask = 1; r.aim_mask = HitMask;
            r.aimcross = new Texture2D(); r.aimcross_size = 32;
        });
        cam.Add<RCCCarCamera>(c => c.enabled = false);

        PlayerCanvasUI(CarCanvasUI());

        // The player is in fraction 1 (Player) and is given an empty weapon name.
        var player = Prefabs.Soldier("Player", Vector3.zero, 1, "");
        player.Add<HumanInput>();
        player.Add<HumanUI>();
        var trafic = Obj("Trafic", player.transform).Add<Trafic>(t => t.HelCo = 2);
        var roads = new Transform[6];
        // A road down the middle; RoadPoint3 lies 4.5 from the parked car.
        for (int i = 0; i < roads.Length; i++) roads[i] = Obj("RoadPoint" + i, null, 0, 0, -40 + 16 * i).transform;
        for (int i = 0; i < roads.Length; i++)
        {
            // The indexes are clamped at both ends, so RoadPoint0's previous point and
            // RoadPoint5's next point are the points themselves.
            var prev = roads[System.Math.Max(i - 1, 0)];
            var next = roads[System.Math.Min(i + 1, roads.Length - 1)];
            roads[i].gameObject.Add<RoadPoint>(r => { r.Cube = trafic; r.RPV = new[] { prev, next }; });
        }
        trafic.RP = roads;

        // Beyond the guard's sight (30) from the player's start, so the city starts calm.
        var guard = Prefabs.Soldier("Guard", new Vector3(60, 0, 60), 2, "M9");
        guard.Add<NavMeshAgent>(a => a.speed = 3f);
        guard.Add<PointWanderingAI>(w => Private(w, "_pointsetname", "GuardPatrol"));
        guard.Add<AttackingAI>();
        guard.Add<GuardianAI>();

        // The follower shares the player's fraction and stops 2 from the character it follows.
        var follower = Prefabs.Soldier("Follower", new Vector3(-5, 0, 5), 1, "");
        follower.Add<NavMeshAgent>(a => { a.speed = 3f; a.stoppingDistance = 2f; });
        follower.Add<FollowingAI>();

        // The parked car is an instance of the cached car prefab. It is the one entry in Trafic's
        // car list, with its timer starting at 0.
        var parked = (GameObject)Object.Instantiate(Prefabs.Car, new Vector3(4, 0, 6), Quaternion.identity);
        parked.name = "ParkedCar";
        trafic.CAR = new List<GameObject> { parked };
        trafic.CARTimer = new List<float> { 0f };

        // The pedestrian spawner keeps 6 civilians on the HumanWander grid, between 8 and 60 away,
        // and updates every second.
        Obj("Pedestrians").Add<TrafficSpawner>(s => {
            s.m_prefabs = new[] { Prefabs.Civilian }; s.m_pointset = "HumanWander"; s.m_spawnGroup = 0;
            s.m_count = 6; s.m_mindist = 8; s.m_maxdist = 60; s.m_updatetime = 1;
        });
        // The car spawner keeps 2 cars on the CarTraffic loop, between 15 and 80 away, using the
        // same car prefab as the parked one.
        Obj("Cars").Add<TrafficSpawner>(s => {
            s.m_prefabs = new[] { Prefabs.Car }; s.m_pointset = "CarTraffic"; s.m_spawnGroup = 0;
            s.m_count = 2; s.m_mindist = 15; s.m_maxdist = 80; s.m_updatetime = 1;
        });
    }
}

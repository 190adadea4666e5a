/*
 * Builds the project's prefabs in code, each on first use, and keeps them in static fields so
 * every later read returns the same object. Every property and helper passes a builder lambda to
 * Host.Prefab and stores what comes back, so a prefab that points at another (a weapon at Bullet,
 * the car at its detectors and wheels) reaches it through these same cached properties. Human is
 * the shared character body that Soldier and Civilian extend. Soldier is the exception: it builds
 * a new scene object on each call and is not cached. Elements and SellButton are the UI templates
 * that Settings and ShopViewer copy.
 */
using UnityEngine;
using UnityEngine.UI;
using CharacterSystem;
using static Build;

/// <summary>
/// The project's prefabs, built once as prefabs: weapons and bullets, the dollar note, the
/// pedestrian, the traffic car, and the UI pieces the viewers copy.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Null until the matching property is first read; the `??` in each getter builds the object
    /// once and then returns the stored one.
    /// </summary>
    static GameObject _bullet, _dollar, _civilian, _car, _sellButton;
    static GameObject[] _elements;
    static PrefabManager.PrefabSet _weapons;

    /// <summary>
    /// Bullets are put on layer 2, Unity's built-in Ignore Raycast layer, so raycasts that use the
    /// default layers ignore them.
    /// </summary>
    public static GameObject Bullet { get { return _bullet ?? (_bullet = Host.Prefab(() => {
        var go = Obj("Bullet");
        go.layer = 2;
        // The hit effect is a blank placeholder: the particle art is not here.
        var effect = Host.Prefab(() => Obj("HitEffect"));
        // The effect is built inside the bullet's builder, so it exists only once Bullet is first
        // read, and it is shared by every weapon's bullets.
        go.Add<Projectile>(p => { p.destroy_time = 1f; p.hit_effect = effect; });
        return go;
    })); } }

    public static GameObject Dollar { get { return _dollar ?? (_dollar = Host.Prefab(() => {
        var go = Obj("Dollar");
        go.layer = 2;
        go.Add<SphereCollider>(s => { s.isTrigger = true; s.radius = 0.5f; });
        // Picking up a note is detected through the trigger sphere; each one carries 100 money.
        go.Add<MoneyDrop>(m => m.m_money = 100);
        return go;
    })); } }

    /// <summary>
    /// Every weapon gets three spare clips, and one shared projectile setup in which only the
    /// damage differs. All of them fire the one cached Bullet prefab.
    /// </summary>
    static GameObject Weapon(string name, int clipsize, float load, float damage)
    {
        return Host.Prefab(() => {
            var go = Obj(name);
            go.layer = 2;
            go.Add<AudioSource>(a => a.clip = Clip());
            go.Add<Animation>();
            go.Add<Weapon>(w => {
                w.m_name = name;
                w.m_icon = Blank;
                w.m_clipsize = clipsize;
                w.m_clips = 3;
                w.m_load = load;
                w.m_bulletPrefab = Bullet;
                // The barrel sits 0.3 in front of the weapon's origin and the left-hand grip at
                // 0.15, so the grip is between the origin and the muzzle.
                w.m_barrel = Obj("Barrel", go.transform, 0, 0.05f, 0.3f).transform;
                w.m_LHand = Obj("LHand", go.transform, 0, 0, 0.15f).transform;
                // rc_mask is HitMask, so a shot can hit the Default, Character and CarBody layers
                // but not the vehicle root or the wheel colliders.
                w.m_info = new Projectile.Info { speed = 300f, damage = damage, mass = 0.01f, rc_mask = HitMask };
            });
            return go;
        });
    }

    /// <summary>M9 (given when nothing is saved) and the shop's weapons, by the names the shop uses.</summary>
    public static PrefabManager.PrefabSet Weapons { get { return _weapons ?? (_weapons = new PrefabManager.PrefabSet {
        m_name = "Weapons",
        m_list = new System.Collections.Generic.List<PrefabManager.ItemInfo> {
            new PrefabManager.ItemInfo { m_name = "M9", m_prefab = Weapon("M9", 12, 0.3f, 50f) },
            new PrefabManager.ItemInfo { m_name = "AK", m_prefab = Weapon("AK", 30, 0.1f, 40f) },
            new PrefabManager.ItemInfo { m_name = "Uzi", m_prefab = Weapon("Uzi", 25, 0.08f, 25f) },
            new PrefabManager.ItemInfo { m_name = "Shotgun", m_prefab = Weapon("Shotgun", 6, 0.8f, 100f) },
        } }); } }

    /// <summary>
    /// A humanoid skeleton: spine, chest, then head and right hand under the chest, so turning the
    /// spine and chest turns the weapon. The head sits above the capsule so sight lines leave it.
    /// </summary>
    static void Bones(Transform root)
    {
        // Spine at 1.1 above the root, chest at 1.3, head at 1.3 + 0.4 = 1.7. The capsule's top is
        // 0.8 + 1.6 / 2 = 1.6, so the head is 0.1 above it.
        var spine = Obj("Spine", root, 0, 1.1f, 0).transform;
        var chest = Obj("Chest", spine, 0, 0.2f, 0).transform;
        Obj("Head", chest, 0, 0.4f, 0);
        // The hand is placed from the chest, 0.35 to the right and 0.3 forward, which makes a held
        // weapon follow the chest's rotation.
        Obj("RightHand", chest, 0.35f, -0.1f, 0.3f);
    }

    /// <summary>The body every character shares: capsule, animator, movement, stats, events and fraction.</summary>
    public static GameObject Human(string name, Transform parent, Vector3 pos, int fraction, int layers)
    {
        // A null parent puts the body at the scene root, and pos is then its world position.
        var go = Obj(name, parent, pos.x, pos.y, pos.z);
        go.tag = "Human";
        go.layer = CharacterLayer;
        // Center 0.8 with height 1.6 puts the capsule's bottom at the root's y, so a character
        // placed at y 0 stands on the ground.
        go.Add<CharacterController>(c => { c.center = new Vector3(0, 0.8f, 0); c.radius = 0.3f; c.height = 1.6f; });
        // layers is 3 for soldiers, which have the aim and reload states, and 1 for civilians.
        go.Add<Animator>(a => { a.layerCount = layers; a.applyRootMotion = true; });
        Bones(go.transform);
        go.Add<Movement>();
        go.Add<HumanStats>(s => { s.hp.m_value = 100; s.hp.m_maxvalue = 100; });
        // Mask 1 holds only layer 0, so the event raycasts see the Default layer and skip
        // characters and cars.
        go.Add<EventActor>(e => e.m_raycastMask = 1);
        go.Add<FractionGO>(f => f.m_fraction = fraction);
        go.Add<TargetMatch>();
        return go;
    }

    /// <summary>A soldier body: animator states, weapon hand, aim and the soldier controller on top of Human.</summary>
    public static GameObject Soldier(string name, Vector3 pos, int fraction, string weapon)
    {
        // Soldier does not go through Host.Prefab, so each call puts a new body directly into the
        // scene; City calls it three times, once each for Player, Guard and Follower.
        var go = Human(name, null, pos, fraction, 3);
        // The soldier controller asset's states and their behaviours; the host's `state` command moves between them.
        var anim = go.GetComponent<Animator>();
        anim.AddState("Locomotion");
        // Leaving Aim goes through the AimToMove transition and turns the body back to its
        // movement direction.
        anim.AddState("Aim", new AimOrient { m_param = "AimIK", m_leave_transition = "AimToMove", m_moveorient_on_leave = true });
        anim.AddState("Reload", new ParameterSetter {
            bools = new[] { new ParameterSetter.BoolValue { name = "Reload", value = false } },
            floats = new ParameterSetter.FloatValue[0] });
        go.Add<AimIK>();
        // Player and Follower pass an empty string here, while the guard passes "M9", a name in
        // the Weapons set.
        go.Add<SoldierController>(s => s.m_spawnWithWpn = weapon);
        return go;
    }

    public static GameObject Civilian { get { return _civilian ?? (_civilian = Host.Prefab(() => {
        // Fraction 0 is the first entry, Civil, in the fraction list that Scenes.City creates.
        var go = Human("Civilian", null, Vector3.zero, 0, 1);
        go.Add<NavMeshAgent>(a => { a.speed = 1.5f; a.radius = 0.5f; });
        go.Add<CivilController>();
        go.Add<PointWanderingAI>();
        // The civilian begins in wandering alone; the running-away behaviour is present but
        // disabled.
        go.Add<RunningAwayAI>(r => r.enabled = false);
        return go;
    })); } }

    static Transform Wheel(string name, Transform car, float x, float z)
    {
        // Each visible wheel is centred 0.35 above the car's origin, which equals the wheel
        // collider radius, so at rest the wheel's bottom is at the car's base.
        var w = Obj(name, car, x, 0.35f, z);
        w.Add<MeshRenderer>(m => {
            // The car is built at the origin, so the wheel's world position here is its local
            // offset, for example (-0.8, 0.35, 1.4) for FL.
            m.bounds = new Bounds(w.transform.position, new Vector3(0.3f, 0.7f, 0.7f));
            m.sharedMaterial = new Material(Shader.Find("Standard"));
        });
        return w.transform;
    }

    static WheelCollider WheelCol(string name, Transform parent, float x, float z)
    {
        var w = Obj(name, parent, x, 0.35f, z);
        // Wheel colliders get their own layer, which HitMask leaves out, so shots pass through
        // them.
        w.layer = WheelLayer;
        return w.Add<WheelCollider>(c => { c.radius = 0.35f; c.suspensionDistance = 0.25f; });
    }

    static ObCol Detector(string name, Transform car, float x)
    {
        // All three detectors are 2.6 ahead of the car's origin and 0.8 up; only their sideways
        // offset x differs (-0.8, 0, 0.8).
        var d = Obj(name, car, x, 0.8f, 2.6f);
        d.layer = 2;
        // CarAi turns the detectors to (270, 90, 0), where local -x points ahead of the car.
        Box(d, new Vector3(-0.5f, 0, 0), new Vector3(1, 1, 1), true);
        return d.Add<ObCol>();
    }

    /// <summary>The traffic car: body, wheels, seat with its match targets, detectors, and the car scripts.</summary>
    public static GameObject Car { get { return _car ?? (_car = Host.Prefab(() => {
        // The root is on the Vehicle layer, which HitMask leaves out, so shots register on the
        // Body child (CarBody layer), not on the root.
        var car = Obj("Car");
        car.layer = VehicleLayer;
        car.Add<Rigidbody>(r => r.mass = 1200);
        var body = Obj("Body", car.transform);
        body.tag = "CarBo";
        body.layer = CarBodyLayer;
        // The box's center at height 1 and height 1.2 give a body from 0.4 to 1.6 above the car's
        // origin, 1.8 wide and 4.4 long.
        Box(body, new Vector3(0, 1, 0), new Vector3(1.8f, 1.2f, 4.4f));
        body.Add<MeshRenderer>(m => m.sharedMaterial = new Material(Shader.Find("Legacy Shaders/Diffuse")));
        var wheels = Obj("WheelColliders", car.transform);
        var door = Obj("Door", car.transform, -0.9f, 1f, 0.5f);
        var fire = Obj("Fire", car.transform, 0, 1.5f, 1.5f);
        var explosion = Obj("Explosion", car.transform);
        // Explosion is in the prefab from the start but inactive.
        explosion.SetActive(false);

        // Visible wheels hang directly under the car, and the colliders under the WheelColliders
        // child, at the same four offsets: ±0.8 across and ±1.4 along.
        var control = car.Add<CarControl>(c => {
            c.FrontLeftWheelTransform = Wheel("FL", car.transform, -0.8f, 1.4f);
            c.FrontRightWheelTransform = Wheel("FR", car.transform, 0.8f, 1.4f);
            c.RearLeftWheelTransform = Wheel("RL", car.transform, -0.8f, -1.4f);
            c.RearRightWheelTransform = Wheel("RR", car.transform, 0.8f, -1.4f);
            c.FrontLeftWheelCollider = WheelCol("FL", wheels.transform, -0.8f, 1.4f);
            c.FrontRightWheelCollider = WheelCol("FR", wheels.transform, 0.8f, 1.4f);
            c.RearLeftWheelCollider = WheelCol("RL", wheels.transform, -0.8f, -1.4f);
            c.RearRightWheelCollider = WheelCol("RR", wheels.transform, 0.8f, -1.4f);
            c._wheelTypeChoise = CarControl.WheelType.RWD;
            c.engineTorqueCurve = new AnimationCurve(new Keyframe(0, 0.6f), new Keyframe(0.5f, 1f), new Keyframe(1, 0.8f));
            // Six values; the second one is 0.
            c.PeredatChisloKPP = new[] { 3.5f, 0f, 3.6f, 2.1f, 1.4f, 1f };
            c.PerdatChisloMost = 4f;
            c.PeredatChisloKPPPonig = 2f;
            // Ten zeros that CarControl fills in itself.
            c.MSTRPM = new float[10];
            c.ColorCar = new[] { Color.red, Color.blue, Color.white };
            c.KPP = Obj("KPP", car.transform);
            c.DVI = Obj("DVI", car.transform, 0, 1, 1.8f);
            c.MotorExhaustGas = Obj("Exhaust", car.transform, 0, 0.5f, -2.2f);
            c.Fire = new[] { fire };
            c.Explosion = explosion;
            c.COM = Obj("COM", car.transform, 0, 0.5f, 0).transform;
            // Every sound slot gets its own blank clip, because Clip() creates a new one on each
            // call.
            c.ZFR = c.ZFN = c.ZF1 = c.ZF2 = c.ZF3 = c.ZF4 = c.skidClip = c.engineStartClip = Clip();
            c.engineClip460 = c.engineClip522 = c.engineClip632 = c.engineClip847 = Clip();
            c.engineClip989 = c.engineClip1434 = c.engineClip1880 = c.engineClip2400 = Clip();
            c.crashClips = new[] { Clip() };
        });

        var seat = Obj("Seat", car.transform, -1.5f, 1f, 0.3f);
        seat.layer = 2;
        // The seat is a 1.2 × 2 × 2 trigger on layer 2, 1.5 to the car's left, so walking into it
        // does not block the character or catch shots.
        Box(seat, Vector3.zero, new Vector3(1.2f, 2f, 2f), true);
        var enter = seat.Add<CarSeatEnter>(s => {
            s.m_car = control;
            s.m_door = door.transform;
            // The door turns about axis 1, over the angle range in m_rotAngles: from 0 to 70.
            s.m_doorAxis = 1;
            s.m_rotAngles = new Vector2(0, 70);
        });
        seat.Add<TargetList>(t => {
            // The first target is the approach point beside the door, the second is the seat
            // inside the car. Because m_animPlayer is the seat-enter script, that script plays the
            // DoorOpen curve while the targets are matched.
            t.m_targets = new[] { Obj("SeatApproach", car.transform, -1.4f, 0, 0.3f).transform, Obj("SeatPoint", car.transform, -0.4f, 0.6f, 0.2f).transform };
            t.m_animCurve = "DoorOpen";
            t.m_animPlayer = enter;
        });

        car.Add<CarAi>(a => {
            // The parked car starts with its AI switched off. Front sits 3 ahead of the car's
            // origin, just past the detectors at 2.6.
            a.enabled = false;
            a.PeredColOb = Detector("DetC", car.transform, 0).gameObject;
            a.PeredColObL = Detector("DetL", car.transform, -0.8f).gameObject;
            a.PeredColObP = Detector("DetR", car.transform, 0.8f).gameObject;
            a.Vperd = Obj("Front", car.transform, 0, 0, 3f).transform;
        });
        car.Add<NavMeshAgent>(a => a.speed = 8f);
        car.Add<PointWanderingAI>(w => {
            // Private writes these through reflection, so the strings must match
            // PointWanderingAI's private field names exactly; if they do not, GetField returns
            // null and SetValue throws. CarTraffic is the name of the looping road set that Scenes
            // builds.
            Private(w, "_pointsetname", "CarTraffic");
            Private(w, "_updatePosition", false);
            Private(w, "_updateRotation", false);
        });
        // Player input and the driving UI begin disabled on every car.
        car.Add<CarInput>(i => i.enabled = false);
        car.Add<CarUi>(u => u.enabled = false);
        return car;
    })); } }

    /// <summary>
    /// Settings.Elements by uiIndex: 0 Enum and Switch, 1 Int and String, 2 Float, 3 Bool, each with the
    /// children SettingsViewer and the settings look up.
    /// </summary>
    public static GameObject[] Elements { get { return _elements ?? (_elements = new[] {
        Host.Prefab(() => {
            // The Dropdown's caption is its own Label child. The button, the Text label and the
            // Image are direct children of the element.
            var go = UI("EnumOrSwitch", null);
            go.Add<Button>();
            var dd = UI("Dropdown", go.transform).Add<Dropdown>();
            dd.captionText = Label(dd.transform, "Label");
            Label(go.transform, "Text");
            Img(go.transform, "Image");
            return go;
        }),
        Host.Prefab(() => {
            var go = UI("IntOrString", null);
            go.Add<Button>();
            Img(go.transform, "Image");
            // The Group holds a Text and a Level with five images L0 to L4. A second Text is a
            // direct child of the element, so a lookup by name needs the right parent.
            var group = UI("Group", go.transform);
            Label(group.transform, "Text");
            var level = UI("Level", group.transform);
            for (int i = 0; i < 5; i++) Img(level.transform, "L" + i);
            UI("InputField", go.transform).Add<InputField>();
            Label(go.transform, "Text");
            return go;
        }),
        Host.Prefab(() => {
            var go = UI("Float", null);
            // The float element is just a slider and its text label, with no button.
            UI("Slider", go.transform).Add<Slider>();
            Label(go.transform, "Text");
            return go;
        }),
        Host.Prefab(() => {
            var go = UI("Bool", null);
            go.Add<Toggle>();
            Label(go.transform, "Label");
            return go;
        }),
    }); } }

    /// <summary>
    /// Each sell button that the shop copies has an Icon image and a Description label as children.
    /// </summary>
    public static GameObject SellButton { get { return _sellButton ?? (_sellButton = Host.Prefab(() => {
        var go = UI("SellButton", null);
        go.Add<Button>();
        Img(go.transform, "Icon");
        Label(go.transform, "Description");
        return go;
    })); } }
}

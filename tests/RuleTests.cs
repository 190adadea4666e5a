/*
 * xUnit checks of game rules. Each test first rebuilds the world with World.New, Menu or City. It
 * then sets component fields or issues console-style commands through Run, advances the simulation
 * with Host.Frames, and asserts on the fields that result. Tests share static state such as
 * PlayerPrefs, singletons and the relations file, and the assembly disables test parallelization,
 * so each test relies on its own opening reset rather than on run order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CharacterSystem;
using UnityEngine;
using Xunit;
using static World;
using Object = UnityEngine.Object;

/// <summary>The rules, branches and error paths the jobs rest on, and the mended slips.</summary>
public class RuleTests
{
    [Fact]
    public void CivilAimSetsTheAimNotTheMove()
    {
        City();
        var civil = ((GameObject)Object.Instantiate(Prefabs.Civilian)).GetComponent<CivilController>();
        // A movement vector is set first so that the test can show that assigning aim leaves it
        // unchanged.
        civil.m_mov.m_move = Vector3.forward;
        civil.aim = new Vector3(5, 0, 5);
        Assert.Equal(new Vector3(5, 0, 5), civil.m_mov.m_aim);
        Assert.Equal(Vector3.forward, civil.m_mov.m_move);
    }

    [Fact]
    public void ExhaustIsLevelledAgainstTheCarsRoll()
    {
        City();
        var car = Find("ParkedCar").GetComponent<CarControl>();
        // The car gets a yaw of 90 and a roll of 10 degrees, and one frame passes so that the
        // exhaust transform is updated before it is read.
        car.transform.rotation = Quaternion.Euler(0, 90, 10);
        Host.Frames(1);
        Assert.Equal(360f - 10f / 360f, car.MotorExhaustGas.transform.eulerAngles.z, 2);
        Assert.Equal(360f - 90f / 360f, car.MotorExhaustGas.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void ACarKillsOnlyWhenDrivingAtTheCharacter()
    {
        City();
        var car = Find("ParkedCar");
        // The civilian stands 2.3 units along +z from the car with its NavMeshAgent off, so
        // navigation cannot move it out of the car's path.
        var standing = (GameObject)Object.Instantiate(Prefabs.Civilian, car.transform.position + new Vector3(0, 0, 2.3f), Quaternion.identity);
        standing.GetComponent<NavMeshAgent>().enabled = false;
        // This z velocity points away from the civilian, so the car passes without hitting it and
        // hp must stay above zero.
        Run("velocity ParkedCar 0 0 -5");
        Host.Frames(2);
        Assert.True(standing.GetComponent<HumanStats>().hp.m_value > 0);

        // The first civilian is removed and two frames pass so that its collider is gone before
        // the second one is placed at the same spot.
        Object.Destroy(standing);
        Host.Frames(2);
        var hit = (GameObject)Object.Instantiate(Prefabs.Civilian, car.transform.position + new Vector3(0, 0, 2.3f), Quaternion.identity);
        hit.GetComponent<NavMeshAgent>().enabled = false;
        hit.GetComponent<HumanStats>().m_money = 250;
        // A second collider on the body: its hit comes after the death and does not kill again.
        Build.Box(hit, Vector3.up, new Vector3(0.6f, 1.8f, 0.6f));
        // The velocity is reversed toward the civilian; the test expects zero hp, a disabled
        // CharacterController and two MoneyDrop objects in the scene.
        Run("velocity ParkedCar 0 0 5");
        Host.Frames(2);
        Assert.Equal(0f, hit.GetComponent<HumanStats>().hp.m_value);
        Assert.False(hit.GetComponent<CharacterController>().enabled);
        Assert.Equal(2, All<MoneyDrop>().Length);
    }

    [Fact]
    public void WillDeleteRenumbersReferencesByTheirTarget()
    {
        World.New();
        var panels = new GameObject("Panels").AddComponent<AllPanels>();
        panels.panels = new List<AllPanels.Panel> {
            new AllPanels.Panel { refs = new List<AllPanels.Panel.Reference> { new AllPanels.Panel.Reference { to = 1 }, new AllPanels.Panel.Reference { to = 2 } }, friends = new List<int> { 1, 2 } },
            new AllPanels.Panel { refs = new List<AllPanels.Panel.Reference>(), friends = new List<int> { 0 } },
            new AllPanels.Panel { refs = new List<AllPanels.Panel.Reference> { new AllPanels.Panel.Reference { to = 0 } }, friends = new List<int>() },
        };
        // WillDelete leaves the list length alone, since panels[2] is still read afterwards.
        // Targets above the deleted index drop by one, targets equal to it become 0, and lower
        // ones stay. Panel 0's refs and friends [1,2] become [1,0], and panel 2's ref to 0 is
        // untouched.
        panels.WillDelete(2);
        Assert.Equal(new[] { 1, 0 }, panels.panels[0].refs.Select(r => r.to));
        Assert.Equal(new[] { 1, 0 }, panels.panels[0].friends);
        Assert.Equal(0, panels.panels[2].refs[0].to);
        // Deleting index 0 maps 1 to 0 and 0 to 0, so panel 0 becomes [0,0] and panel 1's friends
        // stay [0].
        panels.WillDelete(0);
        Assert.Equal(new[] { 0, 0 }, panels.panels[0].refs.Select(r => r.to));
        Assert.Equal(new[] { 0 }, panels.panels[1].friends);
    }

    [Fact]
    public void SettingsKeysIdsAndLookups()
    {
        Menu();
        Run("click Canvas/MainMenuPanel/SettingsBtn");
        var settings = Settings.singleton;
        var viewer = Get<SettingsViewer>("Canvas/SettingsPanel/Settings");
        settings.FloatParameters[0].value = 0.25f;
        settings.IntParameters[0].value = 4;
        settings.BoolParameters[0].value = true;
        settings.EnumParameters[0].currentValue = 1;
        settings.StringParameters[0].value = "Neo";
        // Each saved key is the type prefix joined to the setting's name; enum values also carry
        // "currentValue_", and bools are stored as ints.
        settings.SaveAllParameters();
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("FloatSetting_Volume"));
        Assert.Equal(4, PlayerPrefs.GetInt("IntSetting_Quality"));
        Assert.Equal(1, PlayerPrefs.GetInt("BoolSetting_Music"));
        Assert.Equal(1, PlayerPrefs.GetInt("EnumSetting_currentValue_Language"));
        Assert.Equal("Neo", PlayerPrefs.GetString("StringSetting_Nickname"));

        // IDs are numbered across the type lists in order (float, int, bool, enum, string, then
        // the last entry), giving 0 to 5 here.
        settings.UpdateParametersList();
        Assert.Equal(new[] { "Volume", "Quality", "Music", "Language", "Nickname", "Reset" }, settings.ParametersList);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, settings.ParametersID);
        // After the int list is cleared and Gamma is added, ID 1 is gone and Gamma takes ID 6 at
        // list position 5. GetParameterIndex maps an ID back to its position and gives -1 for an
        // ID that no longer exists.
        settings.IntParameters.Clear();
        settings.FloatParameters.Add(new FloatSetting { name = "Gamma" });
        settings.UpdateParametersList();
        Assert.Equal(new[] { 0, 2, 3, 4, 5, 6 }, settings.ParametersID);
        Assert.Equal("Gamma", settings.ParametersList[5]);
        Assert.Equal(5, viewer.GetParameterIndex(6));
        Assert.Equal(-1, viewer.GetParameterIndex(1));
        // Looking up a float name that is not present throws NullReferenceException instead of
        // returning a default.
        Assert.Throws<System.NullReferenceException>(() => settings.GetFloat("Nothing"));
    }

    [Fact]
    public void PointSetLayersNeighboursAndJoints()
    {
        World.New();
        var go = new GameObject("Set");
        // The object stays inactive until the points and joints are filled in, and it is activated
        // afterwards; GetPointSet then finds the set by m_setname.
        go.SetActive(false);
        var set = go.AddComponent<PointSet>();
        set.m_setname = "Test";
        var a = new PointSet.Point { m_pos = Vector3.zero };
        var b = new PointSet.Point { m_pos = new Vector3(10, 0, 0) };
        var c = new PointSet.Point { m_pos = new Vector3(0, 0, 10) };
        a[0] = b[0] = b[1] = c[1] = true;
        set.m_points = new List<PointSet.Point> { a, b, c };
        // The joints are directed, 0 to 1, 0 to 2 and 1 to 0, so a has neighbours b and c, b has
        // only a, and c has none.
        set.m_joints = new List<PointSet.Joint> { new PointSet.Joint { m_from = 0, m_to = 1 }, new PointSet.Joint { m_from = 0, m_to = 2 }, new PointSet.Joint { m_from = 1, m_to = 0 } };
        go.SetActive(true);
        Assert.Same(set, PointSet.GetPointSet("Test"));
        Assert.Throws<KeyNotFoundException>(() => PointSet.GetPointSet("Nothing"));

        Assert.Same(b, set.GetNearestPoint(new Vector3(9, 0, 0)));
        Assert.Same(a, set.GetNearestPoint(new Vector3(0, 0, 9), 0));
        Assert.Same(a, set.GetNearestPoint(new Vector3(0, 0, 9), 5));
        // From a with previous point b: on layer 0 only b qualifies, so b is returned; on layer 1,
        // or with no layer, c is returned.
        Assert.Same(b, a.GetRandomAdjacentPoint(b, 0));
        Assert.Same(c, a.GetRandomAdjacentPoint(b, 1));
        Assert.Same(c, a.GetRandomAdjacentPoint(b));
        Assert.Same(a, b.GetRandomAdjacentPoint(a));
        Assert.Contains(set.GetRandomPoint(1), new[] { b, c });
        // c has no outgoing joint, so asking it for a neighbour throws instead of returning null.
        Assert.Throws<System.ArgumentOutOfRangeException>(() => c.GetRandomAdjacentPoint(0));
        Assert.True(a[32] == a[0] && b[33]);
        Assert.Equal(a.m_pos, a.GetOffsetedAim(b.m_pos, b.m_pos, 1f));
        // The aim from (-10,0,0) toward b at (10,0,0) runs along +x, and an offset of 1 puts the
        // result at (0,0,1) beside a. When both arguments are the same point, a's own position is
        // returned.
        Assert.Equal(new Vector3(0, 0, 1), a.GetOffsetedAim(new Vector3(-10, 0, 0), b.m_pos, 1f));

        Assert.True(set.IsPointValid(2) && !set.IsPointValid(3));
        set.RemoveJointsWith(1);
        set.DecrementAfter(1);
        Assert.Equal(new[] { new PointSet.Joint { m_from = 0, m_to = 1 } }, set.m_joints);
        Assert.NotEqual(new PointSet.Joint { m_from = 1, m_to = 0 }, set.m_joints[0]);
    }

    [Fact]
    public void CarClutchAndAutomaticGears()
    {
        City();
        var car = Find("ParkedCar").GetComponent<CarControl>();
        car.currentGear = 2;
        car.Sceplenie = 0;
        car.Gaz = 1;
        // Wheel rpm follows the body: 60 v / (2 pi r).
        System.Action<float> rpm = r => car.GetComponent<Rigidbody>().velocity = car.transform.forward * (r * 2 * Mathf.PI * 0.35f / 60);
        rpm(200);
        Host.Frames(20);
        // With Sceplenie at 0, EngineRPM is expected to equal 200 × 3.6 × 4 = 2880. A gear change
        // is then under way with motorInput held at 0, and the gear still reads 2 until 30 more
        // frames have passed.
        Assert.Equal(200 * 3.6f * 4f, car.EngineRPM, 1);
        Assert.True(car.changingGear);
        Assert.Equal(0f, car.motorInput);
        Assert.Equal(2, car.currentGear);
        Host.Frames(30);
        Assert.False(car.changingGear);
        Assert.Equal(3, car.currentGear);
        Host.Frames(60);
        Assert.Equal(3, car.currentGear);

        // At 50 rpm (about 1.83 m/s) the gearbox steps down to 2, and the gear still reads 2 after
        // another 40 frames.
        rpm(50);
        Host.Frames(40);
        Assert.Equal(2, car.currentGear);
        Host.Frames(40);
        Assert.Equal(2, car.currentGear);

        // A slipping clutch lets the free-running RPM lead and wears away; braking in gear engages it.
        rpm(0);
        car.Sceplenie = 1;
        Host.Frames(10);
        Assert.InRange(car.Sceplenie, 0.0001f, 0.99f);
        Assert.True(car.EngineRPM > 0);
        car.Sceplenie = 0;
        car.Gaz = 0;
        car.Brake = 1;
        Host.Frames(2);
        Assert.Equal(1f, car.Sceplenie);
    }

    [Fact]
    public void EachCarParentsItsOwnSlipEmitters()
    {
        City();
        var slip = Build.Obj("Slip");
        slip.AddComponent<ParticleEmitter>();
        // Two car instances share one slip prefab, and each must end with its own "Slip(Clone)" as
        // the last child of its front right wheel collider.
        var cars = new[] { Object.Instantiate(Prefabs.Car), Object.Instantiate(Prefabs.Car) }.Select(c => ((GameObject)c).GetComponent<CarControl>()).ToList();
        cars.ForEach(c => c.wheelSlipPrefab = slip);
        Host.Frames(1);
        Assert.All(cars, c => Assert.Equal("Slip(Clone)", c.FrontRightWheelCollider.transform.GetChild(c.FrontRightWheelCollider.transform.childCount - 1).name));
    }

    [Fact]
    public void CarPublicCalls()
    {
        City();
        var car = Find("ParkedCar").GetComponent<CarControl>();
        // Before SetControlState(Player), KPPN does not put the car in gear 1; afterwards it sets
        // gear 1 and Sceplenie to 1.
        car.KPPN();
        Assert.NotEqual(1, car.currentGear);
        car.SetControlState(CarControl.ControlState.Player);
        car.Sceplenie = 0;
        car.KPPN();
        Assert.Equal(1, car.currentGear);
        Assert.Equal(1f, car.Sceplenie);
        car.Sceplenie = 0;
        car.ATormoz();
        Assert.Equal(1f, car.Sceplenie);

        // AWDFWD switches from RWD to AWD and back while the car is at rest. At 0.5 units per
        // second it leaves the choice unchanged.
        car.AWDFWD();
        Assert.Equal(CarControl.WheelType.AWD, car._wheelTypeChoise);
        car.AWDFWD();
        Assert.Equal(CarControl.WheelType.RWD, car._wheelTypeChoise);
        Run("velocity ParkedCar 0 0 0.5");
        car.AWDFWD();
        Assert.Equal(CarControl.WheelType.RWD, car._wheelTypeChoise);

        // PonigP switches Ponig between PeredatChisloKPPPonig and 1.
        car.PonigP();
        Assert.Equal(car.PeredatChisloKPPPonig, car.Ponig);
        car.PonigP();
        Assert.Equal(1f, car.Ponig);

        // With argument 0, the next frame leaves a rear wheel with brake/12 brake torque and no
        // motor torque.
        car.KillOrStartEngine(0);
        Host.Frames(1);
        Assert.Equal(car.brake / 12, car.RearLeftWheelCollider.brakeTorque);
        Assert.Equal(0f, car.RearLeftWheelCollider.motorTorque);
        // With argument 1, canControl is set and an engineStartAudio child appears under KPP; it
        // is gone again after 60 frames.
        car.KillOrStartEngine(1);
        Assert.True(car.canControl);
        Assert.NotNull(car.KPP.transform.FindChild("engineStartAudio"));
        Host.Frames(60);
        Assert.Null(car.KPP.transform.FindChild("engineStartAudio"));

        car.transform.rotation = Quaternion.Euler(0, 45, 0);
        // CreateWheelColliders resets the car's rotation to identity. It builds four wheel
        // colliders under "Wheel Colliders", each with radius 0.35, a skidmark component pointing
        // at this car, and the wheel layer.
        car.CreateWheelColliders();
        Assert.Equal(Quaternion.identity.eulerAngles, car.transform.eulerAngles);
        var made = car.transform.FindChild("Wheel Colliders").GetComponentsInChildren<WheelCollider>();
        Assert.Equal(4, made.Length);
        Assert.All(made, w => {
            Assert.Equal(0.35f, w.radius, 3);
            Assert.Same(car, w.GetComponent<RCCWheelSkidmarks>().vehicle);
            Assert.Equal(Build.WheelLayer, w.gameObject.layer);
        });
    }

    [Fact]
    public void RelationsAreResetWhenTheFractionCountChanges()
    {
        World.New();
        var go = new GameObject("Fractions");
        go.SetActive(false);
        var all = go.AddComponent<AllFractions>();
        all.m_fractions = new List<AllFractions.Fraction> { new AllFractions.Fraction { m_name = "A" }, new AllFractions.Fraction { m_name = "B" } };
        go.SetActive(true);
        // TryToLoad with two fractions builds a 2×2 relations table. The single Enemy entry is
        // written by Serialize and read back after the file handle check.
        all.TryToLoad();
        all.m_relations[0, 1] = AllFractions.Relation.Enemy;
        all.Serialize();
        // The file is released once written.
        new FileStream(Relations, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        all.TryToLoad();
        Assert.Equal(AllFractions.Relation.Enemy, all.m_relations[0, 1]);

        // Adding a third fraction makes TryToLoad discard the saved table and rebuild a 3×3 one,
        // resetting [0,1] to Neutral. Deserializing the old file afterwards still leaves three
        // columns.
        all.m_fractions.Add(new AllFractions.Fraction { m_name = "C" });
        all.TryToLoad();
        Assert.Equal(3, all.m_relations.GetLength(0));
        Assert.Equal(AllFractions.Relation.Neutral, all.m_relations[0, 1]);
        all.Deserialize(new TextAsset(File.ReadAllBytes(Relations)));
        Assert.Equal(3, all.m_relations.GetLength(1));

        var other = new MemoryStream();
#pragma warning disable SYSLIB0011
        // These bytes serialize a List<string> rather than a relations table, so Deserialize must
        // throw SerializationException.
        new BinaryFormatter().Serialize(other, new List<string>());
#pragma warning restore SYSLIB0011
        Assert.Throws<SerializationException>(() => all.Deserialize(new TextAsset(other.ToArray())));
    }

    [Fact]
    public void SavedWeaponsLoadAndMissingNamesAreSkipped()
    {
        World.New();
        // weaponCount is 2, but only slot 1 has a name. The empty slot 0 is skipped, so the player
        // loads with exactly one item, the AK, with its 5 clips.
        PlayerPrefs.SetInt("weaponCount", 2);
        PlayerPrefs.SetString("weapon1", "AK");
        PlayerPrefs.SetInt("weapon1Clips", 5);
        City(keepPrefs: true);
        var weapon = (Weapon)HumanInput.m_singleton.GetComponent<SoldierController>().m_items.Single();
        Assert.Equal("AK", weapon.m_name);
        Assert.Equal(5, weapon.m_clips);
        Assert.Equal("0/150", weapon.AmmoCount);
    }

    [Fact]
    public void WeaponRefusesWhileLoadingOrEmpty()
    {
        City();
        var weapon = Object.Instantiate(PrefabManager.singleton["Weapons"]["Shotgun"].m_prefab).GetComponent<Weapon>();
        Host.Frames(1);
        // The first shot succeeds and an immediate second one reports NotLoaded. After 42 frames,
        // zero ammo gives NoAmmo and m_cload stays at 0.
        Assert.Equal(Weapon.ShootResult.Done, weapon.Shoot(null));
        Assert.Equal(Weapon.ShootResult.NotLoaded, weapon.Shoot(null));
        Host.Frames(42);
        weapon.m_ammos = 0;
        Assert.Equal(Weapon.ShootResult.NoAmmo, weapon.Shoot(null));
        Assert.Equal(0f, weapon.m_cload);
    }

    [Fact]
    public void DefenderGuardIgnoresShotsAndFriendsDoNotProvoke()
    {
        City();
        var guard = Find("Guard").GetComponent<GuardianAI>();
        var player = HumanInput.m_singleton.GetComponent<HumanStats>();
        // In Defender mode a Shot message does not enable AttackingAI. In Inspector mode the
        // Friendly entry at relations [2,1] also keeps it disabled.
        guard.m_mode = GuardianAI.GuardianMode.Defender;
        guard.SendMessage("Shot", player);
        Assert.False(guard.GetComponent<AttackingAI>().enabled);
        guard.m_mode = GuardianAI.GuardianMode.Inspector;
        AllFractions.singleton.m_relations[2, 1] = AllFractions.Relation.Friendly;
        guard.SendMessage("Shot", player);
        Assert.False(guard.GetComponent<AttackingAI>().enabled);
    }

    [Fact]
    public void WeaponsKeepSavedAmmoAndAPickupLeavesTheHeldWeapon()
    {
        World.New();
        // One saved M9 with 5 rounds and 3 clips; pressing E draws it, and AmmoCount must read
        // "5/36".
        PlayerPrefs.SetInt("weaponCount", 1);
        PlayerPrefs.SetString("weapon0", "M9");
        PlayerPrefs.SetInt("weapon0Ammo", 5);
        PlayerPrefs.SetInt("weapon0Clips", 3);
        City(keepPrefs: true);
        var soldier = HumanInput.m_singleton.GetComponent<SoldierController>();
        Run("key E");
        Host.Frames(2);
        Assert.Equal("5/36", soldier.weapon.AmmoCount);

        // Walking onto a dropped weapon while armed keeps the weapon in hand.
        var held = soldier.weapon;
        Object.Instantiate(PrefabManager.singleton["Weapons"]["AK"].m_prefab).GetComponent<Weapon>().Drop(soldier);
        Host.Frames(2);
        Assert.Equal(2, soldier.m_items.Count);
        Assert.Same(held, soldier.weapon);
        // Firing with AimIK at 1 for two frames spends one round of the held weapon, taking it
        // from 5 to 4.
        Run("button Fire on");
        Run("param Player AimIK 1");
        Host.Frames(2);
        Assert.Equal(4, held.m_ammos);

        // A weapon never drawn is saved with its full clip.
        Host.Quit();
        Assert.Equal(30, PlayerPrefs.GetInt("weapon1Ammo"));
    }

    [Fact]
    public void SpawnerUsesEachFreePointOncePerPass()
    {
        City();
        // m_count is 20, but the test expects between one and seven new cars after 560 frames, all
        // at distinct positions, so no spawn point is used twice.
        Build.Obj("MoreCars").Add<TrafficSpawner>(s => {
            s.m_prefabs = new[] { Prefabs.Car }; s.m_pointset = "CarTraffic"; s.m_spawnGroup = 0;
            s.m_count = 20; s.m_mindist = 15; s.m_maxdist = 80; s.m_updatetime = 30;
        });
        var before = All<CarControl>().Length;
        Host.Frames(560);
        var spawned = All<CarControl>().Skip(before).Select(c => c.transform.position).ToList();
        Assert.NotEmpty(spawned);
        Assert.True(spawned.Count < 8);
        Assert.Equal(spawned.Count, spawned.Distinct().Count());
    }

    [Fact]
    public void RunningAwayPicksTheBestPointWhenEveryScoreIsNegative()
    {
        City();
        // The threat is placed 3 units along +x from the civilian. Enabling RunningAwayAI must set
        // the NavMeshAgent destination to (-30,0,30) at once, with no frame advance.
        var civil = (GameObject)Object.Instantiate(Prefabs.Civilian, new Vector3(-28.9f, 0, -22f), Quaternion.identity);
        var away = civil.GetComponent<RunningAwayAI>();
        away.enabled = true;
        away.runFrom = new Vector3(-25.9f, 0, -22f);
        Assert.Equal(new Vector3(-30, 0, 30), civil.GetComponent<NavMeshAgent>().destination);
    }

    [Fact]
    public void KeyEAfterTheReturnToCalmDrawsTheWeaponAgain()
    {
        City();
        var soldier = HumanInput.m_singleton.GetComponent<SoldierController>();
        // After E and 300 frames the soldier holds no item (-1). A second E draws item 0 within
        // one frame, the state is RangedCombat after 240 frames, and it returns to CivilWander 20
        // frames later.
        Run("key E");
        Host.Frames(300);
        Assert.Equal(-1, soldier.m_currentItem);
        Run("key E");
        Host.Frames(1);
        Assert.Equal(0, soldier.m_currentItem);
        Host.Frames(240);
        Assert.Equal("RangedCombat", soldier.state);
        Host.Frames(20);
        Assert.Equal("CivilWander", soldier.state);
    }
}

/*
 * Drives the game end to end, one test per job. Most tests start from the main menu through Menu()
 * or from the city through City(). They then issue text commands through Run (click, set, press,
 * release, axis, button, key, move, send, param, state, velocity) and advance time with
 * Host.Frames. They assert on UI text, component fields, singletons, Shop.money and PlayerPrefs,
 * finding scene objects by hierarchy path with Find and Get and counting components with All. Many
 * asserts count frames exactly, so a change in how many frames a game step takes shifts them.
 */
using System.Collections.Generic;
using System.Linq;
using CharacterSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;
using Object = UnityEngine.Object;

/// <summary>One test per job of JOBS.md, run from the job's start in the example's scenes.</summary>
public class JobTests
{
    [Fact]
    public void J1_MainMenu()
    {
        // Output hands back a log string for the Menu call, and the banner message must appear in
        // it.
        string log = Output(() => Menu());
        Assert.Contains("Banner shown", log);
        Run("click Canvas/MainMenuPanel/SettingsBtn");
        Assert.True(Find("Canvas/SettingsPanel").activeSelf);
        Run("click Canvas/SettingsPanel/Apply");
        Assert.True(Find("Canvas/MainMenuPanel").activeSelf);
        Assert.False(Find("Canvas/SettingsPanel").activeSelf);

        // Loading is checked frame by frame: one frame gives 0%, the next 30%, and four more reach
        // the traffic step while the player HUD is still hidden, so an extra yield in loading
        // shifts every one of these values.
        Run("click Canvas/MainMenuPanel/Start");
        Assert.False(Find("Canvas/MainMenuPanel").activeSelf);
        Host.Frames(1);
        Assert.Equal("0%", Get<Text>("Canvas/LoadText").text);
        Host.Frames(1);
        Assert.Equal("30%", Get<Text>("Canvas/LoadText").text);
        Host.Frames(4);
        Assert.Equal("Spawning traffic...", Get<Text>("Canvas/LoadText").text);
        Assert.False(PlayerCanvas.singleton.gameObject.activeSelf);

        // Waits at most 200 frames for MainMenu.m_singleton to test false, so a load that never
        // finishes fails the asserts below instead of looping forever.
        for (int i = 0; i < 200 && MainMenu.m_singleton; i++) Host.Frames(1);
        Assert.True(PlayerCanvas.singleton.gameObject.activeSelf);
        Assert.Null(Find("Canvas"));

        // The first menu's canvas is gone after loading, so a new menu is opened to check that
        // Exit asks the host to quit.
        Menu();
        Run("click Canvas/MainMenuPanel/Exit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void J2_SettingsScreen()
    {
        Menu();
        Run("click Canvas/MainMenuPanel/SettingsBtn");
        var settings = Settings.singleton;
        string root = "Canvas/SettingsPanel/Settings/";
        // Six entries: Quality, Volume, Music, Language, Nickname and Reset, each reached below by
        // its path.
        Assert.Equal(6, Find("Canvas/SettingsPanel/Settings").transform.childCount);

        // Quality counts up by one per click and wraps: one click from 0 gives 1, and five more
        // end at 0 again, six clicks in all.
        Run("click " + root + "Quality");
        Assert.Equal(1, settings.GetInt("Quality"));
        // At level 1 the first level icon uses the filled sprite and the second the empty one.
        var level = Find(root + "Quality/Group/Level").transform;
        Assert.Same(settings.FillLevelIcon, level.GetChild(0).GetComponent<Image>().sprite);
        Assert.Same(settings.EmptyLevelIcon, level.GetChild(1).GetComponent<Image>().sprite);
        for (int i = 0; i < 5; i++) Run("click " + root + "Quality");
        Assert.Equal(0, settings.GetInt("Quality"));

        // The set commands write into the controls, so these values reach Settings only through
        // the controls' change callbacks; Language 1 also shows as Russian in the dropdown label,
        // English being option 0.
        Run("set " + root + "Volume/Volume 0.8");
        Run("set " + root + "Music true");
        Run("set " + root + "Language/Language 1");
        Run("set " + root + "Nickname/Nickname Neo");
        Assert.Equal(0.8f, settings.GetFloat("Volume"));
        Assert.True(settings.GetBool("Music"));
        Assert.Equal(1, settings.GetEnum("Language"));
        Assert.Equal("Russian", Get<Text>(root + "Language/Language/Label").text);
        Assert.Equal("Neo", settings.GetString("Nickname"));
        // GetSwitch hands back the very Button found under the Reset entry.
        Assert.Same(Find(root + "Reset").GetComponent<Button>(), settings.GetSwitch("Reset"));
        Assert.Equal("Reset progress", Get<Text>(root + "Reset/Text").text);

        // Quitting destroys the viewer, which saves; the next run reads the file back.
        Run("click Canvas/SettingsPanel/Apply");
        // PlayerPrefs are cleared and reloaded after the quit, and the menu reopens with
        // keepPrefs: true, so the asserts below pass only from what was saved before the quit.
        Run("click Canvas/MainMenuPanel/Exit");
        Host.Quit();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Reload();
        Menu(keepPrefs: true);
        Run("click Canvas/MainMenuPanel/SettingsBtn");
        // Each control shows its saved value again (slider 0.8, toggle on, dropdown 1, nickname
        // text), so loading must push saved values back into the controls.
        Assert.Equal(0.8f, Get<Slider>(root + "Volume/Volume").value);
        Assert.True(Settings.singleton.GetBool("Music"));
        Assert.Equal("English", Settings.singleton.EnumParameters[0].values[0]);
        Assert.Equal(1, Get<Dropdown>(root + "Language/Language").value);
        Assert.Equal("Neo", Get<InputField>(root + "Nickname/Nickname").text);
    }

    [Fact]
    public void J3_Shop()
    {
        City();
        Run("click PlayerCanvas/Shop");
        Host.Frames(1);
        // The item's name and price sit on two lines of one text.
        Assert.Equal("AK\n1000$", Get<Text>("PlayerCanvas/ShopPanel/AK/Description").text);
        // 999 is one short of the AK's 1000, so the click buys nothing: money and the bought flag
        // stay as they were.
        Shop.money = 999;
        Run("click PlayerCanvas/ShopPanel/AK");
        Assert.Equal(999, Shop.money);
        Assert.False(Shop.mainShop.items[0].bought);

        // With 1500 the purchase goes through: 1500 − 1000 = 500 is shown in the HUD and written
        // to PlayerPrefs along with ItemBoughtAK1, and the AK becomes the soldier's current
        // weapon.
        Shop.money = 1500;
        Run("click PlayerCanvas/ShopPanel/AK");
        Assert.Equal(500, Shop.money);
        Assert.Equal("500$", Get<Text>("PlayerCanvas/Money").text);
        Assert.Equal(1, PlayerPrefs.GetInt("ItemBoughtAK1"));
        Assert.Equal(500, PlayerPrefs.GetInt("money"));
        var soldier = HumanInput.m_singleton.GetComponent<SoldierController>();
        var ak = (Weapon)soldier.m_items[soldier.weaponItem];
        Assert.Equal("AK", ak.m_name);

        // A new run reads the bought flag and the money back from the PlayerPrefs file.
        PlayerPrefs.Save();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Reload();
        // The in-memory flag is cleared first, so a true value can come only from Load reading the
        // reloaded prefs.
        Shop.mainShop.items[0].bought = false;
        Shop.mainShop.Load();
        Assert.True(Shop.mainShop.items[0].bought);
        Assert.Equal(500, Shop.money);

        var bought = new List<string>();
        // Rifles is category 0 by the array order and holds two items, yet ForEachBought yields
        // only the AK, so items not bought are skipped.
        Shop.ForEachBought("Rifles", item => bought.Add(item.name));
        Assert.Equal(new[] { "AK" }, bought);
        Assert.Equal(new[] { "Rifles", "Heavy" }, Shop.mainShop.CategoriesToStringArray());
        Assert.Equal(1, Shop.mainShop.GetCategoryIndex(1));
        Assert.Equal(new[] { "Shotgun" }, Shop.mainShop.GetItemsInCategory("Heavy").Select(i => i.name));
        Assert.Equal(2, Shop.mainShop.GetItemsInCategory(0).Count);

        // A bought item is not sold again.
        int clips = ak.m_clips;
        // Clicking an item already bought leaves money at 1500 and the AK's clips unchanged: it
        // neither charges nor restocks.
        Shop.money = 1500;
        Run("click PlayerCanvas/ShopPanel/AK");
        Assert.Equal(1500, Shop.money);
        Assert.Equal(clips, ak.m_clips);
    }

    [Fact]
    public void J4_PlayerHud()
    {
        City();
        Shop.money = 70;
        // No frame runs between setting the money and reading the HUD, so the text changes during
        // the assignment itself.
        Assert.Equal("70$", Get<Text>("PlayerCanvas/Money").text);
        Run("click PlayerCanvas/Shop");
        Assert.True(Find("PlayerCanvas/ShopPanel").activeSelf);
        Assert.True(Find("PlayerCanvas/FreeMoney").activeSelf);
        // The free-money button adds 500 (70 → 570) although videoWasLoaded is still false in this
        // scene.
        Run("click PlayerCanvas/FreeMoney");
        Assert.Equal(570, Shop.money);
        Assert.False(AdController.singleton.videoWasLoaded);

        var soldier = HumanInput.m_singleton.GetComponent<SoldierController>();
        // With the Uzi added as item 1 and item 0 taken, one WpnChange click moves to item 1; the
        // info panel needs two frames to show it.
        soldier.AddItem(Object.Instantiate(PrefabManager.singleton["Weapons"]["Uzi"].m_prefab).GetComponent<Weapon>());
        soldier.TakeItem(0);
        Run("click PlayerCanvas/WpnChange");
        Assert.Equal(1, soldier.weaponItem);
        Host.Frames(2);
        Assert.True(Find("PlayerCanvas/WpnInfoPanel").activeSelf);
        Assert.Equal("Uzi", Get<Text>("PlayerCanvas/WpnInfoPanel/WpnName").text);
        Assert.Equal("25/75", Get<Text>("PlayerCanvas/WpnInfoPanel/Ammo").text);
        // The bar follows hp after one frame: 25 gives a fill of 0.25.
        soldier.m_stats.hp.m_value = 25;
        Host.Frames(1);
        Assert.Equal(0.25f, Get<Image>("PlayerCanvas/HpBar").fillAmount);

        // Going to the menu saves the inventory: two weapons, with the Uzi under weapon1 as the
        // second slot.
        Run("click PlayerCanvas/ToMenu");
        Host.Frames(1);
        Assert.NotNull(Find("Canvas/MainMenuPanel"));
        Assert.Equal(2, PlayerPrefs.GetInt("weaponCount"));
        Assert.Equal("Uzi", PlayerPrefs.GetString("weapon1"));
    }

    [Fact]
    public void J5_PlayerOnFoot()
    {
        City();
        var soldier = HumanInput.m_singleton.GetComponent<SoldierController>();
        // The player starts with the M9 as its only item.
        Assert.Equal("M9", ((Weapon)soldier.m_items.Single()).m_name);
        // Horizontal 1 must move along the camera's right flattened onto the ground plane, within
        // 0.01, whatever the camera's pitch.
        Run("axis Horizontal 1");
        Host.Frames(1);
        Vector3 right = Vector3.ProjectOnPlane(CameraRig.m_singleton.transform.right, Vector3.up).normalized;
        Assert.True(Vector3.Distance(right, soldier.m_mov.m_move) < 0.01f);
        Run("axis Horizontal 0");

        var civil = (GameObject)Object.Instantiate(Prefabs.Civilian, soldier.transform.position + new Vector3(3, 0, -3), Quaternion.identity);
        Host.Frames(1);
        // Holding Fire switches to RangedCombat, but no round leaves until AimIK reaches 1: the
        // clip stays at 12 for two frames, then drops to 11 with a projectile live and the nearby
        // civilian running away.
        Run("button Fire on");
        Host.Frames(2);
        Assert.Equal("RangedCombat", soldier.state);
        Assert.Equal(12, soldier.weapon.m_ammos);
        Run("param Player AimIK 1");
        Host.Frames(1);
        Assert.Equal(11, soldier.weapon.m_ammos);
        Assert.NotEmpty(All<Projectile>());
        Assert.Equal("RunAway", civil.GetComponent<CivilController>().state);

        // An empty clip makes the animator's Reload flag true within 20 frames.
        soldier.weapon.m_ammos = 0;
        Host.Frames(20);
        Assert.True(soldier.GetComponent<Animator>().GetBool("Reload"));
        Run("button Fire off");
        // E toggles the stance both ways; left alone for 250 frames, the soldier falls back to
        // CivilWander.
        Run("key E");
        Host.Frames(1);
        Assert.Equal("CivilWander", soldier.state);
        Run("key E");
        Host.Frames(1);
        Assert.Equal("RangedCombat", soldier.state);
        Host.Frames(250);
        Assert.Equal("CivilWander", soldier.state);

        // The N key takes 1000 the first time and leaves 0 the second time (from 500); M adds
        // 1000.
        Shop.money = 1500;
        Run("key N");
        Host.Frames(1);
        Assert.Equal(500, Shop.money);
        Run("key N");
        Host.Frames(1);
        Assert.Equal(0, Shop.money);
        Run("key M");
        Host.Frames(1);
        Assert.Equal(1000, Shop.money);

        // Quitting saves the single M9 with its emptied clip, so weapon0Ammo reads 0.
        Host.Quit();
        Assert.Equal(1, PlayerPrefs.GetInt("weaponCount"));
        Assert.Equal(0, PlayerPrefs.GetInt("weapon0Ammo"));
    }

    [Fact]
    public void J6_Camera()
    {
        City();
        var rig = CameraRig.m_singleton;
        Transform player = HumanInput.m_singleton.transform;
        Host.Frames(1);
        // The camera sits dist1 back along its own forward from a point target_height above the
        // player.
        Vector3 target = player.position + Vector3.up * rig.target_height;
        Assert.True(Vector3.Distance(target - rig.transform.forward * rig.dist1, rig.transform.position) < 0.01f);

        // With the wall box in place, the camera ends within 2 of the target point instead of
        // dist1 away.
        var wall = Build.Obj("Wall", null, 0, 1.6f, -2f);
        Build.Box(wall, Vector3.zero, new Vector3(4, 4, 0.2f));
        Host.Frames(1);
        Assert.True(Vector3.Distance(rig.transform.position, target) < 2f);
        Object.Destroy(wall);

        // Mouse Y 5 for one frame pitches the camera to −60; localEulerAngles.x then reads 300,
        // hence the 360 subtraction. With nothing in the way, the aim point lies 1000 out along
        // the view.
        Run("axis Mouse Y 5");
        Host.Frames(1);
        Assert.Equal(-60f, rig.transform.localEulerAngles.x - 360f, 2);
        Assert.True(Vector3.Distance(rig.transform.position + rig.transform.forward * 1000f, rig.GetAimPoint()) < 0.1f);
        Run("axis Mouse Y 0");
        // Mouse X 6 for one frame turns the yaw to 90.
        Run("axis Mouse X 6");
        Host.Frames(1);
        Assert.Equal(90f, rig.transform.localEulerAngles.y, 2);
        Run("axis Mouse X 0");

        // Aiming blends the camera fully to its aim target and leaves GUI alpha at 1.
        Run("param Player AimIK 1");
        Host.Frames(1);
        Assert.Equal(1f, rig.target_blend);
        Assert.Equal(1f, GUI.color.a);
    }

    [Fact]
    public void J7_BulletsAndDamage()
    {
        City();
        // With the agent off, the civilian stays at z 30, ahead of the M9 placed at z 20 with the
        // identity rotation.
        var civil = (GameObject)Object.Instantiate(Prefabs.Civilian, new Vector3(0, 0, 30), Quaternion.identity);
        civil.SendMessage("OnTrafficSpawn");
        var stats = civil.GetComponent<HumanStats>();
        stats.m_money = 250;
        civil.GetComponent<NavMeshAgent>().enabled = false;
        Host.Frames(1);
        var weapon = Object.Instantiate(PrefabManager.singleton["Weapons"]["M9"].m_prefab, new Vector3(0, 1, 20), Quaternion.identity).GetComponent<Weapon>();
        Host.Frames(1);
        int kills = 0;
        // A second civilian with a KillCounter counts OnKill messages, so the test can show that
        // only the killing shot reports a kill.
        var witness = (GameObject)Object.Instantiate(Prefabs.Civilian, new Vector3(2, 0, 31), Quaternion.identity);
        witness.AddComponent<KillCounter>().onKill = () => kills++;

        // The first hit leaves hp at 50 and reports no kill.
        Assert.Equal(Weapon.ShootResult.Done, weapon.Shoot(null));
        Host.Frames(3);
        Assert.Equal(50f, stats.hp.m_value);
        Assert.Equal(0, kills);
        // The first hit effect is removed so the Find below sees only the second one; m_cload is
        // set to 0 before each further shot.
        Object.Destroy(Find("HitEffect(Clone)"));
        weapon.m_cload = 0;
        weapon.Shoot(null);
        Host.Frames(3);
        Assert.Equal(0f, stats.hp.m_value);
        // The second hit lands at z 29.7, 0.3 short of the civilian's position, with the effect
        // facing back toward the gun (−z).
        var effect = Find("HitEffect(Clone)").transform;
        Assert.True(Vector3.Distance(new Vector3(0, 1.05f, 29.7f), effect.position) < 1e-4f);
        Assert.True(Vector3.Distance(-Vector3.forward, effect.forward) < 1e-4f);
        // Death disables the controller, the AI and the stats, leaves two money drops and reports
        // one kill to the witness.
        Assert.False(civil.GetComponent<CharacterController>().enabled);
        Assert.False(civil.GetComponent<CivilController>().enabled);
        Assert.False(stats.enabled);
        Assert.Equal(2, All<MoneyDrop>().Length);
        Assert.Equal(1, kills);

        // The car is set to bot control and shot from 10 behind: 200 − 50 leaves 150 HP, and UpNet
        // turns true.
        var car = Find("ParkedCar").GetComponent<CarControl>();
        car.SetControlState(CarControl.ControlState.Bot);
        weapon.transform.position = car.transform.position + new Vector3(0, 1, -10);
        weapon.m_cload = 0;
        weapon.Shoot(null);
        Host.Frames(3);
        Assert.Equal(200 - 50, car.HP);
        Assert.True(car.UpNet);
        // Hit effects are gone within 50 frames.
        Host.Frames(50);
        Assert.Null(Find("HitEffect(Clone)"));
    }

    class KillCounter : MonoBehaviour
    {
        /// <summary>
        /// Must be set before an OnKill message arrives, since OnKill calls it directly.
        /// </summary>
        public System.Action onKill;
        /// <summary>
        /// Receives the OnKill message by name; the HumanStats argument is ignored.
        /// </summary>
        void OnKill(HumanStats who) { onKill(); }
    }

    [Fact]
    public void J8_Pickups()
    {
        City();
        Transform player = HumanInput.m_singleton.transform;
        // One dollar lies at the player and one at a civilian 30 away: after two frames only the
        // player's is collected, worth 100.
        Object.Instantiate(Prefabs.Dollar, player.position + Vector3.up * 0.5f, Quaternion.identity);
        var civil = (GameObject)Object.Instantiate(Prefabs.Civilian, new Vector3(0, 0, 30), Quaternion.identity);
        Object.Instantiate(Prefabs.Dollar, civil.transform.position + Vector3.up * 0.5f, Quaternion.identity);
        Shop.money = 0;
        Host.Frames(2);
        Assert.Equal(100, Shop.money);
        Assert.Single(All<MoneyDrop>());

        var soldier = player.GetComponent<SoldierController>();
        // An M9 dropped by the civilian matches the player's M9, so walking over it merges clips
        // rather than adding an item: the player ends with 6 clips and the dropped weapon with 0.
        var dropped = Object.Instantiate(PrefabManager.singleton["Weapons"]["M9"].m_prefab).GetComponent<Weapon>();
        dropped.Drop(civil.GetComponent<CivilController>());
        Host.Frames(1);
        Run("move Player 0 0 30");
        Host.Frames(2);
        Assert.Single(soldier.m_items);
        Assert.Equal(6, ((Weapon)soldier.m_items[0]).m_clips);
        Assert.Equal(0, dropped.m_clips);

        // A weapon with rounds in its clip and no clips in reserve is still picked up.
        var last = Object.Instantiate(PrefabManager.singleton["Weapons"]["AK"].m_prefab).GetComponent<Weapon>();
        last.m_clips = 0;
        last.Drop(civil.GetComponent<CivilController>());
        Host.Frames(2);
        // The AK becomes a second item, the very object that was dropped.
        Assert.Equal(2, soldier.m_items.Count);
        Assert.Same(last, soldier.m_items[1]);
    }

    [Fact]
    public void J9_Pedestrians()
    {
        City();
        // After the spawn message the civilian wanders toward a point within 1.01 of (0, 0, 30) at
        // a move magnitude of at most 0.41, and 50 frames later it has moved.
        var civil = (GameObject)Object.Instantiate(Prefabs.Civilian, new Vector3(3, 0, 33), Quaternion.identity);
        civil.SendMessage("OnTrafficSpawn");
        Host.Frames(2);
        var agent = civil.GetComponent<NavMeshAgent>();
        var controller = civil.GetComponent<CivilController>();
        Assert.Equal("CivilWander", controller.state);
        Vector3 start = civil.transform.position;
        Assert.True(Vector3.Distance(agent.destination, new Vector3(0, 0, 30)) <= 1.01f);
        Assert.True(controller.move.magnitude <= 0.41f);
        Host.Frames(50);
        Assert.NotEqual(start, civil.transform.position);

        // OnBulletHit switches the civilian to running away at once, with no frame run; 502 frames
        // later it wanders again with its wandering AI back on.
        civil.SendMessage("OnBulletHit", civil.transform.position + Vector3.right);
        Assert.Equal("RunAway", controller.state);
        Assert.True(civil.GetComponent<RunningAwayAI>().enabled);
        Assert.False(civil.GetComponent<PointWanderingAI>().enabled);
        Host.Frames(502);
        Assert.Equal("CivilWander", controller.state);
        Assert.True(civil.GetComponent<PointWanderingAI>().enabled);
    }

    [Fact]
    public void J10_GuardsAndFollowers()
    {
        City();
        var guard = Find("Guard");
        Find("Follower").GetComponent<FractionGO>().m_fraction = 0;
        var attack = guard.GetComponent<AttackingAI>();
        var player = HumanInput.m_singleton.GetComponent<SoldierController>();
        // Sixty frames with the player away leave the guard idle.
        Host.Frames(60);
        Assert.False(attack.enabled);
        // A dead enemy that comes later among the actors is not taken for the living one.
        var dead = (GameObject)Object.Instantiate(Prefabs.Civilian, guard.transform.position + new Vector3(3, 0, 0), Quaternion.identity);
        dead.GetComponent<NavMeshAgent>().enabled = false;
        dead.GetComponent<FractionGO>().m_fraction = 1;
        dead.GetComponent<HumanStats>().hp.m_value = 0;
        // Moving the player to (45, 0, 45) starts the attack, and the guard must target the player
        // rather than the dead fraction-1 civilian.
        Run("move Player 45 0 45");
        Host.Frames(60);
        Assert.True(attack.enabled);
        Assert.Same(player, attack.m_target);
        Object.Destroy(dead);
        Assert.Equal("RangedCombat", guard.GetComponent<SoldierController>().state);

        // With the player 60 away for 60 frames, the guard drops the attack and clears its target.
        player.transform.position = guard.transform.position + new Vector3(0, 0, 60);
        Host.Frames(60);
        Assert.False(attack.enabled);
        Assert.Null(attack.m_target);

        guard.GetComponent<NavMeshAgent>().enabled = false;
        // A Shot message carrying the player's stats starts the attack immediately; the guard's
        // agent is off, so it holds still.
        guard.SendMessage("Shot", player.m_stats);
        Assert.True(attack.enabled);
        Host.Frames(2);
        Transform barrel = guard.GetComponent<SoldierController>().weapon.m_barrel;
        // The player is put on the ground 6 ahead of the barrel, so three frames at full AimIK
        // must spend at least one round.
        player.transform.position = new Vector3(barrel.position.x, 0, barrel.position.z) + barrel.forward * 6;
        int ammo = guard.GetComponent<SoldierController>().weapon.m_ammos;
        guard.GetComponent<Animator>().SetFloat("AimIK", 1);
        Host.Frames(3);
        Assert.True(guard.GetComponent<SoldierController>().weapon.m_ammos < ammo);
        // A dead target ends the attack within 60 frames.
        player.m_stats.hp.m_value = 0;
        Host.Frames(60);
        Assert.False(attack.enabled);

        var follower = Find("Follower").GetComponent<FollowingAI>();
        // P makes the follower target the player, and after one frame the agent heads to the
        // player's exact position.
        Run("key P");
        Host.Frames(1);
        Assert.Same(player, follower.m_target);
        Assert.Equal(player.transform.position, follower.GetComponent<NavMeshAgent>().destination);
    }

    [Fact]
    public void J11_FractionsAndEvents()
    {
        City();
        var all = AllFractions.singleton;
        // The relation matrix holds Enemy for Guard and player fractions in both orders; Guard is
        // number 2, and an unknown name gives null.
        Assert.True(System.IO.File.Exists(Relations));
        Assert.Equal(AllFractions.Relation.Enemy, all.m_relations[2, 1]);
        Assert.Equal(AllFractions.Relation.Enemy, all.m_relations[1, 2]);
        Assert.Equal(AllFractions.Relation.Neutral, all.m_relations[0, 2]);
        Assert.Equal(2, all["Guard"].m_number);
        Assert.Null(all["Nobody"]);
        // One cell is changed, saved, the matrix dropped and loaded again, so the change must
        // survive the file round trip and be what RelationWith reads.
        all.m_relations[2, 1] = AllFractions.Relation.Friendly;
        all.Serialize();
        all.m_relations = null;
        all.TryToLoad();
        Assert.Equal(AllFractions.Relation.Friendly, Find("Guard").GetComponent<FractionGO>().RelationWith(Find("Player").GetComponent<FractionGO>()));

        var a = HumanInput.m_singleton.GetComponent<EventActor>();
        var b = Find("Follower").GetComponent<EventActor>();
        b.transform.position = a.transform.position + new Vector3(0, 0, 20);
        // The actors are 20 apart: a range of 30 passes and a range of 10 fails.
        Assert.True(EventActor.Check(a, b, 30f, 5f));
        Assert.False(EventActor.Check(a, b, 10f, 5f));
        // With a wall between them the check fails when the last argument is 5 and passes when it
        // is 25, more than their distance of 20.
        var wall = Build.Obj("Wall", null, 0, 0, 10);
        Build.Box(wall, Vector3.zero, new Vector3(5, 5, 0.5f));
        Host.Frames(1);
        Assert.False(EventActor.Check(a, b, 30f, 5f));
        Assert.True(EventActor.Check(a, b, 30f, 25f));
    }

    [Fact]
    public void J12_TrafficSpawning()
    {
        City();
        var cam = CameraRig.m_singleton.GetComponent<Camera>();
        // Root civilians named Civilian(Clone) are the spawned pedestrians, unlike drivers
        // parented under a car seat: six of them, each with 100 to 499 money on point layer 0,
        // plus two traffic cars.
        var civilians = All<CivilController>().Where(c => c.name == "Civilian(Clone)" && c.transform.parent == null).ToList();
        Assert.Equal(6, civilians.Count);
        Assert.All(civilians, c => {
            Assert.InRange(c.GetComponent<HumanStats>().m_money, 100, 499);
            Assert.Equal(0, c.GetComponent<PointWanderingAI>().m_pointLayer);
        });
        Assert.Equal(2, All<CarControl>().Count(c => c.name == "Car(Clone)"));

        // A civilian moved 200 behind the camera is removed within 120 frames and replaced,
        // keeping the count at 6.
        var far = civilians[0];
        far.GetComponent<NavMeshAgent>().enabled = false;
        far.transform.position = cam.transform.position - cam.transform.forward * 200f;
        Host.Frames(120);
        Assert.False(far);
        Assert.Equal(6, All<CivilController>().Count(c => c.name == "Civilian(Clone)" && c.transform.parent == null));
    }

    [Fact]
    public void J13_Driving()
    {
        City();
        // The player steps beside the parked car's seat, so after two frames the current
        // interaction is CarSeatEnter.
        Run("move Player 2.5 0 6.3");
        Host.Frames(2);
        var player = HumanInput.m_singleton.GetComponent<SoldierController>();
        Assert.IsType<CarSeatEnter>(player.m_curInteraction);
        Run("button CarIn on");
        Host.Frames(1);
        Run("button CarIn off");
        Assert.True(player.GetComponent<Animator>().GetBool("GetInCar"));
        // The get-in animation events are sent by hand in their order: matching starts, the door
        // opens to 70 degrees, then control passes to the car, which hides the player HUD and
        // stops the camera rig.
        Run("send Player StartMatching 0");
        Run("param Player MatchTarget 1");
        Run("param Player DoorOpen 1");
        Host.Frames(1);
        Assert.Equal(70f, Find("ParkedCar/Door").transform.localEulerAngles.y, 2);
        Run("send Player DisableController");
        Run("send Player StopMatching 1");
        Run("send Player EnableCarControl");
        var car = Find("ParkedCar").GetComponent<CarControl>();
        Assert.True(car.UpPlr);
        Assert.True(Find("CarCanvas/CarControlPanel").activeSelf);
        Assert.False(PlayerCanvas.singleton.gameObject.activeSelf);
        Assert.False(CameraRig.m_singleton.enabled);

        // Holding D, gas and right for 30 frames gives gear index 2, full gas and steering, 40
        // degrees on the front wheel and an engine above 500 RPM mirrored on the dashboard.
        Run("press CarCanvas/CarControlPanel/D");
        Run("press CarCanvas/CarControlPanel/Gas");
        Run("press CarCanvas/CarControlPanel/Right");
        Host.Frames(30);
        var dashboard = Get<RCCDashboardInputs>("CarCanvas/CarControlPanel/Dashboard");
        Assert.Equal(2, car.currentGear);
        Assert.Equal(1f, car.Gaz);
        Assert.Equal(1f, car.steerInput);
        Assert.Equal(40f, car.FrontLeftWheelCollider.steerAngle);
        Assert.True(car.EngineRPM > 500);
        Assert.Equal(car.EngineRPM, dashboard.RPM);
        Assert.True(float.Parse(Get<Text>("CarCanvas/CarControlPanel/Dashboard/RPM").text) > 500);
        // currentGear 2 is displayed as "1".
        Assert.Equal("1", Get<Text>("CarCanvas/CarControlPanel/Dashboard/Gear").text);
        // The camera follows 6 behind and 2.5 above the car.
        Assert.True(Vector3.Distance(Find("Camera").transform.position, car.transform.position - car.transform.forward * 6f + Vector3.up * 2.5f) < 0.01f);

        Run("release CarCanvas/CarControlPanel/Gas");
        Run("release CarCanvas/CarControlPanel/D");
        // Brake and R give gear 0 and put the car's brake torque on the rear wheel.
        Run("press CarCanvas/CarControlPanel/Brake");
        Run("press CarCanvas/CarControlPanel/R");
        Host.Frames(30);
        Assert.Equal(0, car.currentGear);
        Assert.Equal(car.brake, car.RearLeftWheelCollider.brakeTorque);
        // Front drive in reverse gear drives backwards.
        car._wheelTypeChoise = CarControl.WheelType.FWD;
        Run("release CarCanvas/CarControlPanel/Brake");
        Run("press CarCanvas/CarControlPanel/Gas");
        Host.Frames(10);
        Assert.Equal(0, car.currentGear);
        Assert.True(car.FrontLeftWheelCollider.motorTorque < 0);
        Run("release CarCanvas/CarControlPanel/Gas");

        // After the get-out events the car returns to UpNet, the player is unparented, and the HUD
        // and camera rig come back.
        Run("button CarOut on");
        Host.Frames(1);
        Run("button CarOut off");
        Run("send Player DetachToWorld");
        Run("send Player EnablePlayerControl");
        Assert.True(car.UpNet);
        Assert.Null(player.transform.parent);
        Assert.True(PlayerCanvas.singleton.gameObject.activeSelf);
        Assert.True(CameraRig.m_singleton.enabled);
    }

    [Fact]
    public void J14_CarDamage()
    {
        City();
        var car = Find("ParkedCar").GetComponent<CarControl>();
        // A Human-tagged box stands in the car's path. Pushed at 2 along z, the car loses exactly
        // 1 HP on contact and no more three frames later.
        var human = Build.Obj("Pedestrian", null, 4, 0, 8.5f);
        human.tag = "Human";
        Build.Box(human, Vector3.up, Vector3.one);
        Run("velocity ParkedCar 0 0 2");
        Host.Frames(3);
        Assert.Equal(199f, car.HP);
        Host.Frames(3);
        Assert.Equal(199f, car.HP);

        // Damage stages by HP: 100 smokes without fire, 60 under bot control turns UpNet on, 50
        // lights the first fire and 0 explodes; 110 frames later the explosion is off and the
        // brake is held at 1.
        car.HP = 100;
        Host.Frames(1);
        Assert.True(car.MotorExhaustGas.activeSelf);
        Assert.False(car.Fire[0].activeSelf);
        car.SetControlState(CarControl.ControlState.Bot);
        car.HP = 60;
        Host.Frames(1);
        Assert.True(car.UpNet);
        car.HP = 50;
        Host.Frames(1);
        Assert.True(car.Fire[0].activeSelf);
        car.HP = 0;
        Host.Frames(1);
        Assert.True(car.Explosion.activeSelf);
        Host.Frames(110);
        Assert.False(car.Explosion.activeSelf);
        Assert.Equal(1f, car.Brake);
    }

    [Fact]
    public void J15_CarAi()
    {
        City();
        var car = All<CarControl>().First(c => c.name == "Car(Clone)");
        // Traffic cars start under bot control with a seated civilian driver; only the body takes
        // a colour from ColorCar, while the wheels stay white.
        Assert.True(car.UpBot);
        var driver = car.GetComponentInChildren<CivilController>();
        Assert.Equal("SeatPoint", driver.transform.parent.name);
        Assert.Contains(car.transform.FindChild("Body").GetComponent<MeshRenderer>().sharedMaterial.color, car.ColorCar);
        Assert.Equal(Color.white, car.FrontLeftWheelTransform.GetComponent<MeshRenderer>().sharedMaterial.color);

        var ai = car.GetComponent<CarAi>();
        Assert.True(ai.enabled);
        // After one frame of CarAi the car is in a driving gear, at either full gas or full brake,
        // with steering within −1..1.
        Host.Frames(1);
        Assert.True(car.currentGear >= 2);
        Assert.True(car.Gaz == 1 || car.Brake == 1);
        Assert.InRange(car.steerInput, -1f, 1f);

        // A second car placed 4 ahead is seen by the front sensor within two frames, and the AI
        // cuts the gas and brakes fully.
        var other = Object.Instantiate(Prefabs.Car, car.transform.TransformPoint(new Vector3(0, 0, 4f)), car.transform.rotation) as GameObject;
        Host.Frames(2);
        Assert.True(ai.PeredColOb.GetComponent<ObCol>().ObnVhCar > 0);
        Assert.Equal(0f, car.Gaz);
        Assert.Equal(1f, car.Brake);
        Object.Destroy(other);
    }

    [Fact]
    public void J16_TrafficVisibility()
    {
        City();
        var trafic = HumanInput.m_singleton.GetComponentInChildren<Trafic>();
        var car = Find("ParkedCar");
        var road = Get<RoadPoint>("RoadPoint3");
        // RoadPoint3 starts with Riad true and loses it once the car is disabled.
        Assert.True(road.Riad);

        // In plain view 64 away the car stays; behind a wall it is disabled after 15 s.
        Run("move Player 4 0 70");
        Host.Frames(800);
        Assert.True(car.activeSelf);
        // Behind the wall, 700 frames leave the car active and 760 disable it, so its timer
        // crosses 15 between them.
        Build.Box(Build.Obj("Wall", null, 4, 0, 40), Vector3.zero, new Vector3(20, 20, 1));
        Host.Frames(700);
        Assert.True(car.activeSelf);
        Host.Frames(60);
        Assert.False(car.activeSelf);
        Assert.True(trafic.CARTimer[0] > 15f);
        Assert.False(road.Riad);
    }

    [Fact]
    public void J17_Panels()
    {
        Menu();
        // The menu canvas holds the AllPanels singleton.
        var panels = Get<AllPanels>("Canvas");
        Assert.Same(panels, AllPanels.singleton);
        // The settings panel's friend shows with it, so the main panel stays only if AllPanels switched.
        panels.panels[1].friends.Add(0);
        Run("click Canvas/MainMenuPanel/SettingsBtn");
        Assert.True(Find("Canvas/SettingsPanel").activeSelf);
        Assert.True(Find("Canvas/MainMenuPanel").activeSelf);
        Run("click Canvas/SettingsPanel/Apply");
        Assert.True(Find("Canvas/MainMenuPanel").activeSelf);
        Assert.False(Find("Canvas/SettingsPanel").activeSelf);

        // A second AllPanels is destroyed within a frame, and the first stays the singleton.
        var second = new GameObject("Panels2").AddComponent<AllPanels>();
        Host.Frames(1);
        Assert.False(second);
        Assert.Same(panels, AllPanels.singleton);
    }

    [Fact]
    public void J18_PrefabRegistryAndImmortal()
    {
        City();
        var prefabs = PrefabManager.singleton;
        // Lookups go by group, then by name; GetAt gives the same as the indexer, and an unknown
        // group or name gives null.
        Assert.Equal("M9", prefabs["Weapons"]["M9"].m_prefab.name);
        Assert.Same(prefabs.GetAt("Other"), prefabs["Other"]);
        Assert.Null(prefabs["Nothing"]);
        Assert.Null(prefabs["Weapons"]["Nothing"]);

        var kept = GameManager.m_singleton;
        // Going to the menu briefly leaves two GameManagers, with the kept one still the
        // singleton; after Start and 10 frames only it remains.
        Run("click PlayerCanvas/ToMenu");
        Host.Frames(2);
        Assert.Equal(2, All<GameManager>().Length);
        Assert.Same(kept, GameManager.m_singleton);
        Run("click Canvas/MainMenuPanel/Start");
        Host.Frames(10);
        Assert.Same(kept, All<GameManager>().Single());
    }

    [Fact]
    public void J19_AnimationHelpers()
    {
        City();
        var player = HumanInput.m_singleton.gameObject;
        var anim = player.GetComponent<Animator>();
        var mov = player.GetComponent<Movement>();
        // Moving right while aiming straight ahead gives Rt 1, Fd 0 and Turn 90.
        mov.m_move = player.transform.right;
        mov.m_aim = player.transform.position + player.transform.forward * 10;
        Host.Frames(1);
        Assert.Equal(1f, anim.GetFloat("Rt"), 3);
        Assert.Equal(0f, anim.GetFloat("Fd"), 3);
        Assert.Equal(90f, anim.GetFloat("Turn"), 2);

        var soldier = player.GetComponent<SoldierController>();
        // In RangedCombat at full AimIK, the look-at weight is 1 toward soldier.aim and the
        // left-hand IK goal is fully weighted.
        soldier.state = "RangedCombat";
        anim.SetFloat("AimIK", 1);
        Host.Frames(1);
        Assert.Equal(1f, anim.m_lookAtWeight);
        Assert.Equal(soldier.aim, anim.m_lookAtPosition);
        Assert.Equal(1f, anim.m_ikWeights[AvatarIKGoal.LeftHand]);

        // The aiming state turns the body toward the aim (the camera turned to +x), 360 degrees a second.
        Run("axis Mouse X 6");
        Host.Frames(1);
        Run("axis Mouse X 0");
        Run("state Player Aim");
        Host.Frames(1);
        // One frame turns the body 7.2 degrees, which at 360 a second means a 0.02 s frame.
        Assert.Equal(7.2f, player.transform.eulerAngles.y, 1);
        // Leaving Aim through AimToMove, the transition is part way after one frame and the state
        // reads Locomotion 12 frames later, after which the yaw no longer changes.
        Run("state Player Locomotion AimToMove");
        Host.Frames(1);
        var leave = anim.GetAnimatorTransitionInfo(0);
        Assert.True(leave.IsUserName("AimToMove") && leave.normalizedTime > 0 && leave.normalizedTime < 1);
        Assert.Equal("Aim", anim.m_state);
        Host.Frames(12);
        Assert.Equal("Locomotion", anim.m_state);
        float yaw = player.transform.eulerAngles.y;
        Host.Frames(2);
        Assert.Equal(yaw, player.transform.eulerAngles.y);

        // Leaving the reload state sets Reload back to false.
        anim.SetBool("Reload", true);
        Run("state Player Reload");
        Run("state Player Locomotion");
        Assert.False(anim.GetBool("Reload"));

        // Target matching on the car seat: MatchTarget 0.5 puts the player halfway from its start
        // to target 0, two SwitchTarget calls parent it to target 1 at zero local offset, and
        // StopMatching -1 unparents it.
        var seat = Find("ParkedCar/Seat").GetComponent<CarSeatEnter>();
        player.GetComponent<TargetMatch>().m_target = seat.GetComponent<TargetList>();
        Vector3 start = player.transform.position;
        Run("param Player MatchTarget 0.5");
        Run("send Player StartMatching 0");
        Host.Frames(1);
        Assert.Equal(Vector3.Lerp(start, seat.GetComponent<TargetList>()[0].position, 0.5f), player.transform.position);
        Run("send Player SwitchTarget 1");
        Run("send Player SwitchTarget 1");
        Assert.Same(seat.GetComponent<TargetList>()[1], player.transform.parent);
        Assert.Equal(Vector3.zero, player.transform.localPosition);
        Run("send Player StopMatching -1");
        Assert.Null(player.transform.parent);
        // At animation 0.5 the door is at 35 degrees, half the 70 of the fully open door seen when
        // driving.
        seat.SetAnimation(0.5f);
        Assert.Equal(35f, seat.m_door.localEulerAngles.y, 2);
    }

    [Fact]
    public void J20_Ads()
    {
        // Loading the city logs the top banner and a loaded rewarded video.
        string log = Output(() => City());
        Assert.Contains("Banner created at Top", log);
        Assert.Contains("Rewarded video loaded", log);
        Assert.True(AdController.singleton.videoWasLoaded);
        Shop.money = 0;
        AdController.singleton.ShowRewardedVideo();
        Assert.Equal(AdController.singleton.m_rewardMoney, Shop.money);
        // A second ShowRewardedVideo adds nothing to the money.
        AdController.singleton.ShowRewardedVideo();
        Assert.Equal(AdController.singleton.m_rewardMoney, Shop.money);
    }

    [Fact]
    public void J21_Utilities()
    {
        // AngleSigned returns radians signed by the normal: right to forward is +π/2 about down
        // and −π/2 about up.
        Assert.Equal(Mathf.PI / 2, DorvorixExtensions.AngleSigned(Vector3.right, Vector3.forward, Vector3.down), 4);
        Assert.Equal(-Mathf.PI / 2, DorvorixExtensions.AngleSigned(Vector3.right, Vector3.forward, Vector3.up), 4);
        // Shuffling keeps exactly the same 50 elements.
        var list = Enumerable.Range(0, 50).ToList();
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(i => i));
        // The ray is 5 long, yet the point at z 10 gives 3, so the distance is to the infinite
        // line, not the segment.
        Assert.Equal(3f, DorvorixExtensions.DistanceToLine(new Ray(Vector3.zero, Vector3.forward * 5), new Vector3(3, 0, 10)), 4);

        // A fresh world with a bare camera at the origin looking along +z: a point ahead is in
        // view, and points behind or far to the side are not.
        World.New();
        var cam = new GameObject("Cam").AddComponent<Camera>();
        Assert.True(new Vector3(0, 0, 10).IsInView(cam));
        Assert.False(new Vector3(0, 0, -10).IsInView(cam));
        Assert.False(new Vector3(50, 0, 10).IsInView(cam));
        Assert.True(new Vector3(0, 0, 10).IsInViewRC(cam));
        Assert.True(new Vector3(0, 0, 10).IsInViewSC(cam, 0.5f));
        // A wall at z 5 blocks the raycast check for z 10 but not for z 3 in front of it.
        Build.Box(new GameObject("Wall"), new Vector3(0, 0, 5), new Vector3(4, 4, 0.2f));
        Assert.False(new Vector3(0, 0, 10).IsInViewRC(cam));
        Assert.True(new Vector3(0, 0, 3).IsInViewRC(cam));
        Assert.False(new Vector3(0, 0, 20).IsInViewSC(cam, 0.5f));

        var t = new GameObject("Gun").transform;
        // Spread turns a forward-facing transform by at most 10 degrees.
        t.Spread(10f);
        Assert.InRange(Vector3.Angle(Vector3.forward, t.forward), 0f, 10.01f);
    }
}

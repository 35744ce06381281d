/*
 * Plays Punsylvania's pieces in a loaded scene: enemies raised from graves or placed by hand, fog,
 * roasted chickens, battery holders, switches, moving platforms, two tutorials, and the Zombie
 * Bear boss with its teddy bear cinematic. BuildLevel loads the scene and builds the shared
 * managers, the UI health bar and a gate at x = 10. Each builder creates its object inactive,
 * fills its references, and switches it on with On, so its start-up sees everything set. Tests
 * advance time with Frames and Seconds, fire animation events with SendMessage, and read gate
 * damage from the health bar's fill through CastleHealth.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

/// <summary>Punsylvania's enemies, graves, fog, chickens, level objects, tutorials and the Zombie Bear.</summary>
public class PunsylvaniaTests : World
{
    /// <summary>
    /// Set by BuildLevel for each test. gate is the level gate's transform, the target given to
    /// graves and to enemies started by hand.
    /// </summary>
    private UIManager ui;
    private LevelManager level;
    private EnemyManager enemies;
    private LevelStatistics stats;
    private Transform gate;

    /// <summary>
    /// A point on the x axis at y = 0, the line the enemies here walk along toward the gate.
    /// </summary>
    private static Vector3 V(float x) => new Vector3(x, 0f, 0f);
    /// <summary>
    /// A bare component on a new object, for references a component needs filled but that these
    /// tests do not arrange.
    /// </summary>
    private static T New<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// Creates a named child at a local offset and returns its T. If the new object already carries
    /// a T, as it always does for Transform, that one is returned instead of adding a second.
    /// </summary>
    private static T Child<T>(GameObject parent, string name, float x = 0f, float y = 0f) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Adds a trigger box of the given size; every overlap these tests depend on goes through
    /// triggers like this one.
    /// </summary>
    private static BoxCollider2D Trigger(GameObject go, float w, float h)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.isTrigger = true;
        return box;
    }

    /// <summary>
    /// A gate at x with three empty sprite slots and a debris particle system on itself; callers
    /// switch it on with On.
    /// </summary>
    private static Gate NewGate(float x)
    {
        var g = Add<Gate>("Gate " + x);
        g.gameObject.AddComponent<SpriteRenderer>();
        g.gatesSprites = new Sprite[3];
        g.debrisParticle = g.gameObject.AddComponent<ParticleSystem>();
        g.transform.position = V(x);
        return g;
    }

    /// <summary>A one-player Punsylvania level: game, UI, level and enemy managers, statistics, a gate at x = 10.</summary>
    private void BuildLevel(string scene = "PN_01_ST_L1")
    {
        // The real scene is loaded first, with a frame for the load to finish, so the objects
        // built after it end up in that scene.
        SceneManager.LoadScene(scene);
        Frames();
        // The game manager starts inactive and is switched on together with the event system,
        // after the one selected character is added.
        var game = InactiveGameManager();
        game.gameObject.AddComponent<AchievementController>();
        On(game, Add<EventSystem>("EventSystem"));
        game.selectedCharacters.Add(Trainer(0, "P1"));
        ui = Add<UIManager>("UI");
        ui.timerText = New<Text>("Timer");
        ui.enemiesLeftText = New<Text>("Left");
        ui.totalEnemiesText = New<Text>("Total");
        // CastleHealth reads this bar's fill, so the bar's images and particle system must be set
        // before the UI is switched on.
        var bar = ui._healthBar = Add<HealthBar>("Health");
        bar.healthbar = New<Image>("Bar");
        bar.healthBarText = New<Image>("Text");
        bar.healthBarBg = New<Image>("Bg");
        bar.healthBarLeak = New<ParticleSystem>("Leak");
        On(bar, ui);
        level = Add<LevelManager>("Level Manager");
        // With 100 health, each point of gate damage takes 0.01 off the fill: a 10-damage bite
        // leaves 0.9, and a 5-damage bone leaves 0.95.
        level.p1Health = 100;
        enemies = level.gameObject.AddComponent<EnemyManager>();
        stats = Add<LevelStatistics>("Statistics");
        var g = NewGate(10f);
        gate = g.transform;
        // The level manager, the statistics and the gate are switched on together, and one frame
        // then lets them start before the enemy count is raised.
        On(level, stats, g);
        Frames();
        enemies.AddEnemy(3); // the spawn points' own, so no death here completes the level
    }

    /// <summary>A cannonball's kill, as the area of effect deals it.</summary>
    private static PlayerShot Kill(Enemy e)
    {
        // The shot given to TakeDamage records the kill under the enemy's kind (melee, ranged,
        // mini boss or special), which callers assert on the returned shot.
        var shot = new PlayerShot(1, 0, 0, 0, 0);
        e.TakeDamage(1, shot);
        // One frame lets the damage take effect before IsDead is checked.
        Frames();
        Assert.True(e.IsDead);
        return shot;
    }

    /// <summary>
    /// Starts at 1 and drops by damage divided by the 100 health set in BuildLevel.
    /// </summary>
    private float CastleHealth => ui._healthBar.healthbar.fillAmount;

    /// <summary>An enemy prefab as its asset holds it: body without gravity, trigger, sprite, a debris head.</summary>
    private static T Prefab<T>(int hp, float speed) where T : EnemyPunsylvania
    {
        // The template stays inactive so it never plays, and Resources.Register makes it findable
        // under its type name.
        var go = Inactive(typeof(T).Name);
        go.layer = 11;
        // No gravity, so the enemy stays on the walking line at its spawn height.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        Trigger(go, 1f, 1f);
        go.AddComponent<SpriteRenderer>();
        var e = go.AddComponent<T>();
        e.maxHP = hp;
        e.moveSpeed = speed;
        // A one-sprite debris head; the zombie test checks that a yellow zombie's head gets the
        // yellow head sprite.
        e.debris = new[] { New<SpriteRenderer>("Head").gameObject };
        Resources.Register(typeof(T).Name, go);
        return e;
    }

    /// <summary>
    /// A child with an Animator and a sprite, used as the frenzy effect object of an enemy.
    /// </summary>
    private static GameObject Frenzy(Component enemy)
    {
        var fx = Child<Animator>(enemy.gameObject, "Frenzy").gameObject;
        fx.AddComponent<SpriteRenderer>();
        return fx;
    }

    /// <summary>
    /// An inactive, registered template for thrown objects, so a bone or silver shot can be created
    /// by name.
    /// </summary>
    private static Transform Projectile(string name)
    {
        var go = Inactive(name);
        go.AddComponent<SpriteRenderer>();
        Resources.Register(name, go);
        return go.transform;
    }

    private static T Live<T>(T prefab, float x) where T : Component => Object.Instantiate(prefab, V(x), Quaternion.identity);

    /// <summary>
    /// A grave at height 1 above x that raises copies of prefab and sends them toward the level
    /// gate.
    /// </summary>
    private Grave Grave(EnemyPunsylvania prefab, float x)
    {
        var grave = Add<Grave>("Grave " + x);
        grave.transform.position = new Vector3(x, 1f, 0f);
        grave.enemyPrefab = prefab;
        grave.gate = gate;
        On(grave);
        return grave;
    }

    private static Zombie ZombiePrefab()
    {
        // HP 1 and speed 2. The tuple sets an attack range of 1 and a 10-damage bite every second,
        // and in a frenzy a speed of 4 and half a second between bites.
        var z = Prefab<Zombie>(1, 2f);
        (z.baseAttackRange, z.attackDamage, z.attackDelay, z.frenzyMovespeed, z.frenzyAttackDelay) = (1f, 10f, 1f, 4f, 0.5f);
        z.frenzyEffectGO = Frenzy(z);
        // The purple and yellow controllers and the yellow head are loaded by name; a spelled
        // grave is expected to give its zombie the yellow ones.
        z.purpleZombieAnimController = Resources.Load<RuntimeAnimatorController>("Zombie Purple");
        z.yellowZombieAnimController = Resources.Load<RuntimeAnimatorController>("Zombie Yellow");
        z.yellowZombieHead = Resources.Load<Sprite>("Zombie Yellow Head");
        return z;
    }

    [Fact]
    public void SpelledGraveRaisesAYellowZombieThatWalksBitesTheGateAndDies()
    {
        BuildLevel();
        var prefab = ZombiePrefab();
        var grave = Grave(prefab, 6f);
        // SpellCast puts the grave under a spell and raises its zombie at once, with the yellow
        // animator controller.
        grave.SpellCast();
        var zombie = Object.FindObjectOfType<Zombie>();
        Assert.True(grave.UnderSpell);
        Assert.Same(prefab.yellowZombieAnimController, zombie.Anim.runtimeAnimatorController);
        Seconds(1f);
        Assert.Equal(V(6f), zombie.transform.position); // still climbing out

        zombie.SendMessage("OnGraveSpawnEnd"); // animation event
        // Walking at speed 2 from x = 6, the zombie stops near attack range 1 of the gate at x =
        // 10, so it ends up about 1 short of it.
        Seconds(2f);
        Assert.True(zombie.Anim.GetBool("isAttacking"));
        Assert.InRange(10f - zombie.transform.position.x, 0.7f, 1.3f);
        zombie.SendMessage("Attack");
        zombie.SendMessage("AttackEnd");
        // One 10-damage bite on 100 health leaves 0.9.
        Assert.Equal(0.9f, CastleHealth, 3);
        var shot = Kill(zombie);
        Assert.Equal(1, shot.MeleeEnemiesKilled);
        Assert.Same(prefab.yellowZombieHead, zombie.debris[0].GetComponent<SpriteRenderer>().sprite);
        // The kill leaves EnemiesCount at the 3 BuildLevel added, so enemies raised from graves
        // are not counted there.
        Assert.Equal(3, enemies.EnemiesCount);
        // The corpse is destroyed within 3.5 seconds; Unity's overloaded == reports a destroyed
        // object as null.
        Seconds(3.5f);
        Assert.True(zombie == null);
    }

    [Fact]
    public void FogFrenziesTheZombieAndCalmsItOnTheWayOutOrWhenCleared()
    {
        BuildLevel();
        // Starting from x = 0 at speed 2, the zombie enters the fog box (x 2 to 4) after about a
        // second. At 1.2 s it is inside and frenzied at speed 4. One second later it is past x =
        // 4, back to speed 2.
        var zombie = Live(ZombiePrefab(), 0f);
        zombie.ForceStart(false, gate);
        zombie.SendMessage("OnGraveSpawnEnd");
        var fog = Add<Fog>("Fog");
        fog.transform.position = V(3f);
        Trigger(fog.gameObject, 2f, 2f);
        var cloud = Child<SpriteRenderer>(fog.gameObject, "Cloud");
        On(fog);
        Seconds(1.2f);
        Assert.True(zombie.onFog);
        Assert.Equal(4f, zombie.moveSpeed);
        Seconds(1f);
        Assert.False(zombie.onFog);
        Assert.Equal(2f, zombie.moveSpeed);

        // Put back inside the fog, the zombie must be calmed by RemoveFog alone: onFog clears, and
        // attackDelay returns from the frenzy's 0.5 to 1.
        zombie.transform.position = V(3f);
        Frames(2);
        fog.RemoveFog();
        Assert.False(zombie.onFog);
        Assert.Equal(1f, zombie.attackDelay);
        Seconds(1.1f);
        // The cloud sprite fades out fully within about a second after RemoveFog.
        Assert.Equal(0f, cloud.color.a, 3);
    }

    private static Skeleton SkeletonPrefab()
    {
        var s = Prefab<Skeleton>(1, 2f);
        // A range of 3 makes the skeleton stop near x = 7 and throw bones at the gate from there.
        s.attackRange = 3f;
        s.attackDamage = 5f;
        s.frenzyEffectGO = Frenzy(s);
        s.projectilePrefab = Projectile("Bone");
        return s;
    }

    [Fact]
    public void SkeletonRisesThrowsBonesAtTheGateAndDies()
    {
        BuildLevel();
        // Activate raises the enemy without a spell, and it waits in isSpawning until the
        // OnGraveSpawnEnd event.
        Grave(SkeletonPrefab(), 4f).Activate();
        var skeleton = Object.FindObjectOfType<Skeleton>();
        Assert.Equal(Skeleton.EnemyStates.isSpawning, skeleton.EnemyState);
        skeleton.SendMessage("OnGraveSpawnEnd");
        // From x = 4 at speed 2, the skeleton reaches x = 7 in 1.5 s; 2.5 s leaves margin before
        // the attack state is checked.
        Seconds(2.5f);
        Assert.Equal(Skeleton.EnemyStates.isAttacking, skeleton.EnemyState);
        skeleton.SendMessage("Attack");
        skeleton.SendMessage("EndAttack");
        Assert.Equal(1f, CastleHealth, 3); // the bone is in the air
        Seconds(0.6f);
        // Bone damage arrives only when the bone lands: 5 damage leaves 0.95 and is counted as
        // ranged damage.
        Assert.Equal(0.95f, CastleHealth, 3);
        Assert.Equal(5f, stats.DamageByRanged);

        var shot = Kill(skeleton);
        Assert.Equal(1, shot.RangedEnemiesKilled);
    }

    private static Werewolf WerewolfPrefab()
    {
        // HP 4 and a base speed of 0. The tuples give the feral and human forms separate ranges,
        // damages, delays and HP; feral moves at 3.
        var w = Prefab<Werewolf>(4, 0f);
        (w.feralAttackRange, w.feralAttackDamage, w.feralAttackDelay, w.feralMoveSpeed, w.feralHP) = (1f, 20f, 1f, 3f, 4);
        (w.humanAttackRange, w.humanAttackDamage, w.humanAttackDelay, w.humanHP) = (4f, 5f, 1f, 1);
        w.projectilePrefab = Projectile("Silver");
        return w;
    }

    [Fact]
    public void WerewolfMaulsTheGateFeralThenTurnsHumanInFogAndThrowsFromRange()
    {
        BuildLevel();
        var camera = Add<CameraShake>("Main Camera");
        On(camera);
        var wolf = Live(WerewolfPrefab(), 6f);
        wolf.ForceStart(false, gate);
        // Feral at speed 3, the wolf covers the 3 units from x = 6 to within range 1 of the gate
        // in about a second.
        Seconds(1.5f);
        Assert.Equal(Werewolf.EnemyStates.isAttacking, wolf.EnemyState);
        Assert.InRange(10f - wolf.transform.position.x, 0.5f, 1f);
        wolf.SendMessage("Attack");
        wolf.SendMessage("AttackEnd");
        Frames();
        // A 20-damage feral blow leaves 0.8, shakes the camera, and is counted as mini boss
        // damage.
        Assert.Equal(0.8f, CastleHealth, 3);
        Assert.NotEqual(Vector3.zero, camera.transform.localPosition);
        Assert.Equal(20f, stats.DamageByMiniBoss);

        // Fog(true) starts the change to human form, which takes under two seconds and leaves the
        // wolf at the range of its thrown silver.
        wolf.Fog(true);
        Assert.Equal(Werewolf.EnemyStates.isTransforming, wolf.EnemyState);
        Seconds(2f);
        Assert.True(wolf.IsHumanForm);
        Assert.InRange(wolf.transform.position.x, 5.5f, 7f); // dashed back from the gate
        Seconds(1f);
        Assert.Equal(Werewolf.EnemyStates.isAttacking, wolf.EnemyState);
        wolf.SendMessage("Attack");
        Assert.Equal(0.8f, CastleHealth, 3); // the silver is in the air
        Seconds(0.3f);
        // The silver lands 5 damage after a short flight: 0.8 becomes 0.75.
        Assert.Equal(0.75f, CastleHealth, 3);

        var shot = Kill(wolf);
        Assert.Equal(1, shot.MiniBossesKilled);
    }

    [Fact]
    public void MadScientistFliesBesideTheTargetedAreaAndSpellsAFreeGrave()
    {
        BuildLevel();
        // A targeted area at x = 5; the scientist is expected to fly to beside it before casting.
        var area = Add<AreaOfEffect>("Area");
        area.transform.position = V(5f);
        Trigger(area.gameObject, 2f, 2f);
        area.isBeingTargeted = true;
        On(area);
        // Two graves: one already spelled at x = -4 and a free one at x = -2. The scientist must
        // choose the free one.
        var spelled = Grave(ZombiePrefab(), -4f);
        spelled.UnderSpell = true;
        Grave(spelled.enemyPrefab, -2f);
        var mad = Prefab<MadScientist>(1, 2f);
        // The cast delay of 4 s sets when the spell lands, after the scientist has reached the
        // area and turned idle.
        mad.castSpellDelay = 4f;
        mad.deviceEffect = new GameObject("Device").transform;
        mad.hoverBoardPart = mad.hoverBoardPart2 = New<ParticleSystem>("Hover");
        mad = Live(mad, 0f);
        mad.ForceStart(false, gate);

        // Speed 2 from x = 0 for 3.2 s puts it near the area at x = 5, within 4.2 to 6.3.
        Seconds(3.2f);
        Assert.InRange(mad.transform.position.x, 4.2f, 6.3f);
        Seconds(1.1f);
        Assert.Equal(MadScientist.EnemyStates.isIdle, mad.EnemyState);
        Assert.Null(Object.FindObjectOfType<Zombie>());
        // Once the spell lands, the free grave at x = -2 raises a yellow zombie, counted as one
        // graveyard activated by the scientist.
        Seconds(1.5f);
        Assert.Equal(1, stats.GraveyardsActivatedByMadScientist);
        var zombie = Object.FindObjectOfType<Zombie>();
        Assert.Equal(-2f, zombie.transform.position.x);
        Assert.Same(zombie.yellowZombieAnimController, zombie.Anim.runtimeAnimatorController);

        var shot = Kill(mad);
        Assert.Equal(1, shot.SpecialEnemiesKilled);
        Seconds(3.5f);
        Assert.True(mad == null);
    }

    private static RoastedChicken Chicken(float x)
    {
        var go = Inactive("Roasted Chicken");
        go.transform.position = V(x);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        Trigger(go, 0.5f, 0.5f);
        go.AddComponent<SpriteRenderer>();
        var c = go.AddComponent<RoastedChicken>();
        // One particle system serves all three effect slots, and one sprite renderer serves both
        // timer slots.
        c.chickenBitsLight = c.chickenBitsHeavy = c.hotSteamPart = go.AddComponent<ParticleSystem>();
        c.timerSpr = c.timerBgSpr = New<SpriteRenderer>("Timer");
        c.roastedChickenSprites = new Sprite[6];
        c.timerSprites = new Sprite[5];
        On(c);
        return c;
    }

    /// <summary>
    /// A trigger band of the given width, 4 high, that keeps track of the enemies inside it in
    /// Enemies.
    /// </summary>
    private static RoastedChickenArea ChickenArea(float x, float width)
    {
        var area = Add<RoastedChickenArea>("Chicken Area");
        area.transform.position = V(x);
        Trigger(area.gameObject, width, 4f);
        On(area);
        return area;
    }

    [Fact]
    public void RoastedChickenLuresZombieAndWerewolfUntilEatenThenTheyTurnBackToTheGate()
    {
        BuildLevel();
        // Centred at x = 5 and 10 wide, the band spans x 0 to 10, so both the zombie at 1 and the
        // wolf at 8 are inside.
        var area = ChickenArea(5f, 10f);
        var zombie = Live(ZombiePrefab(), 1f);
        zombie.ForceStart(false, gate);
        zombie.SendMessage("OnGraveSpawnEnd");
        var wolf = Live(WerewolfPrefab(), 8f);
        wolf.ForceStart(false, gate);
        Frames(2);
        Assert.Equal(2, area.Enemies.Count);

        var chicken = Chicken(4f);
        Frames(2);
        // A new chicken starts at 90 health.
        Assert.Equal(90f, chicken.health);
        Assert.Equal(Werewolf.EnemyStates.isLured, wolf.EnemyState);
        Assert.True(wolf.moveSpeed < 0); // turned back toward it
        Seconds(1.5f);
        Assert.True(zombie.Anim.GetBool("isAttackingChicken"));
        Assert.True(wolf.Anim.GetBool("isAttackingChicken"));
        zombie.SendMessage("AttackChicken"); // animation events
        wolf.SendMessage("AttackChicken");
        // Each bite deals the biter's attack damage: the zombie's 10 plus the feral wolf's 20 take
        // 90 down to 60.
        Assert.Equal(60f, chicken.health);
        // Three more 20-damage wolf bites take the remaining 60 to 0.
        for (int i = 0; i < 3; i++) wolf.SendMessage("AttackChicken");
        Seconds(0.6f);
        // The eaten chicken is destroyed, and both enemies go back to walking toward the gate with
        // positive speed.
        Assert.True(chicken == null);
        Assert.Equal(Werewolf.EnemyStates.isWalking, wolf.EnemyState);
        Assert.True(wolf.moveSpeed > 0);
        Assert.True(zombie.Anim.GetBool("isWalking"));
    }

    // ---- Players and the level's objects ----

    private static void Menus()
    {
        // A pause menu and an input module for keyboard players; the module goes on the
        // EventSystem that BuildLevel created.
        var menus = Add<LevelMenuManager>("Level Menu Manager");
        Object.FindObjectOfType<EventSystem>().gameObject.AddComponent<UniversalInputModule>();
        menus.pauseScreenGo = Inactive("Pause");
        menus.pauseScreenGo.AddComponent<PauseScreen>();
        On(menus);
    }

    /// <summary>A keyboard player as its prefab holds it, with the parts the level's objects touch.</summary>
    private static PlayerBase Player(float x)
    {
        // Scene details and menus are created for each player built, before the player object
        // itself.
        On(Add<StatisticsSceneDetails>("Scene Details"));
        Menus();
        var go = Inactive("Player");
        go.layer = 9;
        go.transform.position = V(x);
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1f);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        var player = go.AddComponent<PlayerBase>();
        go.AddComponent<PlayerStatistics>();
        // A keyboard player, so Tap drives it with X to interact and Z to confirm.
        player.PlayerInput.playerNumber = PlayerNumber.Keyboard;
        player.PlayerMove.runEffect = Child<ParticleSystem>(go, "Run");
        player.PlayerMove.characterSettings = ScriptableObject.CreateInstance<CharacterSettings>();
        player.PlayerController.groundCheck = Child<Transform>(go, "Feet", 0f, -0.5f);
        player.PlayerController.playerIndication = Child<Transform>(go, "Marker");
        player.PlayerCommunication.noneCraftSprite = new GameObject("None");
        player.PlayerCommunication.batterySprite = new GameObject("Battery");
        var hands = player.PlayerInteractions;
        // All three item holders are one transform one unit above the player, where carried items
        // are parented.
        hands.defaultItemHolder = hands.waitressItemHolder = hands.itemHolder = Child<Transform>(go, "Holder", 0f, 1f);
        go.SetActive(true);
        // Added to GameManager.players so the game treats it as a live player.
        GameManager.Instance.players.Add(player);
        return player;
    }

    /// <summary>An item of that id in the player's hands.</summary>
    private static T Carried<T>(PlayerBase carrier, ItemID id, System.Action<T> set = null) where T : Item
    {
        // The item is built inactive, so set can fill type-specific fields before it starts. It is
        // then parented to the holder, and the player is marked as carrying it.
        var go = Inactive(id.ToString());
        go.AddComponent<PhotonView>();
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        Trigger(go, 0.3f, 0.3f);
        var item = go.AddComponent<T>();
        item.itemID = id;
        set?.Invoke(item);
        go.transform.SetParent(carrier.PlayerInteractions.itemHolder, false);
        go.SetActive(true);
        carrier.PlayerInteractions.Item = item;
        carrier.PlayerInteractions.IsCarrying = true;
        return item;
    }

    /// <summary>
    /// A battery holder at the origin that discharges after timeToDischarge seconds and then raises
    /// its graves.
    /// </summary>
    private static BatteryHolder Holder(float timeToDischarge, params Grave[] graves)
    {
        var holder = Add<BatteryHolder>("Battery Holder");
        holder.gameObject.AddComponent<SpriteRenderer>();
        Trigger(holder.gameObject, 2f, 2f);
        holder.timeToDischarge = timeToDischarge;
        holder.graves = graves;
        On(holder);
        return holder;
    }

    [Fact]
    public void FlatBatteryHolderRaisesItsGravesAndAPlayerPutsABatteryInToRechargeIt()
    {
        BuildLevel();
        var holder = Holder(2f, Grave(ZombiePrefab(), 6f), Grave(SkeletonPrefab(), 4f));
        // The holder is still charged at 1.5 s and flat by 2.1 s. Its discharge time of 2 raises
        // both graves, counted as two activations.
        Seconds(1.5f);
        Assert.True(holder.IsCharged);
        Assert.Null(Object.FindObjectOfType<Zombie>());
        Seconds(0.6f);
        Assert.False(holder.IsCharged);
        Assert.NotNull(Object.FindObjectOfType<Zombie>());
        Assert.Equal(2, stats.GraveyardsActivated);

        // The holder sits at the origin with a 2-wide trigger, so a player at x = 0.5 is inside
        // it.
        var player = Player(0.5f);
        var battery = Carried<Item>(player, ItemID.Battery);
        // Five frames let the player register the overlap before the interaction.
        Frames(5);
        Tap(KeyCode.X); // interact
        // Putting the battery in destroys it, counts a replaced battery and charges the holder
        // again.
        Assert.True(battery == null);
        Assert.Equal(1, player.PlayerStatistics.PlayerActions.BatteriesReplaced);
        Assert.True(holder.IsCharged);
        Seconds(1.5f);
        Assert.Single(Object.FindObjectsOfType<Zombie>()); // charged again: none risen
    }

    [Fact]
    public void LightSwitchCyclesTheDarkTreadmillSwitchFlipsTheBeltsAndThePlatformLoops()
    {
        BuildLevel();
        var player = Player(20f);
        var lights = Add<LightSwitch>("Light Switch");
        lights.gameObject.AddComponent<SpriteRenderer>();
        lights.transform.position = V(20f);
        Trigger(lights.gameObject, 2f, 2f);
        // Three dark squares. Each interaction leaves exactly one of them active, cycling 0, 1, 2
        // and back to 0.
        lights.darkSquares = new[] { new GameObject("Dark 0"), new GameObject("Dark 1"), new GameObject("Dark 2") };
        On(lights);
        Frames(5);
        var lit = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            Tap(KeyCode.X);
            Assert.Single(lights.darkSquares, d => d.activeSelf);
            lit.Add(System.Array.FindIndex(lights.darkSquares, d => d.activeSelf));
        }
        Assert.Equal(new[] { 0, 1, 2, 0 }, lit);

        var lever = Add<TreadmillSwitch>("Treadmill Switch");
        lever.gameObject.AddComponent<SpriteRenderer>();
        lever.transform.position = V(30f);
        Trigger(lever.gameObject, 2f, 2f);
        var belt = Add<TreadmillEffector>("Belt");
        belt.transform.position = V(40f);
        Trigger(belt.gameObject, 6f, 2f);
        var crates = Add<AreaEffector2D>("Crate Belt");
        crates.forceMagnitude = 5f;
        lever.treadmills = new[] { crates };
        lever.playerTreadmills = new[] { belt };
        lever.switches = new[] { New<Animator>("Lever") };
        lever.treadMillsSprites = new[] { belt.gameObject.AddComponent<SpriteRenderer>() };
        lever.treadMillsBaseAnimators = new[] { New<Animator>("Base") };
        On(lever, belt, crates);
        Frames();
        Assert.Equal(-5f, crates.forceMagnitude); // a left-side lever starts turned
        // The player belt starts with a force of -2, and the lever's base animator starts in
        // isRight.
        Assert.Equal(-2f, belt.translateForce);
        Assert.True(lever.treadMillsBaseAnimators[0].GetBool("isRight"));
        player.transform.position = V(30f);
        Frames(5);
        // One interaction flips the sign of both belts, to 5 and 2, and clears isRight.
        Tap(KeyCode.X);
        Assert.Equal(5f, crates.forceMagnitude);
        Assert.Equal(2f, belt.translateForce);
        Assert.False(lever.treadMillsBaseAnimators[0].GetBool("isRight"));
        player.transform.position = V(40f);
        // A translate force of 2 carries the player about 2 units in a second.
        Seconds(1f);
        Assert.InRange(player.transform.position.x, 41.5f, 42.5f); // carried right

        var platform = Add<MovingPlatform>("Moving Platform");
        platform.platform = new GameObject("Platform");
        platform.points = new[] { new GameObject("A").transform, new GameObject("B").transform };
        platform.points[1].position = V(2f);
        // Speed 4 and a wait of 0.5 s at each point. At 0.4 s it is still waiting. By 1.1 s it has
        // waited 0.5 s and covered the 2 units in 0.5 s. By 2.3 s it has waited again and come
        // back.
        platform.moveSpeed = 4f;
        platform.timeToMove = 0.5f;
        On(platform);
        Seconds(0.4f);
        Assert.Equal(Vector3.zero, platform.platform.transform.position); // waits on its first point
        Seconds(0.7f);
        Assert.Equal(platform.points[1].position, platform.platform.transform.position);
        Seconds(1.2f);
        Assert.Equal(Vector3.zero, platform.platform.transform.position); // and loops back
    }

    // ---- Tutorials and cinematics: the ghost's balloon ----

    private static TutorialPopup Balloon()
    {
        // The panel starts hidden; the text shows one line at a time.
        var popup = Add<TutorialPopup>("Balloon");
        popup.gameObject.AddComponent<RectTransform>();
        popup.panel = new GameObject("Panel");
        popup.panel.SetActive(false);
        popup.tutorialText = New<Text>("Text");
        popup.balloon = New<RectTransform>("Tail");
        On(popup);
        return popup;
    }

    private static new GhostExpressions Ghost()
    {
        var ghost = Add<GhostExpressions>("Ghost");
        ghost.ghostAnim = Child<Animator>(ghost.gameObject, "Anim");
        ghost.questionMark = new GameObject("?");
        ghost.exclamationMark = new GameObject("!");
        ghost.aura = New<ParticleSystem>("Aura");
        ghost.spr = ghost.gameObject.AddComponent<SpriteRenderer>();
        return ghost;
    }

    /// <summary>
    /// Each string is one message whose space-separated words are shown one per confirm. For
    /// example, "t1 t2" shows t1, then t2 after a confirm.
    /// </summary>
    private static new GhostMessages[] Messages(params string[] lines) =>
        lines.Select(l => new GhostMessages { messageList = l.Split(' ').ToList() }).ToArray();

    /// <summary>
    /// count interactables, with the given one placed at index at. The others get sprites, and all
    /// are switched on.
    /// </summary>
    private static InteractableObject[] Interactables(int count, int at, InteractableObject one) =>
        Enumerable.Range(0, count).Select(i =>
        {
            var o = i == at ? one : Add<InteractableObject>("Object " + i);
            if (i != at) o.gameObject.AddComponent<SpriteRenderer>();
            On(o);
            return o;
        }).ToArray();

    private static GameObject[] Locks(int count) => Enumerable.Range(0, count).Select(i => new GameObject("Lock " + i)).ToArray();

    [Fact]
    public void BatteryTutorialLocksTheLevelUntilAPlayerPutsABatteryInThenUnlocksPlay()
    {
        BuildLevel();
        var holder = Holder(100f);
        var player = Player(0.5f);
        var tutorial = Inactive("Tutorial").AddComponent<TutorialBattery>();
        var popup = tutorial._tutorialPopup = Balloon();
        tutorial.ghost = Ghost();
        tutorial.enemySpawnPoints = new[] { new GameObject("Spawn Point") };
        tutorial.batteryAnimation = Inactive("Battery Animation");
        tutorial.interactables = Interactables(11, 9, holder);
        tutorial.locks = Locks(11);
        tutorial.graves = new[] { Grave(ZombiePrefab(), 6f) };
        tutorial.ghostMessages = Messages("t1 t2", "t3", "t4");
        On(tutorial);
        Frames();
        // While the tutorial plays, the battery holder is disabled and the grave is off.
        Assert.True(holder.IsDisabled);
        Assert.False(tutorial.graves[0].IsEnabled);

        // The first line shows after about 3.5 s.
        Seconds(3.6f);
        Assert.Equal("t1", popup.tutorialText.text);
        Tap(KeyCode.Z); // the player's confirm
        Assert.Equal("t2", popup.tutorialText.text);
        Tap(KeyCode.Z);
        // After the first message, the battery animation shows and the holder is enabled, so a
        // battery can go in.
        Seconds(1.1f);
        Assert.Equal("t3", popup.tutorialText.text);
        Assert.True(tutorial.batteryAnimation.activeSelf);
        Assert.False(holder.IsDisabled);
        Tap(KeyCode.Z);
        Assert.Equal("t3", popup.tutorialText.text); // answered only by a battery

        Carried<Item>(player, ItemID.Battery);
        Frames(5);
        Tap(KeyCode.X);
        // The battery going in moves the ghost on to t4.
        Seconds(1.6f);
        Assert.Equal("t4", popup.tutorialText.text);
        Tap(KeyCode.Z);
        Seconds(1.1f);
        // The last confirm ends the tutorial: it is saved as played, interactables and graves are
        // enabled, and spawn points are switched on.
        Assert.True(Prefs.Instance.TutorialPlayed);
        Assert.False(tutorial.interactables[0].IsDisabled);
        Assert.True(tutorial.graves[0].IsEnabled);
        Assert.True(tutorial.enemySpawnPoints[0].activeSelf);
    }

    [Fact]
    public void ChickenTutorialWaitsForAChickenRoastedThenFiredBeforeUnlockingPlay()
    {
        BuildLevel();
        var furnace = Add<Furnace>("Furnace");
        furnace.gameObject.AddComponent<SpriteRenderer>();
        furnace.gameObject.AddComponent<Animator>();
        Trigger(furnace.gameObject, 2f, 2f);
        Child<ParticleSystem>(furnace.gameObject, "Smoke");
        furnace.lightEmitter = new GameObject("Light");
        furnace.itemHolder = Child<Transform>(furnace.gameObject, "Holder");
        // The furnace takes ore, honeycomb and eggs.
        furnace.itemIDArray = new[] { ItemID.Ore, ItemID.Honeycomb, ItemID.Egg };
        var player = Player(0.5f);
        var tutorial = Inactive("Tutorial").AddComponent<TutorialChicken>();
        var popup = tutorial._tutorialPopup = Balloon();
        tutorial.ghost = Ghost();
        tutorial.enemySpawnPoints = new[] { new GameObject("Spawn Point") };
        tutorial.chickenAnimation = Inactive("Chicken Animation");
        tutorial.firingChickenAnimation = Inactive("Firing Animation");
        // The furnace is at index 1 of 12. The object at index 0 stays enabled from the start,
        // while the furnace is locked until c2.
        tutorial.interactables = Interactables(12, 1, furnace);
        tutorial.locks = Locks(12);
        tutorial.graves = new[] { Grave(ZombiePrefab(), 6f) };
        tutorial.ghostMessages = Messages("c1", "c2", "c3", "c4", "c5");
        On(tutorial);
        Frames();
        Assert.False(tutorial.interactables[0].IsDisabled);
        Assert.True(furnace.IsDisabled);

        Seconds(5.1f);
        Assert.Equal("c1", popup.tutorialText.text);
        Tap(KeyCode.Z);
        Seconds(0.6f);
        Assert.Equal("c2", popup.tutorialText.text);
        Assert.True(tutorial.chickenAnimation.activeSelf);
        Assert.False(furnace.IsDisabled);

        // An egg that turns into a chicken after 5 s in the furnace.
        Carried<UpgradableItem>(player, ItemID.Egg, egg =>
        {
            egg.bar = new GameObject("Bar").transform;
            egg.barParent = new GameObject("Bar Parent");
            egg.upgradesVariables = new[] { new UpgradableItem.UpgradeVariables { itemID = ItemID.Chicken, timeToUpgrade = 5f } };
        });
        Frames(5);
        Tap(KeyCode.X); // the egg goes in to roast
        Assert.Equal(1, player.PlayerStatistics.PlayerActions.CraftedChickens);
        // 7.6 s covers the 5-second roast and the wait before c3 appears.
        Seconds(7.6f);
        Assert.Equal("c3", popup.tutorialText.text);
        Assert.False(tutorial.chickenAnimation.activeSelf);
        Tap(KeyCode.Z);
        Seconds(0.6f);
        Assert.Equal("c4", popup.tutorialText.text);
        Assert.True(tutorial.firingChickenAnimation.activeSelf);
        // c4 shows the firing animation and unlocks interactable 11 for firing the chicken.
        Assert.False(tutorial.interactables[11].IsDisabled);

        player.PlayerStatistics.AddPlayerShot(1, 0, 0, 0, 0); // as a cannon records its shot
        Seconds(4.1f);
        Assert.Equal("c5", popup.tutorialText.text);
        Tap(KeyCode.Z);
        Seconds(1.1f);
        Assert.True(Prefs.Instance.TutorialPlayed);
        Assert.False(furnace.IsDisabled);
        Assert.True(tutorial.graves[0].IsEnabled);
    }

    // ---- The Zombie Bear's level ----

    private ZombieBear bear;
    /// <summary>
    /// Set by BuildBossLevel. xUnit creates a new test class for each test, so graves starts empty
    /// every time.
    /// </summary>
    private TeddyBearIntro intro;
    private TutorialPopup popup;
    private Gate farGate;
    private readonly List<Grave> graves = new List<Grave>();

    /// <summary>The bear at x = 0 facing its current gate (the level's, x = 10), the far gate at x = -10, the teddy bear
    /// cinematic with ghost and balloon, the graves the bear raises, spawn points and prefabs.</summary>
    private void BuildBossLevel(bool tutorialPlayed)
    {
        // Loads the eleventh level's scene and sets whether the intro counts as already played.
        BuildLevel("PN_11_ST_L11");
        Prefs.Instance.TutorialPlayed = tutorialPlayed;
        ui.enemiesBar = new GameObject("Bar");
        ui.infinitySymbol = new GameObject("Infinity");
        var zombie = ZombiePrefab().gameObject;
        // Every enemy prefab here is the zombie, so each wave, roar or grave produces Zombies that
        // the tests can count.
        enemies.basicMeleePrefab = enemies.basicRangedPrefab = enemies.specialPrefab = enemies.miniBossPrefab = zombie;
        On(farGate = NewGate(-10f));
        for (int i = 0; i < 3; i++)
        {
            // Three graves at x = -6, 0 and 6, each with an Animator whose isRaising and isLeaving
            // flags the tests read.
            graves.Add(Grave(zombie.GetComponent<Zombie>(), -6f + 6f * i));
            graves[i].gameObject.AddComponent<Animator>();
        }

        // The bear and all its parts are built inactive and switched on together at the end.
        var go = Inactive("Zombie Bear");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        bear = go.AddComponent<ZombieBear>();
        var state = go.AddComponent<ZombieBearStateManager>();
        var move = go.AddComponent<ZombieBearMovement>();
        var attack = go.AddComponent<ZombieBearAttack>();
        var dig = go.AddComponent<ZombieBearDig>();
        var life = go.AddComponent<ZombieBearLife>();
        var form = go.AddComponent<ZombieBearTransformation>();
        var spawn = go.AddComponent<ZombieBearSpawn>();
        var chicken = go.AddComponent<ZombieBearChicken>();
        var rage = go.AddComponent<ZombieBearRage>();
        var raiser = go.AddComponent<ZombieBearGraveSpawner>();
        bear.layersToCast = 1 << 13; // the cannonballs' layer
        // The ray starts 3 above the bear; BallOnBelly places cannonballs along it.
        bear.bearRaycastTr = Child<Transform>(go, "Ray", 0f, 3f);
        bear.lightningBear = Child<Animator>(go, "Lightning");
        // The lightning starts off; it is on as soon as the intro is skipped, and otherwise turns
        // on only when the third intro message is confirmed.
        bear.lightningBear.gameObject.SetActive(false);
        bear.immuneSign = Child<SpriteRenderer>(go, "Immune").transform;
        bear.whiteAura = new GameObject("Aura");
        state.stateText = Child<TextMesh>(go, "State");
        state.bipedalCollider2D = BearBody(go, "Bipedal");
        state.feralCollider2D = BearBody(go, "Feral");
        (move.bipedalMoveSpeed, move.feralMoveSpeed, move.bipedalAttackRange, move.feralAttackRange) = (2f, 4f, 6f, 2f);
        move.isFacingRight = true;
        // leftGate is the level gate at x = 10 and rightGate the far gate at x = -10; the bear
        // starts facing right.
        move.leftGate = gate.GetComponent<Gate>();
        move.rightGate = farGate;
        attack.projectilePrefab = Projectile("Bear Projectile").gameObject;
        // Throws deal 5 (1 to 0.95), melee blows 10 (0.95 to 0.85), and feral blows 4.
        attack.attackVariables1p = new ZombieBearAttack.AttackVariables
        {
            bipedalAttackTime = 1f, feralAttackTime = 1f,
            bipedalMeleeAttackDamage = 10f, bipedalRangedAttackDamage = 5f, feralAttackDamage = 4f
        };
        dig.leftSideAoes = new List<AreaOfEffect> { Add<AreaOfEffect>("Left Aoe") };
        dig.rightSideAoes = new List<AreaOfEffect> { Add<AreaOfEffect>("Right Aoe") };
        // The right-side dig area sits at x = -7, where the bear climbs out after digging.
        dig.rightSideAoes[0].transform.position = V(-7f);
        On(dig.leftSideAoes[0], dig.rightSideAoes[0]);
        dig.undergroundTime = dig.feralDigTime = dig.feralClimbTime = 1f;
        dig.digParticle = Child<ParticleSystem>(go, "Dig");
        // Six lives, matched by six life bars.
        life.numberOfLives = 6;
        life.takingDamageTime = life.defendingTime = 1f;
        life.lifeBarCG = New<CanvasGroup>("Lives");
        life.lifeBars = Enumerable.Range(0, 6).Select(i => New<Image>("Life")).ToArray();
        life.shieldFX = new GameObject("Shield");
        form.transformToBipedalTime = form.transformToFeralTime = 1f;
        form.roar = new GameObject("Roar");
        // Spawn points at x = -12 and x = 12 send their enemies to the level gate and the far
        // gate.
        spawn.leftSpawnPoint = SpawnPoint("Left_Spawn", -12f, gate);
        spawn.rightSpawnPoint = SpawnPoint("Right_Spawn", 12f, farGate.transform);
        spawn.roarTime = 1f;
        spawn.skeletonPrefab = spawn.zombiePrefab = spawn.werewolfPrefab = spawn.madScientistPrefab = zombie;
        // Each hit spawns a wave of one melee enemy and each roar a wave of two, at every
        // difficulty.
        spawn.easyWaves1players = spawn.normalWaves1players = spawn.hardWaves1players = new[] { new BossWave { meleeEnemies = 1 } };
        spawn.easyRoars1players = spawn.normalRoars1players = spawn.hardRoars1players = new[] { new BossWave { meleeEnemies = 2 } };
        // One chicken bite deals 30, so a new 90-health chicken is at 60 or less after the first
        // bite.
        chicken.chickenDamage1p = 30f;
        chicken.bipedalEatDelay = chicken.feralEatDelay = 0.5f;
        chicken.chickenHolder = Child<Transform>(go, "Holder", 0f, 3f);
        // Twelve seconds of rage, after which the feral bear turns back to bipedal.
        rage.rageTime = 12f;
        rage.rageBar = new GameObject("Rage");
        rage.rageFill = new GameObject("Fill").transform;
        raiser.risingGravesTime = 1f;
        // The start, normal and hard graves are one grave each, so tests can tell from which grave
        // rises how many lives the bear has left.
        raiser.startGraves = new List<Grave> { graves[0] };
        raiser.normalGraves = new List<Grave> { graves[1] };
        raiser.hardGraves = new List<Grave> { graves[2] };

        // The cinematic holds both the intro and the end and is switched on after the bear.
        var cine = Inactive("Teddy Bear Cinematic");
        intro = cine.AddComponent<TeddyBearIntro>();
        var end = bear.teddyBearEnd = cine.AddComponent<TeddyBearEnd>();
        end.whiteScreen = New<Image>("White");
        end.energyDeathParticles = New<ParticleSystem>("Energy");
        end.ghostMessages = Messages("end1 end2");
        intro._tutorialPopup = popup = Balloon();
        intro.ghost = Ghost();
        intro.ghostMessages = Messages("a", "b", "c", "d");
        var fog = Add<Fog>("Fog");
        Trigger(fog.gameObject, 2f, 2f);
        intro.fogs = new[] { fog };
        intro.interactables = new InteractableObject[] { Holder(100f) };
        intro.locks = Locks(1);
        intro.graves = graves.ToArray();
        // No eggs for the intro.
        intro.eggs = new EggIten[0];
        intro.teddyBear = bear;
        go.SetActive(true);
        cine.SetActive(true);
        Frames();
    }

    /// <summary>
    /// A trigger capsule whose ZombieBearCollisions points at bear, so it must be called after the
    /// bear field is set.
    /// </summary>
    private CapsuleCollider2D BearBody(GameObject go, string name)
    {
        var col = Child<CapsuleCollider2D>(go, name, 0f, 1f);
        col.size = new Vector2(1.5f, 2f);
        col.isTrigger = true;
        col.gameObject.AddComponent<ZombieBearCollisions>().bear = bear;
        return col;
    }

    private static EnemySpawnPoint SpawnPoint(string name, float x, Transform gate)
    {
        var point = Add<EnemySpawnPoint>(name);
        point.transform.position = V(x);
        point.gate = gate;
        On(point);
        return point;
    }

    /// <summary>
    /// Layer 13 matches the bear's layersToCast. It is kinematic with a 0.2 circle, so it moves
    /// only when a test sets its position.
    /// </summary>
    private static GameObject Cannonball(Vector2 at)
    {
        var go = Inactive("Cannonball");
        go.layer = 13;
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<CannonBallBullet>().hitParticle = new GameObject("Hit");
        go.SetActive(true);
        return go;
    }

    /// <summary>A cannonball on the bear's downward ray, as one falling on it while it is vulnerable.</summary>
    private GameObject BallOnBelly() => Cannonball((Vector2)bear.bearRaycastTr.position + bear.RaycastDirection * 1.1f);

    [Fact]
    public void SkippedIntroWakesTheBearWhichThrowsAndHitsTheGateAndShieldsFromCannonballs()
    {
        // With the intro skipped, the bear's lightning is on right after the build.
        BuildBossLevel(true);
        var state = bear.StateManager;
        Assert.True(bear.lightningBear.gameObject.activeSelf);
        Seconds(3.8f);
        Assert.True(graves[0].GetComponent<Animator>().GetBool("isRaising")); // six lives: the start graves
        Seconds(1.9f);
        Assert.True(state.HasStarted);
        Assert.Equal(BipedalStates.Walking, state.CurrentBipedalState);
        // Walking at speed 2 from x = 0, the bear reaches x = 4, range 6 of the gate, in about 2 s
        // and stops to throw.
        Seconds(2.2f);
        Assert.Equal(BipedalStates.Idle, state.CurrentBipedalState); // threw from range
        Assert.InRange(bear.transform.position.x, 3.5f, 4.5f);
        Seconds(0.6f);
        // The thrown hit of 5 leaves 0.95.
        Assert.Equal(0.95f, CastleHealth, 3);
        // Moved within melee reach of the gate, the bear switches to 10-damage blows.
        bear.transform.position = V(8.5f);
        Seconds(1.2f);
        Assert.Equal(0.85f, CastleHealth, 3); // a melee blow

        var ball = Cannonball(new Vector2(9.8f, 2f)); // seen coming
        Frames();
        ball.transform.position = new Vector2(9f, 1.9f); // and landing on it
        Frames();
        Assert.Equal(BipedalStates.Defending, state.CurrentBipedalState);
        // Defending keeps all six lives, and the shielded ball is counted in
        // BearEnemiesSpawnedHit.
        Assert.Equal(6, bear.Life.CurrentNumberOfLives);
        Assert.Equal(1, stats.BearEnemiesSpawnedHit);
        Seconds(1.1f);
        Assert.False(bear.Anim.GetBool("isDefending"));
        Assert.Equal(BipedalStates.Idle, state.CurrentBipedalState); // back to its blows
    }

    [Fact]
    public void BearLiftsAndEatsAChickenIsHitOnlyThenLosesALifeAndTurnsFeralRoaringAWave()
    {
        BuildBossLevel(true);
        // 5.8 s covers the wake-up after a skipped intro; every later boss test waits this long.
        Seconds(5.8f);
        var state = bear.StateManager;
        var miss = BallOnBelly();
        Frames(2);
        Assert.Equal(6, bear.Life.CurrentNumberOfLives); // walking, it is not vulnerable
        Object.Destroy(miss);
        Frames();

        // The chicken band spans x -1 to 7, around where the bear stops.
        var area = ChickenArea(3f, 8f);
        var chicken = Chicken(2.5f);
        Frames(2);
        Assert.Equal(BipedalStates.ChasingChicken, state.CurrentBipedalState);
        Seconds(1.5f);
        Assert.Equal(BipedalStates.Eating, state.CurrentBipedalState);
        Assert.Same(bear.Chicken.chickenHolder, chicken.transform.parent);
        Seconds(0.5f);
        // The bear is already eating the chicken, down from 90 to at most 60.
        Assert.InRange(chicken.health, 1f, 60f);

        var ball = BallOnBelly();
        Frames();
        // A ball while the bear eats costs a life, puts it in TakingDamage, and spawns one zombie
        // for the hit wave.
        Assert.Equal(5, bear.Life.CurrentNumberOfLives);
        Assert.Equal(BipedalStates.TakingDamage, state.CurrentBipedalState);
        Assert.Single(Object.FindObjectsOfType<Zombie>());
        Seconds(2.1f);
        // After the hit, the bear turns feral, roars and becomes enraged; the roar wave counts two
        // spawned enemies.
        Assert.True(state.IsInFeralMode);
        Assert.Equal(FeralStates.Roaring, state.CurrentFeralState);
        Assert.True(bear.Rage.IsEnraged);
        Seconds(1.1f);
        Assert.Equal(2, stats.BearEnemiesSpawnedRoar);
        Seconds(2f);
        Assert.Equal(3, Object.FindObjectsOfType<Zombie>().Length); // one for the hit, two for the roar
        Assert.True(chicken == null);
        Assert.Equal(FeralStates.Idle, state.CurrentFeralState); // ran to the gate and mauls it
        Assert.InRange(10f - bear.transform.position.x, 0f, 2f);
    }

    [Fact]
    public void FeralBearIsImmuneDigsToTheOtherLaneAndWhenItsRageRunsOutTurnsBackRaisingGraves()
    {
        BuildBossLevel(true);
        Seconds(5.8f);
        var state = bear.StateManager;
        bear.Life.CurrentNumberOfLives = 5; // hit once already
        ChickenArea(3f, 8f);
        Chicken(3f);
        Frames(2);
        BallOnBelly(); // hit while it chases
        Seconds(8f);
        // Hit once more, it has 4 lives and has turned feral.
        Assert.Equal(4, bear.Life.CurrentNumberOfLives);
        Assert.True(state.IsInFeralMode);
        Assert.True(bear.transform.position.x > 7.5f); // mauling the gate

        // A ball just above the feral bear shows its immune sign and makes it dig.
        var ball = Cannonball((Vector2)bear.transform.position + new Vector2(0f, 1f));
        Frames();
        Assert.True(bear.immuneSign.gameObject.activeSelf);
        Assert.Equal(FeralStates.Digging, state.CurrentFeralState);
        // A one-second dig and one second underground bring it up at the right-side area at x =
        // -7, now facing the far gate.
        Seconds(2.1f);
        Assert.Equal(FeralStates.Climbing, state.CurrentFeralState);
        Assert.Equal(-7f, bear.transform.position.x, 3); // out on the other lane
        Assert.Same(farGate, bear.Movement.CurrentGate);
        Seconds(1.1f);
        Assert.Equal(FeralStates.Running, state.CurrentFeralState);

        Seconds(3f); // twelve seconds of rage are up
        Assert.False(bear.Rage.IsEnraged);
        Assert.Equal(FeralStates.Transforming, state.CurrentFeralState);
        Seconds(1.1f);
        Assert.True(state.IsInBipedalMode);
        // Back to bipedal, the bear raises graves.
        Assert.Equal(BipedalStates.RisingGraves, state.CurrentBipedalState);
        Seconds(1.1f);
        Assert.True(graves[1].gameObject.activeSelf); // four lives: the normal graves
        Assert.False(graves[2].gameObject.activeSelf);
    }

    [Fact]
    public void BearLosingItsLastLifeDiesIntoTheTeddyBearEndWhoseGhostCompletesTheLevel()
    {
        BuildBossLevel(true);
        // A data manager, the level complete panel and the menus are added so that completing the
        // level can run.
        On(Add<DataManager>("Data Manager"));
        ui.levelCompleteNextButton = New<CustomButton>("Next");
        ui.levelCompletePanel = Add<CanvasGroup>("Complete").gameObject;
        Menus();
        Seconds(5.8f);
        var zombie = Live(ZombiePrefab(), -5f);
        zombie.ForceStart(true, farGate.transform);
        // One life left, so the next ball on its belly kills it.
        bear.Life.CurrentNumberOfLives = 1;
        ChickenArea(3f, 8f);
        var chicken = Chicken(3f);
        Frames(2);
        BallOnBelly();
        Frames(2);
        Assert.Equal(BipedalStates.Dying, bear.StateManager.CurrentBipedalState);
        Assert.True(bear.Anim.GetBool("isDead"));
        // On death, the graves are sent away and disabled.
        Assert.True(graves[0].GetComponent<Animator>().GetBool("isLeaving"));
        Assert.False(graves[0].IsEnabled);

        // During the end, the remaining zombie is killed, the chicken is destroyed down to 0
        // health, and the fog's collider is turned off.
        Seconds(8.6f);
        Assert.True(zombie.IsDead);
        Assert.True(chicken.health <= 0f);
        Assert.False(intro.fogs[0].GetComponent<Collider2D>().enabled);
        Seconds(3.6f);
        Assert.True(intro.ghost.gameObject.activeSelf);
        Assert.Equal("end1", popup.tutorialText.text);
        popup.SendMessage("Advance"); // a player's confirm
        // The end message has two lines, so only the second confirm completes the level and shows
        // the complete panel.
        Assert.False(level.isComplete);
        popup.SendMessage("Advance");
        Assert.True(level.isComplete);
        Assert.True(ui.levelCompletePanel.activeSelf);
    }

    [Fact]
    public void TeddyBearIntroLocksTheLevelWhileTheGhostTalksThenWakesTheBearAndUnlocksPlay()
    {
        BuildBossLevel(false);
        var holder = intro.interactables[0];
        // While the intro plays, the holder is disabled, the graves are off and the fog is hidden.
        Assert.True(holder.IsDisabled);
        Assert.False(graves[0].IsEnabled);
        Assert.False(intro.fogs[0].gameObject.activeSelf);
        Seconds(3.6f);
        Assert.True(intro.ghost.gameObject.activeSelf);
        Assert.Equal("a", popup.tutorialText.text);
        popup.SendMessage("Advance"); // each confirm moves the ghost on
        // The panel hides between messages and reopens with the next one.
        Assert.False(popup.panel.activeSelf);
        Seconds(3.6f);
        Assert.Equal("b", popup.tutorialText.text);
        popup.SendMessage("Advance");
        Seconds(3.1f);
        Assert.Equal("c", popup.tutorialText.text);
        Assert.False(bear.lightningBear.gameObject.activeSelf);
        popup.SendMessage("Advance");
        Assert.True(bear.lightningBear.gameObject.activeSelf); // the bear wakes
        Seconds(0.6f);
        Assert.Equal("d", popup.tutorialText.text);
        Seconds(1.1f);
        // Once the last message is shown, the intro is saved as played, and the holder, graves and
        // fog are all enabled.
        Assert.True(Prefs.Instance.TutorialPlayed);
        Assert.False(holder.IsDisabled);
        Assert.True(graves[0].IsEnabled);
        Assert.True(intro.fogs[0].gameObject.activeSelf);
        // Four more seconds let the bear finish waking and start.
        Seconds(4f);
        Assert.True(bear.StateManager.HasStarted);
    }
}


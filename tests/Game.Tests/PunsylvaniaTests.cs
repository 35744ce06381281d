using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Punsylvania's enemies, graves, fog, chickens and level objects, on a level built from what they touch.</summary>
    public class PunsylvaniaTests : World, System.IDisposable
    {
        void System.IDisposable.Dispose() { Dump(); Dispose(); } // DEBUG
        private UIManager ui;
        private LevelManager level;
        private EnemyManager enemies;
        private LevelStatistics stats;
        private Transform gate;

        private static T Add<T>(string name, GameObject parent = null) where T : Component
        {
            return Inactive(name, parent).AddComponent<T>();
        }

        private static void On(params Component[] components)
        {
            foreach (var c in components) c.gameObject.SetActive(true);
        }

        /// <summary>A one-player Punsylvania level: game, UI, level and enemy managers, statistics, a gate at x = 10.</summary>
        private void BuildLevel(string scene = "PN_01_ST_L1")
        {
            SceneManager.LoadScene(scene);
            Frames();
            var game = Add<GameManager>("Game Manager");
            game.characterDatabase = Resources.Load<CharacterDatabase>("CharacterDatabase");
            game.gameObject.AddComponent<AchievementController>();
            On(game);
            game.selectedCharacters.Add(new PlayerCharacter(0, "lblTrainer", CharacterId.Trainer, Color.white, null, null, null, null, 0, "P1", null));
            On(Add<EventSystem>("EventSystem"));

            ui = Add<UIManager>("UI");
            ui.timerText = Add<Text>("Timer", ui.gameObject);
            ui.enemiesLeftText = Add<Text>("Left", ui.gameObject);
            ui.totalEnemiesText = Add<Text>("Total", ui.gameObject);
            var bar = ui._healthBar = Add<HealthBar>("Health", ui.gameObject);
            bar.healthbar = Add<Image>("Bar", bar.gameObject);
            bar.healthBarText = Add<Image>("Text", bar.gameObject);
            bar.healthBarBg = Add<Image>("Bg", bar.gameObject);
            bar.healthBarLeak = Add<ParticleSystem>("Leak", bar.gameObject);
            foreach (Transform child in bar.transform) child.gameObject.SetActive(true);
            foreach (Transform child in ui.transform) child.gameObject.SetActive(true);
            On(ui);

            level = Add<LevelManager>("Level Manager");
            level.p1Health = 100;
            enemies = level.gameObject.AddComponent<EnemyManager>();
            stats = Add<LevelStatistics>("Statistics");
            var g = Add<Gate>("Gate");
            g.gameObject.AddComponent<SpriteRenderer>();
            g.gatesSprites = new Sprite[3];
            g.debrisParticle = g.gameObject.AddComponent<ParticleSystem>();
            g.transform.position = new Vector3(10f, 0f, 0f);
            gate = g.transform;
            On(level, stats, g);
            Frames();
            enemies.AddEnemy(3);    // the wave's own (and some to come), so no death here completes the level
        }

        private void Dump() => System.IO.File.WriteAllLines("/tmp/jobs14/log.txt", Log);

        private float CastleHealth => ui._healthBar.healthbar.fillAmount;

        private static BoxCollider2D Trigger(GameObject go, float w, float h)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(w, h);
            box.isTrigger = true;
            return box;
        }

        /// <summary>An enemy prefab as its asset holds it: body without gravity, trigger, sprite, debris and a frenzy effect child.</summary>
        private static T Prefab<T>(int hp, float speed) where T : EnemyPunsylvania
        {
            var go = Inactive(typeof(T).Name);
            go.layer = 11;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            Trigger(go, 1f, 1f);
            go.AddComponent<SpriteRenderer>();
            var e = go.AddComponent<T>();
            e.maxHP = hp;
            e.moveSpeed = speed;
            var head = new GameObject("Head");
            head.AddComponent<SpriteRenderer>();
            e.debris = new[] { head };
            Resources.Register(typeof(T).Name, go);
            return e;
        }

        private static GameObject FrenzyEffect(Component enemy)
        {
            var fx = new GameObject("Frenzy");
            fx.AddComponent<Animator>();
            fx.AddComponent<SpriteRenderer>();
            return fx;
        }

        private static T Live<T>(T prefab, float x, float y = 0f) where T : Component
        {
            return Object.Instantiate(prefab, new Vector3(x, y, 0f), Quaternion.identity);
        }

        private Grave Grave(EnemyPunsylvania prefab, float x, int count = 1)
        {
            var grave = Add<Grave>("Grave " + x);
            grave.transform.position = new Vector3(x, 1f, 0f);
            grave.enemyPrefab = prefab;
            grave.enemiesPerActivation = count;
            grave.gate = gate;
            On(grave);
            return grave;
        }

        private static Zombie ZombiePrefab()
        {
            var z = Prefab<Zombie>(1, 2f);
            z.baseAttackRange = 1f;
            z.attackDamage = 10f;
            z.attackDelay = 1f;
            z.frenzyMovespeed = 4f;
            z.frenzyAttackDamage = 20f;
            z.frenzyAttackDelay = 0.5f;
            z.frenzyEffectGO = FrenzyEffect(z);
            z.frenzyEffectGO.transform.SetParent(z.transform, false);
            z.greenZombieAnimController = Resources.Load<RuntimeAnimatorController>("Zombie Green");
            z.purpleZombieAnimController = Resources.Load<RuntimeAnimatorController>("Zombie Purple");
            z.yellowZombieAnimController = Resources.Load<RuntimeAnimatorController>("Zombie Yellow");
            z.purpleZombieHead = Resources.Load<Sprite>("Zombie Purple Head");
            z.yellowZombieHead = Resources.Load<Sprite>("Zombie Yellow Head");
            return z;
        }

        [Fact]
        public void SpelledGraveRaisesAYellowZombieThatWalksBitesTheGateAndDies()
        {
            BuildLevel();
            var prefab = ZombiePrefab();
            var grave = Grave(prefab, 6f);

            grave.SpellCast();
            var zombie = Object.FindObjectOfType<Zombie>();
            Assert.True(grave.UnderSpell);
            Assert.Equal(1, stats.GraveyardsActivatedByMadScientist);
            Assert.Equal(4, enemies.EnemiesCount);
            Assert.Same(prefab.yellowZombieAnimController, zombie.Anim.runtimeAnimatorController);
            Assert.Equal(new Vector3(6f, 0f, 0f), zombie.transform.position);
            Seconds(1f);
            Assert.Equal(6f, zombie.transform.position.x, 3);   // still climbing out
            Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Graveyard_Spawn");

            zombie.SendMessage("OnGraveSpawnEnd");              // animation event
            Seconds(2f);
            System.Console.WriteLine("POS " + zombie.transform.position + " v " + zombie.GetComponent<Rigidbody2D>().velocity + " ms " + zombie.moveSpeed + " st " + typeof(Zombie).GetProperty("EnemyState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(zombie) + " anim " + zombie.Anim.GetBool("isAttacking") + zombie.Anim.GetInstanceID()); Dump();
            Assert.True(zombie.Anim.GetBool("isAttacking"));
            Assert.InRange(10f - zombie.transform.position.x, 0.7f, 1.3f);
            Assert.False(grave.UnderSpell);

            zombie.SendMessage("Attack");
            zombie.SendMessage("AttackEnd");
            Assert.Equal(0.9f, CastleHealth, 3);
            Seconds(1.1f);
            Assert.True(zombie.Anim.GetBool("isAttacking"));

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            zombie.TakeDamage(1, shot);
            Frames();
            Dump();
            Assert.True(zombie.IsDead);
            Assert.Equal(1, shot.MeleeEnemiesKilled);
            Assert.Same(prefab.yellowZombieHead, zombie.debris[0].GetComponent<SpriteRenderer>().sprite);
            Assert.Equal(3, enemies.EnemiesCount);
            Seconds(3.5f);
            Assert.True(zombie == null);
        }

        [Fact]
        public void GraveRaisesPurpleZombiesUnlessDisabled()
        {
            BuildLevel();
            var prefab = ZombiePrefab();
            var grave = Grave(prefab, 0f, 2);
            grave.Disabled();
            grave.Activate();
            grave.SpellCast();
            Assert.Null(Object.FindObjectOfType<Zombie>());

            grave.Enabled();
            grave.Activate();
            Seconds(2.1f);
            var zombies = Object.FindObjectsOfType<Zombie>();
            Assert.Equal(2, zombies.Length);
            Assert.All(zombies, z => Assert.Same(prefab.purpleZombieAnimController, z.Anim.runtimeAnimatorController));
            Assert.Equal(1, stats.GraveyardsActivated);
            Assert.Equal(5, enemies.EnemiesCount);
        }

        [Fact]
        public void FogFrenziesTheZombieAndCalmsItOnTheWayOutOrWhenCleared()
        {
            BuildLevel();
            var zombie = Live(ZombiePrefab(), 0f);
            zombie.ForceStart(false, gate);
            zombie.SendMessage("OnGraveSpawnEnd");
            var fog = Add<Fog>("Fog");
            fog.transform.position = new Vector3(3f, 0f, 0f);
            Trigger(fog.gameObject, 2f, 2f);
            var cloud = Add<SpriteRenderer>("Cloud", fog.gameObject);
            On(fog, cloud);

            Seconds(1.2f);
            Assert.True(zombie.onFog);
            Assert.Equal(4f, zombie.moveSpeed);
            Assert.Equal(0.5f, zombie.attackDelay);
            Seconds(1f);
            Assert.False(zombie.onFog);
            Assert.Equal(2f, zombie.moveSpeed);
            Assert.Equal(10f, zombie.attackDamage);

            zombie.transform.position = new Vector3(3f, 0f, 0f);
            Frames(2);
            Assert.True(zombie.onFog);
            fog.RemoveFog();
            Assert.False(zombie.onFog);
            Assert.Equal(2f, zombie.moveSpeed);
            Seconds(1.1f);
            Assert.Equal(0f, cloud.color.a, 3);
        }

        private static Skeleton SkeletonPrefab()
        {
            var s = Prefab<Skeleton>(1, 2f);
            s.attackRange = 3f;
            s.attackDamage = 5f;
            s.attackDelay = 1f;
            s.frenzyEffectGO = FrenzyEffect(s);
            s.frenzyEffectGO.transform.SetParent(s.transform, false);
            var bone = Inactive("Bone");
            bone.AddComponent<SpriteRenderer>();
            s.projectilePrefab = bone.transform;
            Resources.Register("Bone", bone);
            return s;
        }

        [Fact]
        public void SkeletonRisesThrowsBonesAtTheGateAndDies()
        {
            BuildLevel();
            var grave = Grave(SkeletonPrefab(), 4f);
            grave.Activate();
            var skeleton = Object.FindObjectOfType<Skeleton>();
            Assert.Equal(global::Skeleton.EnemyStates.isSpawning, skeleton.EnemyState);
            skeleton.SendMessage("OnGraveSpawnEnd");
            Seconds(2.5f);
            Assert.Equal(global::Skeleton.EnemyStates.isAttacking, skeleton.EnemyState);
            Assert.InRange(10f - skeleton.transform.position.x, 2f, 4f);

            skeleton.SendMessage("Attack");
            skeleton.SendMessage("EndAttack");
            Assert.Equal(1f, CastleHealth, 3);                 // the bone is still in the air
            Seconds(0.6f);
            Assert.Equal(0.95f, CastleHealth, 3);
            Assert.Equal(5f, stats.DamageByRanged);
            Assert.Equal(global::Skeleton.EnemyStates.isIdle, skeleton.EnemyState);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            skeleton.TakeDamage(1, shot);
            Frames();
            Assert.True(skeleton.IsDead);
            Assert.Equal(1, shot.RangedEnemiesKilled);
        }

        private Werewolf WerewolfPrefab()
        {
            var w = Prefab<Werewolf>(4, 0f);
            w.feralAttackRange = 1f;
            w.feralAttackDamage = 20f;
            w.feralAttackDelay = 1f;
            w.feralMoveSpeed = 3f;
            w.feralHP = 4;
            w.humanAttackRange = 4f;
            w.humanAttackDamage = 5f;
            w.humanAttackDelay = 1f;
            w.humanMoveSpeed = 1f;
            w.humanHP = 1;
            var claw = Inactive("Silver");
            claw.AddComponent<SpriteRenderer>();
            Resources.Register("Silver", claw);
            w.projectilePrefab = claw.transform;
            return w;
        }

        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetProperty(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        [Fact]
        public void WerewolfMaulsTheGateFeralThenTurnsHumanInFogAndThrowsFromRange()
        {
            BuildLevel();
            var camera = Add<Camera>("Main Camera");
            camera.gameObject.AddComponent<CameraShake>();
            On(camera);
            var wolf = Live(WerewolfPrefab(), 6f);
            wolf.ForceStart(false, gate);

            Seconds(1.5f);
            Assert.Equal(global::Werewolf.EnemyStates.isAttacking, wolf.EnemyState);
            Assert.InRange(10f - wolf.transform.position.x, 0.5f, 1f);
            wolf.SendMessage("Attack");
            wolf.SendMessage("AttackEnd");
            Frames();
            Assert.Equal(0.8f, CastleHealth, 3);
            Assert.NotEqual(Vector3.zero, camera.transform.localPosition);
            Assert.Equal(20f, stats.DamageByMiniBoss);

            wolf.Fog(true);
            Assert.Equal(global::Werewolf.EnemyStates.isTransforming, wolf.EnemyState);
            Seconds(2f);
            Assert.True(wolf.IsHumanForm);
            Assert.True(wolf.Anim.GetBool("isHuman"));
            Assert.InRange(wolf.transform.position.x, 5.5f, 7f);   // dashed back from the gate
            Seconds(1f);
            Assert.Equal(global::Werewolf.EnemyStates.isAttacking, wolf.EnemyState);
            wolf.SendMessage("Attack");
            Assert.Equal(0.8f, CastleHealth, 3);                  // the silver is still flying
            Seconds(0.3f);
            Assert.Equal(0.75f, CastleHealth, 3);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            wolf.TakeDamage(1, shot);
            Frames();
            Dump();
            Assert.True(wolf.IsDead);
            Assert.Equal(1, shot.MiniBossesKilled);
        }

        [Fact]
        public void MadScientistFliesBesideTheTargetedAreaAndSpellsAFreeGrave()
        {
            BuildLevel();
            var area = Add<AreaOfEffect>("Area");
            area.transform.position = new Vector3(5f, 0f, 0f);
            Trigger(area.gameObject, 2f, 2f);
            area.isBeingTargeted = true;
            On(area);
            var spelled = Grave(ZombiePrefab(), -4f);
            spelled.UnderSpell = true;
            var free = Grave(spelled.enemyPrefab, -2f);

            var mad = Prefab<MadScientist>(1, 2f);
            mad.castSpellDelay = 4f;
            mad.deviceEffect = new GameObject("Device").transform;
            mad.hoverBoardPart = new GameObject("Hover").AddComponent<ParticleSystem>();
            mad.hoverBoardPart2 = new GameObject("Hover2").AddComponent<ParticleSystem>();
            mad = Live(mad, 0f);
            mad.ForceStart(false, gate);

            Seconds(3.2f);
            Assert.InRange(mad.transform.position.x, 4.2f, 6.3f);
            Assert.Equal(1f, mad.transform.position.y, 3);
            Assert.Equal(Vector2.zero, mad.GetComponent<Rigidbody2D>().velocity);
            Seconds(1.1f);
            Assert.Equal(global::MadScientist.EnemyStates.isIdle, mad.EnemyState);
            Assert.Null(Object.FindObjectOfType<Zombie>());
            Seconds(1.5f);
            Assert.Equal(1, stats.GraveyardsActivatedByMadScientist);
            var zombie = Object.FindObjectOfType<Zombie>();
            Assert.Equal(-2f, zombie.transform.position.x);
            Assert.Same(zombie.yellowZombieAnimController, zombie.Anim.runtimeAnimatorController);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            mad.TakeDamage(1, shot);
            Frames();
            Assert.True(mad.IsDead);
            Assert.Equal(1, shot.SpecialEnemiesKilled);
            Seconds(3.5f);
            Assert.True(mad == null);
        }

        private RoastedChicken Chicken(float x)
        {
            var go = Inactive("Roasted Chicken");
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Trigger(go, 0.5f, 0.5f);
            go.AddComponent<SpriteRenderer>();
            var c = go.AddComponent<RoastedChicken>();
            c.chickenBitsLight = go.AddComponent<ParticleSystem>();
            c.chickenBitsHeavy = c.chickenBitsLight;
            c.hotSteamPart = c.chickenBitsLight;
            c.timerSpr = new GameObject("Timer").AddComponent<SpriteRenderer>();
            c.timerBgSpr = new GameObject("TimerBg").AddComponent<SpriteRenderer>();
            c.roastedChickenSprites = new Sprite[6];
            c.timerSprites = new Sprite[5];
            On(c);
            return c;
        }

        [Fact]
        public void RoastedChickenLuresZombieAndWerewolfUntilEatenThenTheyTurnBackToTheGate()
        {
            BuildLevel();
            var area = Add<RoastedChickenArea>("Chicken Area");
            area.transform.position = new Vector3(5f, 0f, 0f);
            Trigger(area.gameObject, 10f, 2f);
            On(area);
            var zombie = Live(ZombiePrefab(), 1f);
            zombie.ForceStart(false, gate);
            zombie.SendMessage("OnGraveSpawnEnd");
            var wolf = Live(WerewolfPrefab(), 8f);
            wolf.ForceStart(false, gate);
            Frames(2);
            Assert.Equal(2, area.Enemies.Count);

            var chicken = Chicken(4f);
            Frames(2);
            Assert.Equal(90f, chicken.health);
            Assert.Same(area, chicken.Area);
            Assert.Equal(global::Werewolf.EnemyStates.isLured, wolf.EnemyState);
            Assert.True(wolf.moveSpeed < 0);                     // turned back toward the chicken
            Seconds(1.5f);
            Assert.True(zombie.Anim.GetBool("isAttackingChicken"));
            Assert.True(wolf.Anim.GetBool("isAttackingChicken"));
            Assert.InRange(wolf.transform.position.x, 4.5f, 5.5f);

            zombie.SendMessage("AttackChicken");
            wolf.SendMessage("AttackChicken");
            Assert.InRange(chicken.health, 1f, 60f);                          // bitten
            Assert.Equal(1f, CastleHealth);
            for (int i = 0; i < 3; i++) wolf.SendMessage("AttackChicken");
            Assert.True(chicken.health <= 0f);
            Seconds(0.6f);
            Assert.True(chicken == null);
            Assert.Empty(area.Chickens);
            Assert.Equal(global::Werewolf.EnemyStates.isWalking, wolf.EnemyState);
            Assert.True(wolf.moveSpeed > 0);
            Assert.Equal("isWalking", Field<Zombie.EnemyStates>(zombie, "EnemyState").ToString());
        }

        // ---- The Zombie Bear's level: the bear, its two gates, the teddy bear cinematic object ----

        private ZombieBear bear;
        private TeddyBearIntro intro;
        private TutorialPopup popup;
        private Gate farGate;
        private readonly System.Collections.Generic.List<Grave> graves = new System.Collections.Generic.List<Grave>();

        private static T Child<T>(GameObject parent, string name, float x = 0f, float y = 0f) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>The bear at x = 0 facing its current gate (the level's gate at x = 10), the far gate at x = -10,
        /// a teddy bear cinematic object with ghost and balloon, graves for the bear to raise, spawn points and prefabs.</summary>
        private void BuildBossLevel(bool tutorialPlayed)
        {
            BuildLevel("PN_11_ST_L11");
            Prefs.Instance.TutorialPlayed = tutorialPlayed;
            ui.enemiesBar = new GameObject("Bar");
            ui.infinitySymbol = new GameObject("Infinity");
            var zombie = ZombiePrefab();
            enemies.basicMeleePrefab = enemies.basicRangedPrefab = enemies.specialPrefab = enemies.miniBossPrefab = zombie.gameObject;
            farGate = Add<Gate>("Far Gate");
            farGate.gameObject.AddComponent<SpriteRenderer>();
            farGate.gatesSprites = new Sprite[3];
            farGate.debrisParticle = farGate.gameObject.AddComponent<ParticleSystem>();
            farGate.transform.position = new Vector3(-10f, 0f, 0f);
            On(farGate);
            for (int i = 0; i < 3; i++)
            {
                var g = Grave(zombie, -6f + 6f * i);
                g.gameObject.AddComponent<Animator>();
                graves.Add(g);
            }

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

            bear.layersToCast = 1 << 13;                       // the cannonballs' layer
            bear.bearRaycastTr = Child<Transform>(go, "Ray", 0f, 3f);
            bear.lightningBear = Child<Animator>(go, "Lightning");
            bear.lightningBear.gameObject.SetActive(false);
            bear.immuneSign = Child<SpriteRenderer>(go, "Immune").transform;
            bear.whiteAura = new GameObject("Aura");
            state.stateText = Child<TextMesh>(go, "State");
            foreach (var name in new[] { "Bipedal", "Feral" })
            {
                var col = Child<CapsuleCollider2D>(go, name, 0f, 1f);
                col.size = new Vector2(1.5f, 2f);
                col.isTrigger = true;
                col.gameObject.AddComponent<ZombieBearCollisions>().bear = bear;
                if (name == "Bipedal") state.bipedalCollider2D = col; else state.feralCollider2D = col;
            }
            move.bipedalMoveSpeed = 2f;
            move.feralMoveSpeed = 4f;
            move.bipedalAttackRange = 6f;
            move.feralAttackRange = 2f;
            move.isFacingRight = true;
            move.leftGate = gate.GetComponent<Gate>();
            move.rightGate = farGate;
            var rock = Inactive("Bear Projectile");
            Resources.Register("Bear Projectile", rock);
            attack.projectilePrefab = rock;
            attack.attackVariables1p = new ZombieBearAttack.AttackVariables
            {
                bipedalAttackTime = 1f, feralAttackTime = 1f,
                bipedalMeleeAttackDamage = 10f, bipedalRangedAttackDamage = 5f, feralAttackDamage = 4f
            };
            dig.leftSideAoes = new System.Collections.Generic.List<AreaOfEffect> { Add<AreaOfEffect>("Left Aoe") };
            dig.rightSideAoes = new System.Collections.Generic.List<AreaOfEffect> { Add<AreaOfEffect>("Right Aoe") };
            dig.leftSideAoes[0].transform.position = new Vector3(7f, 0f, 0f);
            dig.rightSideAoes[0].transform.position = new Vector3(-7f, 0f, 0f);
            On(dig.leftSideAoes[0], dig.rightSideAoes[0]);
            dig.undergroundTime = dig.bipedalDigTime = dig.feralDigTime = dig.bipedalClimbTime = dig.feralClimbTime = 1f;
            dig.digParticle = Child<ParticleSystem>(go, "Dig");
            life.numberOfLives = 6;
            life.takingDamageTime = 1f;
            life.defendingTime = 1f;
            life.lifeBarCG = new GameObject("Lives").AddComponent<CanvasGroup>();
            life.lifeBars = new Image[6];
            for (int i = 0; i < 6; i++) life.lifeBars[i] = new GameObject("Life").AddComponent<Image>();
            life.shieldFX = new GameObject("Shield");
            form.transformToBipedalTime = form.transformToFeralTime = 1f;
            form.roar = new GameObject("Roar");
            var points = new EnemySpawnPoint[2];
            for (int i = 0; i < 2; i++)
            {
                points[i] = Add<EnemySpawnPoint>(i == 0 ? "Left_Spawn" : "Right_Spawn");
                points[i].transform.position = new Vector3(i == 0 ? -12f : 12f, 0f, 0f);
                points[i].gate = i == 0 ? gate : farGate.transform;
                points[i].isRightSide = i == 1;
                On(points[i]);
            }
            spawn.leftSpawnPoint = points[0];
            spawn.rightSpawnPoint = points[1];
            spawn.roarTime = 1f;
            spawn.skeletonPrefab = spawn.zombiePrefab = spawn.werewolfPrefab = spawn.madScientistPrefab = zombie.gameObject;
            spawn.easyWaves1players = spawn.normalWaves1players = spawn.hardWaves1players = new[] { new BossWave { meleeEnemies = 1 } };
            spawn.easyRoars1players = spawn.normalRoars1players = spawn.hardRoars1players = new[] { new BossWave { meleeEnemies = 2 } };
            chicken.chickenDamage1p = 30f;
            chicken.bipedalEatDelay = chicken.feralEatDelay = 0.5f;
            chicken.chickenHolder = Child<Transform>(go, "Holder", 0f, 3f);
            rage.rageTime = 12f;
            rage.rageBar = new GameObject("Rage");
            rage.rageFill = new GameObject("Fill").transform;
            raiser.risingGravesTime = 1f;
            raiser.startGraves = new System.Collections.Generic.List<Grave> { graves[0] };
            raiser.normalGraves = new System.Collections.Generic.List<Grave> { graves[1] };
            raiser.hardGraves = new System.Collections.Generic.List<Grave> { graves[2] };

            var cine = Inactive("Teddy Bear Cinematic");
            intro = cine.AddComponent<TeddyBearIntro>();
            var end = cine.AddComponent<TeddyBearEnd>();
            bear.teddyBearEnd = end;
            end.whiteScreen = new GameObject("White").AddComponent<Image>();
            end.energyDeathParticles = new GameObject("Energy").AddComponent<ParticleSystem>();
            end.ghostMessages = new[] { new GhostMessages { messageList = { "msgEnd1", "msgEnd2" } } };
            popup = Add<TutorialPopup>("Balloon");
            popup.gameObject.AddComponent<RectTransform>();
            popup.panel = new GameObject("Panel");
            popup.panel.SetActive(false);
            popup.tutorialText = new GameObject("Text").AddComponent<Text>();
            popup.balloon = new GameObject("Tail").AddComponent<RectTransform>();
            On(popup);
            intro._tutorialPopup = popup;
            var ghost = intro.ghost = Add<GhostExpressions>("Ghost");
            ghost.ghostAnim = Child<Animator>(ghost.gameObject, "Anim");
            ghost.questionMark = new GameObject("?");
            ghost.exclamationMark = new GameObject("!");
            ghost.aura = new GameObject("Aura").AddComponent<ParticleSystem>();
            ghost.spr = ghost.gameObject.AddComponent<SpriteRenderer>();
            intro.ghostMessages = new[] { "a", "b", "c", "d" }.Select(m => new GhostMessages { messageList = { m } }).ToArray();
            var fog = Add<Fog>("Fog");
            Trigger(fog.gameObject, 2f, 2f);
            intro.fogs = new[] { fog };
            var holder = Add<BatteryHolder>("Battery Holder");
            holder.gameObject.AddComponent<SpriteRenderer>();
            holder.graves = new Grave[0];
            holder.timeToDischarge = 100f;
            On(holder);
            intro.interactables = new InteractableObject[] { holder };
            intro.locks = new[] { new GameObject("Lock") };
            intro.graves = graves.ToArray();
            intro.eggs = new EggIten[0];
            intro.teddyBear = bear;
            go.SetActive(true);
            cine.SetActive(true);
            Frames();
        }

        private GameObject Cannonball(Vector2 at)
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

        [Fact]
        public void SkippedIntroWakesTheBearWhichWalksThrowsAndHitsTheGateAndShieldsFromCannonballs()
        {
            BuildBossLevel(true);
            var state = bear.StateManager;
            Assert.Equal(BipedalStates.None, state.CurrentBipedalState);
            Assert.True(bear.lightningBear.gameObject.activeSelf);
            Assert.True(intro.fogs[0].gameObject.activeSelf);
            Assert.False(graves[0].gameObject.activeSelf);
            Seconds(3.8f);
            Assert.True(graves[0].gameObject.activeSelf);                     // risen with six lives
            Assert.True(graves[0].GetComponent<Animator>().GetBool("isRaising"));
            Assert.False(graves[1].gameObject.activeSelf);
            Seconds(1.9f);
            Assert.True(state.HasStarted);
            Assert.Equal(BipedalStates.Walking, state.CurrentBipedalState);

            Seconds(2.2f);
            Assert.Equal(BipedalStates.Idle, state.CurrentBipedalState);      // threw from range
            Assert.InRange(bear.transform.position.x, 3.5f, 4.5f);
            Seconds(0.6f);
            Assert.Equal(0.95f, CastleHealth, 3);
            Assert.Equal(5f, stats.BearDamage);

            bear.transform.position = new Vector3(8.5f, 0f, 0f);
            Seconds(1.2f);
            Assert.Equal(0.85f, CastleHealth, 3);                            // a melee blow of 10

            var ball = Cannonball(new Vector2(9.8f, 2f));                  // seen coming
            Frames();
            ball.transform.position = new Vector2(9f, 1.9f);                // and landing on the bear
            Frames();
            Assert.Equal(BipedalStates.Defending, state.CurrentBipedalState);
            Assert.True(bear.Anim.GetBool("isDefending"));
            Assert.True(bear.Life.shieldFX.activeSelf);
            Assert.Equal(6, bear.Life.CurrentNumberOfLives);
            Assert.Single(Object.FindObjectsOfType<Zombie>());                // a hit still calls an add
            Assert.Equal(1, stats.BearEnemiesSpawnedHit);
            Seconds(1.1f);
            Assert.False(bear.Life.IsDefending);                             // back to its gate and blows
            Assert.False(bear.Anim.GetBool("isDefending"));
            Assert.Equal(BipedalStates.Idle, state.CurrentBipedalState);
        }

        private RoastedChickenArea ChickenArea(float x, float width)
        {
            var area = Add<RoastedChickenArea>("Chicken Area");
            area.transform.position = new Vector3(x, 0f, 0f);
            Trigger(area.gameObject, width, 4f);
            On(area);
            return area;
        }

        /// <summary>A cannonball on the bear's downward ray, as one falling on its belly while it is vulnerable.</summary>
        private GameObject BallOnBelly() =>
            Cannonball((Vector2)bear.bearRaycastTr.position + bear.RaycastDirection * 1.1f);

        [Fact]
        public void BearLiftsAndEatsAChickenIsHitOnlyThenLosesALifeAndTurnsFeralRoaringAWave()
        {
            BuildBossLevel(true);
            Seconds(5.8f);
            var state = bear.StateManager;
            var miss = BallOnBelly();
            Frames(2);
            Assert.Equal(6, bear.Life.CurrentNumberOfLives);                  // walking, it is not vulnerable
            Object.Destroy(miss);
            Frames();

            var area = ChickenArea(3f, 8f);
            var chicken = Chicken(2.5f);
            Frames(2);
            Assert.Same(area, bear.Chicken.ChickenArea);
            Assert.Equal(BipedalStates.ChasingChicken, state.CurrentBipedalState);
            Seconds(1.5f);
            Assert.Equal(BipedalStates.Eating, state.CurrentBipedalState);
            Assert.True(chicken.IsBeingLifted);
            Assert.Same(bear.Chicken.chickenHolder, chicken.transform.parent);
            Seconds(0.5f);
            Assert.InRange(chicken.health, 1f, 60f);                          // bitten

            var ball = BallOnBelly();
            Frames();
            Assert.Equal(5, bear.Life.CurrentNumberOfLives);
            Assert.False(ball.GetComponent<Collider2D>().enabled);
            Assert.False(chicken.IsBeingLifted);
            Assert.Null(chicken.transform.parent);
            Assert.Equal(BipedalStates.TakingDamage, state.CurrentBipedalState);
            Assert.Single(Object.FindObjectsOfType<Zombie>());
            Assert.True(bear.Anim.GetBool("toFeral"));
            Seconds(2.1f);
            Assert.True(state.IsInFeralMode);
            Assert.Equal(FeralStates.Roaring, state.CurrentFeralState);
            Assert.True(bear.Rage.IsEnraged);
            Seconds(1.1f);
            Assert.Equal(2, stats.BearEnemiesSpawnedRoar);
            Assert.Contains(state.CurrentFeralState, new[] { FeralStates.ChasingChicken, FeralStates.Eating });
            Seconds(2f);
            Assert.True(bear.Rage.rageBar.activeSelf);
            Assert.Equal(3, Object.FindObjectsOfType<Zombie>().Length);       // one for the hit, two for the roar
            Assert.True(chicken == null);
            Assert.Equal(FeralStates.Idle, state.CurrentFeralState);           // ran to the gate and mauls it
            Assert.InRange(10f - bear.transform.position.x, 0f, 2f);
        }

        [Fact]
        public void FeralBearIsImmuneDigsToTheOtherLaneAndWhenItsRageRunsOutTurnsBackRaisingGraves()
        {
            BuildBossLevel(true);
            Seconds(5.8f);
            var state = bear.StateManager;
            bear.Life.CurrentNumberOfLives = 5;                                // hit once already
            ChickenArea(3f, 8f);
            var chicken = Chicken(3f);
            Frames(2);
            Assert.Equal(BipedalStates.ChasingChicken, state.CurrentBipedalState);
            BallOnBelly();                                                    // hit while it chases
            Seconds(8f);
            Assert.Equal(4, bear.Life.CurrentNumberOfLives);
            Assert.Equal(0f, bear.Life.lifeBars[4].fillAmount);
            Assert.True(state.IsInFeralMode);
            Assert.True(chicken == null);
            Assert.True(bear.transform.position.x > 7.5f);                    // mauling the gate
            Assert.True(stats.BearDamage >= 4f);

            var ball = Cannonball((Vector2)bear.transform.position + new Vector2(0f, 1f));
            Frames();
            Assert.True(bear.immuneSign.gameObject.activeSelf);
            Assert.False(ball.GetComponent<Collider2D>().enabled);
            Assert.Equal(4, bear.Life.CurrentNumberOfLives);
            Assert.Equal(FeralStates.Digging, state.CurrentFeralState);
            Seconds(2.1f);
            Assert.Equal(FeralStates.Climbing, state.CurrentFeralState);
            Assert.Equal(-7f, bear.transform.position.x, 3);                  // out on the other lane
            Assert.Same(farGate, bear.Movement.CurrentGate);
            Seconds(1.1f);
            Assert.Equal(FeralStates.Running, state.CurrentFeralState);
            Assert.True(bear.GetComponent<Rigidbody2D>().velocity.x < 0);

            Seconds(3f);                                                      // twelve seconds of rage are up
            Assert.False(bear.Rage.IsEnraged);
            Assert.Equal(FeralStates.Transforming, state.CurrentFeralState);
            Seconds(1.1f);
            Assert.True(state.IsInBipedalMode);
            Assert.Equal(BipedalStates.RisingGraves, state.CurrentBipedalState);
            Seconds(1.1f);
            Assert.True(graves[1].gameObject.activeSelf);                     // four lives: the normal graves
            Assert.False(graves[2].gameObject.activeSelf);
            Assert.False(bear.Anim.GetBool("isRisingGraves"));               // and back at the gate
            Assert.Equal(BipedalStates.Idle, state.CurrentBipedalState);
        }

        [Fact]
        public void BearLosingItsLastLifeDiesIntoTheTeddyBearEndWhoseGhostCompletesTheLevel()
        {
            BuildBossLevel(true);
            var data = Add<DataManager>("Data Manager");
            On(data);
            ui.levelCompleteNextButton = Add<CustomButton>("Next", ui.gameObject);
            ui.levelCompletePanel = Add<CanvasGroup>("Complete", ui.gameObject).gameObject;
            Menus();
            Seconds(5.8f);
            var zombie = Live(ZombiePrefab(), -5f);
            zombie.ForceStart(true, farGate.transform);
            bear.Life.CurrentNumberOfLives = 1;
            ChickenArea(3f, 8f);
            var chicken = Chicken(3f);
            Frames(2);
            BallOnBelly();
            Frames();
            Assert.Equal(BipedalStates.Dying, bear.StateManager.CurrentBipedalState);
            Assert.False(bear.enabled);
            Assert.True(graves[0].GetComponent<Animator>().GetBool("isLeaving"));
            Assert.False(graves[0].IsEnabled);
            Assert.True(zombie.Anim.GetBool("isSurrender") || zombie.Anim.GetBool("isDead"));
            Frames();
            Assert.True(bear.Anim.GetBool("isDead"));

            Seconds(8.6f);
            Assert.True(zombie.IsDead);
            Assert.True(chicken.health <= 0f);
            Assert.False(intro.fogs[0].GetComponent<Collider2D>().enabled);
            Assert.True(bear.whiteAura.activeSelf);
            Seconds(3.6f);
            Assert.True(intro.ghost.gameObject.activeSelf);
            Assert.True(popup.panel.activeSelf);
            Assert.Equal("msgEnd1", popup.tutorialText.text);
            popup.SendMessage("Advance");                                     // a player's confirm
            Assert.False(level.isComplete);
            popup.SendMessage("Advance");
            Assert.True(level.isComplete);
            Assert.True(ui.levelCompletePanel.activeSelf);
        }

        [Fact]
        public void TeddyBearIntroLocksTheLevelWhileTheGhostTalksThenWakesTheBearAndUnlocksPlay()
        {
            BuildBossLevel(false);
            var holder = (BatteryHolder)intro.interactables[0];
            Assert.True(holder.IsDisabled);
            Assert.True(intro.locks[0].activeSelf);
            Assert.False(graves[0].IsEnabled);
            Assert.False(intro.fogs[0].gameObject.activeSelf);
            Assert.False(intro.ghost.gameObject.activeSelf);

            Seconds(3.6f);
            Assert.True(intro.ghost.gameObject.activeSelf);
            Assert.Equal("a", popup.tutorialText.text);
            popup.SendMessage("Advance");                                     // each confirm moves the ghost on
            Assert.False(popup.panel.activeSelf);
            Seconds(3.6f);
            Assert.Equal("b", popup.tutorialText.text);
            popup.SendMessage("Advance");
            Seconds(3.1f);
            Assert.Equal("c", popup.tutorialText.text);
            Assert.False(bear.lightningBear.gameObject.activeSelf);
            popup.SendMessage("Advance");
            Assert.True(bear.lightningBear.gameObject.activeSelf);            // the bear wakes
            Seconds(0.6f);
            Assert.Equal("d", popup.tutorialText.text);
            Assert.True(popup.ignoreToggles);
            Assert.False(Prefs.Instance.TutorialPlayed);
            Seconds(1.1f);
            Assert.False(popup.panel.activeSelf);
            Assert.True(Prefs.Instance.TutorialPlayed);
            Assert.False(holder.IsDisabled);
            Assert.False(intro.locks[0].activeSelf);
            Assert.True(graves[0].IsEnabled);
            Assert.True(intro.fogs[0].gameObject.activeSelf);
            Seconds(4f);
            Assert.True(bear.StateManager.HasStarted);
        }

        private static void Menus()
        {
            var menus = Add<LevelMenuManager>("Level Menu Manager");
            Object.FindObjectOfType<EventSystem>().gameObject.AddComponent<UniversalInputModule>();
            menus.pauseScreenGo = Inactive("Pause");
            menus.pauseScreenGo.AddComponent<PauseScreen>();
            On(menus);
        }

        /// <summary>A player as its prefab holds it, with the parts the level's objects touch; added to the game's players.</summary>
        private PlayerBase Player(float x)
        {
            if (Object.FindObjectOfType<StatisticsSceneDetails>() == null)
            {
                On(Add<StatisticsSceneDetails>("Scene Details"));
                Menus();
            }
            var go = Inactive("Player");
            go.layer = 9;
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1f);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var player = go.AddComponent<PlayerBase>();
            go.AddComponent<PlayerStatistics>();
            var move = go.GetComponent<PlayerMove>();
            move.runEffect = Child<ParticleSystem>(go, "Run");
            move.characterSettings = ScriptableObject.CreateInstance<CharacterSettings>();
            var control = go.GetComponent<PlayerController>();
            control.groundCheck = Child<Transform>(go, "Feet", 0f, -0.5f);
            control.playerIndication = Child<Transform>(go, "Marker");
            var talk = go.GetComponent<PlayerCommunication>();
            talk.noneCraftSprite = new GameObject("None");
            talk.batterySprite = new GameObject("Battery");
            var interactions = go.GetComponent<PlayerInteractions>();
            interactions.defaultItemHolder = interactions.waitressItemHolder = interactions.itemHolder = Child<Transform>(go, "Holder", 0f, 1f);
            go.SetActive(true);
            GameManager.Instance.players.Add(player);
            return player;
        }

        private Item Battery(PlayerBase carrier)
        {
            var go = Inactive("Battery");
            go.AddComponent<PhotonView>();
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var item = go.AddComponent<Item>();
            item.itemID = ItemID.Battery;
            go.transform.SetParent(carrier.PlayerInteractions.itemHolder, false);
            go.SetActive(true);
            carrier.PlayerInteractions.Item = item;
            carrier.PlayerInteractions.IsCarrying = true;
            return item;
        }

        [Fact]
        public void FlatBatteryHolderRaisesItsGravesAndAPlayerPutsABatteryInToRechargeIt()
        {
            BuildLevel();
            var holder = Add<BatteryHolder>("Battery Holder");
            holder.gameObject.AddComponent<SpriteRenderer>();
            Trigger(holder.gameObject, 2f, 2f);
            holder.timeToDischarge = 2f;
            holder.graves = new[] { Grave(ZombiePrefab(), 6f), Grave(SkeletonPrefab(), 4f) };
            On(holder);
            Frames();
            Assert.True(holder.IsCharged);
            Seconds(1.5f);
            Assert.Null(Object.FindObjectOfType<Zombie>());
            Seconds(0.6f);
            Assert.False(holder.IsCharged);
            Assert.NotNull(Object.FindObjectOfType<Zombie>());
            Assert.NotNull(Object.FindObjectOfType<Skeleton>());
            Assert.Equal(2, stats.GraveyardsActivated);

            var player = Player(0.5f);
            var battery = Battery(player);
            Frames(5);
            Assert.Same(holder, player.PlayerInteractions.ObjectSelected);
            player.PlayerInteractions.Interact();                             // the interact button
            Frames();
            Assert.True(battery == null);
            Assert.False(player.PlayerInteractions.IsCarrying);
            Assert.Equal(1, player.PlayerStatistics.PlayerActions.BatteriesReplaced);
            Assert.True(holder.IsCharged);
            Seconds(1.5f);
            Assert.Single(Object.FindObjectsOfType<Zombie>());                // charged again: no more risen
        }
    }
}

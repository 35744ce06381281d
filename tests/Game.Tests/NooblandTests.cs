/*
 * Builds one-player Noobland level scenes by hand and steps time forward to check enemy movement,
 * attacks, buffs, debuffs and deaths, plus the statistics and UI counts they update. BuildLevel
 * loads a named scene and creates the game, UI, level and enemy managers, the statistics and two
 * gates at x = -10 and x = 10. It stores them in fields that the enemy factories and assertions
 * share. The factories Swordsman, Ogre, Turkey and Bullet assemble each object inactive, set its
 * fields and then activate it. Every test builds the level first; the cinematics pieces add a
 * speech balloon and keyboard player through PopupAndPlayer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class NooblandTests : World
    {
        private GameManager game;
        private UIManager ui;
        private LevelManager level;
        private EnemyManager enemies;
        private LevelStatistics stats;
        private Transform leftGate, rightGate;

        /// <summary>The objects of a one-player level scene that enemies touch: game and UI managers,
        /// the level and enemy managers, statistics and the two gates at x = ±10.</summary>
        private void BuildLevel(string scene, int enemyCount)
        {
            // The loaded scene gets a frame before the hand-built objects are added alongside it.
            SceneManager.LoadScene(scene);
            Frames();
            game = InactiveGameManager();
            On(game);
            // A single selected character, P1, makes this a one-player level.
            game.selectedCharacters.Add(Trainer(0, "P1"));
            On(Add<EventSystem>("EventSystem"));

            ui = InactiveLevelUI();
            On(ui);

            level = Add<LevelManager>("Level Manager");
            // Castle health starts at 100, so CastleHealth reads 0.9 after a 10-point hit and 0.8
            // after a 20-point one.
            level.p1Health = 100;
            enemies = level.gameObject.AddComponent<EnemyManager>();
            // The count behind the enemies-left text; the first test starts it at 2 and expects 1
            // after one death.
            enemies.EnemiesCount = enemyCount;
            stats = Add<LevelStatistics>("Statistics");
            // Only the right gate is flagged; enemies sent to leftGate walk with negative speed,
            // so speed 2 shows as -2 in the buff and honey tests.
            leftGate = Gate("Left Gate", -10f, false);
            rightGate = Gate("Right Gate", 10f, true);
            On(level, stats, leftGate, rightGate);
            Frames();
        }

        private static Transform Gate(string name, float x, bool right)
        {
            var gate = Add<Gate>(name);
            gate.rightGate = right;
            gate.gatesSprites = new Sprite[3];
            gate.debrisParticle = gate.gameObject.AddComponent<ParticleSystem>();
            gate.transform.position = new Vector3(x, 0f, 0f);
            return gate.transform;
        }

        /// <summary>An enemy as its prefab holds it: body without gravity, trigger collider, sprite, animator.</summary>
        private static T Enemy<T>(float x, int hp, float speed) where T : Enemy
        {
            var go = Inactive(typeof(T).Name);
            go.transform.position = new Vector3(x, 0f, 0f);
            // No gravity and a trigger collider keep enemies on the y = 0 line and let them
            // overlap gates, bullets and honey without physical pushes.
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<SpriteRenderer>();
            var enemy = go.AddComponent<T>();
            enemy.maxHP = hp;
            enemy.moveSpeed = speed;
            enemy.debris = new GameObject[0];
            return enemy;
        }

        private static Swordsman Swordsman(float x)
        {
            var s = Enemy<Swordsman>(x, 1, 2f);
            s.baseAttackRange = 1f;
            s.attackDamage = 10f;
            s.attackDelay = 1f;
            // The drip child starts inactive; the honey test expects it switched on while the
            // swordsman is slowed.
            s.honeyDripParticle = Inactive("Drip", s.gameObject);
            s.gameObject.SetActive(true);
            return s;
        }

        private float CastleHealth => level.uiManager._healthBar.healthbar.fillAmount;

        [Fact]
        public void SwordsmanWalksToItsGateAttacksAndDiesCountingTheKill()
        {
            BuildLevel("NB_01_ST_L1", 2);
            var swordsman = Swordsman(6f);
            // Heading right from x = 6 at speed 2 it is near x = 8 after one second, and with
            // attack range 1 it stops about one unit short of the gate at 10.
            swordsman.ForceStart(false, rightGate);
            // Marked buffed, so its hit also counts bannerman extra damage: the test expects 5 on
            // top of the 10 credited to the swordsman.
            swordsman.IsBuffed = true;
            var shot = new PlayerShot(1, 0, 0, 0, 0);

            Seconds(1f);
            Assert.InRange(swordsman.transform.position.x, 7.5f, 8.5f);
            Seconds(1.5f);
            Assert.True(swordsman.Anim.GetBool("isAttacking"));
            float x = swordsman.transform.position.x;
            Assert.InRange(10f - x, 0.7f, 1.3f);
            Frames(10);
            // The same x ten frames later shows it stands still while attacking.
            Assert.Equal(x, swordsman.transform.position.x);

            // Sent by name through SendMessage; after AttackEnd isAttacking is cleared, and it is
            // set again once the 1-second attack delay has passed.
            swordsman.SendMessage("Attack");
            swordsman.SendMessage("AttackEnd");
            Assert.Equal(0.9f, CastleHealth, 3);
            Assert.Equal(10f, stats.DamageBySwordsman);
            Assert.Equal(5f, stats.BannermanExtraDamage);
            Assert.False(swordsman.Anim.GetBool("isAttacking"));
            Seconds(1.1f);
            Assert.True(swordsman.Anim.GetBool("isAttacking"));

            // One damage against max HP 1 kills it. The melee kill is credited to the shot, the
            // count drops from 2 to 1 and the text follows. Within 3.5 seconds the object is
            // destroyed, which Unity's == null reports.
            swordsman.TakeDamage(1, shot);
            Frames();
            Assert.True(swordsman.IsDead);
            Assert.Equal(1, shot.MeleeEnemiesKilled);
            Assert.Equal(1, enemies.EnemiesCount);
            Assert.Equal("1", ui.enemiesLeftText.text);
            Seconds(3.5f);
            Assert.True(swordsman == null);
        }

        [Fact]
        public void BannermanBuffsTheSwordsmanNearHimForHisBuffTimeAndDiesAsSpecial()
        {
            BuildLevel("NB_01_ST_L1", 2);
            var swordsman = Swordsman(6f);
            // Both walk toward the left gate; the bannerman at x = 7 is one unit from the
            // swordsman at 6, within buffRadius 1.
            swordsman.ForceStart(true, leftGate);
            var bannerman = Enemy<Bannerman>(7f, 1, 2f);
            bannerman.honeyDripParticle = Inactive("Drip", bannerman.gameObject);
            bannerman.buffRadius = 1f;
            // 50 percent buffs: move speed -2 becomes -3 and attack delay 1 becomes 0.5, as
            // asserted after two frames.
            bannerman.moveSpeedBuff = bannerman.attackSpeedBuff = 50f;
            // After the 1-second BuffTime both values return to -2 and 1, while EnemiesBuffed
            // stays 1, so the count does not grow while the buff lasts.
            bannerman.BuffTime = 1f;
            bannerman.gameObject.SetActive(true);
            bannerman.ForceStart(true, leftGate);

            Frames(2);
            Assert.True(swordsman.IsBuffed);
            Assert.False(bannerman.IsBuffed);
            Assert.Equal(-3f, swordsman.moveSpeed);
            Assert.Equal(0.5f, swordsman.attackDelay, 3);
            Assert.Equal(1, stats.EnemiesBuffed);
            Seconds(1.1f);                    // out of his reach, the buff is over
            Assert.False(swordsman.IsBuffed);
            Assert.Equal(-2f, swordsman.moveSpeed);
            Assert.Equal(1f, swordsman.attackDelay, 3);
            Assert.Equal(1, stats.EnemiesBuffed);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            // A bannerman kill is counted as special, not melee.
            bannerman.TakeDamage(1, shot);
            Frames();
            Assert.True(bannerman.IsDead);
            Assert.Equal(1, shot.SpecialEnemiesKilled);
            Assert.Equal(0, shot.MeleeEnemiesKilled);
            Assert.Equal(1, enemies.EnemiesCount);
        }

        [Fact]
        public void HoneySlowsTheSwordsmanUntilItDries()
        {
            // With one enemy counted, the swordsman and the wax both sit at x = -6, so they
            // overlap from the first frame.
            BuildLevel("NB_01_ST_L1", 1);
            var swordsman = Swordsman(-6f);
            swordsman.ForceStart(true, leftGate);
            Assert.Equal(-2f, swordsman.moveSpeed);

            var wax = Add<Beeswax>("Beeswax");
            wax.gameObject.AddComponent<SpriteRenderer>();
            wax.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            wax.debuffText = Inactive("Debuff", wax.gameObject).transform;
            wax.debuffSprites = new SpriteRenderer[0];
            wax.transform.position = new Vector3(-6f, 0f, 0f);
            // A 50 percent nerf for 1 second: move speed -2 becomes -1 and attack delay 1 becomes
            // 1.5, and 2.5 seconds later both are restored.
            wax.duration = 1f;
            wax.nerfedMoveSpeed = 50f;
            wax.nerfedAttackSpeed = 50f;
            On(wax);
            Frames(2);

            Assert.True(swordsman.IsNerfedByHoney);
            Assert.Equal(-1f, swordsman.moveSpeed);
            Assert.Equal(1.5f, swordsman.attackDelay, 3);
            Assert.True(swordsman.honeyDripParticle.activeSelf);
            Seconds(2.5f);
            Assert.False(swordsman.IsNerfedByHoney);
            Assert.Equal(-2f, swordsman.moveSpeed);
            Assert.Equal(1f, swordsman.attackDelay, 3);
        }

        private Ogre Ogre(float x, Camera camera)
        {
            var ogre = Enemy<Ogre>(x, 2, 1f);
            ogre.attackRange = 1f;
            ogre.attackDamage = 20f;
            ogre.attackDelay = 2f;
            ogre.honeyDripParticle = Inactive("Drip", ogre.gameObject);
            // Loaded from Resources; after the first hit the test expects the animator to run this
            // controller.
            ogre.nakedAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Ogre Naked");
            ogre.gameObject.SetActive(true);
            return ogre;
        }

        [Fact]
        public void OgreAttacksOnItsDelayShakingTheCameraLosesItsArmourAndDies()
        {
            BuildLevel("NB_01_ST_L1", 2);
            var camera = Add<Camera>("Main Camera");
            camera.gameObject.AddComponent<CameraShake>();
            On(camera);
            var ogre = Ogre(8f, camera);
            // From x = 8 at speed 1 with attack range 1 it reaches attack distance within 1.5
            // seconds.
            ogre.ForceStart(false, rightGate);
            var shot = new PlayerShot(1, 0, 0, 0, 0);

            Seconds(1.5f);
            Assert.Equal(global::Ogre.EnemyStates.isAttacking, ogre.EnemyState);
            // The Attack message hits the castle for 20, leaving 0.8, and moves the camera through
            // CameraShake; 1.5 seconds after AttackEnd the camera is back at zero.
            ogre.SendMessage("Attack");
            Frames();
            Assert.NotEqual(Vector3.zero, camera.transform.localPosition);
            Assert.Equal(0.8f, CastleHealth, 3);
            Assert.Equal(20f, stats.DamageByMiniBoss);
            ogre.SendMessage("AttackEnd");
            // Attack delay 2: it is still idle 1.5 seconds after AttackEnd and attacking again
            // after 2.1.
            Seconds(1.5f);
            Assert.Equal(Vector3.zero, camera.transform.localPosition);
            Assert.Equal(global::Ogre.EnemyStates.isIdle, ogre.EnemyState);
            Seconds(0.6f);
            Assert.Equal(global::Ogre.EnemyStates.isAttacking, ogre.EnemyState);

            // Max HP 2: the first hit leaves it taking damage until DamageRecovery returns it to
            // walking, and the second kills it as a mini boss.
            ogre.TakeDamage(1, shot);
            Assert.Equal(global::Ogre.EnemyStates.isTakingDamage, ogre.EnemyState);
            Assert.Same(ogre.nakedAnimatorController, ogre.Anim.runtimeAnimatorController);
            ogre.SendMessage("DamageRecovery");
            Assert.Equal(global::Ogre.EnemyStates.isWalking, ogre.EnemyState);
            ogre.TakeDamage(1, shot);
            Frames();
            Assert.True(ogre.IsDead);
            Assert.Equal(1, shot.MiniBossesKilled);
            Assert.Equal(1, enemies.EnemiesCount);
        }

        /// <summary>The turkey at the centre (x = 0) with its spawn manager, parcel, health bar and
        /// particles; every enemy prefab is a swordsman, the easy wave two of them.</summary>
        private TrojanTurkey Turkey(int centrePasses = 2)
        {
            // The template swordsman is kept inactive, registered under the Noobland swordsman
            // path and set as all four enemy prefabs, so every spawned enemy is a Swordsman that
            // FindObjectsOfType can count.
            var prefab = Swordsman(0f).gameObject;
            prefab.SetActive(false);
            Resources.Register("Prefabs/Enemies/Noobland/Swordsman", prefab);
            enemies.basicMeleePrefab = enemies.basicRangedPrefab = enemies.miniBossPrefab = enemies.specialPrefab = prefab;

            var go = Inactive("Trojan Turkey");
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<SpriteRenderer>();
            var spawns = go.AddComponent<TrojanTurkeySpawnManager>();
            // One wave of two basic melee enemies serves every difficulty, so a centre spawn adds
            // two.
            spawns.easyWaves = new[] { new Wave { basicMelee = 2 } };
            spawns.normalWaves = spawns.hardWaves = spawns.easyWaves;
            var turkey = go.AddComponent<TrojanTurkey>();
            turkey.maxHP = 6;
            turkey.debris = new GameObject[0];
            // One speed per difficulty 0, 1 and 2; once Difficulty reaches 2 the test expects a
            // speed magnitude of 5.
            turkey.moveSpeeds = new[] { 3f, 4f, 5f };
            turkey.moveSpeed = 3f;
            turkey.dodgeMoveSpeed = 6;
            turkey.dodgeEffectArea = 1f;
            // The honey test sees the turkey hold its x for 0.8 seconds and report isUnstuck by
            // 1.2, around this 1-second value.
            turkey.slowEndTime = 1f;
            turkey.slowMoveSpeed = 50;
            turkey.centerSpawnIndex1p = centrePasses;
            turkey.previewManager = Inactive("Previews").AddComponent<TurkeyEnemyPreviewManager>();
            turkey.parcel = Inactive("Parcel", go).AddComponent<Animator>();
            turkey.parcel.gameObject.AddComponent<SpriteRenderer>();
            turkey.healthBarPanel = Inactive("Health Panel").AddComponent<CanvasGroup>();
            // Six life bars for the six hit points of maxHP.
            turkey.lifeBars = new Image[6];
            for (int i = 0; i < 6; i++) turkey.lifeBars[i] = Inactive("Life", turkey.healthBarPanel.gameObject).AddComponent<Image>();
            turkey.walkingOnHoneyPart = go.AddComponent<ParticleSystem>();
            // One particle system fills all of the turkey's particle slots.
            turkey.hitByHoneyPart = turkey.bigBlackSmokePart = turkey.woodenPart = turkey.walkingOnHoneyPart;
            turkey.smallBlackSmokePart = new[] { turkey.walkingOnHoneyPart };
            turkey.deadPieces = new[] { Inactive("Piece", go) };
            turkey.explosionAnimation = Inactive("Explosion", go);
            On(turkey.previewManager, turkey.parcel, turkey);
            Frames();
            return turkey;
        }

        private static T Bullet<T>(Vector3 position) where T : Bullet
        {
            var go = Inactive(typeof(T).Name);
            go.transform.position = position;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            go.AddComponent<SpriteRenderer>();
            var bullet = go.AddComponent<T>();
            bullet.hitParticle = Inactive("Hit", go);
            go.SetActive(true);
            return bullet;
        }

        [Fact]
        public void TrojanTurkeyWalksBetweenTheGatesAndSpawnsAWaveAtTheCentre()
        {
            BuildLevel("NB_11_ST_L11", 0);
            var turkey = Turkey();
            // BuildLevel got enemyCount 0, yet the test expects 100 here and 102 once the turkey
            // is spawning its two-swordsman wave.
            Assert.Equal(100, enemies.EnemiesCount);
            turkey.TurnOn();

            // Starting at x = 0 with speed 3, after 2.6 seconds it is past x = 7 and facing left.
            Seconds(2.6f);
            Assert.True(turkey.IsFacingLeft);
            Assert.True(turkey.transform.position.x > 7f);
            Seconds(2.5f);
            Assert.Equal(TrojanTurkey.EnemyStates.isSpawning, turkey.EnemyState);
            Assert.Equal(Vector2.zero, turkey.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(102, enemies.EnemiesCount);

            Seconds(5f);
            var spawned = Object.FindObjectsOfType<Swordsman>();
            Assert.Equal(2, spawned.Length);
            // The spawned enemies head for the left gate, the way the turkey walks on with
            // negative speed.
            Assert.All(spawned, s => Assert.Same(leftGate, s.Gate));
            Assert.Equal(2, stats.TurkeySpawnedEnemies);
            Assert.Equal(TrojanTurkey.EnemyStates.isWalking, turkey.EnemyState);
            Assert.True(turkey.moveSpeed < 0f);
        }

        [Fact]
        public void TrojanTurkeyDodgesABulletAboveItAndSticksInHoney()
        {
            BuildLevel("NB_11_ST_L11", 0);
            var turkey = Turkey(9);
            turkey.TurnOn();
            Seconds(1f);
            float x = turkey.transform.position.x;

            // A plain bullet 3.5 units above the turkey makes it dodge. It returns to the middle
            // at -6 from dodgeMoveSpeed 6, counted once in TurkeyDodge, and walks at -3 again 0.6
            // seconds later.
            var ball = Bullet<Bullet>(new Vector3(x, 3.5f, 0f));
            Frames();
            Assert.Equal(TrojanTurkey.EnemyStates.isReturningToMiddle, turkey.EnemyState);
            Assert.True(turkey.IsFacingLeft);
            Assert.Equal(-6f, turkey.moveSpeed);
            Assert.Equal(1, stats.TurkeyDodge);
            Object.Destroy(ball.gameObject);
            Seconds(0.6f);
            Assert.Equal(TrojanTurkey.EnemyStates.isWalking, turkey.EnemyState);
            Assert.Equal(-3f, turkey.moveSpeed);

            Seconds(0.5f);
            // A honey flask at the turkey's position sticks it without damage: velocity zero, HP
            // still 6 and TurkeyStunned at 1.
            Bullet<HoneyFlaskBullet>(turkey.transform.position);
            Frames(2);
            Assert.Equal(TrojanTurkey.EnemyStates.isStuck, turkey.EnemyState);
            Assert.Equal(Vector2.zero, turkey.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(1, stats.TurkeyStunned);
            Assert.Equal(6, turkey.currentHP);
            x = turkey.transform.position.x;
            Seconds(0.8f);
            Assert.Equal(x, turkey.transform.position.x);
            Seconds(0.4f);
            Assert.True(turkey.Anim.GetBool("isUnstuck"));
            // Sent by name after isUnstuck is set; the turkey walks again as soon as it returns.
            turkey.SendMessage("ReturningToNormal");
            Assert.Equal(TrojanTurkey.EnemyStates.isWalking, turkey.EnemyState);
        }

        [Fact]
        public void TrojanTurkeyLosesHealthOnlyToCannonballsGrowsHarderAndDiesOnItsNextCentrePass()
        {
            BuildLevel("NB_11_ST_L11", 0);
            var turkey = Turkey();
            turkey.endCinematics = EndCinematics();
            turkey.TurnOn();
            Seconds(0.5f);
            // A 3-damage shot through TakeDamage leaves HP at 6, since only cannonball bullets
            // lower it.
            turkey.TakeDamage(3, new PlayerShot(1, 0, 0, 0, 0));
            Assert.Equal(6, turkey.currentHP);

            // Six cannonballs take HP from 6 to 0, one each. Each ball's collider is disabled
            // after its hit, and Difficulty is 1 by the time HP is 4.
            for (int hp = 5; hp >= 0; hp--)
            {
                var ball = Bullet<CannonBallBullet>(turkey.transform.position);
                Frames(2);
                Assert.Equal(hp, turkey.currentHP);
                Assert.False(ball.GetComponent<Collider2D>().enabled);
                if (hp == 4) Assert.Equal(1, turkey.Difficulty);
            }
            // After a seventh ball HP stays 0 and Difficulty is 2 at speed 5. The dead turkey
            // keeps walking, and only after 4 more seconds is it disabled with isDead.
            Bullet<CannonBallBullet>(turkey.transform.position);
            Frames(2);
            Assert.Equal(0, turkey.currentHP);
            Assert.Equal(2, turkey.Difficulty);
            Assert.Equal(5f, Mathf.Abs(turkey.moveSpeed));
            Assert.True(turkey.IsDead);
            Assert.Equal(TrojanTurkey.EnemyStates.isWalking, turkey.EnemyState);

            Seconds(4f);
            Assert.Equal(TrojanTurkey.EnemyStates.isDisabled, turkey.EnemyState);
            Assert.True(turkey.Anim.GetBool("isDead"));
            // Five more seconds hide the sprite, show the explosion and bring out the end
            // cinematics ghost.
            Seconds(5f);
            Assert.False(turkey.GetComponent<SpriteRenderer>().enabled);
            Assert.True(turkey.explosionAnimation.activeSelf);
            Assert.True(turkey.endCinematics.ghost.gameObject.activeSelf);
        }

        private TutorialPopup popup;
        private PlayerBase player;

        /// <summary>The speech balloon, hidden, and the one keyboard player whose jump (Z) answers it.</summary>
        private void PopupAndPlayer()
        {
            // Kept in fields, so EndCinematics only creates the balloon and player when no test
            // has made them yet.
            popup = SpeechBalloon();
            player = InactiveKeyboardPlayer("Player");
            On(player);
            // Listed in the game manager so its Z jump can answer the balloon.
            game.players.Add(player);
        }

        private TurkeyEndCinematics EndCinematics()
        {
            if (popup == null) PopupAndPlayer();
            var end = Add<TurkeyEndCinematics>("End Cinematics");
            end._tutorialPopup = popup;
            end.ghost = Ghost();
            // Three ghost message groups holding three, one and two label keys.
            end.ghostMessages = new[] { Messages("lblEnd1", "lblEnd2", "lblEnd3"), Messages("lblEnd4"), Messages("lblEnd5", "lblEnd6") };
            end.medallion = Inactive("Medallion").transform;
            On(end);
            return end;
        }

        [Fact]
        public void TurkeyCinematicsSkipTheIntroSeenBeforeAndTurnTheTurkeyOn()
        {
            BuildLevel("NB_11_ST_L11", 0);
            ui.enemiesBar = Inactive("Bar", ui.gameObject);
            ui.infinitySymbol = Inactive("Infinity", ui.gameObject);
            // With the tutorial marked played the intro is skipped: in the first frame the turkey
            // is visible, the parcel unpacks and the infinity symbol shows.
            Prefs.Instance.TutorialPlayed = true;
            PopupAndPlayer();
            var turkey = Turkey();
            var intro = Add<TurkeyCinematics>("Cinematics");
            intro._tutorialPopup = popup;
            intro.ghost = Ghost();
            intro.turkey = turkey;
            intro.interactables = new InteractableObject[0];
            intro.locks = new GameObject[0];
            On(intro.ghost, intro);
            Frames();

            Assert.True(ui.infinitySymbol.activeSelf);
            Assert.True(turkey.GetComponent<SpriteRenderer>().enabled);
            Assert.True(turkey.parcel.GetBool("isUnpack"));
            // By 1.6 seconds the ghost is gone, the turkey is angry and walking past x = 0.5, and
            // the popup panel has not opened.
            Seconds(1.6f);
            Assert.False(intro.ghost.gameObject.activeSelf);
            Assert.True(turkey.Anim.GetBool("isAngry"));
            Assert.Equal(TrojanTurkey.EnemyStates.isWalking, turkey.EnemyState);
            Assert.True(turkey.transform.position.x > 0.5f);
            Assert.False(popup.panel.activeSelf);
        }
    }
}

/*
 * Plays through scenes of the Trollmeria level: trolls, ice witches and whale hunters walking on
 * the gate, water balloons that freeze and cannonballs that hit, braziers and a firepit that keep
 * workstations thawed, and Krampus's walk, teleports, dash, spells, death and end cinematic.
 * BuildLevel builds the one-player level every test starts from and stores the managers, health
 * bar, gate and ice prefab in fields that later helpers read. BuildKrampus adds a four-area lane
 * and Krampus on top of it. Objects are built inactive, given their fields, then activated. Tests
 * then advance time and read states, statistics, counts and the health bar fill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Trollmeria's enemies, braziers and Krampus, on a level built from the objects they touch.</summary>
    public class TrollmeriaTests : World
    {
        private LevelManager level;
        private EnemyManager enemies;
        private HealthBar health;
        private Gate gate;
        /// <summary>
        /// Inactive ice template that water balloons receive as icePrefab. BuildKrampus moves it to
        /// layer 12 with the lane areas.
        /// </summary>
        private GameObject icePrefab;
        private Krampus krampus;
        /// <summary>
        /// The four areas BuildKrampus lays out at x -6, -2, 2 and 6, in the order Krampus walks
        /// them.
        /// </summary>
        private List<AreaOfEffect> lane;
        private IconsRotation icons;

        /// <summary>
        /// A local Add that takes only a name. The component goes on a new, active object with no
        /// parent.
        /// </summary>
        private static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
        private static GameObject Go(string name) => new GameObject(name);
        private static ParticleSystem Particle() => Add<ParticleSystem>("Particle");
        /// <summary>
        /// Spells are created inactive and named after their type, so a test can set their fields
        /// before they are activated.
        /// </summary>
        private static T Spell<T>() where T : Component => Inactive(typeof(T).Name).AddComponent<T>();
        private static SpriteRenderer Description() => Inactive("Description").AddComponent<SpriteRenderer>();

        private static GameObject At(string name, float x, float y, GameObject parent = null)
        {
            var go = Inactive(name, parent);
            go.transform.position = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>
        /// Every box made here is a trigger, so enemies, areas and items overlap instead of pushing
        /// each other.
        /// </summary>
        private static BoxCollider2D Box(GameObject go, float w, float h)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(w, h); box.isTrigger = true;
            return box;
        }

        /// <summary>A one-player level: game, UI, level and enemy managers, statistics, a gate at x = 8 and the balloon's ice.</summary>
        private void BuildLevel()
        {
            var game = InactiveGameManager();
            game.gameObject.SetActive(true);
            // One selected character makes this a one-player level. Braziers then burn for their
            // one-player time.
            game.selectedCharacters.Add(new PlayerCharacter(0, "P1", default, Color.white, null, null, null, null, 0, "P1", null));

            var ui = Inactive("UI");
            health = ui.AddComponent<HealthBar>();
            health.healthbar = ui.AddComponent<Image>(); health.healthBarText = Add<Image>("Text");
            health.healthBarBg = Add<Image>("Bg"); health.healthBarLeak = Particle();
            var manager = ui.AddComponent<UIManager>();
            manager._healthBar = health;
            manager.enemiesLeftText = Add<Text>("Left"); manager.totalEnemiesText = Add<Text>("Total"); manager.timerText = Add<Text>("Timer");
            // Later, LevelMenus finds this EventSystem and adds the input module, so Tap reaches
            // the UI.
            Add<UnityEngine.EventSystems.EventSystem>("EventSystem");

            var lm = Inactive("Level Manager");
            level = lm.AddComponent<LevelManager>();
            // With 100 health, each 10 damage lowers the health bar fill by 0.1.
            level.p1Health = 100;
            enemies = lm.AddComponent<EnemyManager>();
            lm.AddComponent<LevelStatistics>(); lm.AddComponent<AchievementController>();

            var g = At("Gate", 8, 0);
            g.AddComponent<SpriteRenderer>();
            gate = g.AddComponent<Gate>();
            gate.gatesSprites = new Sprite[3]; gate.debrisParticle = Particle();

            // The ice stays an inactive 3 by 2 template, so only copies made by balloons appear in
            // the level.
            icePrefab = Inactive("Ice");
            icePrefab.AddComponent<SpriteRenderer>();
            icePrefab.AddComponent<BoxCollider2D>().size = new Vector2(3, 2);
            var ice = icePrefab.AddComponent<WaterBalloonIce>();
            ice.debuffSpriteTr = Inactive("Debuff", icePrefab).transform; ice.debuffSprites = new SpriteRenderer[0];

            ui.SetActive(true); lm.SetActive(true); g.SetActive(true);
            Frames();
            // Five enemies are registered, so one kill leaves the count at 4, as several tests
            // assert.
            enemies.AddEnemy(5);
        }

        /// <summary>An area of effect (a lane's landing zone) at x with its liquid surface underneath.</summary>
        private static AreaOfEffect Area(float x)
        {
            // A 3 by 3 trigger centred at x, y 0. Its surface is a 3 by 0.2 box 1.2 below the
            // centre, on layer 8.
            var a = At("Area " + x, x, 0);
            Box(a, 3, 3);
            var aoe = a.AddComponent<AreaOfEffect>();
            a.SetActive(true);
            var s = At("Surface " + x, x, -1.2f);
            s.layer = 8;                      // the liquid surface shots land on
            Box(s, 3, 0.2f);
            s.SetActive(true);
            return aoe;
        }

        /// <summary>Drops a water balloon (ice) or a cannonball onto the area and lets it land.</summary>
        private void Shoot(AreaOfEffect area, bool ice, PlayerShot shot = null)
        {
            // The projectile starts 0.8 above the area's centre and falls under default gravity.
            var go = At(ice ? "Balloon" : "Cannonball", area.transform.position.x, 0.8f);
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            go.AddComponent<SpriteRenderer>();
            if (ice)
            {
                var w = go.AddComponent<WaterBalloonBullet>();
                // The ice lasts durationTime 5. Tests wait 6 s before expecting a thaw.
                w.icePrefab = icePrefab; w.durationTime = 5; w.hitParticle = Go("Hit");
            }
            else
            {
                var c = go.AddComponent<CannonBallBullet>();
                // The PlayerShot passed in, if any, is credited with the kills this ball makes.
                c.damage = 1; c.Shot = shot; c.hitParticle = Go("Hit");
            }
            go.SetActive(true);
            // 0.6 s lets the projectile fall onto the surface and take effect. Tests assert right
            // after.
            Seconds(0.6f);
        }

        /// <summary>
        /// Built inactive on layer 11, without gravity so it stays at its y, with a 1 by 1 trigger,
        /// moveSpeed 2 and no debris. Spawn starts it.
        /// </summary>
        private T Enemy<T>(float x, int hp, float y = 0) where T : Enemy
        {
            var go = At(typeof(T).Name, x, y);
            go.layer = 11;
            go.AddComponent<Rigidbody2D>().gravityScale = 0;
            Box(go, 1, 1);
            go.AddComponent<SpriteRenderer>();
            var e = go.AddComponent<T>();
            e.maxHP = hp; e.moveSpeed = 2; e.debris = new GameObject[0];
            return e;
        }

        private T Spawn<T>(T e) where T : Enemy
        {
            e.gameObject.SetActive(true);
            // Sends the enemy toward the gate at x 8.
            e.ForceStart(false, gate.transform);
            return e;
        }

        private Troll Troll(float x, float y = 0)
        {
            var t = Enemy<Troll>(x, 3, y);
            // Range 2, 10 damage per hit and 1 s between attacks.
            t.attackRange = 2; t.attackDamage = 10; t.attackDelay = 1; t.defrostParticle = Particle();
            return Spawn(t);
        }

        [Fact]
        public void TrollWalksToTheGateAndHitsTheCastle()
        {
            BuildLevel();
            // Starting at x 0 with speed 2, after 4 s the troll has stopped to attack about its
            // range of 2 short of the gate, between x 5.5 and 6.5.
            var troll = Troll(0);
            Seconds(4);
            Assert.Equal(global::Troll.EnemyStates.isAttacking, troll.EnemyState);
            Assert.True(troll.Anim.GetBool("isAttacking"));
            Assert.InRange(troll.transform.position.x, 5.5f, 6.5f);

            troll.SendMessage("Attack");      // animation events
            troll.SendMessage("EndAttack");
            // Ten damage from 100 health leaves a fill of 0.9, counted under DamageByMiniBoss. The
            // troll then idles until its 1 s attack delay has passed.
            Assert.Equal(0.9f, health.healthbar.fillAmount, 3);
            Assert.Equal(10, LevelStatistics.Instance.DamageByMiniBoss);
            Assert.Equal(global::Troll.EnemyStates.isIdle, troll.EnemyState);
            Seconds(1.1f);
            Assert.Equal(global::Troll.EnemyStates.isAttacking, troll.EnemyState);
        }

        [Fact]
        public void BalloonFreezesTrollAndTheNextHitKillsIt()
        {
            BuildLevel();
            // Troll and area share x 2, so the balloon lands on it. Two frames let the troll
            // register inside the area first.
            var area = Area(2);
            var troll = Troll(2);
            Frames(2);
            Shoot(area, true);
            Assert.True(troll.IsFrozen);
            Assert.True(troll.Anim.GetBool("isFrozen"));
            // A frozen troll holds its x for a full second.
            float x = troll.transform.position.x;
            Seconds(1);
            Assert.Equal(x, troll.transform.position.x, 3);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            // A single hit of damage 1 kills the frozen troll, though currentHP only drops from 3
            // to 2. The kill is credited as a mini boss, and the count goes from 5 to 4.
            Shoot(area, false, shot);
            Assert.True(troll.IsDead);
            Assert.Equal(2, troll.currentHP);
            Assert.Equal(1, shot.MiniBossesKilled);
            Assert.Equal(4, enemies.EnemiesCount);
        }

        [Fact]
        public void TrollSlidesOnIceAndFleesWhenSurrendering()
        {
            BuildLevel();
            var troll = Troll(0);
            // Ice at x 4 lies in the troll's path from x 0. Once on it, the troll slides and its
            // moveSpeed reads 12 instead of 2.
            Shoot(Area(4), true);
            Seconds(0.5f);
            Assert.True(troll.Anim.GetBool("isSliding"));
            Assert.Equal(12, troll.moveSpeed, 3);

            // After surrendering, the troll moves left, away from the gate, with the fleeing
            // animation.
            troll.Surrender();
            Frames();
            Assert.Equal(global::Troll.EnemyStates.Surrender, troll.EnemyState);
            Assert.True(troll.GetComponent<Rigidbody2D>().velocity.x < 0);
            Assert.True(troll.Anim.GetBool("isFleeing"));
        }

        /// <summary>
        /// Adds the marker hand that Krampus's spells show over their targets. Tests read
        /// spellHandGo.activeSelf to see what was marked.
        /// </summary>
        private static KrampusSpellHand Hand(GameObject target)
        {
            var hand = target.AddComponent<KrampusSpellHand>();
            hand.spellHandGo = Go("Hand");
            hand.greenHandAnim = hand.spellHandGo.AddComponent<Animator>();
            return hand;
        }

        /// <summary>
        /// Braziers stand at y 6, the players' floor. burn is the one-player time in seconds before
        /// going out, and effectRadius 3 is how far they keep neighbours thawed.
        /// </summary>
        private static Brazier Brazier(float x, float burn = 2, bool hand = false)
        {
            var go = At("Brazier", x, 6);
            go.AddComponent<SpriteRenderer>();
            Box(go, 1, 1);
            var b = go.AddComponent<Brazier>();
            b.itemID = ItemID.Torch;
            b.timeToExtinguish1p = burn; b.timeToExtinguish2p = 4; b.effectRadius = 3;
            b.bar = Go("Bar").transform; b.barBackground = Go("Bar Background");
            b.fireAuraParticles = Particle(); b.fireParticles = Particle(); b.witchSpellSnow = Particle();
            b.fireAuraGameObject = Go("Aura"); b.offSmoke = Go("Smoke"); b.witchSpell = Go("Spell"); b.charcoal = Go("Charcoal");
            if (hand) Hand(go);
            go.SetActive(true);
            return b;
        }

        /// <summary>A workstation-like object that freezes unless a fire keeps it thawed.</summary>
        private static InteractableObject Neighbour(float x)
        {
            var go = At("Neighbour", x, 6);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PhotonView>();
            Box(go, 1, 1);
            var obj = go.AddComponent<InteractableObject>();
            var f = go.AddComponent<FreezingEffect>();
            f.freezingSpr = Add<SpriteRenderer>("Ice"); f.freezingBlueLayer = Add<SpriteRenderer>("Blue");
            f.freezingIceSprites = new Sprite[8];
            go.SetActive(true);
            return obj;
        }

        [Fact]
        public void IceWitchCastsOnABrazierIsFrozenThawedAndKilled()
        {
            BuildLevel();
            // A 30 s burn keeps the brazier lit through the whole test unless a spell puts it out.
            var brazier = Brazier(0, 30);
            var area = Area(4);
            area.isBeingTargeted = true;      // a cannon aims at it
            var witch = Enemy<IceWitch>(0, 1);
            witch.defrostParticle = Particle(); witch.spellParticle = Particle(); witch.spellParticle2 = Go("Spell 2");
            Spawn(witch).shadow = Go("Shadow");
            Frames();
            Assert.Equal(1, witch.transform.position.y, 3);   // floats

            // Within 3 s the witch stops between x 2.2 and 5.8 to cast. The spell links her to the
            // brazier and speeds its burn with a timerMultiplier of 1.5.
            Seconds(3);
            Assert.Equal(IceWitch.EnemyStates.isCastingSpell, witch.EnemyState);
            Assert.InRange(witch.transform.position.x, 2.2f, 5.8f);
            Assert.True(brazier.IsUnderSpell);
            Assert.Same(witch, brazier.IceWitch);
            Assert.Equal(1.5f, brazier.timerMultiplier);

            // Freezing her breaks the spell. Once the ice of durationTime 5 melts, the spell is on
            // again.
            Shoot(area, true);
            Assert.True(witch.IsFrozen);
            Assert.False(brazier.IsUnderSpell);
            Seconds(6);                       // the ice melts
            Assert.False(witch.IsFrozen);
            Assert.True(brazier.IsUnderSpell);

            var shot = new PlayerShot(1, 0, 0, 0, 0);
            // Killing her ends the spell for good, credits a special enemy and lowers the count
            // from 5 to 4.
            Shoot(area, false, shot);
            Assert.True(witch.IsDead);
            Assert.False(brazier.IsUnderSpell);
            Assert.Equal(1, shot.SpecialEnemiesKilled);
            Assert.Equal(4, enemies.EnemiesCount);
        }

        [Fact]
        public void WhaleHunterThrowsItsHarpoonAtTheGate()
        {
            BuildLevel();
            var hunter = Enemy<WhaleHunter>(2, 1);
            // Range 4 from x 2 lets the hunter attack well short of the gate. The harpoon is an
            // inactive template.
            hunter.attackRange = 4;
            hunter.attackDamage = 20;
            hunter.harpoonPrefab = Inactive("Harpoon").transform;
            hunter.harpoonPrefab.gameObject.AddComponent<SpriteRenderer>();
            Spawn(hunter);
            Seconds(2);
            Assert.Equal(WhaleHunter.EnemyStates.isAttacking, hunter.EnemyState);
            // The damage comes with the harpoon, not the throw. The fill stays at 1 until it
            // lands, then drops by 20 of 100 to 0.8.
            hunter.SendMessage("Attack");
            Assert.Equal(1f, health.healthbar.fillAmount);
            Seconds(0.6f);                    // the harpoon lands
            Assert.Equal(0.8f, health.healthbar.fillAmount, 3);
        }

        [Fact]
        public void WhaleHunterIsFrozenThawedAndKilled()
        {
            BuildLevel();
            var area = Area(2);
            var hunter = Enemy<WhaleHunter>(2, 2);
            // A short range and slow speed keep the hunter inside the area at x 2 while balloons
            // and balls land there.
            hunter.attackRange = 1;
            hunter.moveSpeed = 0.5f;
            hunter.defrostParticle = Particle();
            Spawn(hunter);
            Frames(2);
            Shoot(area, true);
            Assert.True(hunter.IsFrozen);
            Seconds(6);
            Assert.False(hunter.IsFrozen);
            // After thawing, the hunter keeps the moveSpeed of 0.5 it had before.
            Assert.Equal(0.5f, hunter.moveSpeed);

            // With 2 HP, the first cannonball on the frozen hunter only thaws it. The second kills
            // it and is credited as a ranged kill.
            var shot = new PlayerShot(1, 0, 0, 0, 0);
            Shoot(area, true);                // frozen again
            Shoot(area, false, shot);         // a hit thaws it
            Assert.False(hunter.IsFrozen);
            Assert.False(hunter.IsDead);
            Shoot(area, false, shot);
            Assert.True(hunter.IsDead);
            Assert.Equal(1, shot.RangedEnemiesKilled);
        }

        [Fact]
        public void BrazierBurnsDownFreezesItsNeighboursAndIsRelitWithATorch()
        {
            BuildLevel();
            // The neighbour at x 2 is inside the radius of 3 around the brazier at x 0, which
            // burns 2 s for one player.
            var neighbour = Neighbour(2);
            var brazier = Brazier(0);
            Seconds(1.5f);
            Assert.True(brazier.IsActive);
            Assert.False(neighbour.IsDisabled);
            // After 1.5 of 2 s, the bar's x scale is (2 − 1.5) / 2 = 0.25.
            Assert.Equal(0.25f, brazier.bar.localScale.x, 2);

            Seconds(0.6f);                    // 2 s for one player
            Assert.False(brazier.IsActive);
            Assert.True(brazier.charcoal.activeSelf);
            // Going out shows the charcoal and counts one unlit brazier. The neighbour freezes
            // about 3 s later.
            Assert.Equal(1, LevelStatistics.Instance.BraziersUnlit);
            Seconds(3.1f);
            Assert.True(neighbour.IsDisabled);

            // A keyboard player at x 0 on the brazier's floor, already carrying a torch.
            var player = Player(0);
            var torch = Inactive("Torch").AddComponent<Item>();
            torch.itemID = ItemID.Torch;
            player.PlayerInteractions.IsCarrying = true;
            player.PlayerInteractions.Item = torch;
            Frames(5);
            Tap(KeyCode.X);                   // interact
            // Relighting uses up the torch and credits the player with one lit brazier. The
            // neighbour thaws again.
            Assert.True(brazier.IsActive);
            Assert.Null(player.PlayerInteractions.Item);
            Assert.Equal(1, player.PlayerStatistics.PlayerActions.BraziersLit);
            Seconds(3.1f);
            Assert.False(neighbour.IsDisabled);

            brazier.SpellEffect(2);           // the witch's spell
            // After SpellEffect with 2, the brazier goes out within 1.1 s.
            Seconds(1.1f);
            Assert.False(brazier.IsActive);
        }

        [Fact]
        public void FirepitKeepsItsNeighboursThawed()
        {
            BuildLevel();
            // The neighbour at x 2 is within the firepit's radius of 3 and stays thawed. The one
            // at x 20 freezes.
            var near = Neighbour(2);
            var far = Neighbour(20);
            var pit = At("Firepit", 0, 6);
            pit.AddComponent<SpriteRenderer>();
            pit.AddComponent<Firepit>().effectRadius = 3;
            pit.SetActive(true);
            Seconds(3.5f);
            Assert.False(near.IsDisabled);
            Assert.True(far.IsDisabled);
        }

        /// <summary>Krampus at x = -8 on a lane of four areas (x = -6, -2, 2, 6) before the gate, with his spells.</summary>
        private void BuildKrampus(int lives = 6, params KrampusSpell[] spells)
        {
            BuildLevel();
            // Four areas between Krampus at x -8 and the gate at x 8, 4 units apart.
            lane = new List<AreaOfEffect> { Area(-6), Area(-2), Area(2), Area(6) };
            icons = Inactive("Icons").AddComponent<IconsRotation>();
            icons.revertIcon = Add<SpriteRenderer>("Revert").transform; icons.brazierIcon = Add<SpriteRenderer>("Brazier").transform;
            icons.cannonIcon = Add<SpriteRenderer>("Cannon").transform; icons.controlIcon = Add<SpriteRenderer>("Control").transform;

            var go = At("Krampus", -8, 0);
            go.AddComponent<Rigidbody2D>().gravityScale = 0;
            Box(go, 1, 1);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            krampus = go.AddComponent<Krampus>();
            krampus.numberOfLives = lives;
            // Crash and lane teleport take 1 s, stun and freeze 2 s, and the sky teleport 3 s. The
            // tests' waits are sized from these.
            krampus.crashTime = krampus.teleportToLaneTime = 1; krampus.stunTime = krampus.freezeTime = 2; krampus.teleportToSkyTime = 3;
            krampus.rightHornBreak = Inactive("Right Horn", go); krampus.leftHornBreak = Inactive("Left Horn", go);
            var move = go.AddComponent<KrampusMovement>();
            // Krampus walks two areas before teleporting, at speed 3, and slips at 6.
            move.numberOfAreasToWalk = 2; move.moveSpeed = 3; move.slipSpeed = 6;
            move.slipParticle = Inactive("Slip", go).AddComponent<ParticleSystem>(); move.impactParticles = new ParticleSystem[0];
            move.surfaceGate = gate; move.areaOfEffects = lane;
            // The sky point at y 10 is where Krampus casts.
            go.AddComponent<KrampusTeleport>().teleportTr = At("Sky", 0, 10).transform;
            var cast = go.AddComponent<KrampusCast>();
            cast.iconsRotation = icons; cast.spells = new List<KrampusSpell>();
            var dash = go.AddComponent<KrampusDash>();
            dash.dashSpeed = 2;
            // The dash trigger sits 2.5 ahead of Krampus and is 4 wide, so a ball falling on the
            // next area enters it. Collisions between layer 12 (areas and ice) and 13 are ignored,
            // so only shots set it off.
            var trigger = At("Dash Trigger", 0, 0, go);
            trigger.transform.localPosition = new Vector3(2.5f, 0, 0);
            Box(trigger, 4, 1);
            trigger.layer = 13;               // the scene's layer matrix: the dash trigger sees the shots only
            foreach (var a in lane) a.gameObject.layer = 12;
            icePrefab.layer = 12;
            Physics2D.IgnoreLayerCollision(12, 13);
            (dash.trigger = trigger.AddComponent<KrampusDashTrigger>()).krampus = krampus;
            trigger.SetActive(true);
            go.AddComponent<KrampusCollisions>();
            go.SetActive(true);

            // With no spells given, one plain KrampusSpell is used.
            foreach (var spell in spells.Length == 0 ? new[] { Spell<KrampusSpell>() } : spells)
            {
                spell.krampus = krampus; spell.spellDescription = Description();
                // Every spell gets probability 1, a 0.5 s precast and a 1 s cast. Tests wait 0.6 s
                // for the precast and 1 s more for the cast.
                spell.probability = spell.castTime = 1; spell.precastTime = 0.5f;
                cast.spells.Add(spell);
                spell.gameObject.SetActive(true);
            }
        }

        [Fact]
        public void KrampusWalksTeleportsToTheSkyCastsAndReturnsToALane()
        {
            // Krampus idles until StartWalking. After 3.5 s more walking he passes the third area
            // and teleports to the sky for 3 s, then casts at y 10 with the icons shown.
            BuildKrampus();
            Seconds(1);
            Assert.Equal(KrampusState.Idle, krampus.CurrentState);
            krampus.StartWalking();           // the intro is over
            Seconds(1);
            Assert.Equal(KrampusState.Walking, krampus.CurrentState);
            Seconds(3.5f);                    // past the third area
            Assert.Equal(KrampusState.TeleportingToSky, krampus.CurrentState);
            Seconds(3);
            Assert.Equal(KrampusState.Casting, krampus.CurrentState);
            Assert.Equal(10, krampus.transform.position.y, 1);
            Frames();
            Assert.True(icons.gameObject.activeSelf);
            Seconds(1.6f);
            // About 1.6 s later the cast ends and he teleports back. After 3.1 s he walks again at
            // y 0.5 beside one of the lane areas, with the icons hidden.
            Assert.Equal(KrampusState.TeleportingToLane, krampus.CurrentState);
            Seconds(3.1f);
            Assert.Equal(KrampusState.Walking, krampus.CurrentState);
            Assert.False(icons.gameObject.activeSelf);
            Assert.Equal(0.5f, krampus.transform.position.y, 2);
            Assert.Contains(lane, a => Mathf.Abs(a.transform.position.x - krampus.transform.position.x) < 1f);
        }

        [Fact]
        public void KrampusDashesFromAShotSlipsOnIceCrashesAndLosesAHorn()
        {
            BuildKrampus();
            Shoot(lane[2], true);             // ice on the third area
            krampus.StartWalking();
            Frames(2);
            Shoot(lane[1], false);            // falls into the dash trigger
            Assert.Equal(KrampusState.Dashing, krampus.CurrentState);
            Assert.True(krampus.IsInvulnerable);
            Seconds(0.6f);
            Assert.Equal(KrampusState.Walking, krampus.CurrentState);
            Assert.Same(lane[1], krampus.Teleport.CurrentAoeBeingWalked);    // dashed one area ahead

            // Reaching the ice on lane[2] makes him slip for 1 s, then crash for 1 s. He ends
            // stunned near x 4.5.
            Seconds(0.5f);
            Assert.Equal(KrampusState.Slipping, krampus.CurrentState);
            Seconds(1);
            Assert.Equal(KrampusState.Crashing, krampus.CurrentState);
            Seconds(1.1f);
            Assert.Equal(KrampusState.Stunned, krampus.CurrentState);
            Assert.Equal(4.5f, krampus.transform.position.x, 1);

            Shoot(lane[3], true);             // a balloon freezes him where he lies
            Assert.Equal(KrampusState.Frozen, krampus.CurrentState);
            // Lives are set to 5 before the hit, so it leaves 4. The right horn break appears,
            // then comes off Krampus as he teleports away.
            krampus.CurrentNumberOfLives = 5;
            Shoot(lane[3], false);            // and a cannonball hits
            Assert.Equal(4, krampus.CurrentNumberOfLives);
            Assert.Equal(KrampusState.TakingDamage, krampus.CurrentState);
            Seconds(0.5f);
            Assert.True(krampus.rightHornBreak.activeSelf);
            Seconds(0.6f);
            Assert.Equal(KrampusState.TeleportingToSky, krampus.CurrentState);
            Assert.Null(krampus.rightHornBreak.transform.parent);
        }

        /// <summary>
        /// Runs once per scene: later calls return at once when a LevelMenuManager already exists.
        /// It needs the EventSystem that BuildLevel created.
        /// </summary>
        private static void LevelMenus()
        {
            if (LevelMenuManager.Instance != null)
                return;
            Object.FindObjectOfType<UnityEngine.EventSystems.EventSystem>().gameObject.AddComponent<UniversalInputModule>();
            var menus = Inactive("Level Menus");
            var pause = Inactive("Pause");    // shown when paused
            pause.AddComponent<PauseScreen>();
            menus.AddComponent<LevelMenuManager>().pauseScreenGo = pause;
            menus.SetActive(true);
        }

        /// <summary>A keyboard player at x on the upper floor, in the game's players as SpawnCharacters puts it.</summary>
        private static PlayerBase Player(float x)
        {
            // Players stand at y 6, the floor of the braziers, cannons and items, with gravity
            // off.
            var go = At("Player", x, 6);
            Box(go, 0.5f, 1);
            var player = go.AddComponent<PlayerBase>();
            go.AddComponent<PlayerStatistics>();
            go.GetComponent<Rigidbody2D>().gravityScale = 0;
            player.PlayerInput.playerNumber = PlayerNumber.Keyboard;
            player.PlayerMove.runEffect = Particle();
            player.PlayerMove.characterSettings = ScriptableObject.CreateInstance<CharacterSettings>();
            player.PlayerController.groundCheck = Go("Ground").transform; player.PlayerController.playerIndication = Go("Mark").transform;
            player.PlayerInteractions.itemHolder = Go("Holder").transform;
            // The hand lets the axis spell mark this player.
            Hand(go);
            LevelMenus();
            go.SetActive(true);
            // Added to GameManager's players so spells and menus find it.
            GameManager.Instance.players.Add(player);
            return player;
        }

        /// <summary>The end cinematic's objects and the level-complete screen it leads to.</summary>
        private static KrampusEnd BuildEnd(UIManager ui)
        {
            // The complete screen gets a CanvasGroup, three buttons and three cheer slots. Its
            // first selected button is Next.
            LevelMenus();
            Add<DataManager>("Data Manager");
            ui.levelCompletePanel = Inactive("Level Complete");
            ui.levelCompletePanel.AddComponent<CanvasGroup>();
            ui.levelCompleteNextButton = Add<CustomButton>("Next");
            ui.levelCompleteNextButton.transform.SetParent(ui.levelCompletePanel.transform);
            ui.levelCompleteFirstButton = ui.levelCompleteNextButton.gameObject;
            ui.levelCompleteRestartButton = Add<CustomButton>("Restart"); ui.levelCompleteExitButton = Add<CustomButton>("Exit");
            for (int i = 0; i < 3; i++)
                ui.playerCheerSlots.Add(Add<Animator>("Cheer"));

            var popup = Inactive("Popup");
            popup.AddComponent<RectTransform>();
            var tp = popup.AddComponent<TutorialPopup>();
            tp.panel = Inactive("Panel", popup); tp.tutorialText = Add<Text>("Text"); tp.balloon = Add<RectTransform>("Balloon");
            popup.SetActive(true);
            var end = Inactive("End").AddComponent<KrampusEnd>();
            end._tutorialPopup = tp;
            end.ghost = Inactive("Ghost").AddComponent<GhostExpressions>();
            end.ghost.ghostAnim = end.ghost.gameObject.AddComponent<Animator>();
            end.ghost.exclamationMark = Go("!");
            end.krampusBagAnim = Inactive("Bag").AddComponent<Animator>();
            end.krampusBagAnim.gameObject.AddComponent<KrampusSpawn>();
            end.crown = Inactive("Crown").transform;
            // Two message lists: the first shows when the ghost arrives, the second after the
            // crown appears.
            end.ghostMessages = new[] { new GhostMessages(), new GhostMessages() };
            end.ghostMessages[0].messageList.Add("Free at last");
            end.ghostMessages[1].messageList.Add("The crown is mine");
            end.gameObject.SetActive(true);
            return end;
        }

        [Fact]
        public void KrampusLandsOnIceIsHitAndDiesIntoTheEndThatCompletesTheLevel()
        {
            // One life, so a single hit kills Krampus.
            BuildKrampus(1);
            var end = krampus.krampusEnd = BuildEnd(UIManager.Instance);
            var troll = Troll(-6, 20);        // on another lane
            Player(20);                       // one player plays two characters
            // The second player is Unassigned, so only one takes keyboard input.
            Player(22).PlayerInput.playerNumber = PlayerNumber.Unassigned;
            krampus.StartWalking();
            // 4.5 + 3 + 1.6 s follows the walk, sky teleport and cast of the walking test, ending
            // as he teleports back to a lane.
            Seconds(4.5f + 3 + 1.6f);
            Assert.Equal(KrampusState.TeleportingToLane, krampus.CurrentState);
            Frames();
            // The landing area is chosen during the teleport. A balloon dropped there freezes him
            // when he lands about 2.6 s later.
            var landing = krampus.Teleport.SelectedAoeDuringTeleport;
            Shoot(landing, true);
            Seconds(2.6f);
            Assert.Equal(KrampusState.Frozen, krampus.CurrentState);

            Shoot(landing, false);
            Assert.True(krampus.IsDead);
            Shoot(Area(krampus.transform.position.x + 2.5f), false);   // a ball through his dash area
            Assert.Equal(KrampusState.Dead, krampus.CurrentState);
            // Krampus's death makes the troll surrender.
            Assert.Equal(global::Troll.EnemyStates.Surrender, troll.EnemyState);
            Seconds(4.6f);                    // the hero comes and talks
            Assert.True(end.ghost.gameObject.activeSelf);
            Assert.Equal("Free at last", end._tutorialPopup.tutorialText.text);

            // Each confirm moves the cinematic on. After the last one the level empties its enemy
            // count to 0, is marked complete and shows its complete panel.
            Tap(KeyCode.Z);                   // a player's confirm
            Seconds(7.1f);
            Assert.True(end.crown.gameObject.activeSelf);
            Assert.Equal("The crown is mine", end._tutorialPopup.tutorialText.text);
            Tap(KeyCode.Z);
            Seconds(2.6f);
            Assert.Equal(0, enemies.EnemiesCount);
            Assert.True(level.isComplete);
            Assert.True(UIManager.Instance.levelCompletePanel.activeSelf);
        }

        [Fact]
        public void KrampusCastsAWeightedSpellShownOnTheIconsAndPutsOutTheBraziers()
        {
            var never = Spell<KrampusSpell>();
            var spell = Spell<BrazierExtinguishSpell>();
            BuildKrampus(6, never, spell);
            // A probability of 0 keeps the weighted choice from ever picking this spell, so
            // BrazierExtinguishSpell is cast.
            never.probability = 0;
            // With spellId 1, the icons end at an angle of 7.85 after the cast.
            spell.spellId = 1;
            var braziers = new[] { Brazier(-3, 30, true), Brazier(3, 30) };
            var hand = braziers[0].GetComponent<KrampusSpellHand>();
            Frames();
            krampus.CurrentState = KrampusState.Casting;  // up in the sky
            Frames();
            Assert.Same(spell, krampus.Cast.CurrentSpell);
            Assert.True(icons.gameObject.activeSelf);

            // During the precast, only the brazier built with a hand shows it.
            Seconds(0.6f);                    // precast: the hands mark the braziers
            Assert.True(krampus.Cast.WasSpellPrecasted);
            Assert.True(hand.spellHandGo.activeSelf);
            Seconds(1);                       // cast
            // Both braziers go out together, counted as 2 by KrampusBraziers, and Krampus heads
            // back to the lane.
            Assert.All(braziers, b => Assert.True(!b.IsActive && b.charcoal.activeSelf));
            Assert.Equal(2, LevelStatistics.Instance.KrampusBraziers);
            Assert.Equal(KrampusState.TeleportingToLane, krampus.CurrentState);
            Assert.Same(spell.spellDescription, icons.SpellDescription);
            Assert.Equal(7.85f, icons.angle, 2);
            Assert.True(spell.spellDescription.gameObject.activeSelf);
            Seconds(0.5f);                    // the hand shows for 1.5 s
            Assert.False(hand.spellHandGo.activeSelf);
        }

        private static UpgradableItem Cannonball(float x, int upgrades)
        {
            var go = At("Cannonball Item", x, 6);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody2D>().gravityScale = 0;
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            go.AddComponent<SpriteRenderer>();
            var item = go.AddComponent<UpgradableItem>();
            item.itemID = ItemID.CannonBall; item.upgradesVariables = new[] { new UpgradableItem.UpgradeVariables() };
            go.SetActive(true);
            // The upgrade level is set after activation.
            item.UpgradesIndex = upgrades;
            return item;
        }

        [Fact]
        public void ItemSpellsDowngradeTheItemsAroundOneCursedItemOrAllItems()
        {
            var selector = Spell<ItemDowngradeSpellSelector>();
            var circle = Spell<CircularAreaItemSpell>();
            circle.specificAreaRadius = 2;
            circle.spellAreaPrefab = Inactive("Spell Area");
            var all = Spell<AllItemsSpell>();
            // The selector first has only the circular variation. The test later swaps in the
            // all-items one.
            selector.itemSpellVariations = new List<ItemDowngradeSpell> { circle };
            BuildKrampus(6, selector);
            foreach (var v in new ItemDowngradeSpell[] { circle, all })
            {
                v.krampus = krampus;
                v.spellDescription = Description();
                v.gameObject.SetActive(true);
            }
            // Two upgraded cannonballs at x 0 and 1 lie within the circle's radius of 2 around the
            // cursed one. The one at x 10 does not.
            var near = new[] { Cannonball(0, 2), Cannonball(1, 2) };
            var far = Cannonball(10, 0);
            Frames();

            krampus.CurrentState = KrampusState.Casting;
            Seconds(0.6f);
            Assert.True(near[0].IsUnderSpell);
            Assert.NotNull(near[0].transform.Find("Spell Area(Clone)"));
            Seconds(1);
            // The circle turns both near items to MeltedOre and marks its area with a clone of the
            // spell area object. The far item is untouched.
            Assert.All(near, i => Assert.Equal(ItemID.MeltedOre, i.itemID));
            Assert.False(near[0].IsUnderSpell);
            Assert.Equal(ItemID.CannonBall, far.itemID);
            Assert.Equal(KrampusState.TeleportingToLane, krampus.CurrentState);

            selector.itemSpellVariations[0] = all;
            Seconds(1);                       // the icons go
            krampus.CurrentState = KrampusState.Casting;
            Seconds(1.6f);
            // The all-items spell then hits all three: the near items go from MeltedOre to Ore,
            // and the far one to MeltedOre.
            Assert.All(near, i => Assert.Equal(ItemID.Ore, i.itemID));
            Assert.Equal(ItemID.MeltedOre, far.itemID);
            // Five items in all: two from the circle cast plus three from the second cast.
            Assert.Equal(5, LevelStatistics.Instance.KrampusItems);
        }

        private static CannonBase Cannon(string name, float angle, AreaOfEffect aim)
        {
            // Each cannon is an inactive child of its own base object.
            var go = Inactive(name, Go(name + " Base"));
            go.transform.rotation = Quaternion.Euler(0, 0, angle);
            go.AddComponent<SpriteRenderer>(); go.AddComponent<PhotonView>(); go.AddComponent<Animator>();
            var cannon = go.AddComponent<CannonBase>();
            cannon.CannonStates.dirtyIcon = Go("Dirty");
            cannon.CannonShot.areaOfEffect = aim;
            Hand(go);
            go.SetActive(true);
            return cannon;
        }

        [Fact]
        public void CannonRotationSpellSwapsTheAimOfTheMarkedCannons()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("TM Test");
            Frames();
            var spell = Spell<CannonRotationSpell>();
            BuildKrampus(6, spell);
            var upper = spell.upperCannons = new List<CannonBase> { Cannon("Upper_1", 10, lane[0]), Cannon("Upper_2", 20, lane[1]) };
            var lower = spell.lowerCannons = new List<CannonBase> { Cannon("Lower_1", 30, lane[2]), Cannon("Lower_2", 40, lane[3]) };
            Frames();

            krampus.CurrentState = KrampusState.Casting;
            Seconds(0.6f);
            // One group is chosen at cast, upper or lower. The test finds it by the first upper
            // cannon's hand and expects both cannons of that group marked.
            var marked = upper[0].GetComponent<KrampusSpellHand>().spellHandGo.activeSelf ? upper : lower;
            var other = marked == upper ? lower : upper;
            Assert.True(marked[1].GetComponent<KrampusSpellHand>().spellHandGo.activeSelf);
            Assert.False(other[0].GetComponent<KrampusSpellHand>().spellHandGo.activeSelf);
            var aims = new[] { marked[0].CannonShot.areaOfEffect, marked[1].CannonShot.areaOfEffect };
            var angles = new[] { marked[0].transform.eulerAngles.z, marked[1].transform.eulerAngles.z };
            var otherAim = other[0].CannonShot.areaOfEffect;

            Seconds(1);
            // Within the marked pair, the aims and z angles swap. The other group keeps its aims,
            // and the cast counts once under KrampusCannons.
            Assert.Same(aims[1], marked[0].CannonShot.areaOfEffect);
            Assert.Same(aims[0], marked[1].CannonShot.areaOfEffect);
            Assert.Equal(angles[1], marked[0].transform.eulerAngles.z, 1);
            Assert.Equal(angles[0], marked[1].transform.eulerAngles.z, 1);
            Assert.Same(otherAim, other[0].CannonShot.areaOfEffect);
            Assert.Equal(1, LevelStatistics.Instance.KrampusCannons);
        }

        [Fact]
        public void InvertAxisSpellCursesOnePlayerOfThree()
        {
            var spell = Spell<PlayerAxisSpell>();
            BuildKrampus(6, spell);
            var players = new[] { Player(-2), Player(0), Player(2) };
            Frames();
            krampus.CurrentState = KrampusState.Casting;
            Seconds(1.6f);
            // Exactly one of the three players is cursed, is marked by its hand and is counted
            // under KrampusPlayers.
            var cursed = System.Array.FindAll(players, p => p.PlayerMove.IsCursedByKrampus);
            Assert.Single(cursed);
            Assert.True(cursed[0].GetComponent<KrampusSpellHand>().spellHandGo.activeSelf);
            Assert.Equal(1, LevelStatistics.Instance.KrampusPlayers);
        }
    }
}

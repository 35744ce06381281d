/*
 * Drives level play end to end on a level scene assembled in code. Each test calls Play, which
 * sets up a game manager with the chosen characters, registers the character prefab, and registers
 * a builder for the level scene that makes its managers, four spawn points, a floor and whatever
 * the test's build delegate adds. Scene objects are created inactive and gathered in sceneObjects,
 * then switched on together after build returns, followed by the levelReady callbacks; objects
 * left off that list stay inactive and serve as prefabs registered under resource paths. The
 * helpers that make stations, items, areas, bullets, effects and enemies fix their sizes and
 * positions, so the numbers in the asserts follow from them. For example, a 3-wide area at x 4
 * covers x 2.5 to 5.5. Tests then feed keys, pad values and elapsed time, and assert on
 * velocities, held items, station states, enemy health and level completion.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static PlayerNumber;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Playing a level, on a level scene built from the objects each case touches.</summary>
    public class LevelPlayTests : World
    {
        /// <summary>
        /// Physics layer index shared by the floor, the ground-check mask (1 &lt;&lt; 12 = 4096)
        /// and the spawner test's wall, so ground detection only sees those colliders.
        /// </summary>
        private const int Ground = 12;
        /// <summary>
        /// Tests that need another realm assign this before calling Play, because Play registers
        /// its builder under this name and then loads it.
        /// </summary>
        private string scene = "NB_01_ST_L1";
        /// <summary>
        /// Both are assigned during Play: game before the scene loads, level inside the scene
        /// builder, so level is null until the builder has run.
        /// </summary>
        private GameManager game;
        private LevelManager level;
        /// <summary>
        /// Inactive objects that belong in the scene; the builder activates all of them after build
        /// returns, so components on them wake only once every test-made object exists and is
        /// wired.
        /// </summary>
        private readonly List<GameObject> sceneObjects = new List<GameObject>();
        /// <summary>
        /// Callbacks run after the scene objects are active; Foe adds to it, so a walking enemy is
        /// started only once the level is up.
        /// </summary>
        private Action levelReady;

        /// <summary>The GameManager with the chosen characters, the character prefab, and the level scene (its managers,
        /// spawn points, pause menu, floor and `build`'s objects). No solver holds bodies on the floor: gravity is off.</summary>
        private void Play(Action build, params PlayerNumber[] numbers)
        {
            // The AchievementController goes on the still-inactive manager before On, so it is
            // already present when the manager is activated.
            game = InactiveGameManager();
            game.gameObject.AddComponent<AchievementController>();
            On(game);
            Frames();
            // One selected character and one player number are added per requested number, so the
            // index i links selectedCharacters, playersNumbers and later game.players; with no
            // numbers, both lists stay empty.
            for (int i = 0; i < numbers.Length; i++)
            {
                var c = game.characterDatabase.Characters[i + 7];
                // The index i and the name "P" + (i + 1) are what the first test reads back on the
                // spawned players (index as PlayerNumber, name on the main text mesh).
                game.selectedCharacters.Add(new PlayerCharacter(c.Id, c.CharacterName, c.CharacterId, c.Color, null, null, null, null, i, "P" + (i + 1), null));
                game.playersNumbers.Add(numbers[i]);
            }
            CharacterPrefab();
            // The delegate runs when the scene named by the scene field loads, so everything below
            // exists only after LoadScene.
            SceneManager.RegisterBuilder(scene, () =>
            {
                var events = InactiveEventSystem();
                var menus = Inactive("Level Menu");
                // The pause screen object is the first child of the menu root, which is why
                // GetChild(0) reaches it to add the PauseScreen component.
                menus.AddComponent<LevelMenuManager>().pauseScreenGo = Inactive("Pause", menus);
                menus.transform.GetChild(0).gameObject.AddComponent<PauseScreen>();
                var spawns = Inactive("Spawn Points");
                spawns.AddComponent<CharacterSpawnPoint>();
                // Four spawn transforms at x -6, -2, 2 and 6, all at y 0.6; the first test expects
                // player i at -6 + 4 * i.
                for (int i = 0; i < 4; i++) Part<Transform>(spawns, -6 + 4 * i, 0.6f);
                var floor = Inactive("Floor");
                floor.layer = Ground;
                // A 40 by 1 box centred at y -0.5 puts the floor's top at y 0; a character body
                // 1.2 tall centred at y 0.6 stands exactly on it, with its ground check at local y
                // -0.6 touching the surface.
                Box(floor, 40, 1).transform.position = new Vector3(0, -0.5f, 0);
                // These four roots are switched on before the level manager exists, so the event
                // system, menus, spawn points and floor are live when the manager's components
                // wake.
                foreach (var root in new[] { events, menus, spawns, floor }) root.SetActive(true);
                var go = Inactive("Level Manager");
                // The level manager goes into sceneObjects rather than being activated here, so it
                // wakes in the same pass as the objects that build creates.
                sceneObjects.Add(go);
                go.AddComponent<PhotonView>();
                level = go.AddComponent<LevelManager>();
                // Castle health per player count; the tests expect 100 with one player and 200
                // with three.
                level.p1Health = 100; level.p2Health = 150; level.p3Health = 200; level.p4Health = 250;
                go.AddComponent<SpawnManager>();
                go.AddComponent<StatisticsSceneDetails>();
                // build runs while the level manager is still inactive, so it can add components
                // to level.gameObject and make stations and prefabs before anything wakes.
                build?.Invoke();
                // Activation happens in list order. Objects that build removes from the list (the
                // waves test's enemy prefabs) stay inactive.
                sceneObjects.ForEach(o => o.SetActive(true));
                levelReady?.Invoke();
            });
            SceneManager.LoadScene(scene);
            // Gravity is zeroed after the load call. A test that needs a falling shot sets it
            // again itself, as the cannon test does.
            Physics2D.gravity = Vector2.zero;
            // Three frames let the scene wake and the players spawn before the test body reads
            // game.players.
            Frames(3);
        }

        /// <summary>The generic character prefab that the spawn instantiates, with its inspector fields.</summary>
        private static void CharacterPrefab()
        {
            // Movement values the tests read back: running at 5, jumping at 8 and climbing at 3
            // appear as the expected velocities in the control tests.
            var settings = ScriptableObject.CreateInstance<CharacterSettings>();
            settings.MovementSpeed = 5; settings.JumpHeight = 8; settings.JumpOffsetTime = 0.1f;
            settings.UpStairSpeed = 3; settings.DownStairSpeed = 4; settings.ThrowForce = 6;
            var p = Inactive("PFAB_GenericCharacter");
            Box(p, 0.6f, 1.2f, false);
            p.AddComponent<PlayerStatistics>();
            p.AddComponent<PlayerBase>();
            // GetComponent finds PlayerName, PlayerInput, PlayerController, PlayerMove,
            // PlayerInteractions and PlayerCommunication without AddComponent here, so they are
            // expected to come with PlayerBase.
            p.GetComponent<PlayerName>().MainTextMesh = Part<TextMesh>(p);
            p.GetComponent<PlayerName>().ShadowTextMesh = Part<TextMesh>(p);
            p.GetComponent<PlayerInput>().Particle = Inactive("Particle", p);
            var control = p.GetComponent<PlayerController>();
            // Ground check at local y -0.6, the bottom edge of the 1.2-tall body, with radius 0.1
            // and a mask holding only the Ground layer.
            control.groundCheck = Part<Transform>(p, 0, -0.6f);
            control.groundCheckRadius = 0.1f;
            control.whatIsGround = 1 << Ground;
            control.playerIndication = Part<Transform>(p, 0, 0.6f);
            // The indication list holds just the single indicator made on the line above.
            control.indications = new List<Transform> { control.playerIndication };
            var move = p.GetComponent<PlayerMove>();
            move.characterSettings = settings;
            move.runEffect = Part<ParticleSystem>(p);
            // Chained assignment makes the left and right run-effect positions and the effect
            // holder the same one child transform.
            move.runEffectRightPos = move.runEffectLeftPos = move.effectHolder = Part<Transform>(p);
            var hands = p.GetComponent<PlayerInteractions>();
            // Two carry points in front of the body, at local (0.4, 0.3) and (0.4, 0.6); the carry
            // test checks that a picked item is parented to hands.itemHolder.
            hands.defaultItemHolder = Part<Transform>(p, 0.4f, 0.3f);
            hands.waitressItemHolder = Part<Transform>(p, 0.4f, 0.6f);
            hands.playerWings = Inactive("Wings", p);
            var talk = p.GetComponent<PlayerCommunication>(); // the realm's icons of the wheels
            // All four icon fields point to one inactive child object.
            talk.chickenSprite = talk.noneCraftSprite = talk.batterySprite = talk.torchSprite = Inactive("Icon", p);
            Resources.Register("Prefabs/Characters/PFAB_GenericCharacter", p);
        }

        /// <summary>
        /// Makes a child named after T at the given local position and returns the component added
        /// to it. SetParent with false keeps local values, and localPosition is then set explicitly
        /// anyway.
        /// </summary>
        private static T Part<T>(GameObject parent, float x = 0, float y = 0) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Each call adds another BoxCollider2D, so calling it twice on one object, as ItemPrefab
        /// does, gives a solid body plus a separate trigger.
        /// </summary>
        private static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>A scene object at the players' height with a trigger of the given width.</summary>
        private GameObject Station(string name, float x, float width = 1)
        {
            // Created inactive and listed in sceneObjects, so it only wakes with the rest of the
            // scene; it must therefore be called inside a build delegate.
            var go = Inactive(name);
            sceneObjects.Add(go);
            // y 0.6 matches the spawn height, so a station's 1-high trigger overlaps a standing
            // character's body.
            go.transform.position = new Vector3(x, 0.6f, 0);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PhotonView>();
            Box(go, width, 1, true);
            return go;
        }

        private T Workstation<T>(float x, params ItemID[] accepts) where T : Workstation
        {
            // Workstations use the default width of 1 and are named after their type.
            var go = Station(typeof(T).Name, x);
            go.AddComponent<Animator>();
            Part<ParticleSystem>(go);
            var station = go.AddComponent<T>();
            station.itemHolder = Part<Transform>(go, 0, 0.5f);
            // The accepted IDs decide what the station takes. In the furnace test, the furnace
            // lists Ore but not MeltedOre while the workshop lists MeltedOre, and the test expects
            // the workshop to be selected once the ore has melted.
            station.itemIDArray = accepts;
            // Only a Furnace gets a light emitter; other workstation types skip this field.
            if (station is Furnace furnace) furnace.lightEmitter = Inactive("Light", go);
            return station;
        }

        /// <summary>An item prefab (an asset): a body collider, a pick-up trigger, and for an upgradable item its bar and steps.</summary>
        private static T ItemPrefab<T>(string name, ItemID id, params (ItemID id, float time)[] upgrades) where T : Item
        {
            // Item prefabs are never added to sceneObjects, so they stay inactive; tests use
            // Object.Instantiate or storages to make live copies.
            var go = Inactive(name);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PhotonView>();
            go.AddComponent<Animator>();
            go.AddComponent<Rigidbody2D>();
            // A 0.4 square solid body for physics, then a 1 by 1 trigger for pick-up range.
            Box(go, 0.4f, 0.4f);
            Box(go, 1, 1, true);
            var item = go.AddComponent<T>();
            item.itemID = id;
            // Only upgradable items get a bar and upgrade steps; for a plain Item, any upgrades
            // passed in are ignored.
            if (item is UpgradableItem u)
            {
                u.barParent = Inactive("Bar", go);
                u.bar = Part<Transform>(u.barParent);
                // Each (id, time) pair becomes one upgrade step, in order. In the furnace test,
                // Ore gets MeltedOre at 1 and CannonBall at 2; the test expects melting after 1 s
                // in the furnace and casting after about 2 s in the workshop.
                u.upgradesVariables = Array.ConvertAll(upgrades, s => new UpgradableItem.UpgradeVariables { itemID = s.id, timeToUpgrade = s.time });
            }
            Resources.Register("Prefabs/Items/" + name, go);
            return item;
        }

        /// <summary>A target area: its trigger, and under it the liquid-surface strip (layer 8) that a shot lands on.</summary>
        private AreaOfEffect Area(float x, float y = 0.6f)
        {
            // The surface strip is 3 wide and centred one unit below y. With the default y of 0.6
            // it sits at -0.4; for Area(4, -3) it sits at -4.
            var surface = Station("Surface", x, 3);
            // Layer 8 is only set on the strip, not on the area object made next.
            surface.layer = 8;
            surface.transform.position = new Vector3(x, y - 1, 0);
            // The area trigger is centred half a unit above y and resized to 3 by 2. At x 4 it
            // spans x 2.5 to 5.5, which is why enemies at 3 and 5 are hit while one at 8 is not.
            var aoe = Station("Area", x, 3).AddComponent<AreaOfEffect>();
            aoe.transform.position = new Vector3(x, y + 0.5f, 0);
            aoe.GetComponent<BoxCollider2D>().size = new Vector2(3, 2);
            // This particle system is what the cannon test checks for isPlaying while an item is
            // carried near the cannon.
            Part<ParticleSystem>(aoe.gameObject);
            return aoe;
        }

        private static T BulletPrefab<T>(ItemID id) where T : Bullet
        {
            // Bullet prefabs carry a Rigidbody2D and a 0.2-radius circle, but no PhotonView and no
            // trigger box, unlike items.
            var go = Inactive(typeof(T).Name);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            var bullet = go.AddComponent<T>();
            bullet.itemId = id;
            bullet.hitParticle = Inactive("Hit", go);
            // Bullet prefabs are registered by their type name under the ammo path, the same
            // folder Effect uses.
            Resources.Register("Prefabs/Ammos/" + go.name, go);
            return bullet;
        }

        /// <summary>A prefab left by a shot; a lasting effect is a trigger the width of the area.</summary>
        private static GameObject Effect<T>(Action<T> setup = null, bool lasting = true) where T : Component
        {
            // Effects are named after their component type and registered under that name, like
            // bullet prefabs.
            var go = Inactive(typeof(T).Name);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PhotonView>();
            // 3 wide matches the area width, so a lasting effect such as beeswax or ice covers the
            // same stretch as the area it lands in.
            if (lasting) Box(go, 3, 1, true);
            var effect = go.AddComponent<T>();
            // setup fills the component's own fields before registration; the roasted chicken
            // passes none.
            setup?.Invoke(effect);
            Resources.Register("Prefabs/Ammos/" + go.name, go);
            return go;
        }

        /// <summary>Shoots a live bullet straight down onto the area at x.</summary>
        private static void Drop(Bullet prefab, float x)
        {
            // Starting at y 3 and moving down at 6 per second, the bullet reaches the default
            // area's trigger top (y 2.1) in roughly 0.15 s, well inside the 0.5 to 0.6 s the
            // bullet tests wait.
            Object.Instantiate(prefab, new Vector3(x, 3, 0), Quaternion.identity).rb.velocity = new Vector2(0, -6);
        }

        /// <summary>An enemy standing at x; `walking` sends it at speed 1 toward a gate far right.</summary>
        private T Foe<T>(float x, bool walking = false) where T : Enemy
        {
            // Width 0.8, with the trigger turned off on the next line, so enemies collide as solid
            // bodies.
            var go = Station(typeof(T).Name, x, 0.8f);
            go.GetComponent<BoxCollider2D>().isTrigger = false;
            var foe = go.AddComponent<T>();
            // With maxHP 5, a 3-damage cannonball leaves 2; the cannonball test expects exactly
            // that.
            foe.maxHP = 5;
            foe.debris = new GameObject[0];
            // The is-checks let one helper fill the fields each enemy kind needs; kinds matching
            // none of them get only the common fields.
            if (foe is Swordsman s) { s.honeyDripParticle = Inactive("Drip", go); s.baseAttackRange = s.attackDamage = 1; }
            if (foe is WhaleHunter w) { w.defrostParticle = Part<ParticleSystem>(go); w.attackRange = w.attackDamage = 1; w.harpoonPrefab = Part<SpriteRenderer>(go).transform; }
            if (foe is Ogre o) { o.honeyDripParticle = Inactive("Drip", go); o.attackRange = o.attackDamage = 1; }
            // The Gate is a new root object with a child at x 100, so the target lies far to the
            // right of every test's area. The handler is queued on levelReady because ForceStart
            // has to wait until the enemy is active.
            if (walking) levelReady += () => { foe.moveSpeed = 1; foe.ForceStart(false, Part<Transform>(new GameObject("Gate"), 100)); };
            return foe;
        }

        /// <summary>
        /// Index order follows the order of the player numbers passed to Play.
        /// </summary>
        private PlayerBase Player(int i) => game.players[i];

        /// <summary>
        /// After the key is released, one more frame passes so the release is seen before the
        /// caller continues.
        /// </summary>
        private static void Hold(KeyCode key, int frames)
        {
            Input.Press(key);
            Frames(frames);
            Input.Release(key);
            Frames();
        }

        // ---- Level start ----

        [Fact]
        public void LevelLoadSpawnsTheSelectedCharactersAndSetsCastleHealthByPlayerCount()
        {
            // Three players means the third health value, 200, is expected as castle health.
            Play(null, First, Second, Third);

            Assert.Equal(3, game.players.Count);
            for (int i = 0; i < 3; i++)
            {
                // The tolerance of 3 decimal places allows float drift when comparing against the
                // spawn x values -6, -2 and 2.
                Assert.Equal(-6 + 4 * i, Player(i).transform.position.x, 3);
                Assert.Equal(game.selectedCharacters[i].Character.Id, Player(i).CharacterID);
                Assert.Equal("P" + (i + 1), Player(i).PlayerName.MainTextMesh.text);
                Assert.Equal((PlayerNumber)i, Player(i).PlayerInput.playerNumber);
            }
            Assert.Equal(200f, level.GetCastleHealth());
        }

        [Fact]
        public void WithoutSelectionTheKeyboardGetsTheFirstCharacterAndASecondToSwapTo()
        {
            // With no numbers passed, Play selects nothing, so the test expects a single default
            // selection and two players that both use character 0.
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            Play(null);

            Assert.Single(game.selectedCharacters);
            Assert.Equal(new[] { 0, 0 }, game.players.ConvertAll(p => p.CharacterID));
            Assert.True(Player(0).isSinglePlayer && Player(1).isSinglePlayer);
            Assert.Equal(Keyboard, Player(1).PlayerInput.playerNumber);
            // The second character starts disabled with its particle hidden; the Tab tap below
            // swaps which one takes input.
            Assert.True(Player(1).PlayerInput.isDisabled && !Player(1).PlayerInput.Particle.activeSelf);
            Assert.Equal(100f, level.GetCastleHealth());

            Tap(KeyCode.Tab);
            Assert.True(Player(0).PlayerInput.isDisabled);
            Assert.False(Player(1).PlayerInput.isDisabled);
        }

        // ---- Player control ----

        [Fact]
        public void KeyboardAndPadRunAndJumpTheirOwnCharacters()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            // The pad is attached before Play, so it exists when the players spawn with the
            // Keyboard and First numbers.
            var pad = new InputDevice("Xbox One Controller");
            InputManager.AttachDevice(pad);
            Play(null, Keyboard, First);
            var keys = Player(0).Rigidbody; var stick = Player(1).Rigidbody;

            Input.Press(KeyCode.RightArrow);
            Frames(10);
            // Ten frames of holding right reach the full movement speed of 5 with no vertical
            // speed, since gravity is off.
            Assert.Equal(new Vector2(5, 0), keys.velocity);
            Input.Release(KeyCode.RightArrow);

            pad.LeftStickX.SetValue(-1);
            // Three frames of the stick at -1 give -5 and flip the sprite to face left.
            Frames(3);
            Assert.Equal(-5f, stick.velocity.x);
            Assert.True(Player(1).SpriteRenderer.flipX);
            pad.LeftStickX.SetValue(0);

            // Z serves as the keyboard jump key here. The pad uses Action1, and both give the jump
            // height of 8.
            Tap(KeyCode.Z);
            Assert.Equal(8f, keys.velocity.y);
            Assert.True(Player(0).Animator.GetBool("JumpUp"));
            pad.Action1.SetValue(1);
            Frames(2);
            Assert.Equal(8f, stick.velocity.y);
        }

        [Fact]
        public void UpOnALadderClimbsAndSidewaysLeavesIt()
        {
            // A 1-wide ladder trigger at x -6.2, scaled 4 high, overlapping player 0 at -6.
            Play(() => Station("Ladder", -6.2f).AddComponent<Stairs>().transform.localScale = new Vector3(1, 4, 1), Keyboard);
            var move = Player(0).PlayerMove; var body = Player(0).Rigidbody;

            Input.Press(KeyCode.UpArrow);
            Frames(20);
            Assert.True(move.IsClimbingStairs);
            // Climbing snaps the character to the ladder's x of -6.2 and sets gravity scale to 0;
            // climbing speed is 3.
            Assert.Equal(-6.2f, Player(0).transform.position.x, 3);
            Assert.Equal(new Vector2(0, 3), body.velocity);
            Assert.Equal(0f, body.gravityScale);
            Input.Release(KeyCode.UpArrow);
            Frames(2);
            Assert.Equal(Vector2.zero, body.velocity);
            Assert.True(Player(0).Animator.GetBool("StairsIdle"));

            // Two frames of sideways input leave the ladder and restore gravity scale 1.
            Hold(KeyCode.LeftArrow, 2);
            Assert.False(move.IsClimbingStairs);
            Assert.Equal(1f, body.gravityScale);
        }

        [Fact]
        public void BlockedInputStaysBlockedUntilEnabledAndGameplayKeepsEarlierBlocks()
        {
            Play(null, Keyboard, First);
            Player(1).PlayerInput.IsBlocked = true; // e.g. at a workstation
            // Player 1 is blocked before BlockAllPlayerInputs, and the test expects it to stay
            // blocked after EnableAllPlayerInputs(true) even though player 0 is freed.
            game.BlockAllPlayerInputs();
            float x = Player(0).transform.position.x;

            // While blocked, neither running nor jumping moves player 0, so its x stays at the
            // value read above.
            Hold(KeyCode.RightArrow, 10);
            Tap(KeyCode.Z);
            Assert.Equal(x, Player(0).transform.position.x);

            game.EnableAllPlayerInputs(true);
            Assert.True(Player(1).PlayerInput.IsBlocked);
            Input.Press(KeyCode.RightArrow);
            // Six frames after unblocking are enough for player 0 to reach speed 5.
            Frames(6);
            Assert.Equal(5f, Player(0).Rigidbody.velocity.x);
        }

        /// <summary>A key button of the settings, confirmed, awaits a key; Escape cancels.</summary>
        [Fact]
        public void JumpReboundInTheSettingsJumpsAfterARestart()
        {
            // This part runs with no level loaded: just an event system driven by the keyboard and
            // a keybinding panel with one Jump button.
            var events = InactiveEventSystem();
            events.GetComponent<UniversalInputModule>().playerNumber = Keyboard;
            var keys = Add<KeybindingsManager>("Keyboard Bindings");
            keys.keyWatchPanel = Inactive("Press A Key", keys.gameObject);
            var jump = Add<Button>("Jump", keys.gameObject);
            jump.gameObject.AddComponent<KeybindButton>().action = PlayerActionEnum.Jump;
            On(jump, keys, events.transform);
            EventSystem.current.SetSelectedGameObject(jump.gameObject);

            // Z submits the selected button and opens the wait panel; Escape then closes it
            // without saving a binding.
            Tap(KeyCode.Z);
            Assert.True(keys.keyWatchPanel.activeSelf);
            Assert.Same(jump.gameObject, keys.PreviousKeyButton);
            Tap(KeyCode.Escape);
            Assert.False(keys.keyWatchPanel.activeSelf);
            Assert.Equal("", Prefs.Instance.KeyboardKeybindings);
            Tap(KeyCode.Z);
            // This time Z opens the panel again and Space is taken as the new key, which closes
            // the panel.
            Tap(KeyCode.Space);
            Assert.False(keys.keyWatchPanel.activeSelf);

            // After the reset the data folder is set again, and the test expects the fresh level
            // to jump on Space but not on Z, so the binding has to survive the reset.
            Engine.Reset();
            Application.SetDataFolder(DataFolder);
            Play(null, Keyboard);
            Tap(KeyCode.Z);
            Assert.Equal(0f, Player(0).Rigidbody.velocity.y);
            Tap(KeyCode.Space);
            Assert.Equal(8f, Player(0).Rigidbody.velocity.y);
        }

        // ---- Carry ----

        [Fact]
        public void TheNearestStorageFillsTheHandsAndTheItemIsDroppedOrThrown()
        {
            Storage mine = null; Item loose = null;
            Play(() =>
            {
                var ore = ItemPrefab<Item>("Ore", ItemID.Ore);
                // The mine at -5.4 is 0.6 from player 0 at -6, and the loose ore at -5 is 1.0
                // away; the test expects the mine to be selected over it.
                mine = Station("Mine", -5.4f).AddComponent<Storage>();
                mine.objectPrefab = ore.gameObject;
                mine.StorageItemId = ItemID.Ore;
                loose = Object.Instantiate(ore, new Vector3(-5f, 0.6f, 0), Quaternion.identity);
                // Scaling the loose ore's trigger to 1.6 wide puts it in reach too, so selection
                // has to pick between two candidates.
                loose.trig.transform.localScale = new Vector3(1.6f, 1, 1);
            }, Keyboard);
            var hands = Player(0).PlayerInteractions;

            Frames(3);
            Assert.Same(mine, hands.ObjectSelected);
            // X on the mine makes a new ore in the hands (NotSame as the loose one) and counts one
            // spawned ore.
            Tap(KeyCode.X);
            var ore = hands.Item;
            Assert.NotSame(loose, ore);
            Assert.Same(hands.itemHolder, ore.transform.parent);
            Assert.True(hands.IsCarrying && ore.IsPicked);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.SpawnedOres);

            // X while carrying with no input held drops the ore in place: unparented, not picked,
            // zero velocity.
            Tap(KeyCode.X);
            Assert.Null(hands.Item);
            Assert.Null(ore.transform.parent);
            Assert.False(ore.IsPicked || hands.IsCarrying);
            Assert.Equal(Vector2.zero, ore.rb.velocity);

            Frames(3);
            // The check spans a drop and a pick-up; after the drop the ore is selected ahead of
            // the mine.
            Assert.Same(ore, hands.ObjectSelected); // the dropped ore lies nearer than the mine
            Tap(KeyCode.X);
            Assert.Same(ore, hands.Item);
            Input.Press(KeyCode.RightArrow);
            Frames(6);
            Tap(KeyCode.X);
            Assert.Null(hands.Item);
            // Throwing while running right gives the ore (7.5, 6); the y matches the ThrowForce of
            // 6 set on the character.
            Assert.Equal(new Vector2(7.5f, 6f), ore.rb.velocity);
        }

        [Fact]
        public void TheWaterTapGivesABalloonAfterItsTime()
        {
            DelayedStorage tap = null;
            Play(() =>
            {
                var go = Station("Water Tap", -5.5f);
                go.AddComponent<Animator>();
                tap = go.AddComponent<DelayedStorage>();
                tap.objectPrefab = ItemPrefab<Item>("Water Balloon", ItemID.WaterBalloon).gameObject;
                // With timeToGetItem at 1 s, the bar is expected between 0.4 and 0.6 after half of
                // it.
                tap.timeToGetItem = 1f;
                tap.barParent = Inactive("Bar", go);
                tap.bar = Part<Transform>(tap.barParent);
            }, Keyboard);
            var hands = Player(0).PlayerInteractions;

            Frames(3);
            Tap(KeyCode.X);
            // While waiting at the tap, the player's input is blocked and the bar shows; both end
            // when the balloon arrives.
            Assert.True(Player(0).PlayerInput.IsBlocked && tap.barParent.activeSelf);
            Seconds(0.5f);
            Assert.Null(hands.Item);
            Assert.InRange(tap.bar.localScale.x, 0.4f, 0.6f);

            Seconds(0.5f);
            Assert.Equal(ItemID.WaterBalloon, hands.Item.itemID);
            Assert.True(hands.IsCarrying && hands.CanDrop);
            Assert.False(Player(0).PlayerInput.IsBlocked || tap.barParent.activeSelf);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.SpawnedWaterballoons);
        }

        // ---- Crafting ----

        [Fact]
        public void TheFurnaceMeltsOreThatTheWorkshopCastsIntoACannonball()
        {
            Furnace furnace = null; Workshop workshop = null; UpgradableItem ore = null;
            Play(() =>
            {
                furnace = Workstation<Furnace>(-5.4f, ItemID.Ore, ItemID.Honeycomb, ItemID.Egg);
                workshop = Workstation<Workshop>(-6.6f, ItemID.RawBlackPowder, ItemID.MeltedOre);
                ore = ItemPrefab<UpgradableItem>("Ore", ItemID.Ore, (ItemID.MeltedOre, 1), (ItemID.CannonBall, 2));
            }, Keyboard);
            var hands = Player(0).PlayerInteractions;
            // The prefab variable is replaced by a live copy, which Interact puts into player 0's
            // hands before any frame runs.
            ore = Object.Instantiate(ore);
            ore.Interact(hands);

            Frames(3);
            Assert.Same(furnace, hands.ObjectSelected);
            // The furnace takes the ore and hides its sprite without blocking the player, unlike
            // the workshop below.
            Tap(KeyCode.X);
            Assert.Same(ore, furnace.Item);
            Assert.False(hands.IsCarrying || ore.Spr.enabled || Player(0).PlayerInput.IsBlocked);
            // One second is the first upgrade step, so the ore becomes MeltedOre, and X takes it
            // back with its sprite shown again.
            Seconds(1);
            Assert.Equal(ItemID.MeltedOre, ore.itemID);
            Tap(KeyCode.X);
            Assert.Same(ore, hands.Item);
            Assert.True(ore.Spr.enabled);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.MeltedOres);

            Frames(2);
            Assert.Same(workshop, hands.ObjectSelected);
            Tap(KeyCode.X);
            Assert.Same(ore, workshop.Item);
            Assert.True(Player(0).PlayerInput.IsBlocked && ore.barParent.activeSelf);
            // At 1.5 s the ore is still melted, and by 2.1 s it is a cannonball back in the hands;
            // this brackets the 2 s second step.
            Seconds(1.5f);
            Assert.Equal(ItemID.MeltedOre, ore.itemID);
            Seconds(0.6f);
            Assert.Equal(ItemID.CannonBall, ore.itemID);
            Assert.Same(ore, hands.Item);
            Assert.True(hands.CanDrop);
            Assert.False(Player(0).PlayerInput.IsBlocked || ore.barParent.activeSelf);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.CraftedCannonballs);
        }

        [Fact]
        public void AFreezingWorkshopSlowsItsCraftThenStopsUntilItThaws()
        {
            Workshop workshop = null; UpgradableItem powder = null; FreezingEffect ice = null;
            Play(() =>
            {
                workshop = Workstation<Workshop>(-5.4f, ItemID.RawBlackPowder);
                // FreezingEffect is added to the workshop itself; eight empty sprite slots stand
                // in for its ice frames.
                ice = workshop.gameObject.AddComponent<FreezingEffect>();
                ice.freezingSpr = Part<SpriteRenderer>(workshop.gameObject);
                ice.freezingBlueLayer = Part<SpriteRenderer>(workshop.gameObject);
                ice.freezingIceSprites = new Sprite[8];
                powder = ItemPrefab<UpgradableItem>("Powder", ItemID.RawBlackPowder, (ItemID.BlackPowder, 2));
                // slowPercentage 50 halves upgrade speed. After 1 s of a 2 s step the bar is at
                // about 0.5 s of progress, or 0.25, hence the range 0.25 to 0.3.
                powder.slowPercentage = 50;
            }, Keyboard);
            powder = Object.Instantiate(powder);
            powder.Interact(Player(0).PlayerInteractions);
            Frames(2);
            Tap(KeyCode.X);

            Seconds(1);
            Assert.True(powder.isUpgradeSlowed);
            Assert.InRange(powder.bar.localScale.x, 0.25f, 0.3f);
            // Two more seconds leave the workshop and powder disabled, the upgrade stopped, the
            // player free and the powder unchanged.
            Seconds(2);
            Assert.True(workshop.IsDisabled && powder.IsDisabled);
            Assert.False(powder.IsUpgrading || Player(0).PlayerInput.IsBlocked);
            Assert.Equal(ItemID.RawBlackPowder, powder.itemID);

            // Clearing isFreezing starts the thaw; after 3.1 s, the disabled, slowed and
            // ice-sprite states are all expected to be cleared.
            ice.isFreezing = false;
            Seconds(3.1f);
            Assert.False(workshop.IsDisabled || powder.IsDisabled || powder.isUpgradeSlowed || ice.freezingSpr.enabled);
        }

        // ---- Cannon ----

        [Fact]
        public void ACannonLoadedWithPowderAndABallFiresAtItsAreaAndIsCleanedBack()
        {
            CannonBase cannon = null; AreaOfEffect aoe = null; Item powder = null, ball = null, ore = null;
            Play(() =>
            {
                powder = ItemPrefab<UpgradableItem>("Black Powder", ItemID.BlackPowder);
                ball = ItemPrefab<ItemBullet>("Cannonball", ItemID.CannonBall);
                ((ItemBullet)ball).bullet = BulletPrefab<CannonBallBullet>(ItemID.CannonBall);
                ore = ItemPrefab<UpgradableItem>("Ore", ItemID.Ore);
                // The cannon's area sits at (4, -3), so its trigger spans x 2.5 to 5.5, and the
                // shot is expected to land inside that range.
                aoe = Area(4, -3);
                // A 7-wide trigger under a "Cannons" root; the test expects its parent to end up
                // at (-3, 0.5) once the level is set up.
                var go = Station("Left_Cannon", 0, 7);
                go.transform.SetParent(Inactive("Cannons").transform);
                go.transform.parent.gameObject.SetActive(true);
                go.AddComponent<Animator>();
                go.AddComponent<Dormera.Assets.Scripts.Gameplay.Cannon.Physics.TrajectoryPredictor>();
                cannon = go.AddComponent<CannonBase>();
                var slots = cannon.CannonSlots;
                slots.blackPowderIcon = Part<SpriteRenderer>(go);
                slots.blackPowderIconBG = Part<SpriteRenderer>(go);
                slots.bulletIcon = Part<SpriteRenderer>(go);
                slots.bulletIconBG = Part<SpriteRenderer>(go);
                var states = cannon.CannonStates;
                // The states list the powder and cannonball IDs that the cannon accepts.
                states.itemIds = new List<ItemID> { ItemID.BlackPowder, ItemID.CannonBall };
                states.barBackground = Inactive("Reload", go);
                states.bar = Inactive("Fill", states.barBackground);
                states.dirtyIcon = Part<Animator>(go).gameObject;
                states.readyIcon = Part<SpriteRenderer>(go).gameObject;
                states.readyIcon.AddComponent<Animator>();
                cannon.CannonShot.muzzle = go.transform;
                cannon.CannonShot.areaOfEffect = aoe;
                cannon.CannonShot.firingParticle = Part<ParticleSystem>(go);
                // With reloadSpeed 2, cleaning is expected to take about 2 s: the bar is near half
                // after 1 s and the state is Empty after 2.1 s.
                cannon.CannonShot.reloadSpeed = 2;
            }, Keyboard);
            // Gravity is turned back on after Play, so the fired ball follows an arc; the player
            // is made kinematic so it does not fall.
            Physics2D.gravity = new Vector2(0, -9.81f); // for the shot; the player stays put
            Player(0).Rigidbody.isKinematic = true;
            var hands = Player(0).PlayerInteractions;
            // NB_Cannon.csv, level 1, places and aims the left cannon
            Assert.Equal(new Vector3(-3, 0.5f, 0), cannon.transform.parent.localPosition);

            // Puts a fresh copy in the hands. If the cannon accepts it, X loads it; if not, the
            // cannon must not be selected and the item is dropped. Either way the hands end empty.
            void Carry(Item prefab, bool fits)
            {
                Object.Instantiate(prefab).Interact(hands);
                Frames(2);
                Assert.Same(fits ? cannon : null, hands.ObjectSelected);
                Assert.True(aoe.GetComponentInChildren<ParticleSystem>().isPlaying); // the aim shows
                if (fits) Tap(KeyCode.X);
                else hands.DropItem();
                Assert.False(hands.IsCarrying);
            }
            Carry(powder, true);
            Assert.True(cannon.CannonSlots.BlackPowderReady);
            // A second powder is refused once the powder slot is full.
            Carry(powder, false);
            Carry(ball, true);
            Assert.Equal(CannonState.Ready, cannon.CannonStates.CannonState);
            Frames(2);
            Assert.Same(cannon, hands.Cannon);

            // C fires the loaded cannon, which empties both slots and leaves it Dirty; the ball
            // starts moving up and to the right toward the area.
            Tap(KeyCode.C);
            Assert.Equal(CannonState.Dirty, cannon.CannonStates.CannonState);
            Assert.False(cannon.CannonSlots.BlackPowderReady || cannon.CannonSlots.BulletReady);
            var shot = Object.FindObjectOfType<CannonBallBullet>();
            Assert.True(shot.rb.velocity.x > 0 && shot.rb.velocity.y > 0);
            Seconds(1.5f);
            // After landing the ball stops simulating and hides its sprite, but the object stays
            // until later.
            Assert.False(shot.rb.simulated || shot.spr.enabled);
            Assert.Same(aoe, shot.aoe);
            Assert.InRange(shot.transform.position.x, 2.5f, 5.5f);

            // A second C on the dirty cannon starts cleaning and blocks the player until the
            // cannon is Empty again.
            Tap(KeyCode.C);
            Assert.Equal(CannonState.Cleaning, cannon.CannonStates.CannonState);
            Assert.True(Player(0).PlayerInput.IsBlocked);
            Seconds(1);
            Assert.InRange(cannon.CannonStates.bar.transform.localScale.x, 0.4f, 0.6f);
            Seconds(1.1f);
            Assert.Equal(CannonState.Empty, cannon.CannonStates.CannonState);
            Assert.False(Player(0).PlayerInput.IsBlocked);
            Assert.Null(hands.Cannon);
            // Ore is not in the cannon's item list, so it is expected to be refused.
            Carry(ore, false);
            Seconds(1);
            Assert.True(shot == null); // destroyed 3 s after its hit
        }

        // ---- Bullets ----

        [Fact]
        public void ACannonballDamagesEveryEnemyInItsArea()
        {
            CannonBallBullet ball = null; Swordsman[] foes = null;
            Play(() =>
            {
                ball = BulletPrefab<CannonBallBullet>(ItemID.CannonBall);
                ball.damage = 3;
                Area(4);
                // Enemies at 3 and 5 are inside the area's 2.5 to 5.5 span and drop from 5 to 2;
                // the one at 8 keeps 5.
                foes = new[] { Foe<Swordsman>(3), Foe<Swordsman>(5), Foe<Swordsman>(8) };
            }, Keyboard);

            Drop(ball, 4);
            Seconds(0.6f);
            Assert.Equal(new[] { 2, 2, 5 }, Array.ConvertAll(foes, f => f.currentHP));
        }

        [Fact]
        public void AHoneyFlaskLeavesBeeswaxThatSlowsEnemiesUntilItFades()
        {
            HoneyFlaskBullet flask = null; Swordsman foe = null;
            Play(() =>
            {
                flask = BulletPrefab<HoneyFlaskBullet>(ItemID.Honeyflask);
                // nerfedMoveSpeed 50 halves speed: the walking foe's speed of 1 becomes the
                // expected 0.5, and returns to 1 after the 2 s duration.
                flask.durationTime = 2; flask.nerfedMoveSpeed = 50; flask.nerfedAttackSpeed = 50;
                flask.beeswax = Effect<Beeswax>(wax => { wax.debuffText = Part<Transform>(wax.gameObject); wax.debuffSprites = new SpriteRenderer[0]; });
                Area(4);
                foe = Foe<Swordsman>(3.5f, true);
            }, Keyboard);

            Drop(flask, 4);
            Seconds(0.6f);
            Assert.True(foe.IsNerfedByHoney && foe.honeyDripParticle.activeSelf);
            Assert.Equal(0.5f, foe.moveSpeed);
            // Three seconds exceed the 2 s duration, so the beeswax object is expected to be gone
            // and the slow lifted.
            Seconds(3);
            Assert.Null(Object.FindObjectOfType<Beeswax>());
            Assert.False(foe.IsNerfedByHoney);
            Assert.Equal(1f, foe.moveSpeed);
        }

        [Fact]
        public void AWaterBalloonFreezesTheEnemiesInItsAreaAndOthersSlideOnTheIce()
        {
            WaterBalloonBullet balloon = null; EnemyTrollmeria frozen = null; WhaleHunter walker = null;
            Play(() =>
            {
                balloon = BulletPrefab<WaterBalloonBullet>(ItemID.IceBullet);
                balloon.durationTime = 3;
                balloon.icePrefab = Effect<WaterBalloonIce>(ice => { ice.debuffSpriteTr = Part<Transform>(ice.gameObject); ice.debuffSprites = new SpriteRenderer[0]; });
                Area(4);
                // The Eskimo stands inside the area at 4; the WhaleHunter starts at 0.5, outside
                // it, and walks right into the ice.
                frozen = Foe<Eskimo>(4, true);
                walker = Foe<WhaleHunter>(0.5f, true);
            }, Keyboard);

            Drop(balloon, 4);
            Seconds(0.5f);
            Assert.True(frozen.IsFrozen && frozen.Anim.GetBool("isFrozen"));
            Assert.Equal(Vector2.zero, frozen.GetComponent<Rigidbody2D>().velocity);
            Assert.False(walker.IsFrozen);
            // The loop waits up to 120 frames for the walker to start sliding; its speed while
            // sliding is expected to be 6.
            for (int i = 0; i < 120 && !walker.Anim.GetBool("isSliding"); i++) Frames();
            Assert.Equal(6f, walker.moveSpeed);
            // After 4 s, longer than the 3 s duration, the freeze has ended and the ice object is
            // expected to be gone.
            Seconds(4);
            Assert.False(frozen.IsFrozen);
            Assert.Null(Object.FindObjectOfType<WaterBalloonIce>());
        }

        [Fact]
        public void AChickenLeavesARoastedChickenOnItsArea()
        {
            ChickenBullet chicken = null; AreaOfEffect aoe = null;
            Play(() =>
            {
                chicken = BulletPrefab<ChickenBullet>(ItemID.Chicken);
                // The roasted chicken is not a lasting effect, so it gets no trigger box.
                chicken.roastedChicken = Effect<RoastedChicken>(null, false);
                aoe = Area(4);
            }, Keyboard, First);

            Drop(chicken, 4);
            Seconds(0.6f);
            var roasted = Object.FindObjectOfType<RoastedChicken>();
            // Expected at 0.4 above the area's centre, and with health 30 for two players.
            Assert.Equal(aoe.transform.position + new Vector3(0, 0.4f, 0), roasted.transform.position);
            Assert.Equal(30f, roasted.health); // two players
        }

        // ---- Item spawner ----

        [Fact]
        public void TheSpawnerDropsTheRealmsItemsForThePlayerCountOnItsTimerAndChickensWalk()
        {
            // This test uses another realm's scene; the field is set before Play, which loads it.
            scene = "PN_01_ST_L1";
            Play(() =>
            {
                var spawner = Station("Item Spawner", 0).AddComponent<ItemSpawner>();
                spawner.transform.position = new Vector3(0, 0.3f, 0);
                // With two players, the Players2 settings apply: a 2 s timer and weights for
                // chicken and honey flask.
                spawner.Players1Probabilty = new ItensProbability { timer = 1, oreProbability = 1 };
                spawner.Players2Probabilty = new ItensProbability { timer = 2, chickenProbability = 1, honeyflaskProbability = 1000 };
                // The egg becomes a chicken after 3 s, walks at speed 2 and senses ground on the
                // Ground layer only.
                var egg = ItemPrefab<EggIten>("Egg", ItemID.Egg, (ItemID.Chicken, 3));
                egg.chickenSpeed = 2;
                egg.groundLayer = 1 << Ground;
                spawner.eggPrefab = egg;
                // The wall at x 3 is solid and on the Ground layer, so the walking chicken meets
                // it and turns back.
                var wall = Station("Wall", 3);
                wall.layer = Ground;
                wall.GetComponent<BoxCollider2D>().isTrigger = false;
            }, Keyboard, First);

            // Right after Play, one egg item is expected to already be a chicken on the Chicken
            // layer with its trigger on.
            var chicken = Object.FindObjectOfType<EggIten>();
            Assert.Equal(ItemID.Chicken, chicken.itemID);
            Assert.Equal(LayerMask.NameToLayer("Chicken"), chicken.gameObject.layer);
            Assert.True(chicken.trig.enabled);
            Seconds(0.3f);
            Assert.Equal(2f, chicken.rb.velocity.x);
            // After about 1.8 s the chicken has turned at the wall to -2 and flipped its sprite,
            // and there is still only one.
            Seconds(1.5f);
            Assert.Single(Object.FindObjectsOfType<EggIten>());
            Assert.Equal(-2f, chicken.rb.velocity.x); // turned at the wall
            Assert.True(chicken.Spr.flipX);
            Seconds(0.3f);
            // By about 2.1 s the 2 s timer has dropped a second item.
            Assert.Equal(2, Object.FindObjectsOfType<EggIten>().Length);
        }

        // ---- Waves ----

        [Theory]
        [InlineData("NB_01_ST_L1")]
        [InlineData("TR_01_ST_L1")]
        public void WavesFromTheLevelTablesArePreviewedThenReleasedAndTheLastDeathCompletesTheLevel(string levelScene)
        {
            scene = levelScene;
            // The NB realm has spawn points on both sides and four enemy kinds; the TR realm has
            // only a left side and two kinds.
            bool nb = scene.StartsWith("NB");
            EnemySpawnPoint spawn = null; EnemyManager enemies = null; UIManager ui = null; EnemyPreviewManager previews = null; CannonBallBullet ball = null;
            Play(() =>
            {
                // The enemy manager and level statistics go on the level manager object, which is
                // still inactive here, so they wake with it.
                enemies = level.gameObject.AddComponent<EnemyManager>();
                level.gameObject.AddComponent<LevelStatistics>();
                var canvas = Station("UI", 0);
                ui = canvas.AddComponent<UIManager>();
                ui.timerText = canvas.AddComponent<Text>();
                ui.enemiesLeftText = Part<Text>(canvas);
                ui.totalEnemiesText = Part<Text>(canvas);
                On(HealthBarOf(ui));
                ui.levelCompletePanel = Inactive("Level Complete", canvas);
                ui.levelCompletePanel.AddComponent<CanvasGroup>();
                ui.levelCompleteExitButton = Part<CustomButton>(ui.levelCompletePanel);
                ui.levelCompleteFirstButton = ui.levelCompleteExitButton.gameObject;
                for (int i = 0; i < 3; i++) ui.playerCheerSlots.Add(Part<Animator>(canvas));
                Station("Data Manager", 0).AddComponent<DataManager>();

                var preview = Inactive("Preview");
                preview.AddComponent<RectTransform>();
                preview.AddComponent<EnemyPreview>();
                Part<Image>(preview);
                Resources.Register("Prefabs/UI/Preview", preview);
                // the realm's melee, ranged, special and mini boss prefabs
                var kinds = nb ? new Enemy[] { Foe<Swordsman>(0), Foe<Archer>(0), Foe<Bannerman>(0), Foe<Ogre>(0) } : new Enemy[] { Foe<Eskimo>(0), Foe<WhaleHunter>(0) };
                // The enemy kinds are taken off the activation list so they stay inactive prefabs;
                // each has a 2 s spawn cooldown and speed 1.
                foreach (var foe in kinds)
                {
                    sceneObjects.Remove(foe.gameObject);
                    foe.spawnCooldown = 2;
                    foe.moveSpeed = 1;
                    foe.previewGO = preview;
                    Resources.Register("Prefabs/Enemies/" + foe.name, foe.gameObject);
                }
                // All three slots start as the melee prefab, and the NB realm then overrides
                // special and mini boss.
                enemies.basicMeleePrefab = enemies.specialPrefab = enemies.miniBossPrefab = kinds[0].gameObject;
                enemies.basicRangedPrefab = kinds[1].gameObject;
                if (nb) { enemies.specialPrefab = kinds[2].gameObject; enemies.miniBossPrefab = kinds[3].gameObject; }
                ball = BulletPrefab<CannonBallBullet>(ItemID.CannonBall);
                // Damage 99 is well above maxHP 5, so every enemy inside the targeted area dies.
                ball.damage = 99;

                foreach (var side in nb ? new[] { "Left", "Right" } : new[] { "Left" })
                {
                    var column = Station(side + "_Previews", 0);
                    column.AddComponent<RectTransform>();
                    var point = Station(side + "_SpawnPoint", 0).AddComponent<EnemySpawnPoint>();
                    // Each gate sits 3 units toward the middle from its point. The area is at x
                    // -12 on the left and 12 on the right, at y -3.5.
                    point.isRightSide = side == "Right";
                    point.gate = Part<Gate>(point.gameObject, point.isRightSide ? -3 : 3).transform;
                    point.enemyPreviewManager = column.AddComponent<EnemyPreviewManager>();
                    Area(point.isRightSide ? 12 : -12, -3.5f);
                    // spawn and previews keep the left side, the first one created.
                    spawn ??= point;
                    previews ??= point.enemyPreviewManager;
                }
            }, Keyboard);
            level.uiManager = ui;             // found on enable, as the scene's objects wake together

            // <realm>_Spawnpoint_1 and <realm>_1_Waves_1 (level 1, one player): waves of 2, 2 and 3 from the left
            Assert.Equal(new Vector3(-14, -3.5f, 0), spawn.transform.localPosition);
            // The first preview is due at 10 s: none by 9.8 s, one by 10.1 s.
            Assert.Equal(new[] { 10f, 20f, 20f }, spawn.waves.ConvertAll(w => w.timeToSpawn));
            Assert.Equal(nb ? 16 : 7, enemies.TotalEnemiesCount);   // NB_01's right: 4 melee, 3 ranged, a bannerman and an ogre
            // The mini boss stage is only expected for the NB realm.
            Assert.True(ui.isMeleeStage && ui.isRangedStage && ui.isMinibossStage == nb);

            Seconds(9.8f);
            Assert.Empty(previews.previews);
            Seconds(0.3f);
            Assert.Single(previews.previews);
            Assert.Equal(2, enemies.enemiesAlive);
            // By 12.2 s, past the 2 s cooldown, the preview has cleared, and by 14.7 s both
            // enemies of the first wave are in the scene.
            Seconds(2.1f);
            Assert.Empty(previews.previews);
            Seconds(2.5f);
            Assert.Equal(2, Object.FindObjectsOfType<Enemy>().Length);
            Seconds(15.5f);
            Assert.Equal(2, previews.previews.Count); // melee and ranged of the second wave
            // By about 70 s every wave from both sides has spawned and each enemy stands attacking
            // at its gate.
            Seconds(35);
            var foes = Object.FindObjectsOfType<Enemy>();
            Assert.Equal(nb ? 16 : 7, foes.Length);
            Assert.All(foes, f => Assert.True(f.Anim.GetBool("isAttacking"))); // each at its gate

            // One forced attack from each enemy at 1 damage against castle health 100 should drain
            // foes.Length / 100. With 16 enemies, the fill is 0.84.
            foreach (var f in foes) f.SendMessage("Attack");
            Seconds(0.6f);                    // the harpoons land
            Assert.Equal(1 - foes.Length / 100f, ui._healthBar.healthbar.fillAmount, 3);
            // The left area catches the 7 left-side enemies (2 + 2 + 3). In TR that is all of
            // them, so the complete panel is expected to show at once.
            Drop(ball, -12);
            Seconds(1.5f);
            Assert.Equal(foes.Length - 7, enemies.EnemiesCount);
            Assert.Equal(!nb, ui.levelCompletePanel.activeSelf);
            // In NB the right side's 9 enemies remain and need a second ball at x 12.
            if (nb) Drop(ball, 12);
            Seconds(1.5f);
            // With no enemies left, the level is expected to be complete and over, with the
            // player's input blocked.
            Assert.Equal("0", ui.enemiesLeftText.text);
            Assert.True(ui.levelCompletePanel.activeSelf);
            Assert.True(level.isComplete && level.isGameOver);
            Assert.True(Player(0).PlayerInput.IsBlocked);
        }
    }
}

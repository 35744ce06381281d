using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class LevelPlayTests : World
    {
        private const string Scene = "NB_01_ST_L1";
        private const int GroundLayer = 12;
        private GameManager game;
        private LevelManager level;
        private CharacterSettings settings;

        /// <summary>The persistent GameManager, the character prefab, and a level scene holding the level's managers,
        /// the spawn points, the pause menu and a floor; `build` adds the job's own objects. Physics has no solver
        /// to hold a body on the floor, so gravity is off.</summary>
        private void Play(int players, Action build = null) => Play(build, players == 0 ? new PlayerNumber[0] : players == 1 ? new[] { PlayerNumber.First } : new[] { PlayerNumber.First, PlayerNumber.Second, PlayerNumber.Third, PlayerNumber.Fourth }[..players]);

        private void Play(Action build, params PlayerNumber[] numbers)
        {
            int players = numbers.Length;
            var gm = Inactive("Game Manager");
            game = gm.AddComponent<GameManager>();
            game.characterDatabase = Resources.Load<CharacterDatabase>("CharacterDatabase");
            gm.SetActive(true);
            Frames();
            for (int i = 0; i < players; i++)
            {
                var c = game.characterDatabase.Characters[i + 7];
                game.selectedCharacters.Add(new PlayerCharacter(c.Id, c.CharacterName, c.CharacterId, c.Color, null, null, null, null, i, "P" + (i + 1), null));
                game.playersNumbers.Add(numbers[i]);
            }
            RegisterCharacterPrefab();
            SceneManager.RegisterBuilder(Scene, () => { BuildLevel(); build?.Invoke(); stations.ForEach(s => s.SetActive(true)); });
            SceneManager.LoadScene(Scene);
            Physics2D.gravity = Vector2.zero;
            Frames(3);
        }

        private void BuildLevel()
        {
            var events = Inactive("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<UniversalInputModule>();
            var menus = Inactive("Level Menu");
            Inactive("Pause", menus).AddComponent<PauseScreen>();
            menus.AddComponent<LevelMenuManager>().pauseScreenGo = menus.transform.GetChild(0).gameObject;
            var spawns = Inactive("Spawn Points");
            spawns.AddComponent<CharacterSpawnPoint>();
            for (int i = 0; i < 4; i++) Inactive("Spawn " + i, spawns).transform.position = new Vector3(-6 + 4 * i, 0.6f, 0);
            var floor = Inactive("Floor");
            floor.layer = GroundLayer;
            floor.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);
            floor.transform.position = new Vector3(0, -0.5f, 0);
            var go = Inactive("Level Manager");
            go.AddComponent<PhotonView>();
            level = go.AddComponent<LevelManager>();
            level.p1Health = 100; level.p2Health = 150; level.p3Health = 200; level.p4Health = 250;
            go.AddComponent<SpawnManager>();
            foreach (var root in new[] { events, menus, spawns, floor, go }) root.SetActive(true);
        }

        /// <summary>The generic character prefab the spawn instantiates.</summary>
        private void RegisterCharacterPrefab()
        {
            settings = ScriptableObject.CreateInstance<CharacterSettings>();
            settings.MovementSpeed = 5; settings.JumpHeight = 8; settings.JumpOffsetTime = 0.1f;
            settings.UpStairSpeed = 3; settings.DownStairSpeed = 4; settings.ThrowForce = 6;
            var p = Inactive("PFAB_GenericCharacter");
            p.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1.2f);
            p.AddComponent<PlayerStatistics>();
            p.AddComponent<PlayerBase>();
            var name = p.GetComponent<PlayerName>();
            name.MainTextMesh = new GameObject("Name").AddComponent<TextMesh>();
            name.ShadowTextMesh = new GameObject("Shadow").AddComponent<TextMesh>();
            name.MainTextMesh.transform.SetParent(p.transform);
            name.ShadowTextMesh.transform.SetParent(p.transform);
            p.GetComponent<PlayerInput>().Particle = Child(p, "Particle", 0, 1).gameObject;
            var control = p.GetComponent<PlayerController>();
            control.groundCheck = Child(p, "Ground Check", 0, -0.6f);
            control.groundCheckRadius = 0.1f;
            control.whatIsGround = 1 << GroundLayer;
            var marker = Child(p, "Marker", 0, 0.6f);
            Child(marker.gameObject, "Inside", 0, 0).gameObject.AddComponent<SpriteRenderer>();
            control.indications = new List<Transform> { marker };
            control.playerIndication = marker;
            var move = p.GetComponent<PlayerMove>();
            move.characterSettings = settings;
            move.runEffect = Child(p, "Run", 0, 0).gameObject.AddComponent<ParticleSystem>();
            move.runEffectRightPos = Child(p, "Run Right", -0.3f, -0.5f);
            move.runEffectLeftPos = Child(p, "Run Left", 0.3f, -0.5f);
            move.effectHolder = Child(p, "Effects", 0, 0);
            var hands = p.GetComponent<PlayerInteractions>();
            hands.defaultItemHolder = Child(p, "Holder", 0.4f, 0.3f);
            hands.waitressItemHolder = Child(p, "Tray", 0.4f, 0.6f);
            hands.playerWings = Child(p, "Wings", 0, 0).gameObject;
            Resources.Register("Prefabs/Characters/PFAB_GenericCharacter", p);
        }

        private static Transform Child(GameObject parent, string name, float x, float y)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent.transform, false);
            t.localPosition = new Vector3(x, y, 0);
            return t;
        }

        private PlayerBase Player(int i) => game.players[i];

        /// <summary>An item prefab, registered as an asset: a solid body collider, a pick-up trigger, and for an
        /// upgradable item its progress bar and upgrade steps.</summary>
        private static T ItemPrefab<T>(string name, ItemID id, params (ItemID id, float time)[] upgrades) where T : Item
        {
            var go = Inactive(name);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<PhotonView>();
            go.AddComponent<Animator>();
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var item = go.AddComponent<T>();
            item.itemID = id;
            if (item is UpgradableItem u)
            {
                u.barParent = Inactive("Bar", go);
                u.bar = Inactive("Fill", u.barParent).transform;
                u.upgradesVariables = Array.ConvertAll(upgrades, s => new UpgradableItem.UpgradeVariables { itemID = s.id, timeToUpgrade = s.time });
            }
            Resources.Register("Prefabs/Items/" + name, go);
            return item;
        }

        private T Workstation<T>(string name, float x, params ItemID[] accepts) where T : Workstation
        {
            var go = Station(name, x);
            go.AddComponent<PhotonView>();
            go.AddComponent<Animator>();
            Child(go, "Smoke", 0, 0).gameObject.AddComponent<ParticleSystem>();
            var station = go.AddComponent<T>();
            station.itemHolder = Child(go, "Holder", 0, 0.5f);
            station.itemIDArray = accepts;
            if (station is Furnace furnace) furnace.lightEmitter = Child(go, "Light", 0, 0).gameObject;
            return station;
        }

        /// <summary>A scene object with a trigger of the given width at x, at the players' height.</summary>
        private readonly List<GameObject> stations = new List<GameObject>();

        private GameObject Station(string name, float x, float width = 1)
        {
            var go = Inactive(name);
            stations.Add(go);
            go.transform.position = new Vector3(x, 0.6f, 0);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(width, 1);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        private static void Hold(KeyCode key, int frames)
        {
            Input.Press(key);
            Frames(frames);
            Input.Release(key);
            Frames();
        }

        // ---- 1. Level start ----

        [Fact]
        public void LevelLoadSpawnsTheSelectedCharactersAndSetsCastleHealthByPlayerCount()
        {
            Play(3);

            Assert.Equal(3, game.players.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(-6 + 4 * i, Player(i).transform.position.x, 3);
                Assert.Equal(game.selectedCharacters[i].Character.Id, Player(i).CharacterID);
                Assert.Equal("P" + (i + 1), Player(i).PlayerName.MainTextMesh.text);
                Assert.Equal((PlayerNumber)i, Player(i).PlayerInput.playerNumber);
            }
            Assert.Same(Player(0).PlayerInteractions.defaultItemHolder, Player(0).PlayerInteractions.itemHolder);
            Assert.Equal(200f, level.GetCastleHealth());
        }

        [Fact]
        public void WithoutSelectionTheKeyboardGetsTheFirstCharacterAndARestingSecond()
        {
            // The database asset holds each character's animator controllers; its data file has no art.
            foreach (var c in Resources.Load<CharacterDatabase>("CharacterDatabase").Characters)
                c.AnimatorController = c.CheerController = c.IdleDisplayController = Resources.Load<RuntimeAnimatorController>("Prefabs/Characters/" + c.CharacterName);
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            Play(0);

            Assert.Single(game.selectedCharacters);
            Assert.Equal(2, game.players.Count);
            Assert.Equal(new[] { 0, 0 }, game.players.ConvertAll(p => p.CharacterID));
            Assert.True(Player(0).isSinglePlayer && Player(1).isSinglePlayer);
            Assert.Equal(PlayerNumber.Keyboard, Player(1).PlayerInput.playerNumber);
            Assert.False(Player(0).PlayerInput.isDisabled);
            Assert.True(Player(1).PlayerInput.isDisabled);
            Assert.False(Player(1).PlayerInput.Particle.activeSelf);
            Assert.Equal(-2f, Player(1).transform.position.x, 3);
            Assert.Equal(100f, level.GetCastleHealth());

            Tap(KeyCode.Tab);
            Assert.True(Player(0).PlayerInput.isDisabled);
            Assert.False(Player(1).PlayerInput.isDisabled);
        }

        // ---- 2. Player control ----

        [Fact]
        public void KeyboardAndPadRunAndJumpTheirOwnCharacters()
        {
            Prefs.Instance.KeyboardAsFirstPlayer = true;
            var pad = new InputDevice("Xbox One Controller");
            InputManager.AttachDevice(pad);
            Play(null, PlayerNumber.Keyboard, PlayerNumber.First);
            var keys = Player(0).Rigidbody; var stick = Player(1).Rigidbody;

            Input.Press(KeyCode.RightArrow);
            Frames(10);
            Assert.Equal(new Vector2(5, 0), keys.velocity);
            Assert.True(Player(0).transform.position.x > -5.5f);
            Assert.Equal(Vector2.zero, stick.velocity);
            Input.Release(KeyCode.RightArrow);

            pad.LeftStickX.SetValue(-1);
            Frames(3);
            Assert.Equal(-5f, stick.velocity.x);
            Assert.True(Player(1).SpriteRenderer.flipX);
            Assert.Equal(-0.4f, Player(1).PlayerInteractions.itemHolder.localPosition.x, 3);
            pad.LeftStickX.SetValue(0);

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
            Play(() =>
            {
                var ladder = Inactive("Ladder");
                ladder.transform.position = new Vector3(-6.2f, 2, 0);
                ladder.AddComponent<BoxCollider2D>().size = new Vector2(1, 4);
                ladder.GetComponent<BoxCollider2D>().isTrigger = true;
                ladder.AddComponent<Stairs>();
                ladder.SetActive(true);
            }, PlayerNumber.Keyboard);
            var move = Player(0).PlayerMove; var body = Player(0).Rigidbody;

            Input.Press(KeyCode.UpArrow);
            Frames(20);
            Assert.True(move.IsClimbingStairs);
            Assert.Equal(-6.2f, Player(0).transform.position.x, 3);
            Assert.Equal(new Vector2(0, 3), body.velocity);
            Assert.Equal(0f, body.gravityScale);
            Assert.True(Player(0).transform.position.y > 1f);
            Input.Release(KeyCode.UpArrow);
            Frames(2);
            Assert.Equal(Vector2.zero, body.velocity);
            Assert.True(Player(0).Animator.GetBool("StairsIdle"));

            Hold(KeyCode.LeftArrow, 2);
            Assert.False(move.IsClimbingStairs);
            Assert.Equal(1f, body.gravityScale);
        }

        [Fact]
        public void BlockedInputStaysBlockedUntilEnabledAndGameplayKeepsEarlierBlocks()
        {
            Play(null, PlayerNumber.Keyboard, PlayerNumber.First);
            Player(1).PlayerInput.IsBlocked = true; // e.g. at a workstation
            game.BlockAllPlayerInputs();
            float x = Player(0).transform.position.x;

            Hold(KeyCode.RightArrow, 10);
            Tap(KeyCode.Z);
            Assert.Equal(x, Player(0).transform.position.x);
            Assert.Equal(Vector2.zero, Player(0).Rigidbody.velocity);

            game.EnableAllPlayerInputs(true);
            Assert.False(Player(0).PlayerInput.IsBlocked);
            Assert.True(Player(1).PlayerInput.IsBlocked);
            Input.Press(KeyCode.RightArrow);
            Frames(6);
            Assert.Equal(5f, Player(0).Rigidbody.velocity.x);
        }

        // ---- 3. Carry ----

        [Fact]
        public void TheNearestStorageFillsTheHandsAndTheItemIsDroppedOrThrown()
        {
            Storage mine = null; Item loose = null;
            Play(() =>
            {
                var ore = ItemPrefab<Item>("Ore", ItemID.Ore);
                var go = Station("Mine", -5.4f);
                mine = go.AddComponent<Storage>();
                mine.objectPrefab = ore.gameObject;
                mine.StorageItemId = ItemID.Ore;
                loose = UnityEngine.Object.Instantiate(ore, new Vector3(-5f, 0.6f, 0), Quaternion.identity);
                loose.GetComponents<BoxCollider2D>()[1].size = new Vector2(1.6f, 1);
            }, PlayerNumber.Keyboard);
            var hands = Player(0).PlayerInteractions;

            Frames(3);
            Assert.Same(mine, hands.ObjectSelected);
            Tap(KeyCode.X);
            var ore = hands.Item;
            Assert.NotSame(loose, ore);
            Assert.Equal(ItemID.Ore, ore.itemID);
            Assert.Same(hands.itemHolder, ore.transform.parent);
            Assert.True(hands.IsCarrying && ore.IsPicked);
            Assert.Equal(LayerMask.NameToLayer("GrabbedItem"), ore.gameObject.layer);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.SpawnedOres);

            Tap(KeyCode.X);
            Assert.Null(hands.Item);
            Assert.Null(ore.transform.parent);
            Assert.False(ore.IsPicked || hands.IsCarrying);
            Assert.Equal(Vector2.zero, ore.rb.velocity);
            Assert.Equal(LayerMask.NameToLayer("Item"), ore.gameObject.layer);

            Frames(3);
            Assert.Same(ore, hands.ObjectSelected); // the dropped ore now lies nearer than the mine
            Tap(KeyCode.X);
            Assert.Same(ore, hands.Item);
            Input.Press(KeyCode.RightArrow);
            Frames(6);
            Tap(KeyCode.X);
            Assert.Null(hands.Item);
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
                tap.timeToGetItem = 1f;
                tap.barParent = Inactive("Bar", go);
                tap.bar = Inactive("Fill", tap.barParent).transform;
            }, PlayerNumber.Keyboard);
            var hands = Player(0).PlayerInteractions;

            Frames(3);
            Tap(KeyCode.X);
            Assert.True(Player(0).PlayerInput.IsBlocked);
            Assert.True(tap.barParent.activeSelf);
            Seconds(0.5f);
            Assert.Null(hands.Item);
            Assert.InRange(tap.bar.localScale.x, 0.4f, 0.6f);

            Seconds(0.5f);
            Assert.Equal(ItemID.WaterBalloon, hands.Item.itemID);
            Assert.True(hands.IsCarrying && hands.CanDrop);
            Assert.False(Player(0).PlayerInput.IsBlocked);
            Assert.False(tap.barParent.activeSelf);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.SpawnedWaterballoons);
        }

        // ---- 4. Crafting ----

        [Fact]
        public void TheFurnaceMeltsOreThatTheWorkshopCastsIntoACannonball()
        {
            Furnace furnace = null; Workshop workshop = null; UpgradableItem ore = null;
            Play(() =>
            {
                furnace = Workstation<Furnace>("Furnace", -5.4f, ItemID.Ore, ItemID.Honeycomb, ItemID.Egg);
                workshop = Workstation<Workshop>("Workshop", -6.6f, ItemID.RawBlackPowder, ItemID.MeltedOre);
                ore = ItemPrefab<UpgradableItem>("Ore", ItemID.Ore, (ItemID.MeltedOre, 1), (ItemID.CannonBall, 2));
            }, PlayerNumber.Keyboard);
            var hands = Player(0).PlayerInteractions;
            ore = UnityEngine.Object.Instantiate(ore);
            ore.Interact(hands);

            Frames(3);
            Assert.Same(furnace, hands.ObjectSelected);
            Tap(KeyCode.X);
            Assert.Same(ore, furnace.Item);
            Assert.False(hands.IsCarrying || ore.Spr.enabled);
            Assert.False(Player(0).PlayerInput.IsBlocked);
            Seconds(1);
            Assert.Equal(ItemID.MeltedOre, ore.itemID);
            Assert.True(ore.Spr.enabled);
            Tap(KeyCode.X);
            Assert.Same(ore, hands.Item);
            Assert.Null(furnace.Item);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.MeltedOres);

            Frames(2);
            Assert.Same(workshop, hands.ObjectSelected);
            Tap(KeyCode.X);
            Assert.Same(ore, workshop.Item);
            Assert.True(Player(0).PlayerInput.IsBlocked && ore.barParent.activeSelf);
            Seconds(1.5f);
            Assert.Equal(ItemID.MeltedOre, ore.itemID);
            Seconds(0.6f);
            Assert.Equal(ItemID.CannonBall, ore.itemID);
            Assert.Same(ore, hands.Item);
            Assert.Same(hands.itemHolder, ore.transform.parent);
            Assert.True(hands.CanDrop);
            Assert.False(Player(0).PlayerInput.IsBlocked || ore.barParent.activeSelf);
            Assert.Null(workshop.Item);
            Assert.Equal(1, Player(0).PlayerStatistics.PlayerActions.CraftedCannonballs);
        }

        [Fact]
        public void AFreezingWorkshopSlowsItsCraftThenStopsUntilItThaws()
        {
            Workshop workshop = null; UpgradableItem powder = null; FreezingEffect ice = null;
            Play(() =>
            {
                workshop = Workstation<Workshop>("Workshop", -5.4f, ItemID.RawBlackPowder);
                ice = workshop.gameObject.AddComponent<FreezingEffect>();
                ice.freezingSpr = Child(workshop.gameObject, "Ice", 0, 0).gameObject.AddComponent<SpriteRenderer>();
                ice.freezingBlueLayer = Child(workshop.gameObject, "Blue", 0, 0).gameObject.AddComponent<SpriteRenderer>();
                ice.freezingIceSprites = new Sprite[8];
                powder = ItemPrefab<UpgradableItem>("Powder", ItemID.RawBlackPowder, (ItemID.BlackPowder, 2));
                powder.slowPercentage = 50;
            }, PlayerNumber.Keyboard);
            var hands = Player(0).PlayerInteractions;
            powder = UnityEngine.Object.Instantiate(powder);
            powder.Interact(hands);
            Frames(2);
            Tap(KeyCode.X);

            Seconds(1);
            Assert.True(powder.isUpgradeSlowed);
            Assert.InRange(powder.bar.localScale.x, 0.25f, 0.3f);
            Seconds(2);
            Assert.True(workshop.IsDisabled && powder.IsDisabled);
            Assert.False(powder.IsUpgrading);
            Assert.Equal(ItemID.RawBlackPowder, powder.itemID);
            Assert.False(Player(0).PlayerInput.IsBlocked);

            ice.isFreezing = false;
            Seconds(3.1f);
            Assert.False(workshop.IsDisabled || powder.IsDisabled || powder.isUpgradeSlowed);
            Assert.False(ice.freezingSpr.enabled);
        }
    }
}

/*
 * Covers the statistics panel filled from player and level statistics, the Steam stats and
 * achievements it stores, level statistics received from another player's Photon room, and the
 * load, fire and clean cycle of the Weapon cannon with its end-screen analytics. BuildLevel loads
 * a scene and builds a two-player level, and the fields keep the game manager, UI, level
 * statistics and players for the tests to feed and inspect. The panel and the weapon are built
 * after the level, so they start with the level's statistics already in place and read whatever
 * the test recorded before them.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Steamworks;
using Dormera.Assets.Scripts.Gameplay.Cannon.Physics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The end screen's statistics panel (StatisticsPlayers fed by LevelStatistics) and the legacy Weapon cannon.</summary>
    public class LevelExtrasTests : World
    {
        private GameManager game;
        private UIManager ui;
        private LevelStatistics stats;
        private readonly List<PlayerBase> players = new List<PlayerBase>();

        /// <summary>A two-player level: game manager, event system, scene details, two players, UI, level manager
        /// (castle 100) and the level statistics.</summary>
        private void BuildLevel(string scene)
        {
            // The scene is loaded and a frame run before anything is built, so the objects created
            // afterwards land in that scene.
            SceneManager.LoadScene(scene);
            Frames();
            game = InactiveGameManager();
            // Added while the manager is still inactive, so the AchievementController starts
            // together with it.
            game.gameObject.AddComponent<AchievementController>();
            On(game);
            InactiveEventSystem().SetActive(true);
            var details = On(Add<StatisticsSceneDetails>("Details"));
            // All five categories are marked present. The first test reads melee, ranged, miniboss
            // and buff rows from this setup.
            details.HasMelee = details.HasRanged = details.HasMiniBoss = details.HasSpecialist = details.HasSpecialBullet = true;
            for (int i = 0; i < 2; i++)
            {
                var player = InactiveTrainerPlayer(game, i);
                var body = player.gameObject;
                var com = player.PlayerCommunication;
                // Each group of wheel and icon fields points at one shared child object, so none
                // of these references is null when the player starts.
                com.materialsWheel = com.craftedWheel = com.needControllerSlots = com.craftControllerSlots = Inactive("Wheel", body);
                com.honeyCombSprite = com.eggSprite = com.chickenSprite = com.honeyFlaskSprite = com.waterBalloonSprite
                    = com.torchSprite = com.batterySprite = com.noneCraftSprite = com.noneSpecialSprite = Inactive("Icon", body);
                player.PlayerController.enabled = false; // no input in these jobs: no pause menu or popups built
                On(player);
                players.Add(player);
                game.players.Add(player);
            }
            // With gravity at zero, bodies keep the velocity they are given, so the weapon test
            // expects the shot's x velocity to stay at exactly 8.
            Physics2D.gravity = Vector2.zero;
            ui = Add<UIManager>("UI");
            ui.timerText = On(Add<Text>("Timer", ui.gameObject));
            On(ui);
            var level = Add<LevelManager>("Level Manager");
            level.p2Health = 100;
            // LevelStatistics sits on the level manager object and starts when the manager is
            // turned on.
            stats = level.gameObject.AddComponent<LevelStatistics>();
            On(level);
            Frames();
        }

        // ---- Statistics: the panel's tabs and the achievement stats ----

        private StatisticsPlayers panel;

        /// <summary>The end screen's statistics panel with its four tab containers and the data container prefab.</summary>
        private StatisticsPlayers OpenStatisticsPanel()
        {
            // The data container prefab is registered at its Resources path and also set on the
            // panel, so a lookup either way finds it.
            var prefab = Inactive("PFAB_StatisticsData");
            var data = On(Add<StatisticsDataContainer>("Data", prefab));
            data.ImageComponent = data.gameObject.AddComponent<Image>();
            data.NumberTextComponent = Add<Text>("Number", data.gameObject);
            data.SupportTextComponent = Add<Text>("Support", data.gameObject);
            Resources.Register("UI/Statistics/PFAB_StatisticsData", prefab);
            panel = Add<StatisticsPlayers>("Statistics");
            panel.DataContainerPrefab = prefab;
            panel.ArtilleryContainer = On(Add<RectTransform>("Artillery", panel.gameObject)).gameObject;
            panel.CraftingContainer = On(Add<RectTransform>("Crafting", panel.gameObject)).gameObject;
            panel.EnemiesContainer = On(Add<RectTransform>("Enemies", panel.gameObject)).gameObject;
            panel.SpecialContainer = On(Add<RectTransform>("Special", panel.gameObject)).gameObject;
            // The panel is turned on only after all four tab containers exist. One frame then lets
            // it fill them from the statistics recorded so far.
            On(panel);
            Frames();
            return panel;
        }

        /// <summary>
        /// Finds the direct child named GO_ plus the icon path and returns its number text. It
        /// returns null when no such row exists, and the Equal assertions then fail.
        /// </summary>
        private static string Number(GameObject tab, string icon)
        {
            foreach (Transform row in tab.transform)
                if (row.name == "GO_" + icon) return row.GetComponentInChildren<StatisticsDataContainer>().NumberTextComponent.text;
            return null;
        }

        /// <summary>
        /// Reads an integer Steam stat by the enum's name. The bool that GetStat returns is
        /// ignored.
        /// </summary>
        private static int Stat(StatsConstants stat)
        {
            SteamUserStats.GetStat(stat.ToString(), out int value);
            return value;
        }

        [Fact]
        public void StatisticsPanelTotalsThePlayersTabsAndStoresTheAchievementStats()
        {
            Assert.True(SteamManager.Initialized);
            // KILLED_ENEMIES is seeded at 10, so the expected 16 below is 6 more than the starting
            // value.
            SteamUserStats.SetStat(StatsConstants.KILLED_ENEMIES.ToString(), 10);
            BuildLevel("NB_02_ST_L2");
            players[0].PlayerStatistics.AddCraftedPowder();
            players[1].PlayerStatistics.AddCraftedPowder();
            players[1].PlayerStatistics.AddCraftedCannonball();
            players[0].PlayerStatistics.AddCannonballShot();
            players[1].PlayerStatistics.AddHoneyflaskShot();
            players[0].PlayerStatistics.AddPlayerShot(1, 2, 1, 0, 0);
            players[1].PlayerStatistics.AddPlayerShot(2, 1, 0, 1, 1);
            stats.AddDamageToMelee(30f);
            stats.AddDamageToRanged(12.5f);
            stats.AddDamageToMiniBoss(20f);
            stats.AddEnemyBuffed(2);
            stats.AddBannermanDamage(7.5f);

            OpenStatisticsPanel();
            // Counts show as x plus the total over both players, for example two crafted powders
            // as x2. Damage shows as a whole percent, 12.5 as 12% and 7.5 as 7%.
            Assert.Equal("x2", Number(panel.CraftingContainer, "UI_Icon_BlackPowder"));
            Assert.Equal("x1", Number(panel.CraftingContainer, "UI_Icon_Cannonball"));
            Assert.Equal("x1", Number(panel.ArtilleryContainer, "UI_Icon_CannonballShot"));
            Assert.Equal("x1", Number(panel.ArtilleryContainer, "UI_Icon_HoneyShot"));
            Assert.Equal("30%", Number(panel.EnemiesContainer, "Enemies/Noobland/UI_Icon_Noobland_Melee"));
            Assert.Equal("12%", Number(panel.EnemiesContainer, "Enemies/Noobland/UI_Icon_Noobland_Ranged"));
            Assert.Equal("20%", Number(panel.EnemiesContainer, "Enemies/Noobland/UI_Icon_Noobland_Miniboss"));
            Assert.Equal("x2", Number(panel.SpecialContainer, "Enemies/Noobland/UI_Icon_Noobland_BuffedAtk"));
            Assert.Equal("7%", Number(panel.SpecialContainer, "Enemies/Noobland/UI_Icon_Noobland_Buff"));

            Assert.Equal(1, Stat(StatsConstants.CRAFTED_CANNONBALLS));
            Assert.Equal(2, Stat(StatsConstants.CRAFTED_BLACKPOWDER));
            // KILLED_NOOBLAND_MELEE 3 equals the sum of the first AddPlayerShot arguments, 1 + 2.
            // KILLED_NOOBLAND_SPECIALIST 1 equals the sum of the fourth, 0 + 1.
            Assert.Equal(3, Stat(StatsConstants.KILLED_NOOBLAND_MELEE));
            Assert.Equal(1, Stat(StatsConstants.KILLED_NOOBLAND_SPECIALIST));
            Assert.Equal(16, Stat(StatsConstants.KILLED_ENEMIES));
        }

        [Fact]
        public void AfterAGameOverTheEnemiesDamageSharesMakeAHundredAndTheTrollSlayerUnlocksTheMidgetOgre()
        {
            BuildLevel("TR_02_ST_L2");
            // The three damages add up to 96.5. The expected rows are 20 and 25 for ranged and
            // miniboss, the whole parts of 20.5 and 25.5, and 55 for melee, which brings the three
            // to 100.
            stats.AddDamageToMelee(50.5f);
            stats.AddDamageToRanged(20.5f);
            stats.AddDamageToMiniBoss(25.5f);
            ui.isGameOver = true;
            Assert.True(SteamManager.Initialized);
            // The achievement and the unlocker are in place before the panel opens. Opening the
            // panel is what shows the unlocked character's name.
            SteamUserStats.SetAchievement(AchievementConstants.ACH_FEAT_TROLL_SLAYER.ToString());
            ui.charUnlocker = Inactive("Unlocker", ui.gameObject);
            var unlocker = ui.charUnlocker.AddComponent<CharacterUnlocker>();
            unlocker.characterImage = Add<Image>("Image", ui.charUnlocker);
            unlocker.characterName = Add<Text>("Name", ui.charUnlocker);

            OpenStatisticsPanel();
            Assert.Equal("55%", Number(panel.EnemiesContainer, "Enemies/Trollmeria/UI_Icon_Eskimo"));
            Assert.Equal("20%", Number(panel.EnemiesContainer, "Enemies/Trollmeria/UI_Icon_Whalehunter"));
            Assert.Equal("25%", Number(panel.EnemiesContainer, "Enemies/Trollmeria/UI_Icon_Troll"));
            // the troll-slayer achievement unlocks the Midget Ogre, shown and saved
            Assert.Equal("Midget Ogre", unlocker.characterName.text);
            // Reads the character data back through a fresh CharacterManager, so the unlock has to
            // be saved, not only shown.
            Assert.False(new CharacterManager().LoadCharacterData().Find(c => c.CharacterName == "lblMidgetOgre").IsLocked);
        }

        [Fact]
        public void InAnotherPlayersRoomTheLevelStatisticsReadTheRoomsRealmCounts()
        {
            // Connects, creates a room owned by another player that carries the realm as a custom
            // property, then joins it. This client is therefore not the room's creator.
            PhotonNetwork.ConnectUsingSettings("1");
            Frames(3);
            var realm = new Hashtable { { "RealmName", (int)Realm.Trollmeria } };
            PhotonServer.CreateRemoteRoom("Bob #1", new RoomOptions { MaxPlayers = 2, CustomRoomProperties = realm }, "Bob");
            PhotonNetwork.JoinRoom("Bob #1");
            Frames(2);
            var level = Add<LevelManager>("Level Manager");
            // The PhotonView gets a fixed id before the level manager and its statistics start.
            level.gameObject.AddComponent<PhotonView>().viewID = 7;
            stats = level.gameObject.AddComponent<LevelStatistics>();
            On(level);
            Frames();
            // The realm comes from the joined room's RealmName property.
            Assert.Equal(Realm.Trollmeria, stats.CurrentRealm);

            // Values are read in order. By the asserts, index 0 is DamageBySwordsman, 2 is
            // DamageByRanged, 4 is BraziersUnlit and 7 is KrampusCannons.
            var master = new object[] { 30f, 20f, 10f, 4, 3, 2, 5, 1, 6, 2 };
            // A PhotonStream created with false is a reading stream, so OnPhotonSerializeView
            // takes the receiving path.
            stats.OnPhotonSerializeView(new PhotonStream(false, master), new PhotonMessageInfo());
            Assert.Equal(30f, stats.DamageBySwordsman);
            Assert.Equal(10f, stats.DamageByRanged);
            Assert.Equal(3, stats.BraziersUnlit);
            Assert.Equal(2, stats.BraziersUnlitByWitch);
            Assert.Equal(1, stats.KrampusCannons);
            Assert.Equal(2, stats.KrampusPlayers);
        }

        // ---- Legacy Weapon cannon ----

        private Weapon weapon;
        private EndScreenAnalytics analytics;

        /// <summary>The legacy cannon (under its named parent) with its icons, reload bar, muzzle and area of effect,
        /// then the end-screen analytics that lists it.</summary>
        private void BuildWeapon()
        {
            // The weapon's parent is named Left Cannon, and that name is the key the test reads
            // from analytics.CannonBalls.
            var go = Inactive("Weapon", new GameObject("Left Cannon"));
            go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Cannons/Cannon");
            // A 2×2 trigger around the cannon, through which a nearby player gets the cannon as
            // ObjectSelected.
            var trigger = go.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(2f, 2f);
            trigger.isTrigger = true;
            go.AddComponent<TrajectoryPredictor>();
            weapon = go.AddComponent<Weapon>();
            weapon.itemsID = new List<ItemID> { ItemID.BlackPowder, ItemID.CannonBall };
            weapon.bar = Inactive("Bar", go);
            weapon.barBackground = Inactive("Bar Background", go);
            weapon.reloadIcon = Inactive("Reload Icon", go);
            // The test expects a clean to finish within 1.1 seconds with reloadSpeed 1, and the
            // shot's x velocity to equal bulletForce 8.
            weapon.reloadSpeed = 1f;
            weapon.bulletForce = 8f;
            weapon.muzzle = Inactive("Muzzle", go).transform;
            weapon.muzzle.localPosition = new Vector3(1f, 0f, 0f);
            weapon.firingParticle = On(Add<ParticleSystem>("Fire", go));
            weapon.areaOfEffect = Add<AreaOfEffect>("Area Of Effect");
            // The muzzle sits at x 1 and the area of effect at x 6, both to the right of the
            // cannon.
            weapon.areaOfEffect.transform.position = new Vector3(6f, 0f, 0f);
            On(Add<ParticleSystem>("Marker", weapon.areaOfEffect.gameObject));
            weapon.blackPowderIconBG = On(Add<SpriteRenderer>("Powder Frame", go));
            weapon.blackPowderIcon = On(Add<SpriteRenderer>("Powder", go));
            weapon.bulletIconBG = On(Add<SpriteRenderer>("Bullet Frame", go));
            weapon.bulletIcon = On(Add<SpriteRenderer>("Bullet", go));
            weapon.hudFrameReadySprite = Resources.Load<Sprite>("UI/HUD_Frame_Ready");
            weapon.hudFrameNormalSprite = Resources.Load<Sprite>("UI/HUD_Frame");
            On(weapon.areaOfEffect);
            On(weapon);
            // The analytics are built after the weapon is on, with one cannon name text and one
            // text each for cannonballs and honey flasks.
            analytics = Add<EndScreenAnalytics>("Analytics");
            analytics.canvas = Inactive("Canvas", analytics.gameObject);
            analytics.Cannons.Add(Add<Text>("Cannon Name", analytics.canvas));
            analytics.cannonBallsTexts = new[] { Add<Text>("Cannonballs", analytics.canvas) };
            analytics.honeyFlasksTexts = new[] { Add<Text>("Honeyflasks", analytics.canvas) };
            On(analytics);
        }

        /// <summary>The cannonball prefab the loaded item carries.</summary>
        private static Bullet CannonballPrefab()
        {
            // Builds the cannonball prefab and registers it at its Resources path. The test also
            // sets it as the carried item's bullet.
            var go = Inactive("PFAB_Cannonball");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>();
            var ball = go.AddComponent<CannonBallBullet>();
            ball.itemId = ItemID.CannonBall;
            ball.cannonDirtySprite = Resources.Load<Sprite>("Cannons/Cannon_Dirty");
            ball.hitParticle = Inactive("Hit", go);
            Resources.Register("Prefabs/Bullets/PFAB_Cannonball", go);
            return ball;
        }

        /// <summary>Puts an item into the player's hands.</summary>
        private static T Carry<T>(PlayerInteractions hands, ItemID id) where T : Item
        {
            // Puts the item straight into the hands by setting Item and IsCarrying, with no
            // pickup. The item's own object stays inactive.
            var item = Inactive(id.ToString()).AddComponent<T>();
            item.itemID = id;
            hands.Item = item;
            hands.IsCarrying = true;
            return item;
        }

        [Fact]
        public void WeaponLoadsFiresGetsDirtyIsCleanedAndShowsInTheAnalytics()
        {
            BuildLevel("NB_01_ST_L1");
            BuildWeapon();
            var hands = players[0].PlayerInteractions;
            // The second player is moved far to the left, so only the first player is near the
            // cannon.
            players[1].transform.position = new Vector3(-20f, 0f, 0f);
            // Five frames let the trigger and selection run, so the cannon becomes the selected
            // object.
            Carry<Item>(hands, ItemID.BlackPowder);
            Frames(5);
            Assert.Same(weapon, hands.ObjectSelected);
            // The powder goes into the cannon and leaves the hands. With powder already loaded, a
            // second powder no longer selects the cannon.
            hands.Interact();
            Assert.Null(hands.Item);
            Carry<Item>(hands, ItemID.BlackPowder);
            Frames(5);
            Assert.Null(hands.ObjectSelected);
            Carry<ItemBullet>(hands, ItemID.CannonBall).bullet = CannonballPrefab();
            Frames(5);
            hands.Interact();
            Assert.Equal(Weapon.CannonStatesOldEnum.ready, weapon.CannonStateOldEnum);
            Assert.True(weapon.bulletIcon.gameObject.activeSelf);
            Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Load_Cannonball");

            // Two frames after loading, the trajectory shows and the area-of-effect marker plays.
            Frames(2);
            Assert.True(weapon.showTrajectory);
            Assert.True(weapon.areaOfEffect.GetComponentInChildren<ParticleSystem>().isPlaying);
            // Firing makes the cannon dirty and counts one cannonball for Left Cannon. The cannon
            // then refuses a new cannonball, shows the reload icon, plays the fire particles and
            // stops the marker.
            hands.Interact();
            Assert.Equal(Weapon.CannonStatesOldEnum.dirty, weapon.CannonStateOldEnum);
            Assert.Equal("1", analytics.CannonBalls["Left Cannon"].text);
            Assert.False(weapon.CheckMaterial(ItemID.CannonBall));
            Assert.True(weapon.reloadIcon.activeSelf);
            Assert.True(weapon.firingParticle.isPlaying);
            Assert.False(weapon.areaOfEffect.GetComponentInChildren<ParticleSystem>().isPlaying);
            // The shot is found before the frames run. Ten frames later its velocity is still
            // bulletForce along x, because gravity is zero, and it has moved past x 2.
            var shot = Object.FindObjectOfType<CannonBallBullet>();
            Frames(10);
            Assert.Equal(8f, shot.rb.velocity.x);
            Assert.True(shot.transform.position.x > 2f);

            // Interacting with the dirty cannon cleans it. The player's input is blocked and the
            // bar shown for reloadSpeed 1 second, then the cannon is normal again, the clean is
            // counted and cannonballs are accepted.
            hands.Interact();
            Assert.Equal(Weapon.CannonStatesOldEnum.reloading, weapon.CannonStateOldEnum);
            Assert.True(players[0].PlayerInput.IsBlocked);
            Assert.True(weapon.barBackground.activeSelf);
            Seconds(1.1f);
            Assert.Equal(Weapon.CannonStatesOldEnum.normal, weapon.CannonStateOldEnum);
            Assert.False(players[0].PlayerInput.IsBlocked);
            Assert.False(weapon.barBackground.activeSelf);
            Assert.Equal(1, players[0].PlayerStatistics.PlayerActions.CannonsCleaned);
            Assert.True(weapon.CheckMaterial(ItemID.CannonBall));

            // Each call flips the analytics canvas, on and then off.
            ui.ToggleAnalytics();
            Assert.True(analytics.canvas.activeSelf);
            ui.ToggleAnalytics();
            Assert.False(analytics.canvas.activeSelf);
        }
    }
}

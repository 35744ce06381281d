/*
 * Drives a cannon's firing cycle. While the cannon is in the Cleaning state, Update advances a
 * reload timer and scales a progress bar, and when the bar fills, OnCannonCleaned hands control
 * back to the cannon's state component. FireBullet launches the loaded bullet locally when
 * offline. When connected, it network-instantiates a hidden bullet and sends an RPC that every
 * client runs to activate it. Both firing paths act only in the Ready state, switch to Dirty,
 * record a shot in player statistics and clear the loaded Bullet. GetBulletForce derives a launch
 * velocity from the cannon's tilt and the target area's position, and the same velocity feeds both
 * real shots and the trajectory preview.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Dormera.Assets.Scripts.Gameplay.Cannon.Physics;

public class CannonShot : MonoBehaviour
{
    private CannonBase _cBase;

    private PhotonView PhotonView { get; set; }

    /// <summary>
    /// Reads through the cannon's state component on every access, so it needs _cBase set in Awake.
    /// </summary>
    private GameObject _bar
    {
        get { return _cBase.CannonStates.bar; }
    }
        
    /// <summary>
    /// Bullet used for this cannon.
    /// </summary>
    public Bullet Bullet { get; set; }

    private TrajectoryPredictor _trajectoryPredictor;
    public float bulletForce;

    /// <summary>
    /// Where the bullet will appear (from cannon).
    /// </summary>
    public Transform muzzle;
    /// <summary>
    /// Area of effect of the bullet fire.
    /// </summary>
    public AreaOfEffect areaOfEffect;
    /// <summary>
    /// Particle when the cannon fire with a bullet.
    /// </summary>
    public ParticleSystem firingParticle;

    /// <summary>
    /// How fast will the reload be (in seconds).
    /// </summary>
    public float reloadSpeed;
    private float _reloadTimer;

    /// <summary>
    /// True while WaitForRpc runs; FireBullet ignores new online shots until it resets.
    /// </summary>
    public bool WasBulletShotOnline { get; set; }

    /// <summary>
    /// Make the reload process slower.
    /// </summary>
    public bool isSlowedReload;
    /// <summary>
    /// Slow percentage of reload bar.
    /// </summary>
    [Range(0, 100)]
    public int slowPercentage;

    private float BulletForce
    {
        get { return bulletForce; }
    }

    public bool ShowTrajectory { get; set; }

    public bool IsSlowedCleaning { get; set; }

    public void Awake()
    {
        _cBase = GetComponent<CannonBase>();
        _trajectoryPredictor = GetComponent<TrajectoryPredictor>();

        if (areaOfEffect != null)
            areaOfEffect.isBeingTargeted = true;
    }

    public void Start()
    {
        PhotonView = _cBase.PhotonView;

        ShowTrajectory = false;
        IsSlowedCleaning = false;
    }

    public void Update()
    {
        if (_cBase.CannonStates.CannonState == CannonState.Cleaning)
        {
            if (IsSlowedCleaning)
            {
                // Slowed cleaning scales frame time by the remaining percentage: with
                // slowPercentage 25 each frame adds 0.75 × deltaTime, so a 3-second reloadSpeed
                // takes 4 seconds.
                _reloadTimer += Time.deltaTime * ((float)(100 - slowPercentage) / 100);
            }
            else
            {
                _reloadTimer += Time.deltaTime;
            }

            // Updates the bar size.
            float x = _bar.transform.localScale.x;
            // Bar width is the filled fraction: 1.5 s into a 3 s reload gives x = 0.5.
            x = _reloadTimer / reloadSpeed;

            // Changes the scale of the reload bar.
            _bar.transform.localScale = new Vector3(x, _bar.transform.localScale.y, _bar.transform.localScale.z);

            // Once full, the timer and bar are reset here before completion is signalled.
            if (_reloadTimer >= reloadSpeed)
            {
                x = 0;
                _reloadTimer = 0;

                // Changes the scale of the reload bar.
                _bar.transform.localScale = new Vector3(x, _bar.transform.localScale.y, _bar.transform.localScale.z);

                // Offline the completion runs directly. Online only the master client sends it,
                // via the server to everyone, so the clean completes once and in the same order on
                // every client; other clients just keep cycling their own bar.
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    this.OnCannonCleaned();
                }
                else
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        PhotonView.RPC("OnCannonCleaned", PhotonTargets.AllViaServer);
                    }
                }
            }
        }

        // While set, the preview is redrawn every frame.
        if (ShowTrajectory)
            this.ShowTrajectoryPredictor();
    }

    /// <summary>
    /// Runs on every client through the RPC, and directly when offline. It resets the bar again so
    /// clients whose own timer had not yet filled also end with an empty bar.
    /// </summary>
    [PunRPC]
    public void OnCannonCleaned()
    {
        _reloadTimer = 0;
        // Changes the scale of the reload bar.
        _bar.transform.localScale = new Vector3(0, _bar.transform.localScale.y, _bar.transform.localScale.z);
        _cBase.CannonStates.OnCannonCleaned();
    }

    /// <summary>
    /// Fires a cannon with a bullet. Change bullet behaviour to alter gameplay.
    /// </summary>
    public void FireBullet(PlayerInteractions interactions)
    {
        // Only the online path uses this view id.
        int ownerViewId = interactions.PlayerBase.PlayerViewId;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            this.OnBulletFired(interactions);
        }
        else
        {

            // Blocks repeated presses while the previous fire RPC is still in flight.
            if (WasBulletShotOnline)
                return;

            int playerOwnerId = PhotonNetwork.player.ID;

            var bulletGo = GetBullet();
            var bulletScript = bulletGo.GetComponent<Bullet>();

            // PhotonNetwork.Instantiate loads by prefab path, so the bullet's item id is resolved
            // to a path for the current scene.
            string bulletPath = PUN_PrefabFinder.FindPrefab(bulletScript.itemId, SceneHelper.GetCurrentScene());

            var go = PhotonNetwork.Instantiate(bulletPath, muzzle.position, transform.rotation, 0);
            var bulletId = go.GetComponent<Bullet>().BulletViewId;
            // The networked bullet stays hidden until the OnBulletFired RPC activates it and sets
            // its velocity on each client.
            go.SetActive(false);

            // AllViaServer includes the sender, so this client also runs the RPC.
            PhotonView.RPC("OnBulletFired", PhotonTargets.AllViaServer, playerOwnerId, ownerViewId, bulletId);
            this.StartCoroutine(WaitForRpc());
        }

        // Runs whether or not the cannon was Ready, since the state check happens inside
        // OnBulletFired; only the in-flight guard above skips it.
        interactions.PlayerBase.PlayerInput.VibrateController(0.75f);
    }

    public IEnumerator WaitForRpc()
    {
        WasBulletShotOnline = true;
        // Holds the guard for half the round-trip ping, but at least 0.1 s. A 300 ms ping gives
        // 0.15 s; a 100 ms ping gives 0.05 s, raised to 0.1 s.
        var pingInSeconds = Mathf.Clamp(((float)PhotonNetwork.GetPing() / 2) / 1000, 0.1f, ((float)PhotonNetwork.GetPing() / 2) / 1000);
        yield return new WaitForSeconds(pingInSeconds);
        WasBulletShotOnline = false;
    }

    /// <summary>
    /// Gets the chosen bullet to be shot.
    /// </summary>
    /// <returns>Choosen bullet game object.</returns>
    public GameObject GetBullet()
    {
        // Prefers the bullet loaded this round. Otherwise it loads the prefab for LastBulletId,
        // which lets a client without the loaded reference, such as one rebuilding state after
        // joining, still find the bullet.
        if (this.Bullet != null)
        {
            return Bullet.gameObject;
        }

        string bulletPath = PUN_PrefabFinder.FindPrefab(_cBase.CannonSlots.LastBulletId, SceneManagerHelper.ActiveSceneName);

        return Resources.Load<GameObject>(bulletPath);
    }

    public string GetBulletPath()
    {
        string bulletPath = PUN_PrefabFinder.FindPrefab(_cBase.CannonSlots.LastBulletId, SceneManagerHelper.ActiveSceneName);
        return bulletPath;
    }

    public void OnBulletFired(PlayerInteractions interactions)
    {
        // Only a Ready cannon fires; switching to Dirty first makes any repeat call return here.
        if (_cBase.CannonStates.CannonState != CannonState.Ready)
            return;

        _cBase.CannonStates.ChangeState(CannonState.Dirty);

        var bulletGo = GetBullet();
        var bulletScript = bulletGo.GetComponent<Bullet>();

        var bulletInstance = (GameObject)Instantiate(bulletGo, muzzle.position, transform.rotation);

        _cBase.CannonSounds.PlayFireSoundAndUpdateStatistics(bulletScript.itemId, interactions.PlayerStatistics);

        if (bulletInstance.GetComponent<CannonBallBullet>() != null
           || bulletInstance.GetComponent<HoneyFlaskBullet>() != null
           || bulletInstance.GetComponent<WaterBalloonBullet>() != null
           || bulletInstance.GetComponent<ChickenBullet>() != null)
        {
            // The shot id is one past the total shots of all players: with 3 and 4 recorded shots,
            // the new id is 8.
            int shotId = GameManager.Instance.players.Sum(p => p.PlayerStatistics.PlayerShots.Count);
            shotId += 1;

            var shot = interactions.PlayerStatistics.AddPlayerShot(shotId, 0, 0, 0, 0);

            if (bulletInstance.GetComponent<CannonBallBullet>() != null)
                bulletInstance.GetComponent<CannonBallBullet>().Shot = shot;
            else if (bulletInstance.GetComponent<HoneyFlaskBullet>() != null)
                bulletInstance.GetComponent<HoneyFlaskBullet>().Shot = shot;
            else if (bulletInstance.GetComponent<WaterBalloonBullet>() != null)
                bulletInstance.GetComponent<WaterBalloonBullet>().Shot = shot;
            else if (bulletInstance.GetComponent<ChickenBullet>() != null)
                bulletInstance.GetComponent<ChickenBullet>().Shot = shot;
        }

        this.InstantiateDirtyParticles(bulletScript);
        var finalForce = GetBulletForce();

        Vector2 velocity = finalForce.InitialVelocity;
        bulletInstance.GetComponent<Rigidbody2D>().velocity = velocity;

        Bullet = null;
        firingParticle.Play();
        areaOfEffect.Disable();
    }


    [PunRPC]
    public void OnBulletFired(int playerPhotonId, int playerViewId, int bulletId)
    {
        if (_cBase.CannonStates.CannonState != CannonState.Ready)
            return;

        _cBase.CannonStates.ChangeState(CannonState.Dirty);

        // The player and the bullet are looked up by Photon view id, so both must already exist on
        // this client when the RPC arrives.
        var player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerViewId);

        var bullet = PUN_PhotonObjectFinder.FindViewGameObject(bulletId);
        bullet.SetActive(true);

        var bulletScript = bullet.GetComponent<Bullet>();
        bulletScript.BulletOwnerId = playerPhotonId;

        // Every client computes the velocity from its own copy of the cannon transform and the
        // target area.
        var finalForce = GetBulletForce();

        Vector2 velocity = finalForce.InitialVelocity;
        bullet.GetComponent<Rigidbody2D>().velocity = velocity;

        _cBase.CannonSounds.PlayFireSoundAndUpdateStatistics(bulletScript.itemId, player.PlayerStatistics);

        // Uses the same shot-id rule as the local path, checked once per bullet component type.
        if (bullet.GetComponent<CannonBallBullet>() != null)
        {
            int shotId = GameManager.Instance.players.Sum(p => p.PlayerStatistics.PlayerShots.Count);
            shotId += 1;

            var shot = player.PlayerStatistics.AddPlayerShot(shotId, 0, 0, 0, 0);
            bullet.GetComponent<CannonBallBullet>().Shot = shot;
        }

        if (bullet.GetComponent<HoneyFlaskBullet>() != null)
        {
            int shotId = GameManager.Instance.players.Sum(p => p.PlayerStatistics.PlayerShots.Count);
            shotId += 1;

            var shot = player.PlayerStatistics.AddPlayerShot(shotId, 0, 0, 0, 0);
            bullet.GetComponent<HoneyFlaskBullet>().Shot = shot;
        }

        if (bullet.GetComponent<WaterBalloonBullet>() != null)
        {
            int shotId = GameManager.Instance.players.Sum(p => p.PlayerStatistics.PlayerShots.Count);
            shotId += 1;

            var shot = player.PlayerStatistics.AddPlayerShot(shotId, 0, 0, 0, 0);
            bullet.GetComponent<WaterBalloonBullet>().Shot = shot;
        }

        if (bullet.GetComponent<ChickenBullet>() != null)
        {
            int shotId = GameManager.Instance.players.Sum(p => p.PlayerStatistics.PlayerShots.Count);
            shotId += 1;

            var shot = player.PlayerStatistics.AddPlayerShot(shotId, 0, 0, 0, 0);
            bullet.GetComponent<ChickenBullet>().Shot = shot;
        }

        this.InstantiateDirtyParticles(bulletScript);

        Bullet = null;
        firingParticle.Play();
        areaOfEffect.Disable();
    }

    /// <summary>
    /// Only bullets with a dirty particle set change the cannon's look. The particle is parented to
    /// the cannon at its scale and stored in the state component, and the sprite switches to the
    /// bullet's dirty sprite.
    /// </summary>
    public void InstantiateDirtyParticles(Bullet bullet)
    {
        if (bullet.cannonDirtyParticle != null)
        {
            var instanceParticle = (GameObject)Instantiate(
                bullet.cannonDirtyParticle,
                transform.position,
                transform.rotation,
                transform);
            instanceParticle.transform.localScale = transform.localScale;
            _cBase.CannonStates.DirtyCannonParticle = instanceParticle;

            _cBase.Spr.sprite = bullet.cannonDirtySprite;
        }
    }

    public void HideTrajectory()
    {
        if (areaOfEffect != null)
            areaOfEffect.Disable();
    }

    public void ShowTrajectoryPredictor()
    {
        if (_cBase.CannonStates.CannonState == CannonState.Cleaning)
            return;

        if (_cBase.CannonStates.CannonState == CannonState.Dirty)
            return;

        // This runs every frame from Update, so each debug line lasts about one frame, even when
        // time is scaled.
        _trajectoryPredictor.debugLineDuration = Time.unscaledDeltaTime;

        var finalForce = GetBulletForce();

        Vector2 velocity = finalForce.InitialVelocity;
        // Uses the same launch velocity as a real shot, so the preview matches the fire.
        _trajectoryPredictor.Predict2D(muzzle.position, velocity, Physics2D.gravity);
        areaOfEffect.Enable();
    }

    private BulletLaunchData GetBulletForce()
    {
        // mod flips the horizontal speed when the cannon is turned between 179 and 181 degrees
        // around the y axis.
        int mod = (transform.eulerAngles.y >= 179f && transform.eulerAngles.y <= 181f) ? -1 : 1;

        float g = Physics2D.gravity.y;
        // h is 1.95 times the upward part of the barrel direction, or 0 when aiming level or down:
        // right.y 0.5 gives h 0.975.
        float h = transform.right.y > 0 ? 1.95f * transform.right.y : 0;
        float h1 = Mathf.Abs(transform.position.y - areaOfEffect.transform.position.y);

        Vector2 d = new Vector2(Mathf.Abs(transform.position.x - areaOfEffect.transform.position.x), 0) * GetXAxisModifier();

        // Flight time is the rise time to h plus a second term built from h1 - h. With g -9.81, h
        // 0.975 and h1 3, that is 0.446 + 0.643 ≈ 1.089 s.
        float aproxTime = Mathf.Sqrt(-2 * h / g) + Mathf.Sqrt(2 * -(h1 - h) / g);

        // Horizontal speed covers the scaled distance in that time: a distance of 4 scaled by 0.85
        // is 3.4, which over 1.089 s gives about 3.12.
        Vector2 velocityXandZ = (d / aproxTime) * mod;

        // Vertical speed is the speed that rises to height h under gravity: h 0.975 gives about
        // 4.37.
        Vector2 velocityY = Vector2.up * Mathf.Sqrt(-2 * g * h);

        return new BulletLaunchData(velocityXandZ + velocityY, aproxTime);
    }

    /// <summary>
    /// Picks the distance scale factor from the barrel's upward component, in four bands.
    /// </summary>
    private float GetXAxisModifier()
    {
        var upY = transform.right.y;

        if (upY >= 0 && upY <= 0.2f)
        {
            return 0.865f;
        }
        else if (upY > 0.2f)
        {
            return 0.85f;
        }
        else if (upY < 0 && upY >= -0.4f)
        {
            return 0.875f;
        }
        else
            return 0.785f;
    }
}

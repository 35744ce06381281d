/*
 * Trails Krampus and spawns a wave of gift spawners whenever its trigger stays over a new area of
 * effect. Start picks the wave tables for the player count. The difficulty comes from Krampus's
 * remaining lives, and GetWave draws one wave from the matching table as four counts: ranged,
 * melee, mini-boss and special. Offline, SpawnEnemies instantiates gifts locally; online, only the
 * master client runs SpawnEnemiesOnline, which creates scene objects and sends each gift its enemy
 * by RPC. Both add the wave size to the enemy manager's count, which OnPhotonSerializeView keeps
 * in sync.
 */
using DG.Tweening;
using UnityEngine;

public class KrampusSpawn : MonoBehaviour
{
	[Header("Sack move variables")]
	public KrampusGift gift;
	public Krampus krampus;
	/// <summary>
	/// Update aims at the point (Krampus.x - distance, Krampus.y + 2), so distance sets how far
	/// behind Krampus this object trails.
	/// </summary>
	public float distance;
	/// <summary>
	/// Multiplied by Time.deltaTime to form the Lerp factor; Vector2.Lerp clamps that factor at 1,
	/// so once moveSpeed * deltaTime reaches 1 the object snaps to the target.
	/// </summary>
	public float moveSpeed;
	[Header("Sack waves for 1 players")]
	public KrampusWave[] easyWaves1players;
	public KrampusWave[] normalWaves1players;
	public KrampusWave[] hardWaves1players;
	[Header("Sack waves for 2 players")]
	public KrampusWave[] easyWaves2players;
	public KrampusWave[] normalWaves2players;
	public KrampusWave[] hardWaves2players;
	[Header("Sack waves for 3 players")]
	public KrampusWave[] easyWaves3players;
	public KrampusWave[] normalWaves3players;
	public KrampusWave[] hardWaves3players;
	[Header("Sack waves for 4 players")]
	public KrampusWave[] easyWaves4players;
	public KrampusWave[] normalWaves4players;
	public KrampusWave[] hardWaves4players;

	/// <summary>
	/// Tables read by GetWave, assigned by SetWavesForPlayers from the per-player-count arrays
	/// above.
	/// </summary>
	public KrampusWave[] EasyWaves { get; set; }
	public KrampusWave[] NormalWaves { get; set; }
	public KrampusWave[] HardWaves { get; set; }
	public PhotonView PhotonView { get; set; }
	/// <summary>
	/// The area the last wave was spawned for; OnTriggerStay2D skips it and OnTriggerExit2D clears
	/// it.
	/// </summary>
	public AreaOfEffect LastSpawnedAreaOfEffect { get; set; }

	/// <summary>
	/// Passed to PhotonNetwork.InstantiateSceneObject, so the gift prefab has to be loadable from
	/// this path in a Resources folder.
	/// </summary>
	private const string GiftPath = "Prefabs/Enemies/Trollmeria/Krampus/Gift";

	private EnemyManager _enemyManager;

	private Enemy _basicRangedEnemy;
	private Enemy _basicMeleeEnemy;
	private Enemy _miniBossEnemy;
	private Enemy _specialEnemy;

	private Transform _krampusTr;
	private Animator _anim;
	private SpriteRenderer _spr;

	/// <summary>
	/// Set when a wave spawns and cleared only when the remembered area exits, so a different area
	/// overlapping in the meantime spawns nothing.
	/// </summary>
	private bool hasSpawned;

	private void Awake()
	{
		PhotonView = GetComponent<PhotonView>();
		_enemyManager = FindObjectOfType<EnemyManager>();
		// The count starts at 100, and every wave's total is added on top of it.
		_enemyManager.EnemiesCount = 100;

		_anim = GetComponent<Animator>();
		_spr = GetComponent<SpriteRenderer>();
	}

	private void Start()
	{
		SetWavesForPlayers();

		_krampusTr = krampus.transform;


		// Only the Enemy components of the manager's four prefabs are cached: offline gifts
		// receive them as EnemyPrefab, and online spawning sends their enemyId.
		_basicRangedEnemy = _enemyManager.basicRangedPrefab.GetComponent<Enemy>();
		_basicMeleeEnemy = _enemyManager.basicMeleePrefab.GetComponent<Enemy>();
		_miniBossEnemy = _enemyManager.miniBossPrefab.GetComponent<Enemy>();
		_specialEnemy = _enemyManager.specialPrefab.GetComponent<Enemy>();
	}

	public void SetWavesForPlayers()
	{
		// Online this is the room's player list; offline it is the number of selected characters.
		// Any count outside 1 to 4, including 0, falls back to the two-player tables.
		int numOfPlayers = PhotonNetwork.connectionState != ConnectionState.Disconnected
			? PhotonNetwork.playerList.Length
			: GameManager.Instance.selectedCharacters.Count;

		switch (numOfPlayers)
		{
			case 1:
				SetWaves(easyWaves1players, normalWaves1players, hardWaves1players);
				break;
			case 2:
				SetWaves(easyWaves2players, normalWaves2players, hardWaves2players);
				break;
			case 3:
				SetWaves(easyWaves3players, normalWaves3players, hardWaves3players);
				break;
			case 4:
				SetWaves(easyWaves4players, normalWaves4players, hardWaves4players);
				break;
			default:
				SetWaves(easyWaves2players, normalWaves2players, hardWaves2players);
				break;
		}
	}

	public void SetWaves(KrampusWave[] easyWaves, KrampusWave[] normalWaves, KrampusWave[] hardWaves)
	{
		EasyWaves = easyWaves;
		NormalWaves = normalWaves;
		HardWaves = hardWaves;
	}

	private void Update()
	{
		// Unity's null check is also true for a destroyed transform, so following stops once
		// Krampus is gone.
		if (_krampusTr == null) return;

		transform.position = Vector2.Lerp(transform.position,
			new Vector2(_krampusTr.position.x - distance,
				_krampusTr.position.y + 2f), Time.deltaTime * moveSpeed);

		// Recomputed every frame so this object stays one sorting step below Krampus's sprite even
		// if his sorting order changes.
		_spr.sortingOrder = krampus.Sprite.sortingOrder - 1;

	}

	public void SpawnEnemies()
	{
		// Half a unit left of this object at a fixed height of y = -6; every gift in the wave
		// starts here.
		var spawnPosition = new Vector2(transform.position.x - 0.5f, -6f);

		// Example: at 4 lives the difficulty is 1, so one NormalWaves entry is drawn, and a wave
		// of {2,1,0,0} makes three gifts, two ranged and one melee.
		int[] wave = GetWave(GetCurrentDifficulty());

		if (wave[0] > 0)
		{
			for (int i = 0; i < wave[0]; i++)
			{
				var enemySpawner =
					Instantiate(gift, spawnPosition, Quaternion.identity) as KrampusGift;
				enemySpawner.EnemyPrefab = _basicRangedEnemy;
				// Each gift is aimed at the gate Krampus is currently heading for.
				enemySpawner.Target = krampus.Movement.CurrentTargetGate.transform;
				// The trigger is set once per gift, but repeated sets before the Animator consumes
				// it count as a single trigger.
				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[1] > 0)
		{
			for (int i = 0; i < wave[1]; i++)
			{
				var enemySpawner =
					Instantiate(gift, spawnPosition, Quaternion.identity) as KrampusGift;
				enemySpawner.EnemyPrefab = _basicMeleeEnemy;
				enemySpawner.Target = krampus.Movement.CurrentTargetGate.transform;
				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[2] > 0)
		{
			for (int i = 0; i < wave[2]; i++)
			{
				var enemySpawner =
					Instantiate(gift, spawnPosition, Quaternion.identity) as KrampusGift;
				enemySpawner.EnemyPrefab = _miniBossEnemy;
				enemySpawner.Target = krampus.Movement.CurrentTargetGate.transform;
				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[3] > 0)
		{
			for (int i = 0; i < wave[3]; i++)
			{
				var enemySpawner =
					Instantiate(gift, spawnPosition, Quaternion.identity) as KrampusGift;
				enemySpawner.EnemyPrefab = _specialEnemy;
				enemySpawner.Target = krampus.Movement.CurrentTargetGate.transform;
				_anim.SetTrigger("isSpitting");
			}
		}

		// Example: if the count is still at its starting 100, the wave {2,1,0,0} raises it to 103.
		_enemyManager.EnemiesCount += wave[0];
		_enemyManager.EnemiesCount += wave[1];
		_enemyManager.EnemiesCount += wave[2];
		_enemyManager.EnemiesCount += wave[3];

		// The sound plays here only offline; online, OnTriggerStay2D plays it on every client.
		AudioManager.Instance.PlayEvent("Krampus_Present", gameObject);
	}

	public void SpawnEnemiesOnline()
	{
		var spawnPosition = new Vector2(transform.position.x - 0.5f, -6f);

		int[] wave = GetWave(GetCurrentDifficulty());
		// The gate is sent as its PhotonView ID, which identifies the same object on every client.
		int gateViewId = krampus.Movement.CurrentTargetGate.GetComponent<PhotonView>().viewID;

		if (wave[0] > 0)
		{
			for (int i = 0; i < wave[0]; i++)
			{
				// Every client, this one included, receives both the enemy id and the prefab path
				// found for it.
				string path = PUN_PrefabFinder.FindEnemy(_basicRangedEnemy.enemyId);

				// PUN lets only the master client create scene objects, which matches the
				// master-only call in OnTriggerStay2D.
				var sack = PhotonNetwork.InstantiateSceneObject(
					GiftPath, spawnPosition, Quaternion.identity, 0, null);
				var enemySpawner = sack.GetComponent<KrampusGift>();
				enemySpawner.PhotonView.RPC("OnGiftSpawned",
					PhotonTargets.All,
					_basicRangedEnemy.enemyId,
					path,
					gateViewId);

				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[1] > 0)
		{
			for (int i = 0; i < wave[1]; i++)
			{
				string path = PUN_PrefabFinder.FindEnemy(_basicMeleeEnemy.enemyId);

				var sack = PhotonNetwork.InstantiateSceneObject(
					GiftPath, spawnPosition, Quaternion.identity, 0, null);
				var enemySpawner = sack.GetComponent<KrampusGift>();
				enemySpawner.PhotonView.RPC("OnGiftSpawned",
					PhotonTargets.All,
					_basicMeleeEnemy.enemyId,
					path,
					gateViewId
				);

				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[2] > 0)
		{
			for (int i = 0; i < wave[2]; i++)
			{
				string path = PUN_PrefabFinder.FindEnemy(_miniBossEnemy.enemyId);

				var sack = PhotonNetwork.InstantiateSceneObject(
					GiftPath, spawnPosition, Quaternion.identity, 0, null);
				var enemySpawner = sack.GetComponent<KrampusGift>();
				enemySpawner.PhotonView.RPC("OnGiftSpawned",
					PhotonTargets.All,
					_miniBossEnemy.enemyId,
					path,
					gateViewId
				);

				_anim.SetTrigger("isSpitting");
			}
		}
		if (wave[3] > 0)
		{
			for (int i = 0; i < wave[3]; i++)
			{
				string path = PUN_PrefabFinder.FindEnemy(_specialEnemy.enemyId);

				var sack = PhotonNetwork.InstantiateSceneObject(
					GiftPath, spawnPosition, Quaternion.identity, 0, null);
				var enemySpawner = sack.GetComponent<KrampusGift>();
				enemySpawner.PhotonView.RPC("OnGiftSpawned",
					PhotonTargets.All,
					_specialEnemy.enemyId,
					path,
					gateViewId
				);

				_anim.SetTrigger("isSpitting");
			}
		}

		// The counts change only on the client that runs this method; OnPhotonSerializeView
		// carries EnemiesCount to the others when this client writes the stream.
		_enemyManager.EnemiesCount += wave[0];
		_enemyManager.EnemiesCount += wave[1];
		_enemyManager.EnemiesCount += wave[2];
		_enemyManager.EnemiesCount += wave[3];
	}

	/// <summary>
	/// Any difficulty other than 1 or 2 uses the easy table. Both spawn methods depend on the index
	/// order of the returned array: ranged, melee, mini-boss, special.
	/// </summary>
	public int[] GetWave(int difficulty)
	{
		KrampusWave wave;
		switch (difficulty)
		{
			case 0:
				wave = RandomGenerator.GetRandomWave(EasyWaves);
				break;
			case 1:
				wave = RandomGenerator.GetRandomWave(NormalWaves);
				break;
			case 2:
				wave = RandomGenerator.GetRandomWave(HardWaves);
				break;
			default:
				wave = RandomGenerator.GetRandomWave(EasyWaves);
				break;
		}

		return new[] { wave.basicRanged, wave.basicMelee, wave.miniBoss, wave.special };
	}

	/// <summary>
	/// Lives 5 to 6 give easy (0), 3 to 4 give normal (1) and 1 to 2 give hard (2); any other
	/// count, such as 0 or more than 6, falls back to easy.
	/// </summary>
	private int GetCurrentDifficulty()
	{
		switch (krampus.CurrentNumberOfLives)
		{
			case 5:
			case 6:
				return 0;
			case 3:
			case 4:
				return 1;
			case 1:
			case 2:
				return 2;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Spawns only for an area other than the last one used, and only once this object is at least
	/// 1.8 units from it horizontally. Example: with the area at x = 11, this object at x = 10 is
	/// 1.0 away and waits; at x = 9.2 or less it spawns.
	/// </summary>
	private void OnTriggerStay2D(Collider2D other)
	{
		if (other.GetComponent<AreaOfEffect>() != null &&
		    other.GetComponent<AreaOfEffect>() != LastSpawnedAreaOfEffect)
		{
			if (Mathf.Abs(transform.position.x - other.transform.position.x) >= 1.8f)
			{
				// Blocks a second wave until the remembered area has exited.
				if (hasSpawned) return;
				LastSpawnedAreaOfEffect = other.GetComponent<AreaOfEffect>();
				hasSpawned = true;

				// Offline spawning happens here; online only the master creates the gifts, but
				// every client plays the sound.
				if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
				{
					SpawnEnemies();
				}
				else
				{
					if (PhotonNetwork.isMasterClient)
					{
						SpawnEnemiesOnline();
					}

					AudioManager.Instance.PlayEvent("Krampus_Present", gameObject);
				}
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		// Only leaving the remembered area resets the guard; leaving any other area changes
		// nothing.
		if (other.GetComponent<AreaOfEffect>() != null && other.GetComponent<AreaOfEffect>() == LastSpawnedAreaOfEffect)
		{
			LastSpawnedAreaOfEffect = null;
			hasSpawned = false;
		}
	}

	/// <summary>
	/// Position, rotation and both enemy counters are written and read in the same order, and each
	/// read casts back to the written type, so a change to one side needs the same change on the
	/// other.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
			stream.SendNext(_enemyManager.EnemiesCount);
			stream.SendNext(_enemyManager.enemiesAlive);
		}
		else
		{
			transform.position = (Vector3)stream.ReceiveNext();
			transform.rotation = (Quaternion)stream.ReceiveNext();
			_enemyManager.EnemiesCount = (int)stream.ReceiveNext();
			_enemyManager.enemiesAlive = (int)stream.ReceiveNext();
		}
	}
}

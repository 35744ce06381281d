/*
 * Drives a thrown present that flies out, lands, opens and releases one enemy, either offline or
 * over Photon. Awake shrinks it to 0.2 scale. When disconnected, Start runs SpawnLocal; online,
 * the OnGiftSpawned RPC picks the colours and runs SpawnEnemyOnline. Both coroutines play the same
 * tween-and-wait sequence and differ in how the enemy is created and who removes the present. The
 * enemy type selects the animator controller and lid sprite, and krampusDefeated makes the new
 * enemy surrender at once. Start subscribes to the game-over event, and the handler is removed on
 * game over, at the end of a local spawn, and on destroy.
 */
using DG.Tweening;
using UnityEngine;

public class KrampusGift : MonoBehaviour
{
  private Animator _anim;
  private Transform _tr;
  private SpriteRenderer _spr;

  public RuntimeAnimatorController blueGift;
  public RuntimeAnimatorController greenGift;
  public RuntimeAnimatorController orangeGift;
  public RuntimeAnimatorController pinkGift;

  public Sprite blueLid;
  public Sprite greenLid;
  public Sprite orangeLid;
  public Sprite pinkLid;
  /// <summary>
  /// Lid sprite chosen by enemy type and given to the lid object when the present opens; it stays
  /// null if the type matches none of the four colours.
  /// </summary>
  private Sprite instantiatedLid;
  /// <summary>
  /// When set before the enemy spawns, the new enemy is told to surrender right after it starts.
  /// </summary>
  public bool krampusDefeated;

  public Enemy EnemyPrefab { get; set; }
  public string EnemyPrefabName { get; set; }
  public Transform Target { get; set; }
  public PhotonView PhotonView { get; set; }

  private void Awake()
  {
    _anim = GetComponent<Animator>();
    _tr = GetComponent<Transform>();
    _spr = GetComponent<SpriteRenderer>();

    // Starts small so that the DOScale to 1 in both spawn coroutines shows the present growing
    // while it flies.
    _tr.localScale = new Vector3(0.2f, 0.2f, 0.2f);

    PhotonView = GetComponent<PhotonView>();
  }

  private void Start()
  {
    // Offline, the present spawns its enemy from EnemyPrefab and Target; online, nothing starts
    // until the OnGiftSpawned RPC arrives.
    if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
    {
      StartCoroutine(SpawnLocal());
    }

    GameManager.Instance.gameOverEvent += OnGameOver;
  }

  [PunRPC]
  public void OnGiftSpawned(EnemyID enemyId, string enemyPrefab, int gateId)
  {
    // Maps the enemy type to a colour. An unmatched ID leaves the prefab's animator controller in
    // place and the lid null.
    if (enemyId == EnemyID.Icewitch)
    {
      _anim.runtimeAnimatorController = blueGift;
      instantiatedLid = blueLid;
    }

    if (enemyId == EnemyID.Troll)
    {
      _anim.runtimeAnimatorController = greenGift;
      instantiatedLid = greenLid;
    }

    if (enemyId == EnemyID.Eskimo)
    {
      _anim.runtimeAnimatorController = orangeGift;
      instantiatedLid = orangeLid;
    }

    if (enemyId == EnemyID.Whalehunter)
    {
      _anim.runtimeAnimatorController = pinkGift;
      instantiatedLid = pinkLid;
    }

    StartCoroutine(SpawnEnemyOnline(enemyPrefab, gateId));
  }

  private System.Collections.IEnumerator SpawnLocal()
  {
    if (EnemyPrefab.enemyId == EnemyID.Icewitch)
    {
      _anim.runtimeAnimatorController = blueGift;
      instantiatedLid = blueLid;
    }

    if (EnemyPrefab.enemyId == EnemyID.Troll)
    {
      _anim.runtimeAnimatorController = greenGift;
      instantiatedLid = greenLid;
    }

    if (EnemyPrefab.enemyId == EnemyID.Eskimo)
    {
      _anim.runtimeAnimatorController = orangeGift;
      instantiatedLid = orangeLid;
    }

    if (EnemyPrefab.enemyId == EnemyID.Whalehunter)
    {
      _anim.runtimeAnimatorController = pinkGift;
      instantiatedLid = pinkLid;
    }

    // Lands 1 to 2.5 units left of where it starts, at a random height between -7.6 and -7.
    float newPosX = _tr.position.x - Random.Range(1, 2.5f);
    float newPosY = Random.Range(-7.6f, -7f);

    _tr.DOScale(new Vector3(1f, 1f, 1f), .9f);
    _tr.DOMoveX(newPosX, 1);
    // The two Y tweens chain through the delay. It rises 2 units over 0.5 s, then from 0.5 s makes
    // a bouncing drop to newPosY that ends at 1.2 s, while a two-turn spin runs for 1 s.
    _tr.DOMoveY(_tr.position.y + 2, 0.5f).SetEase(Ease.OutSine);
    _tr.DOMoveY(newPosY, 0.7f).SetEase(Ease.OutBounce).SetDelay(0.5f);
    _tr.DORotate(new Vector3(0, 0, 720), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear);

    // Triggers follow the tween timing: landed at 1 s, opening 2 s later, and the enemy appears
    // 0.5 s after that, 3.5 s from the start.
    yield return new WaitForSeconds(1);
    _anim.SetTrigger("hasLanded");

    AudioManager.Instance.PlayEvent("Krampus_Present_Enemy_Spawn", gameObject);

    yield return new WaitForSeconds(2);
    _anim.SetTrigger("isOpening");

    yield return new WaitForSeconds(.5f);

    var enemyNewPos = new Vector2(_tr.position.x, _tr.position.y + 0.2f);
    var lid = new GameObject();
    lid.AddComponent<SpriteRenderer>().sprite = instantiatedLid;
    lid.transform.transform.position = transform.position;
    // The int overload returns -5 to 4, so the lid drifts up to 5 units left or 4 units right.
    var lidRandomX = Random.Range(-5, 5);
    var lidRandomForce = Random.Range(3.0f, 3.5f);
    var lidRandomTime = Random.Range(0.8f, 1f);
    var lidRandomDirection = Random.Range(0, 2);

    lid.GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
    lid.AddComponent<DestroySelf>();
    lid.GetComponent<DestroySelf>().time = 1;
    lid.transform.DOLocalMoveX(lid.transform.position.x + lidRandomX, 1.1f);
    // The lid has no parent, so local moves act in world space. It rises 3 to 3.5 units in 0.35 s,
    // then at 0.7 s settles to 0.5 above its start.
    lid.transform.DOLocalMoveY(lid.transform.position.y + lidRandomForce, 0.35f).SetEase(Ease.OutQuad);
    lid.transform.DOLocalMoveY(lid.transform.position.y + 0.5f, 0.15f).SetEase(Ease.OutQuad).SetDelay(0.7f);
    lid.transform.DORotate(new Vector3(0, 0, 720), lidRandomTime, RotateMode.FastBeyond360).SetEase(Ease.Linear);

    // The enemy appears 0.2 units above the landed present and is started toward the Target
    // transform set by the spawner.
    var enemy = Instantiate(EnemyPrefab, enemyNewPos, Quaternion.identity);
    enemy.GetComponent<Enemy>().ForceStart(false, Target);

    if (krampusDefeated)
    {
      enemy.Surrender();
    }

    // Icewitch enemies are lifted to 0.95 above the present over 0.7 s.
    if (enemy.enemyId == EnemyID.Icewitch)
    {
      enemy.transform.DOMoveY(_tr.position.y + 0.95f, 0.7f);
    }

    yield return new WaitForSeconds(.5f);

    // Unsubscribes before destroying so the game-over event no longer holds this handler.
    GameManager.Instance.gameOverEvent -= OnGameOver;
    Destroy(gameObject);
  }

  private System.Collections.IEnumerator SpawnEnemyOnline(string enemyPrefab, int gateId)
  {
    // Online, the horizontal spread is narrower, 1 to 1.5 units, and the landing height ranges
    // from -7.4 to -7.
    float newPosX = _tr.position.x - Random.Range(1, 1.5f);
    float newPosY = Random.Range(-7.4f, -7f);

    _tr.DOScale(new Vector3(1f, 1f, 1f), .9f);
    _tr.DOMoveX(newPosX, 1);
    _tr.DOMoveY(_tr.position.y + 2, 0.5f).SetEase(Ease.OutSine);
    _tr.DOMoveY(newPosY, 0.7f).SetEase(Ease.OutBounce).SetDelay(0.5f);
    _tr.DORotate(new Vector3(0, 0, 720), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear);

    yield return new WaitForSeconds(1);
    _anim.SetTrigger("hasLanded");

    AudioManager.Instance.PlayEvent("Krampus_Present_Enemy_Spawn", gameObject);

    yield return new WaitForSeconds(2);
    _anim.SetTrigger("isOpening");

    yield return new WaitForSeconds(.5f);

    var enemyNewPos = new Vector2(_tr.position.x, _tr.position.y + 0.2f);
    var lid = new GameObject();
    lid.AddComponent<SpriteRenderer>().sprite = instantiatedLid;
    lid.transform.transform.position = transform.position;
    var lidRandomX = Random.Range(-5, 5);
    var lidRandomForce = Random.Range(3.0f, 3.5f);
    var lidRandomTime = Random.Range(0.8f, 1f);
    var lidRandomDirection = Random.Range(0, 2);

    lid.GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
    lid.AddComponent<DestroySelf>();
    lid.GetComponent<DestroySelf>().time = 1;
    lid.transform.DOLocalMoveX(lid.transform.position.x + lidRandomX, 1.1f);
    lid.transform.DOLocalMoveY(lid.transform.position.y + lidRandomForce, 0.35f).SetEase(Ease.OutQuad);
    lid.transform.DOLocalMoveY(lid.transform.position.y + 0.5f, 0.15f).SetEase(Ease.OutQuad).SetDelay(0.7f);
    lid.transform.DORotate(new Vector3(0, 0, 720), lidRandomTime, RotateMode.FastBeyond360).SetEase(Ease.Linear);

    // Only the master client creates the networked enemy by prefab name. It then broadcasts the
    // enemy's view ID so every client can look it up and start it against the same gate.
    if (PhotonNetwork.isMasterClient)
    {
      var enemy = PhotonNetwork.InstantiateSceneObject(enemyPrefab, enemyNewPos, Quaternion.identity, 0, null);

      var enemyId = enemy.GetComponent<Enemy>().PhotonView.viewID;
      PhotonView.RPC("OnEnemySpawned", PhotonTargets.All, enemyId, gateId);
    }

    yield return new WaitForSeconds(1);

    // The present was network-instantiated, so only the master removes it, one second after the
    // enemy spawns.
    if (PhotonNetwork.isMasterClient)
    {
      PhotonNetwork.Destroy(gameObject);
    }
  }

  [PunRPC]
  public void OnEnemySpawned(int enemyId, int gateId)
  {
    // Runs on every client: both IDs resolve to local objects, so the start and the surrender
    // happen on each copy of the enemy.
    var gate = PUN_PhotonObjectFinder.FindViewWithComponent<Gate>(gateId);
    var enemy = PUN_PhotonObjectFinder.FindViewWithComponent<Enemy>(enemyId);

    if (enemy.enemyId == EnemyID.Icewitch)
    {
      enemy.transform.DOMoveY(_tr.position.y + 0.95f, 0.7f);
    }

    enemy.GetComponent<Enemy>().ForceStart(false, gate.transform);

    if (krampusDefeated)
    {
      enemy.GetComponent<Enemy>().Surrender();
    }
  }
  private void Update()
  {
    // Lower objects draw in front. For y = -7.3 the order is |round(-730)| + 1 = 731; for y = -7
    // it is 701; at y = 0 it is 1.
    _spr.sortingOrder = Mathf.Abs(Mathf.RoundToInt(transform.position.y * 100)) + 1;
  }

  public void OnGameOver()
  {
    // Stops any pending spawn steps so no enemy appears after game over, then fades the present
    // out over 0.5 s.
    StopAllCoroutines();
    _spr.DOFade(0, 0.5f);

    GameManager.Instance.gameOverEvent -= OnGameOver;
  }

  private void OnDestroy()
  {
    // Checked for null because the manager instance may not exist when this object is destroyed.
    if (GameManager.Instance != null)
    {
      GameManager.Instance.gameOverEvent -= OnGameOver;
    }
  }
}

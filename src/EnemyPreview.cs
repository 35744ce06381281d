/*
 * Drives one wave-preview bar. The bar slides in from a side, and its fill drains while it turns
 * from green to red over the enemy's spawn cooldown. When the fill runs out, the bar asks its
 * manager to drop and re-stack it, slides back out and destroys itself, and spawns the enemies.
 * InitiatePreview must run after Awake, which caches the parts it uses.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class EnemyPreview : MonoBehaviour
{
    #region Variables

    private Image fillImage;

    private RectTransform rectTransform;

    public float Timer { get; set; }

    public int Quantity { get; set; }

    public bool IsRightSide{ get; set; }

    private float _endPosition;

    public EnemyPreviewManager PreviewManager { get; set; }

    public EnemySpawnPoint SpawnPoint { get; set; }

    public Enemy Enemy { get; set; }

    public string EnemyPrefabName { get; set; }

    public int WaveIndex { get; set; }

    #endregion Variables


    #region Instancing

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The fill bar must be the first child and must carry an Image.
        fillImage = transform.GetChild(0).GetComponent<Image>();
    }

    public void InitiatePreview(Enemy enemy, EnemyPreviewManager previewManager, EnemySpawnPoint spawnPoint, int quantity, int waveIndex, bool isRightSide)
    {
        Enemy = enemy;
        PreviewManager = previewManager;
        SpawnPoint = spawnPoint;
        Quantity = quantity;
        WaveIndex = waveIndex;
        IsRightSide = isRightSide;


        Vector3 oldPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, rectTransform.localPosition.z);

        if (!IsRightSide)
        {
            // The bar starts 100 units to one side; on the right side it is also mirrored by a
            // negative x scale.
            rectTransform.localPosition = new Vector3(-100, oldPosition.y, oldPosition.z) ;
        }
        else
        {
            rectTransform.localScale = new Vector3(-1, 1, 1);
            rectTransform.localPosition = new Vector3(100, oldPosition.y, oldPosition.z);
        }
      
        // The start x is kept so the bar can slide back out to the same place once its timer ends.
        _endPosition = rectTransform.localPosition.x;

        rectTransform.DOAnchorPosX(0.0f, 0.5f);

        // For example, a cooldown of 5 drains the fill linearly over 5 seconds while the colour
        // fades to red, and then OnFinishedTimer fires.
        Timer = Enemy.spawnCooldown;
        fillImage.color = Color.green;

        fillImage.DOFillAmount(0f, Timer).SetEase(Ease.Linear).OnComplete(() => OnFinishedTimer());
        fillImage.DOColor(new Color(1f, 0f, 0f, 1f), Timer).SetEase(Ease.Linear);
    }

    #endregion Instancing


    #region Methods

    void FixedUpdate()
    {

    }

    void OnFinishedTimer()
    {
        // The bar is removed from the list before re-stacking, so the remaining bars close the gap
        // while this one slides out.
        PreviewManager.RemoveEnemyPreview(GetComponent<RectTransform>());
        rectTransform.DOAnchorPosX(_endPosition, 0.5f).OnComplete(() => DeleteThis());
        PreviewManager.RearrengePreviews();

        SpawnPoint.InstantiateEnemies(Quantity, Enemy);
    }

    void DeleteThis()
    {
        Destroy(gameObject);
    }

    #endregion Methods

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //Quando um player dá vida a um objeto e envia a posição
        if (stream.isWriting)
        {
            stream.SendNext(rectTransform.anchoredPosition);
            stream.SendNext(fillImage.fillAmount);
        }
        else
        {
            rectTransform.anchoredPosition = (Vector2)stream.ReceiveNext();
            fillImage.fillAmount = (float)stream.ReceiveNext();
        }
    }
}

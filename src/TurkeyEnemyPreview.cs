/*
 * Runs one queued-enemy icon. The manager fills its properties right after creating it. Start then
 * drains the timer bar over two seconds while tinting it red. When the drain ends, the icon leaves
 * the preview stack and has the turkey spawn its enemies.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TurkeyEnemyPreview : MonoBehaviour
{
    public Image timerImage;

    public Image _image { get; set; }
    public float timer { get; set; }
    public int quantity { get; set; }
    public bool isRightSide { get; set; }
    public TurkeyEnemyPreviewManager previewManager { get; set; }
    public TrojanTurkey turkey { get; set; }
    public Enemy enemy { get; set; }

    private void Awake()
    {
        // Cached in Awake because the manager assigns the sprite right after instantiation, before
        // Start runs.
        _image = GetComponent<Image>();
    }

    void Start()
    {
        timer = enemy.spawnCooldown;

        // The ogre icon is shaped differently, so its timer bar is moved and resized to fit.
        if (enemy.enemyId == EnemyID.Ogre)
        {
            timerImage.GetComponent<RectTransform>().localPosition = new Vector3(-1.9f, 0.04f, 0f);
            timerImage.GetComponent<RectTransform>().sizeDelta = new Vector2(0.9f, 3.2f);
        }

        // The fill drains over a fixed two seconds. The timer value read above does not set this
        // duration.
        timerImage.DOFillAmount(0f, 2f).SetEase(Ease.Linear).OnComplete(OnFinishedTimer);
        timerImage.DOColor(Color.red, 2f).SetEase(Ease.Linear);
    }

    private void OnFinishedTimer()
    {
        // The preview is removed from the list before the rearrange, so the remaining icons close
        // the gap. Destroy is deferred to the end of the frame, so the spawn call below still
        // runs.
        previewManager.RemoveEnemyPreview(GetComponent<RectTransform>());
        previewManager.RearrengePreviews();

        turkey.InstantiateEnemies(enemy, quantity);
    }
}

/*
 * A flag button on the level-select map. It shows a completed or uncompleted flag sprite and swaps
 * to the disabled sprite while it is not interactable. When selected, it moves the shared
 * highlight arrow under itself and asks LevelSelect to slide the realm panels. Clicking records
 * the button as the preview's last selected level. When this client is the online host, each
 * selection is also sent to the other players through LevelSelect.HighlightLevel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelButtonBackup : CustomButton
{
    public bool IsLevelComplete { get; set; }

    public bool IsMainPathLevel { get { return !isBranchLevel && !isChallengeLevel; } }

    public Realm realm;
    public LevelId levelId;
    public int levelIndex;
    public bool isBossLevel;
    public bool isBranchLevel;
    public bool isChallengeLevel;
    public Sprite levelPreviewSprite;
    public Sprite levelIncompleteSprite;
    public Sprite levelIncompleteHighlightSprite;
    public Sprite levelCompleteSprite;
    public Sprite levelCompleteHighlightSprite;
    private Transform _arrowParentTr;
    private Sprite _normalFlagSprite;

    protected override void Awake()
    {
        base.Awake();

        onClick.AddListener(SelectLevel);

        // The highlight arrow is reparented under this fifth child whenever the button is
        // selected.
        _arrowParentTr = transform.GetChild(4);
    }

    /// <summary>
    /// Reruns Start so the flag sprites follow an IsLevelComplete value that was set after the
    /// button had already started.
    /// </summary>
    public void ForceStartProperties()
    {
        Start();
    }

    protected override void Start()
    {
        base.Start();

        NormalImage.sprite = !IsLevelComplete ? levelIncompleteSprite : levelCompleteSprite;
        highlightImage.sprite = !IsLevelComplete ? levelIncompleteHighlightSprite : levelCompleteHighlightSprite;
        // Kept so ChangeToDisabledSprite can put the flag back once the button becomes
        // interactable again.
        _normalFlagSprite = NormalImage.sprite;

        ChangeToDisabledSprite();
    }

    private void SelectLevel()
    {
        LevelSelect.Instance.Preview.lastSelectedLevel = gameObject;
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        ImageTransitions();
        // Runs after the base transition and ImageTransitions so the disabled sprite is the one
        // left showing.
        ChangeToDisabledSprite();
    }

    protected void ChangeToDisabledSprite()
    {
        NormalImage.sprite = !IsInteractable() ? disabledImage.sprite : _normalFlagSprite;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        LevelSelect.Instance.ChangeArrowPosition(_arrowParentTr);
        TweenPanels();

        if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.isMasterClient)
        { 
            LevelSelect.Instance.HighlightLevel(eventData.selectedObject);
        }
    }

    public override void PlayNavigateSound()
    {
        AudioManager.Instance.PlayEvent("Change_Castle", gameObject);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
    }

    private void TweenPanels()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        LevelButtonBackup levelButton = go.GetComponent<LevelButtonBackup>();

        // Nothing slides when the selected object has no LevelButtonBackup, or when the previous
        // selection is in the same realm.
        if (levelButton == null)
            return;

        if (LevelSelect.Instance.PreviousSelectedLevel != null && levelButton.realm == LevelSelect.Instance.PreviousSelectedLevel.realm)
            return;

        if (!LevelSelect.Instance.IsTweening)
        {
            LevelSelect.Instance.TweenPanel();
        }
    }

    private string GetLevelName()
    {
        return ReturnShortenedRealmName() + "_" + GetLevelNumber() + "_ST_" + levelId.ToString().ToUpper();
    }

    private string ReturnShortenedRealmName()
    {
        switch (realm)
        {
            case Realm.Noobland:
                return "NB";
            case Realm.Trollmeria:
                return "TR";
            case Realm.Punsylvania:
                return "PN";
        }
        return "NONE";
    }

    private string GetLevelNumber()
    {
        // Pads to two digits: index 7 gives "07" and index 12 gives "12".
        return levelIndex >= 10 ? levelIndex.ToString() : "0" + levelIndex;
    }
}

/*
 * Opens and closes the level preview panel. It stores the chosen level on LevelSelect, sets the
 * title and preview image, and moves UI focus between the level flag and the select button.
 * Offline or outside a room the toggle runs locally; inside a room it is sent as an RPC to every
 * player, the sender included, so all screens flip together.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelPreview : MonoBehaviour
{
    public PhotonView PhotonView { get; set; }
    public Image previewImage;
    public Sprite defaultPreviewSprite;
    public Text levelTitle;
    public GameObject previewScreen;
    public GameObject selectButton;
    public GameObject lastSelectedLevel;
    public LevelSelect LevelSelect { get; set; }

    private void Awake()
    {
        LevelSelect = GetComponent<LevelSelect>();
        // Remembers the sprite set in the scene so a toggle without a level button can fall back
        // to it.
        defaultPreviewSprite = previewImage.sprite;
    }

    private void Start()
    {
        // Taken in Start because LevelSelect assigns its PhotonView in its own Awake.
        PhotonView = LevelSelect.PhotonView;
    }

    public void ToggleLevelPreview(string sceneName, string canonicalName, Realm realm, int levelIndex, LevelButton levelButton)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.room != null)
        {
            int viewId = levelButton == null ? -1 : levelButton.GetComponent<PhotonView>().viewID;
            PhotonView.RPC("OnLevelPreviewToggled", PhotonTargets.All, sceneName, canonicalName, (int)realm, levelIndex, viewId);
            // Returns here because the RPC also reaches this client and applies the change;
            // applying it locally as well would toggle twice.
            return;
        }

        LevelSelect.CurrentRealm = realm;
        LevelSelect.CurrentLevelName = sceneName;
        LevelSelect.CurrentCanonicalName = canonicalName;
        LevelSelect.CurrentLevelIndex = levelIndex;

        previewScreen.SetActive(!previewScreen.activeSelf);
        levelTitle.text = !previewScreen.activeSelf ? string.Empty : canonicalName;
        GameManager.Instance.SelectedLevelName = lastSelectedLevel.GetComponent<LevelButton>().GetLevelName();

        previewImage.sprite = levelButton == null ? defaultPreviewSprite : levelButton.levelPreviewSprite;
        LevelSelect.CurrentImagePreview = previewImage.sprite;
        EventSystem.current.SetSelectedGameObject(!previewScreen.activeSelf ? lastSelectedLevel : selectButton);
    }

    [PunRPC]
    public void OnLevelPreviewToggled(string sceneName, string canonicalName, int realm, int levelIndex, int viewId)
    {
        // A view id of -1 stands for no button and leaves the default sprite.
        Sprite updatedSprite = viewId <= 0 ? null : PUN_PhotonObjectFinder.FindViewWithComponent<LevelButton>(viewId).levelPreviewSprite;
        LevelSelect.CurrentLevelName = sceneName;
        LevelSelect.CurrentCanonicalName = canonicalName;
        LevelSelect.CurrentLevelIndex = levelIndex;
        LevelSelect.CurrentRealm = (Realm)realm;

        previewScreen.SetActive(!previewScreen.activeSelf);
        levelTitle.text = !previewScreen.activeSelf ? string.Empty : canonicalName;

        previewImage.sprite = updatedSprite ?? defaultPreviewSprite;
        LevelSelect.CurrentImagePreview = previewImage.sprite;
        EventSystem.current.SetSelectedGameObject(!previewScreen.activeSelf ? lastSelectedLevel : selectButton);
    }
}

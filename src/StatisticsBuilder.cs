/*
 * Builds the rows of a statistics screen inside scroll views and hands each row to the sibling
 * StatisticsUi component, which keeps them in named properties. CreateCraftingRows and
 * CreateShotsRows each fill one ScrollRect: a few fixed rows first, then rows picked by the
 * current realm from SceneHelper. Every row goes through CreateRow, which clones the prefab and
 * sets its icon. Rows show in the order they are created, because each clone is added as the last
 * child of the content. Awake must run before any Create call, since the rows are stored through
 * the component it looks up.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsBuilder : MonoBehaviour {
    /// <summary>
    /// Found on the same GameObject in Awake; every Create method writes its rows into it.
    /// </summary>
    private StatisticsUi _statisticsUi;

    public GameObject statisticsRowPrefab;
    /// <summary>
    /// Folder under Resources that every icon path is appended to.
    /// </summary>
    private string _basePath = "UI/Statistics/";

    private void Awake() {
        _statisticsUi = GetComponent<StatisticsUi>();
    }
    /// <summary>
    /// After the fixed and realm rows, it resizes the content so the list can scroll over every
    /// row.
    /// </summary>
    public void CreateCraftingRows(ScrollRect scroll) {
        _statisticsUi.OresRow = CreateRow("UI_Icon_Ore", scroll);
        _statisticsUi.MeltedOresRow = CreateRow("UI_Icon_MeltedOre", scroll);
        _statisticsUi.CannonballRow = CreateRow("UI_Icon_Cannonball", scroll);
        _statisticsUi.LoadedCannonballsRow = CreateRow("UI_Icon_LoadCannonBall", scroll);
        _statisticsUi.RawpowdersRow = CreateRow("UI_Icon_RawPowder", scroll);
        _statisticsUi.BlackpowdersRow = CreateRow("UI_Icon_BlackPowder", scroll);
        _statisticsUi.LoadedPowdersRow = CreateRow("UI_Icon_LoadBlackPowder", scroll);

        CreateSpecialItemsRow(scroll);

        ResizeContent(scroll.content);
    }

    /// <summary>
    /// Unlike the crafting list, this does not call ResizeContent.
    /// </summary>
    public void CreateShotsRows(ScrollRect scroll) {
        _statisticsUi.CannonballsShotRow = CreateRow("UI_Icon_CannonballShot", scroll);

        CreateBulletsAndEnemiesRow(scroll);
    }

    /// <summary>
    /// Loads the sprite from Resources at _basePath plus path, clones the prefab under
    /// scroll.content, names it "ROW_" plus path, and sets its image. If nothing is found at that
    /// path, Resources.Load returns null and that null is what gets passed to SetImage.
    /// </summary>
    public StatisticsRow CreateRow(string path, ScrollRect scroll) {
        // A null or empty path is swapped for a placeholder icon name, so the load path and the
        // row name are never empty.
        if (string.IsNullOrEmpty(path)) {
            path = "temp_UI_Icon_Unavaiable";
        }
        Sprite sprite = Resources.Load<Sprite>(_basePath + path);
        GameObject row = Instantiate(statisticsRowPrefab, scroll.content);
        // Resets the clone's scale to one, so it does not keep a different scale picked up from
        // its parent.
        row.transform.localScale = new Vector3(1, 1, 1);
        row.name = "ROW_" + path;
        // The prefab must carry a StatisticsRow component for this row to be usable.
        StatisticsRow statisticsRow = row.GetComponent<StatisticsRow>();
        statisticsRow.SetImage(sprite);
        return statisticsRow;
    }

    /// <summary>
    /// Each realm builds its own set of rows. Trollmeria makes no crafted row, but adds torch and
    /// brazier rows. A realm not listed here adds no rows and leaves these properties unchanged.
    /// </summary>
    public void CreateSpecialItemsRow(ScrollRect scroll) {
        switch (SceneHelper.GetCurrentRealm()) {
            case Realm.Noobland:
                _statisticsUi.SpawnedSpecialItemsRow = CreateRow("UI_Icon_HoneyComb", scroll);
                _statisticsUi.CraftedSpecialItemsRow = CreateRow("UI_Icon_HoneyFlask", scroll);
                _statisticsUi.LoadedSpecialItemsRow = CreateRow("UI_Icon_LoadHoneyFlask", scroll);
                break;
            case Realm.Trollmeria:
                _statisticsUi.SpawnedSpecialItemsRow = CreateRow("UI_Icon_WaterBalloon", scroll);
                _statisticsUi.LoadedSpecialItemsRow = CreateRow("UI_Icon_LoadWaterBallon", scroll);
                _statisticsUi.SpawnedTorchesRow = CreateRow("UI_Icon_Torch", scroll);
                _statisticsUi.BraziersLitRow = CreateRow("UI_Icon_Brazier_Lit", scroll);
                break;
            case Realm.Punsylvania:
                _statisticsUi.SpawnedSpecialItemsRow = CreateRow("UI_Icon_Egg", scroll);
                _statisticsUi.CraftedSpecialItemsRow = CreateRow("UI_Icon_Chicken", scroll);
                _statisticsUi.LoadedSpecialItemsRow = CreateRow("UI_Icon_LoadedChicken", scroll);
                _statisticsUi.BatteriesReplacedRow = CreateRow("UI_Icon_Battery", scroll);
                break;
        }
    }
    /// <summary>
    /// Every listed realm fills the same six properties, each with icons of its own. The
    /// cannon-cleaning icon is the same in all three.
    /// </summary>
    public void CreateBulletsAndEnemiesRow(ScrollRect scroll) {
        switch (SceneHelper.GetCurrentRealm()) {
            case Realm.Noobland:
                _statisticsUi.SpecialBulletsShotRow = CreateRow("UI_Icon_HoneyShot", scroll);
                _statisticsUi.CannonsCleanedRow = CreateRow("UI_Icon_ClearCannon", scroll);
                _statisticsUi.MeleeEnemiesKilledRow = CreateRow("Enemies/Noobland/UI_Icon_Noobland_Melee", scroll);
                _statisticsUi.RangedEnemiesKilledRow = CreateRow("Enemies/Noobland/UI_Icon_Noobland_Ranged", scroll);
                _statisticsUi.MiniBossesKilledRow = CreateRow("Enemies/Noobland/UI_Icon_Noobland_Miniboss", scroll);
                _statisticsUi.SpecialEnemiesKilledRow = CreateRow("Enemies/Noobland/UI_Icon_Bannerman", scroll);
                break;
            case Realm.Trollmeria:
                _statisticsUi.SpecialBulletsShotRow = CreateRow("UI_Icon_CannonWaterballon_shot", scroll);
                _statisticsUi.CannonsCleanedRow = CreateRow("UI_Icon_ClearCannon", scroll);
                _statisticsUi.MeleeEnemiesKilledRow = CreateRow("Enemies/Trollmeria/UI_Icon_Eskimo", scroll);
                _statisticsUi.RangedEnemiesKilledRow = CreateRow("Enemies/Trollmeria/UI_Icon_Whalehunter", scroll);
                _statisticsUi.MiniBossesKilledRow = CreateRow("Enemies/Trollmeria/UI_Icon_Troll", scroll);
                _statisticsUi.SpecialEnemiesKilledRow = CreateRow("Enemies/Trollmeria/UI_Icon_IceWitch", scroll);
                break;
            case Realm.Punsylvania:
                _statisticsUi.SpecialBulletsShotRow = CreateRow("UI_Icon_CannonChicken_shot", scroll);
                _statisticsUi.CannonsCleanedRow = CreateRow("UI_Icon_ClearCannon", scroll);
                _statisticsUi.MeleeEnemiesKilledRow = CreateRow("Enemies/Punsylvania/UI_Icon_Zombie", scroll);
                _statisticsUi.RangedEnemiesKilledRow = CreateRow("Enemies/Punsylvania/UI_Icon_Skeleton", scroll);
                _statisticsUi.MiniBossesKilledRow = CreateRow("Enemies/Punsylvania/UI_Icon_Werewolf", scroll);
                _statisticsUi.SpecialEnemiesKilledRow = CreateRow("Enemies/Punsylvania/UI_Icon_MadScientist", scroll);
                break;
        } 
    }
    /// <summary>
    /// Takes the height of the first row and allows room for one more row than there are children.
    /// For example, 12 rows that are 40 high give 40 × 13 = 520. The content must already have at
    /// least one child, or GetChild(0) throws.
    /// </summary>
    public void ResizeContent(RectTransform content) {
        float height = content.GetChild(0).GetComponent<RectTransform>().rect.height;
        float newHeight = height * (content.childCount + 1);
        content.sizeDelta = new Vector2(content.sizeDelta.x, newHeight);
    }
}

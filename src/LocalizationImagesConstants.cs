/// <summary>
/// Holds string pieces for finding localized tutorial images: a root folder, one subfolder per
/// language, and an image name for each prompt and language. The folder strings end in a slash and
/// the names do not. A full path therefore reads root, then language folder, then name, e.g.
/// UI/Localization/EnglishLocalization/TUTORIAL_P1_PRESS_START_EN. Each image name has the same
/// text as its constant name, with an EN, PT or JP suffix for its language.
/// </summary>
public static class LocalizationImagesConstants{


    public const string ICONS_PATH = "UI/Localization/";
    /// <summary>
    /// Has no language subfolder, so when joined it sits directly under ICONS_PATH.
    /// </summary>
    public const string UNAVAIABLE_PATH = "temp_UI_Icon_Unavaiable";

    public const string ENGLISH_LOCALIZATION = "EnglishLocalization/";
    public const string PORTUGUESE_LOCALIZATION = "PortugueseLocalization/";
    public const string JAPANESE_LOCALIZATION = "JapaneseLocalization/";

    // TUTORIAL
    public const string TUTORIAL_P1_PRESS_START_EN = "TUTORIAL_P1_PRESS_START_EN";
    /// <summary>
    /// Every prompt comes as three constants, one per Language value, so a new language needs a
    /// folder and a suffixed name for every prompt.
    /// </summary>
    public const string TUTORIAL_P1_PRESS_START_PT = "TUTORIAL_P1_PRESS_START_PT";
    public const string TUTORIAL_P1_PRESS_START_JP = "TUTORIAL_P1_PRESS_START_JP";

    public const string TUTORIAL_HOST_PRESS_START_EN = "TUTORIAL_HOST_PRESS_START_EN";
    public const string TUTORIAL_HOST_PRESS_START_PT = "TUTORIAL_HOST_PRESS_START_PT";
    public const string TUTORIAL_HOST_PRESS_START_JP = "TUTORIAL_HOST_PRESS_START_JP";

    public const string CANNON_STATE_DIRTY_ANIMATOR_EN = "CANNON_STATE_DIRTY_ANIMATOR_EN";
    public const string CANNON_STATE_DIRTY_ANIMATOR_PT = "CANNON_STATE_DIRTY_ANIMATOR_PT";
    public const string CANNON_STATE_DIRTY_ANIMATOR_JP = "CANNON_STATE_DIRTY_ANIMATOR_JP";

    public const string READY_CANNONBALL_ANIMATOR_EN = "READY_CANNONBALL_ANIMATOR_EN";
    public const string READY_CANNONBALL_ANIMATOR_PT = "READY_CANNONBALL_ANIMATOR_PT";
    public const string READY_CANNONBALL_ANIMATOR_JP = "READY_CANNONBALL_ANIMATOR_JP";

    public const string READY_HONEYFLASK_ANIMATOR_EN = "READY_HONEYFLASK_ANIMATOR_EN";
    public const string READY_HONEYFLASK_ANIMATOR_PT = "READY_HONEYFLASK_ANIMATOR_PT";
    public const string READY_HONEYFLASK_ANIMATOR_JP = "READY_HONEYFLASK_ANIMATOR_JP";

    public const string READY_WATERBALLOON_ANIMATOR_EN = "READY_WATERBALLOON_ANIMATOR_EN";
    public const string READY_WATERBALLOON_ANIMATOR_PT = "READY_WATERBALLOON_ANIMATOR_PT";
    public const string READY_WATERBALLOON_ANIMATOR_JP = "READY_WATERBALLOON_ANIMATOR_JP";

    public const string READY_CHICKEN_ANIMATOR_EN = "READY_CHICKEN_ANIMATOR_EN";
    public const string READY_CHICKEN_ANIMATOR_PT = "READY_CHICKEN_ANIMATOR_PT";
    public const string READY_CHICKEN_ANIMATOR_JP = "READY_CHICKEN_ANIMATOR_JP";
}

using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

/// <summary>
/// Reads the scene names. A level scene is named realm_index_ST_id, e.g. NB_03_ST_L3, with the realm
/// NB (Noobland), TR (Trollmeria) or PN (Punsylvania); index 11 is the realm's boss level and
/// NB_00_ST_L0 the tutorial. The other scenes are SCN_Main Menu, SCN_Level Select,
/// SCN_IntroCinematics, SCN_EndCinematics and Splash.
/// </summary>
public static class SceneHelper
{
    private const string TutorialScene = "NB_00_ST_L0";
    private const string EndCinematicsScene = "SCN_EndCinematics";
    private const int BossLevelIndex = 11;

    private static readonly Regex LevelScenePattern = new Regex(@"^(NB|TR|PN)_(\d+)_ST_");

    public static string GetCurrentScene()
    {
        return SceneManager.GetActiveScene().name;
    }

    public static Realm GetCurrentRealm()
    {
        string scene = GetCurrentScene();

        if (scene == TutorialScene)
            return Realm.Tutorial;
        if (scene.StartsWith("NB_"))
            return Realm.Noobland;
        if (scene.StartsWith("TR_"))
            return Realm.Trollmeria;
        if (scene.StartsWith("PN_"))
            return Realm.Punsylvania;

        return Realm.None;
    }

    public static bool IsLevelScene(string sceneName)
    {
        return LevelScenePattern.IsMatch(sceneName);
    }

    public static bool IsBossLevelScene(string sceneName)
    {
        Match match = LevelScenePattern.Match(sceneName);
        return match.Success && int.Parse(match.Groups[2].Value) == BossLevelIndex;
    }

    public static bool IsEndCinematics(string sceneName)
    {
        return sceneName == EndCinematicsScene;
    }
}

/*
 * Hides chosen level flags for a particular build: when disableLevels is set and the list has
 * entries, each listed button gets DisableLevelForSpecificBuild with disabledColor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelDisabler : MonoBehaviour
{
    public bool disableLevels;
    public List<LevelButton> levelsToDisableForBuild;
    public Color disabledColor;
    
    public void DisableLevels()
    {
        if (!disableLevels)
            return;

        if (levelsToDisableForBuild == null)
            return;

        if (!levelsToDisableForBuild.Any())
            return;

        foreach (LevelButton level in levelsToDisableForBuild)
        {
            level.DisableLevelForSpecificBuild(disabledColor);
        }
    }
}

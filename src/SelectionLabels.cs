/*
 * Switches among three label objects so that exactly one of choose, press-start and wait is shown;
 * each method activates its own object and deactivates the other two.
 */
using UnityEngine;

public class SelectionLabels : MonoBehaviour {

    public GameObject ChooseGO;
    public GameObject PressStartGO;
    public GameObject WaitGO;

    public void SetChoose()
    {
        ChooseGO.SetActive(true);
        PressStartGO.SetActive(false);
        WaitGO.SetActive(false);
    }

    public void SetPressStart()
    {
        ChooseGO.SetActive(false);
        PressStartGO.SetActive(true);
        WaitGO.SetActive(false);   
    }

    public void SetWait()
    {
        ChooseGO.SetActive(false);
        PressStartGO.SetActive(false);
        WaitGO.SetActive(true);          
    }
}

/*
 * Shows one help page at a time for the current realm and pages through them with left/right
 * input, wrapping at both ends. Start picks the page list and realm label from SceneHelper's realm
 * and activates the first page. Update polls the UniversalInputModule each frame and calls
 * NavigateRight or NavigateLeft. Each of those hides the current page before showing the one at
 * the new index.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class HelpController : MonoBehaviour
{

    TabToggle toggle;
    public UniversalInputModule Module;
    public List<GameObject> HelpScreensNoobland;
    public List<GameObject> HelpScreensTrollmeria;
    public List<GameObject> HelpScreensPunsylvania;
    List<GameObject> CurrentList;
    public GameObject CurrentHelpScreen;
    public int index;
    public Text label;



    void Start()
    {
        Module = FindObjectOfType<UniversalInputModule>();
        switch (SceneHelper.GetCurrentRealm())
        {
            case Realm.Noobland:
                CurrentList = HelpScreensNoobland;
                label.text = "NOOBLAND";
                break;
            case Realm.Trollmeria:
                CurrentList = HelpScreensTrollmeria;
                label.text = "TROLLMERIA";
                break;
            case Realm.Punsylvania:
                CurrentList = HelpScreensPunsylvania;
                label.text = "PUNSYLVANIA";
                break;
            // Realm None picks no list, so CurrentList keeps whatever it already held when it is
            // indexed below.
            case Realm.None:
                break;
        }

        // The first page is shown whatever index holds; later moves step from index's current
        // value.
        CurrentHelpScreen = CurrentList[0];
        CurrentHelpScreen.SetActive(true);
    }

    void Update()
    {
        if (!gameObject.GetActive())
            return;

        if(Module.UiNavigationRight(Module.UiDevice) || Module.UiKeyboardNavigationRight())
        {
            NavigateRight();
            // Returning here handles one direction per frame, with right winning if both are
            // pressed.
            return;
        }

        if(Module.UiNavigationLeft(Module.UiDevice) || Module.UiKeyboardNavigationLeft())
        {
            NavigateLeft();
            return;
        }
    }

    void NavigateRight()
    {
        index++;
        // With 3 pages, index 2 goes to 3 and wraps to 0.
        if (index >= CurrentList.Count)
            index = 0;

        CurrentHelpScreen.SetActive(false);
        CurrentHelpScreen = CurrentList[index];
        CurrentHelpScreen.SetActive(true);
    }

    void NavigateLeft()
    {
        index--;
        // With 3 pages, index 0 goes to -1 and wraps to 2.
        if (index < 0)
            index = CurrentList.Count - 1;

        CurrentHelpScreen.SetActive(false);
        CurrentHelpScreen = CurrentList[index];
        CurrentHelpScreen.SetActive(true);
    }
}

/*
 * Plays the end-of-game cinematic: panels appear one after another between fades of a full-screen
 * black image, then the credits. It returns to the main menu after timeToMainMenu seconds or on
 * any input. NextPanel chains itself through the fade tween's completion callback. Online sessions
 * disconnect first and load the menu from the disconnect callback, so both paths stop the credits
 * music and load the same scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using InControl;

public class GameEnd : Photon.PunBehaviour
{
    float timer = 0;
    public PhotonView PhotonView { get; set; }

    public Image blackScreen;
    int panelIndex = 0;
    public GameObject credits;

    [Serializable]
    public class CinematicPanel
    {
        public GameObject panel;
        public float time;
    }

    public CinematicPanel[] panels;

    public int timeToMainMenu;
    UniversalInputModule _inputModule;

    void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        AudioManager.Instance.PlayEvent("Play_Credits_Music");
        blackScreen.gameObject.SetActive(true);
        blackScreen.color = new Color(0, 0, 0, 1);

        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].panel.SetActive(false);
        }

        credits.SetActive(false);

        _inputModule = FindObjectOfType<UniversalInputModule>();

        if (Prefs.Instance.KeyboardAsFirstPlayer)
            _inputModule.playerNumber = PlayerNumber.KeyboardMouse;
        else
            _inputModule.playerNumber = PlayerNumber.Player1;

        NextPanel();
    }

    void Update()
    {
        timer += Time.deltaTime;

        if (timer >= timeToMainMenu)
        {
            ReturnToMainMenu();
        }

        // Any keyboard key, or UI input from the device of the player chosen in Start, skips
        // straight to the menu.
        if (_inputModule.UiAny(_inputModule.UiDevice) || Input.anyKey)
        {
            ReturnToMainMenu();
        }
    }

    void NextPanel()
    {
        // After the last panel the credits are shown and the chain stops, since no further tween
        // is started.
        if (panelIndex >= panels.Length)
        {
            credits.SetActive(true);
            return;
        }

        if (panelIndex - 1 >= 0)
        {
            panels[panelIndex - 1].panel.gameObject.SetActive(false);
        }

        GameObject panelObject = panels[panelIndex].panel;
        float panelTime = panels[panelIndex].time;
        // Example: a panel with time 4 is revealed as the black image fades out from 0.5 s to 1.5
        // s. It is covered again from 4 s to 5 s, when the next panel starts.
        blackScreen.DOFade(0, 1).SetDelay(0.5f);

        panelObject.gameObject.SetActive(true);
        blackScreen.DOFade(1, 1).SetDelay(panelTime).OnComplete(NextPanel);

        panelIndex++;
    }

    public void ReturnToMainMenu()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            AudioManager.Instance.PlayEvent("Stop_Credits_Music");
            SceneManager.LoadScene("SCN_Main Menu");
        }
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();

        AudioManager.Instance.PlayEvent("Stop_Credits_Music");
        SceneManager.LoadScene("SCN_Main Menu");
    }
}

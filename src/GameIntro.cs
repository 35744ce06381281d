/*
 * Plays the intro cinematic as fading panels and then loads the first level. Skipping is allowed
 * only when FirstTimePlaying is false. Offline, the local player skips directly. Online, only the
 * master client's input or the end of the sequence sends an RPC that makes every client load the
 * level through the network. WasIntroSkipped blocks further skips once a load has begun.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;
using UnityEngine.UI;
using InControl;

public class GameIntro : MonoBehaviour
{
    public PhotonView PhotonView { get; set; }

    public Image blackScreen;
    int panelIndex = 0;

    [Serializable]
    public class CinematicPanel
    {
        public GameObject panel;
        public float time;
    }

    public CinematicPanel[] panels;
    public GameObject startToSkip;
    UniversalInputModule _inputModule;
    public bool WasIntroSkipped { get; set; }

    void Awake()
    {
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].panel.SetActive(false);
        }

        blackScreen.color = new Color(0, 0, 0, 1);
        blackScreen.gameObject.SetActive(true);
        PhotonView = GetComponent<PhotonView>();

        WasIntroSkipped = false;
    }

    void Start()
    {
        _inputModule = FindObjectOfType<UniversalInputModule>();

        if (Prefs.Instance.KeyboardAsFirstPlayer)
            _inputModule.playerNumber = PlayerNumber.KeyboardMouse;
        else
            _inputModule.playerNumber = PlayerNumber.Player1;

        NextPanel();

        startToSkip.SetActive(false);

        // Returning players see a blinking skip prompt: the text fades to transparent over 0.5 s
        // and back, looping forever.
        if (!Prefs.Instance.FirstTimePlaying)
        {
            startToSkip.SetActive(true);
            startToSkip.GetComponent<Text>().DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
    }

    void Update()
    {
        if (WasIntroSkipped)
        {
            return;
        }

        if (Prefs.Instance.FirstTimePlaying)
        {
            return;
        }

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (_inputModule.UiAny(_inputModule.UiDevice) || Input.anyKey)
            {
                SkipIntro();
            }
        }
        else
        {
            // Non-master clients never skip by themselves; they wait for the master's RPC.
            if (PhotonNetwork.isMasterClient)
            {
                if (_inputModule.UiAny(_inputModule.UiDevice) || Input.anyKey)
                {
                    PhotonView.RPC("SkipIntroOnline", PhotonTargets.All);
                }
            }
        }
    }

    void NextPanel()
    {
        // Unlike the ending sequence, the previous panel is hidden before the end check, so the
        // last panel is hidden when the sequence finishes.
        if (panelIndex - 1 >= 0)
        {
            panels[panelIndex - 1].panel.gameObject.SetActive(false);
        }

        if (panelIndex >= panels.Length)
        {
            // Reaching the end counts as having seen the intro, which enables skipping next time.
            Prefs.Instance.FirstTimePlaying = false;

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                SkipIntro();
            }
            else
            {
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonView.RPC("SkipIntroOnline", PhotonTargets.All);
                }
            }

            return;
        }

        GameObject panelObject = panels[panelIndex].panel;
        float panelTime = panels[panelIndex].time;
        blackScreen.DOFade(0, 1).SetDelay(0.5f);
        panelObject.gameObject.SetActive(true);
        blackScreen.DOFade(1, 1).SetDelay(panelTime).OnComplete(NextPanel);

        panelIndex++;
    }

    public void SkipIntro()
    {
        SceneManager.LoadScene("NB_00_ST_L0");
        // LoadScene switches scenes on the next frame, so this flag stops Update from starting the
        // load again meanwhile.
        WasIntroSkipped = true;
    }

    [PunRPC]
    public void SkipIntroOnline()
    {
        PhotonNetwork.LoadLevel("NB_00_ST_L0");
        WasIntroSkipped = true;
        // Set on every client, so guests who watched online can also skip next time.
        Prefs.Instance.FirstTimePlaying = false;
    }
}

/*
 * Shows a pause-screen tutorial after a delay of scaled game time, then waits until every
 * participating player presses jump before play resumes. Update first counts up to timeToAppear.
 * EnableImage then freezes time, disables the LevelManager and blocks player input. CheckControls
 * toggles per-player ready flags, whose setters drive the indicator sprites and the shared ready
 * count. When that count matches the player list, SkipTutorial undoes the pause and the input
 * blocking and deactivates the object, while a game-over or level-complete event stops it for
 * good.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EnemiesTutorial : MonoBehaviour
{
    public CharacterSettings characterSettings;

    /// <summary>
    /// Working copy of playersArray, rebuilt before the tutorial appears; its order decides which
    /// ready indicator each player controls.
    /// </summary>
    private List<PlayerBase> players { get; set; }
    private bool isActive;

    public float timeToAppear;
    /// <summary>
    /// Accumulates scaled Time.deltaTime, so it does not advance while timeScale is zero.
    /// </summary>
    private float _timer;

    private LevelManager _levelManager;
    private PlayerBase[] playersArray;

    private bool _enableInput;
    private float _inputTimer;
    private Image img;

    private bool _isFirstControllerReady;
    private bool _isSecondControllerReady;
    private bool _isThirdControllerReady;
    private bool _isFourthControllerReady;

    public SpriteChange _p1ReadyIndicator;
    public SpriteChange _p2ReadyIndicator;
    public SpriteChange _p3ReadyIndicator;
    public SpriteChange _p4ReadyIndicator;

    public GameObject aButton;
    /// <summary>
    /// Kept in step by the four property setters: each true adds one and each false subtracts one.
    /// </summary>
    private int _numOfControlsReady;
    private bool isPaused;

    #region Properties
    /// <summary>
    /// Setting true lights the first indicator and adds to the ready count; setting false reverts
    /// both. The next three properties repeat this for their own indicators.
    /// </summary>
    private bool _IsFirstControllerReady
    {
        get
        {
            return _isFirstControllerReady;
        }
        set
        {
            _isFirstControllerReady = value;

            if (value)
            {
                _p1ReadyIndicator.ChangeSprite(true);
                _numOfControlsReady++;
            }
            else
            {
                _p1ReadyIndicator.ChangeSprite(false);
                _numOfControlsReady--;
            }
        }
    }
    private bool _IsSecondControllerReady
    {
        get
        {
            return _isSecondControllerReady;
        }
        set
        {
            _isSecondControllerReady = value;

            if (value)
            {
                _p2ReadyIndicator.ChangeSprite(true);
                _numOfControlsReady++;
            }
            else
            {
                _p2ReadyIndicator.ChangeSprite(false);
                _numOfControlsReady--;
            }
        }
    }
    private bool _IsThirdControllerReady
    {
        get
        {
            return _isThirdControllerReady;
        }
        set
        {
            _isThirdControllerReady = value;

            if (value)
            {
                _p3ReadyIndicator.ChangeSprite(true);
                _numOfControlsReady++;
            }
            else
            {
                _p3ReadyIndicator.ChangeSprite(false);
                _numOfControlsReady--;
            }
        }
    }
    private bool _IsFourthControllerReady
    {
        get
        {
            return _isFourthControllerReady;
        }
        set
        {
            _isFourthControllerReady = value;

            if (value)
            {
                _p4ReadyIndicator.ChangeSprite(true);
                _numOfControlsReady++;
            }
            else
            {
                _p4ReadyIndicator.ChangeSprite(false);
                _numOfControlsReady--;
            }
        }
    }
    #endregion

    private void Awake()
    {
        _levelManager = FindObjectOfType<LevelManager>();
        img = GetComponent<Image>();
        players = new List<PlayerBase>();
    }

    private void Start()
    {
        ResetTimer();

        playersArray = FindObjectsOfType(typeof(PlayerBase)) as PlayerBase[];
        ResetPlayersList();
        GameManager.Instance.gameOverEvent += OnGameOver;
        GameManager.Instance.levelCompleteEvent += OnGameOver;
    }


    private void Update()
    {
        // Set by OnGameOver; after that the tutorial never appears or reads input.
        if (isActive)
            return;

        if (img.enabled)
        {
            if (!_enableInput)
            {                
                // Real time is used because timeScale is zero while the image shows, which freezes
                // deltaTime; this ignores jump presses for 1.5 seconds after the image appears.
                if (Time.realtimeSinceStartup >= _inputTimer + 1.5f)
                {
                    _enableInput = true;
                }
                return;
            }

            CheckControls();
        }
        else
        {
            _timer += Time.deltaTime;

            if (_timer >= timeToAppear)
            {
                EnableImage();

                ResetPlayersList();

                // Players whose input is already blocked are dropped and need not confirm, and the
                // rest are blocked for the tutorial. The i-- keeps the index on the element that
                // slid into the removed slot. Example: with four players and the second one
                // blocked, three remain, and the third player then drives the second indicator.
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].PlayerInput.IsBlocked)
                    {
                        players.RemoveAt(i);
                        i--;
                    }
                    else
                        players[i].PlayerInput.IsBlocked = true;
                }
                
            }
        }
    }

    /// <summary>
    /// Flips timeScale between 0 and 1, so calls must come in pairs: EnableImage pauses and
    /// SkipTutorial resumes.
    /// </summary>
    public void TogglePause()
    {
        if (!isPaused)
        {
            Time.timeScale = 0;
            isPaused = true;
        }
        else if (isPaused)
        {
            Time.timeScale = 1;
            isPaused = false;
        }
    }

    private void CheckControls()
    {
        // Each jump press toggles that slot's ready state, so a second press withdraws it. Only
        // list positions 0 to 3 have a flag.
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].PlayerInput.GetJumpButton || players[i].PlayerInput.KbGetJumpButton)
            {
                switch (i)
                {
                    case 0: _IsFirstControllerReady = !_IsFirstControllerReady; break;
                    case 1: _IsSecondControllerReady = !_IsSecondControllerReady; break;
                    case 2: _IsThirdControllerReady = !_IsThirdControllerReady; break;
                    case 3: _IsFourthControllerReady = !_IsFourthControllerReady; break;
                }
            }
        }

        // Example: with three players, two presses give a count of 2, and the third press makes 3
        // and ends the tutorial.
        if (_numOfControlsReady == players.Count)
            SkipTutorial();
    }

    private void EnableImage()
    {        
        img.enabled = true;
        TogglePause();
        _levelManager.enabled = false;
        _enableInput = false;
        _inputTimer = Time.realtimeSinceStartup;

        _p1ReadyIndicator.gameObject.SetActive(true);
        _p2ReadyIndicator.gameObject.SetActive(true);
        _p3ReadyIndicator.gameObject.SetActive(true);
        _p4ReadyIndicator.gameObject.SetActive(true);
    }

    private void ResetPlayersList()
    {
        // Cleared first so repeated calls do not duplicate entries.
        players.Clear();
        for (int i = 0; i < playersArray.Length; i++)
        {
            players.Add(playersArray[i]);
        }
    }

    private void SkipTutorial()
    {
        TogglePause();
        _levelManager.enabled = true;
        // An inactive object gets no Update calls, so the tutorial does not show again.
        gameObject.SetActive(false);
        for (int i = 0; i < players.Count; i++)
        {
            players[i].PlayerInput.IsBlocked = false;
        }
        ResetControllers();

        _p1ReadyIndicator.gameObject.SetActive(false);
        _p2ReadyIndicator.gameObject.SetActive(false);
        _p3ReadyIndicator.gameObject.SetActive(false);
        _p4ReadyIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes the backing fields rather than the properties, so no indicator sprite changes here
    /// and the count is zeroed directly.
    /// </summary>
    private void ResetControllers()
    {
        _isFirstControllerReady = false;
        _isSecondControllerReady = false;
        _isThirdControllerReady = false;
        _isFourthControllerReady = false;
        _numOfControlsReady = 0;
    }

    private void ResetTimer()
    {
        _inputTimer = Time.realtimeSinceStartup;
        _enableInput = false;        
    }

    /// <summary>
    /// Subscribed in Start to both events; unsubscribing here stops further calls.
    /// </summary>
    public void OnGameOver()
    {
        isActive = true;
        GameManager.Instance.gameOverEvent -= OnGameOver;
        GameManager.Instance.levelCompleteEvent -= OnGameOver;
    }
}

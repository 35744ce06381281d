/*
 * Pauses the game as soon as it starts and shows a pageable item guide until every player confirms
 * with jump. Start freezes time and disables the LevelManager. After a 1.5 second real-time delay,
 * Update calls CheckControls each frame. It pages through itensSprites using the strongest
 * horizontal input and toggles per-player ready flags, whose setters update the indicators and the
 * ready count. When all players are ready, SkipTutorial resumes time and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItensTutorial : MonoBehaviour
{
    public CharacterSettings characterSettings;

    private Image img;
    public Sprite[] itensSprites;
    /// <summary>
    /// Index into itensSprites, kept within 0 to Length - 1 by SetPopUp.
    /// </summary>
    private int _tutorialSpritesIndex;

    private LevelManager _levelManager;
    private PlayerController[] players;

    private bool _enableInput;
    private float _inputTimer;
    /// <summary>
    /// True when the strongest axis was at most 0.5 on the last checked frame. It starts false, so
    /// a stick already held when input opens does not turn a page.
    /// </summary>
    private bool isAxisReset;

    private bool _isFirstControllerReady;
    private bool _isSecondControllerReady;
    private bool _isThirdControllerReady;
    private bool _isFourthControllerReady;

    public SpriteChange _p1ReadyIndicator;
    public SpriteChange _p2ReadyIndicator;
    public SpriteChange _p3ReadyIndicator;
    public SpriteChange _p4ReadyIndicator;
    /// <summary>
    /// Changed through the four property setters, and zeroed in ResetControllers.
    /// </summary>
    private int _numOfControlsReady;
    private bool isPaused;

    #region Properties
    /// <summary>
    /// Setting true shows the first indicator's ready sprite and counts it, and false reverts both.
    /// The next three properties do the same for their indicators.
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
        img = GetComponent<Image>();
        _levelManager = FindObjectOfType<LevelManager>();

        _p1ReadyIndicator.gameObject.SetActive(true);
        _p2ReadyIndicator.gameObject.SetActive(true);
        _p3ReadyIndicator.gameObject.SetActive(true);
        _p4ReadyIndicator.gameObject.SetActive(true);
    }

    private void Start()
    {
        // Pauses right away; with timeScale at 0 scaled time stops, which is why the input delay
        // uses realtimeSinceStartup.
        TogglePause();
        _levelManager.enabled = false;
        ResetTimer();
        // Captured once; the array order decides which ready indicator each player toggles.
        players = FindObjectsOfType(typeof(PlayerController)) as PlayerController[];
    }

    private void Update()
    {
        if (!_enableInput)
        {
            if (Time.realtimeSinceStartup >= _inputTimer + 1.5f)
            {
                _enableInput = true;
            }
            return;
        }

        CheckControls();
    }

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
        float axis = 0;
        // Keeps the MoveX with the largest magnitude across players. Example: MoveX values of 0.3
        // and -0.8 give an axis of -0.8, a request for the previous page.
        for (int i = 0; i < players.Length; i++)
        {
            PlayerInput input = players[i].GetComponent<PlayerInput>();
            if (Mathf.Abs(input.MoveX) > Mathf.Abs(axis))
                axis = input.MoveX;

            if (input.GetJumpButton || input.KbGetJumpButton)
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

        // Paging is edge-triggered: there is one page per push past 0.5, and the stick must return
        // to 0.5 or less before the next turn.
        if (isAxisReset && Mathf.Abs(axis) > 0.5f)
            SetPopUp(axis < 0);
        isAxisReset = Mathf.Abs(axis) <= 0.5f;

        // Only list positions 0 to 3 have a ready flag, matching the four indicators.
        if (_numOfControlsReady == players.Length)
            SkipTutorial();
    }

    private void SkipTutorial()
    {
        TogglePause();
        _levelManager.enabled = true;
        gameObject.SetActive(false);
        ResetControllers();
    }

    /// <summary>
    /// Writes the backing fields directly, so the indicator sprites are left unchanged.
    /// </summary>
    private void ResetControllers()
    {
        _isFirstControllerReady = false;
        _isSecondControllerReady = false;
        _isThirdControllerReady = false;
        _isFourthControllerReady = false;
        _numOfControlsReady = 0;
    }

    /// <summary>
    /// A negative axis steps back and a positive one steps forward. At either end the index is
    /// clamped and the method returns before assigning the sprite. Example: with three sprites at
    /// index 2, stepping forward makes 3, which is clamped back to 2.
    /// </summary>
    private void SetPopUp(bool previous)
    {
        if (previous)
        {
            _tutorialSpritesIndex--;
            if (_tutorialSpritesIndex < 0)
            {
                _tutorialSpritesIndex = 0;
                return;
            }
        }
        else
        {
            _tutorialSpritesIndex++;
            if (_tutorialSpritesIndex > itensSprites.Length - 1)
            {
                _tutorialSpritesIndex = itensSprites.Length - 1;
                return;
            }
        }
        img.sprite = itensSprites[_tutorialSpritesIndex];
    }

    private void ResetTimer()
    {
        _inputTimer = Time.realtimeSinceStartup;
        _enableInput = false;
    }
}

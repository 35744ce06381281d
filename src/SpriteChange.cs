/*
 * Swaps a UI Image between two sprites: the one the Image holds at Awake counts as ready, and
 * unreadySprite, shown from Start, as not ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteChange : MonoBehaviour
{
    private Image _img;
    private Sprite _readySprite;
    public Sprite unreadySprite;

    private void Awake()
    {
        _img = GetComponent<Image>();
        _readySprite = _img.sprite;
    }

    private void Start()
    {
        _img.sprite = unreadySprite;
    }

    public void ChangeSprite(bool isReady)
    {
        if (isReady)
        {
            _img.sprite = _readySprite;
        }
        else
        {
            _img.sprite = unreadySprite;
        }
    }
}

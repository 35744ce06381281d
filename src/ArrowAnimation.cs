/*
 * Bobs this UI element endlessly: from Start it tweens the anchored Y position to 10 over half a
 * second, yoyoing back with cubic easing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ArrowAnimation : MonoBehaviour {

    RectTransform _rectTr;
    float _tweenPosY;
	// Use this for initialization
	void Awake () {
        _rectTr = GetComponent<RectTransform>();
        _tweenPosY = 10;
	}
	
	void Start()
    {
        Tween();
    }
	
	public void Tween()
    {
        _rectTr.DOAnchorPosY(_tweenPosY, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic);
    }
}

/*
 * Fades a star sprite's alpha to zero and back forever, each star with its own random duration
 * between minRandomFloat and maxRandomFloat, so the stars pulse out of step.
 */
using UnityEngine;
using DG.Tweening;

public class Stars : MonoBehaviour {

    private SpriteRenderer spr;

    public float minRandomFloat, maxRandomFloat;
    private float randomFloat;

	// Use this for initialization
	void Start () {
        spr = GetComponent<SpriteRenderer>();
        randomFloat = Random.Range(minRandomFloat, maxRandomFloat);
        spr.DOFade(0, randomFloat).SetLoops(-1, LoopType.Yoyo);
	}
}

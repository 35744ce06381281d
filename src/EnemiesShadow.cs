/*
 * Keeps a shadow sprite on its parent enemy's sorting layer, one order below the parent sprite,
 * and registers this object as the parent Enemy's shadow.
 */
using UnityEngine;

public class EnemiesShadow : MonoBehaviour
{
    private SpriteRenderer Spr;
    private SpriteRenderer fatherSpr;

    private void Awake()
    {
        Spr = GetComponent<SpriteRenderer>();
        fatherSpr = transform.parent.GetComponent<SpriteRenderer>();

        transform.parent.GetComponent<Enemy>().shadow = gameObject;
    }

    private void Update()
    {
        Spr.sortingLayerName = fatherSpr.sortingLayerName;
        Spr.sortingOrder = fatherSpr.sortingOrder - 1;
    }
}

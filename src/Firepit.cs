/*
 * Collects the freezing effects inside effectRadius once at start. After that, it sets their
 * isFreezing flag to false on every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class Firepit : Storage
{
    public float effectRadius;
    private List<FreezingEffect> _freezingEffects = new List<FreezingEffect>();

    public override void Start()
    {
        AudioManager.Instance.PlayEvent("Brazier_Lit", gameObject);

        base.Start();
        // A circle cast with a zero direction acts as an overlap test, so only effects inside the
        // radius at start are ever collected.
        RaycastHit2D[] hit2Ds = Physics2D.CircleCastAll(transform.position, effectRadius, Vector2.zero);
        for (int i = 0; i < hit2Ds.Length; i++)
        {
            if (hit2Ds[i].transform.GetComponent<FreezingEffect>())
            {
                _freezingEffects.Add(hit2Ds[i].transform.GetComponent<FreezingEffect>());
            }
        }
    }

    private void Update()
    {
        for (int i = 0; i < _freezingEffects.Count; i++)
        {
            _freezingEffects[i].isFreezing = false;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 1f, 0f, 0.75f);
        Gizmos.DrawWireSphere(transform.position, effectRadius);
    }
}

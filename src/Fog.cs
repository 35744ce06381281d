/*
 * A bank of Punsylvania fog, a trigger area. A Punsylvania enemy walking into it is told so
 * through Fog(true) and turns frenzied (faster, harder hitting, or transformed for the werewolf),
 * and Fog(false) calms it on the way out; the teddy bear's state manager records whether the bear
 * stands in fog. RemoveFog, at the end of the boss level, clears the fog for good: its trigger
 * stops, every enemy still inside is calmed and the fog's sprites fade out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Fog : MonoBehaviour
{
    private readonly List<EnemyPunsylvania> _enemiesInside = new List<EnemyPunsylvania>();

    private void OnTriggerEnter2D(Collider2D other)
    {
        var enemy = other.GetComponent<EnemyPunsylvania>();
        if (enemy != null && !_enemiesInside.Contains(enemy))
        {
            _enemiesInside.Add(enemy);
            enemy.Fog(true);
        }

        var bear = other.GetComponentInParent<ZombieBear>();
        if (bear != null)
        {
            bear.StateManager.IsOnFog = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var enemy = other.GetComponent<EnemyPunsylvania>();
        if (enemy != null && _enemiesInside.Remove(enemy))
        {
            enemy.Fog(false);
        }

        var bear = other.GetComponentInParent<ZombieBear>();
        if (bear != null)
        {
            bear.StateManager.IsOnFog = false;
        }
    }

    public void RemoveFog()
    {
        foreach (var col in GetComponents<Collider2D>())
        {
            col.enabled = false;
        }

        // Enemies destroyed while inside compare equal to null and are skipped.
        foreach (var enemy in _enemiesInside)
        {
            if (enemy != null)
            {
                enemy.Fog(false);
            }
        }
        _enemiesInside.Clear();

        foreach (var spr in GetComponentsInChildren<SpriteRenderer>())
        {
            spr.DOFade(0f, 1f);
        }
    }
}

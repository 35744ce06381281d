/*
 * Tracks which enemies are inside a 2D trigger area and switches the area's child particle effects
 * on and off. Trigger callbacks add an enemy while it stays inside and remove it when it leaves.
 * Update trims destroyed or dead entries, so the public enemies list holds the current occupants.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaOfEffect : MonoBehaviour {
    public bool isBeingTargeted { get; set; }

    private ParticleSystem[] particles;
    public List<Enemy> enemies = new List<Enemy>();
    public WaterBalloonIce Ice { get; set; }

    private void Awake() {
        // Particle systems are gathered once here, so children added later are not played or
        // stopped by Enable and Disable.
        particles = GetComponentsInChildren<ParticleSystem> ();
        for (int i = 0; i < particles.Length; i++) {
            particles [i].Stop ();
        }
    }

    private void Start() {
        Disable();
    }

    public void Disable() {
        for (int i = 0; i < particles.Length; i++) {
            particles[i].Stop();
        }
    }

    public void Enable() {
        for (int i = 0; i < particles.Length; i++) {
            particles [i].Play ();
        }
    }

    void Update ()
    {
        // The return after a removal means at most one stale entry is dropped per frame; the rest
        // wait for later frames.
        for (int i = 0; i < enemies.Count; i++) {
            if ( enemies[i] == null ) {
                enemies.RemoveAt( i );
                i--;
                return;
            } else if ( enemies[i].IsDead ) {
                enemies.RemoveAt( i );
                i--;
                return;
            }
        }
    }

    public void OnTriggerStay2D(Collider2D other) {
        if ( other.GetComponent<Enemy>() ) {
            // A null entry is pruned and the method returns, so the colliding enemy is only added
            // on a later stay call. A matching transform means the enemy is already listed.
            for (int i = 0; i < enemies.Count; i++) {
                if ( enemies[i] == null ) {
                    enemies.RemoveAt( i );
                    i--;
                    return;
                } else if ( other.transform == enemies[i].transform ) {
                    return;
                }
            }
            enemies.Add(other.GetComponent<Enemy>());
        }
    }

    public void OnTriggerExit2D(Collider2D other) {
        if (other.GetComponent<Enemy>()) {
            for (int i = 0; i < enemies.Count; i++) {
                if (enemies[i] == null) {
                    enemies.RemoveAt(i);
                    i--;
                    continue;
                } else if (other.transform == enemies[i].transform) {
                    enemies.RemoveAt(i);
                    break;
                }
            }
        }
    }
}

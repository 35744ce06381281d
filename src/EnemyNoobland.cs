/*
 * An Enemy subclass that adds nothing to the inherited behavior.
 */
using UnityEngine;

public class EnemyNoobland : Enemy {}

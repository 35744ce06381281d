/*
 * Noobland's basic ranged enemy. It walks to its gate, stops at its attack range, attacks the castle on its
 * delay, is slowed by honey, dies, cheers and surrenders as the Swordsman does (its prefab sets the range,
 * damage and delay); the class names the kind, which kill statistics tell apart by type.
 */
public class Archer : Swordsman
{
}

/*
 * Trollmeria's basic melee enemy. It walks to its gate, attacks the castle on its delay, is frozen by a water
 * balloon and thaws, dies and flees as the WhaleHunter does (its prefab sets the range, damage, delay and what it
 * throws); the class names the kind, which kill statistics tell apart by type.
 */
public class Eskimo : WhaleHunter
{
}

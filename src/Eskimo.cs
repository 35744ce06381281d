/*
 * Trollmeria's basic melee enemy. Its prefab sets the Enemy fields; the class names the kind, which
 * kill statistics tell apart by type.
 */
public class Eskimo : EnemyTrollmeria
{
}

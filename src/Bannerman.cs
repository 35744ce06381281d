/*
 * Noobland's special enemy, the bearer who buffs the enemies around him. Its prefab sets the Enemy
 * fields; the class names the kind, which kill statistics tell apart by type.
 */
public class Bannerman : EnemyNoobland
{
}

/*
 * Sound event names for the bear enemy, mostly in Feral and Bipedal variants matching
 * ZombieBearMode; each value must equal its event name exactly.
 */
using UnityEngine;

public static class ZombieBearSounds
{
    public const string MoveBipedal = "Teddy_Bear_Bipedal_Move";
    public const string MoveFeral = "Teddy_Bear_Feral_Move";

    public const string AttackBipedal = "Teddy_Bear_Bipedal_Attack";
    public const string AttackFeral ="Teddy_Bear_Feral_Attack";
    public const string DefendBipedal = "Teddy_Bear_Bipedal_Defending";

    /// <summary>
    /// Not every action has both forms: feral hits use an immune-hit event, and defending has only
    /// a bipedal one.
    /// </summary>
    public const string HitFeralImmune= "Teddy_Bear_Feral_Immune_Hit";
    public const string HitBipedal = "Teddy_Bear_Bipedal_Hit";

    public const string Transform = "Teddy_Bear_Bipedal_Transform";
    public const string EatChicken = "Teddy_Bear_Bipedal_Chicken";

    public const string Dig = "Teddy_Bear_Feral_Digging";
    public const string DigEnd = "Teddy_Bear_Feral_Digging_Finish";
    public const string RoarFeral = "Teddy_Bear_Feral_Roar";

    public const string SpawnGraves = "Teddy_Bear_Feral_Spawn_Graves";
}

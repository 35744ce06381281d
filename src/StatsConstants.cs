/*
 * Identifies tracked game statistics: crafted items, kills per realm and enemy role, and general
 * counters. Values are implicit, counting from 0 in declared order, so inserting an entry
 * renumbers every later one.
 */
using UnityEngine;


public enum StatsConstants
{
    //Crafted
    CRAFTED_CANNONBALLS,
    CRAFTED_BLACKPOWDER, 
    CRAFTED_HONEYFLASK, 
    CRAFTED_WATERBALLOON,
    CRAFTED_CHICKEN,
    //NOOBLAND
    KILLED_NOOBLAND_MELEE,
    KILLED_NOOBLAND_RANGED,
    KILLED_NOOBLAND_SPECIALIST,
    KILLED_NOOBLAND_MINIBOSS,
    //TROLLMERIA
    KILLED_TROLLMERIA_MELEE,
    KILLED_TROLLMERIA_RANGED,
    KILLED_TROLLMERIA_SPECIALIST,
    KILLED_TROLLMERIA_MINIBOSS,
    // PUNSYLVANIA
    KILLED_PUNSYLVANIA_MELEE,
    KILLED_PUNSYLVANIA_RANGED,
    KILLED_PUNSYLVANIA_SPECIALIST,
    KILLED_PUNSYLVANIA_MINIBOSS,
    //TURKEY
    CHICKEN_FEED,
    KILLED_ENEMIES,
    FROZEN_ENEMIES


}

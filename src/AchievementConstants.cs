/*
 * Declares every achievement as one enum member, grouped into realm paths, hardcore runs,
 * cannonball counts and feats, with implicit values counting up from 0 in declaration order.
 */
using UnityEngine.UI;
using UnityEngine;


/// <summary>
/// Static id's for the achievements that should be unlocked.
/// </summary>
public enum AchievementConstants {
    // -- ACHIEVMENTS - BASIC -- 
    ACH_REALM_NOOBLAND_MAIN_PATH,
    ACH_REALM_NOOBLAND_FULL_PATH,
    ACH_REALM_TROLLMERIA_MAIN_PATH,
    ACH_REALM_TROLLMERIA_FULL_PATH,
    ACH_REALM_PUNSYLVANIA_MAIN_PATH,
    ACH_REALM_PUNSYLVANIA_FULL_PATH,
    ACH_REALM_GAME_FULL_PATH,
    // -- ACHIEVMENTS - HARDCORE --
    ACH_REALM_GAME_MAIN_PATH_HARDCORE,
    /// <summary>
    /// With no explicit values, this member is 8, so the cannonball group starts at 9.
    /// </summary>
    ACH_REALM_GAME_FULL_PATH_HARDCORE,
    // -- ACHIEVEMENTS - CANNOONBALLS --
    ACH_CRT_100_CANNOONBALLS,
    ACH_CRT_500_CANNOONBALLS,
    ACH_CRT_1000_CANNOONBALLS,
    // -- ACHIEVMENTS - FEATS --
    ACH_FEAT_TROLL_SLAYER,
    ACH_FEAT_CHICKEN_FEEDS,
    ACH_FEAT_GIRL_POWER,
    ACH_FEAT_MUSCLE_POWER,
    ACH_FEAT_SHAME,
    /// <summary>
    /// The last member is 17. A member inserted above it shifts every later value by one.
    /// </summary>
    ACH_FEAT_FROZEN_ENEMIES
}

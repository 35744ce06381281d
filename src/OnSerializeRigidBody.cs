/*
 * Chooses which rigidbody velocities are synchronized: linear, angular, or both.
 */
using System.ComponentModel;

/// <summary>
/// Rigidbody Component synchronization Options
/// </summary>    
public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All,
};

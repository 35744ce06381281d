/*
 * Four gizmo shapes: wire or solid, sphere or cube.
 */
using UnityEngine;

namespace ExitGames.Client.GUI
{
    public enum GizmoType { WireSphere, Sphere, WireCube, Cube }
}

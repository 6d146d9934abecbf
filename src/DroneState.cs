/*
 * Enum of the four states a drone passes through while flying.
 */
using UnityEngine;

enum DroneState
{
    IDLE,
    LAUNCHING,
    FLYING,
    RETURNING
}

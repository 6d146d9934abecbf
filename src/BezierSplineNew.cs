/*
 * Enums listing Bezier control point modes and the movement states of a car.
 */
using UnityEngine;

public enum BezierControlPointMode
{
    Free,
    Aligned,
    Mirrored
}

public enum CarState
{
    IDLE,
    MOVE_TO_TRACK,
    RACING,
    MOVE_TO_IDLE,
    MOVE_TO_POINT,
    MOVE_BY_PATH
}

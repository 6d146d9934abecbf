/*
 * Enum of sound effects; PlaySFX casts each member to its index in the effect clip array.
 */
using UnityEngine;

public enum SFX
{
    BUS,
    STEP,
    MUNCH,
    CREDITS
}

/*
 * Enum of held item kinds with explicit integer values: NONE is -1, and no member has value 1.
 */
using UnityEngine;

public enum HeldItemType
{
    NONE = -1,
    PIZZA = 0,
    PEAR = 2
}

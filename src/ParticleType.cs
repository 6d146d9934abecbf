/*
 * Enum of particle kinds: smoke and tire.
 */
using My.Utils;
using UnityEngine;

public enum ParticleType
{
    SMOKE,
    TIRE
}

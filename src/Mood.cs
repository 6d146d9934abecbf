/*
 * Enum of three moods: neutral, happy and sad.
 */
using My.Utils;
using UnityEngine;

public enum Mood
{
    NEUTRAL,
    HAPPY,
    SAD
}

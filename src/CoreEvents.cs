/*
 * Enum naming game flow events, from menu and title through a race to tournament end.
 */
using UnityEngine;

public enum CoreEvents
{
    NONE,
    MENU,
    TITLE,
    PAUSE,
    START_COUNTDOWN_TO_RACE,
    ANNOUNCE_RACERS_TO_TRACK,
    GET_RACERS_TO_TRACK,
    START_RACE,
    ANNOUNCE_RACE_WINNER,
    ON_WIN_RACE,
    END_RACE,
    GET_RACERS_TO_IDLES,
    END_TOURNAMENT
}

/*
 * The prefabs of the ghost, birds and boss modes and the extra stuff on the board (issue 7).
 */
using UnityEngine;

public static class BattleExtrasViews
{
    public static void Register()
    {
    }
}

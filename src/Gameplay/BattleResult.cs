/*
 * Lists the outcomes of a battle, including None and Draw.
 */
using System;

namespace Brisatix.BRAREVIO.Gameplay
{
    [Serializable]
    public enum BattleResult
    {
        None,
        PlayerWin,
        Draw,
        EnemyWin
    }
}

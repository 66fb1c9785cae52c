/*
 * Names which side a grid belongs to: the bench, the player or the enemy.
 */
using System;

namespace Brisatix.BRAREVIO.Gameplay
{
    [Serializable]
    public enum GridOwnerType
    {
        Bench,
        Player,
        Enemy
    }
}

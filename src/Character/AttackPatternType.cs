/*
 * Lists the attack shapes a character can use; a character's definition picks one.
 */
using System;

namespace Brisatix.BRAREVIO.Character
{
    [Serializable]
    public enum AttackPatternType
    {
        Melee,
        MeleeAOE,
        Midrange,
        Longrange
    }
}

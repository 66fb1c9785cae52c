/*
 * Lists the highlight states a grid cell can show.
 */
using System;

namespace Brisatix.BRAREVIO.Gameplay
{
    [Serializable]
    public enum GridSelectionType
    {
        Unselected,
        Hover,
        Selected,
        AttackArea,
        LinkEffect
    }
}

/*
 * Rearranges every character on the enemy grid according to a pattern. The characters are split
 * into melee and ranged, all their cells are cleared, and then they are moved in four passes.
 * Melee characters go to the front-row priorities and ranged characters to the back-row
 * priorities. Leftover melee characters take the remaining back-row entries, and leftover ranged
 * characters the remaining front-row entries. Anyone still unplaced goes to the first empty enemy
 * cell, and the two index counters are shared across passes so no pattern entry is used twice.
 */
using Brisatix.BRAREVIO.Character;
using System.Collections.Generic;

namespace Brisatix.BRAREVIO.Gameplay
{
    public static class EnemyPatternDistributor
    {
        /// <summary>
        /// Distributes enemy units on the grid based on the specified pattern settings.
        /// </summary>
        /// <param name="pattern">The enemy pattern definition that specifies the positions for the enemy characters on the front and back row.</param>
        public static void DistributeEnemyUnits(EnemyPatternDefinition pattern)
        {
            List<GameCharacter> enemyChars = new List<GameCharacter>(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy));

            List<GameCharacter> meleeChars = new List<GameCharacter>();
            List<GameCharacter> rangedChars = new List<GameCharacter>();
            foreach (GameCharacter character in enemyChars)
            {
                if (character.AttackPatternType.IsRanged())
                {
                    rangedChars.Add(character);
                    continue;
                }

                meleeChars.Add(character);
            }

            //Move to reset grid element cache
            foreach (GameCharacter character in enemyChars)
            {
                // Clearing every old cell's occupant first makes all enemy cells free before any
                // move, so a character can be sent to a cell that another character has not left
                // yet.
                character.CurrentGridPosition.Character = null;
            }

            //Set melee'ers to the front row, if there are enough free spots left
            int meleeColumnIdx = 0;
            // Example: with three front entries, four back entries, four melee and one ranged,
            // three melee fill the front, the ranged takes back entry 0, and the fourth melee
            // takes back entry 1.
            while (meleeChars.Count > 0)
            {
                // When the front-row entries run out, the remaining melee characters wait for the
                // later passes.
                if (meleeColumnIdx >= pattern.FrontRowPriorities.Length) break;
                meleeChars[0].MoveToGridPosition(GridManager.Instance.GetGridElementFromGamePosition(new GamePosition()
                {
                    Coordinates = pattern.FrontRowPriorities[meleeColumnIdx++],
                    GridOwner = GridOwnerType.Enemy
                }));
                meleeChars.RemoveAt(0);
            }

            //Move ranged'er to the back row
            int rangedColumnIdx = 0;
            while (rangedChars.Count > 0)
            {
                if (rangedColumnIdx >= pattern.BackRowPriorities.Length) break;
                rangedChars[0].MoveToGridPosition(GridManager.Instance.GetGridElementFromGamePosition(new GamePosition()
                {
                    Coordinates = pattern.BackRowPriorities[rangedColumnIdx++],
                    GridOwner = GridOwnerType.Enemy
                }));
                rangedChars.RemoveAt(0);
            }

            //Move melee'ers to the back row if it is available
            while (meleeChars.Count > 0)
            {
                // Continues from where the ranged pass stopped, so back-row entries already taken
                // are not reused.
                if (rangedColumnIdx >= pattern.BackRowPriorities.Length) break;
                meleeChars[0].MoveToGridPosition(GridManager.Instance.GetGridElementFromGamePosition(new GamePosition()
                {
                    Coordinates = pattern.BackRowPriorities[rangedColumnIdx++],
                    GridOwner = GridOwnerType.Enemy
                }));
                meleeChars.RemoveAt(0);
            }
            
            //Move ranged'er to the front row if it is available
            while (rangedChars.Count > 0)
            {
                // Likewise continues after the last front-row entry the melee pass used.
                if (meleeColumnIdx >= pattern.FrontRowPriorities.Length) break;
                rangedChars[0].MoveToGridPosition(GridManager.Instance.GetGridElementFromGamePosition(new GamePosition()
                {
                    Coordinates = pattern.FrontRowPriorities[meleeColumnIdx++],
                    GridOwner = GridOwnerType.Enemy
                }));
                rangedChars.RemoveAt(0);
            }

            //Move all ranged'er anywhere
            foreach (GameCharacter character in rangedChars)
            {
                // Fallback for characters still left after both priority lists are used up.
                character.MoveToGridPosition(GridManager.Instance.GetFirstEmptyGridElement(GridOwnerType.Enemy));
            }

            //Move all melee'ers anywhere
            foreach (GameCharacter character in meleeChars)
            {
                character.MoveToGridPosition(GridManager.Instance.GetFirstEmptyGridElement(GridOwnerType.Enemy));
            }
        }
    }
}

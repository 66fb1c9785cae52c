/*
 * Pairs a character with a number of levels to form one shop offer. Zero levels means a newly
 * spawned character that is to be placed. A positive value means that many levels are added to an
 * existing character.
 */
using Brisatix.BRAREVIO.Character;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// This container defines character, which can be upgraded by the player in the shop, with a number of upgrades.
    /// </summary>
    public struct CharacterUpgradeContainer
    {
        /// <summary>
        /// The character to be upgraded.
        /// </summary>
        public GameCharacter Character { get; private set; }
        /// <summary>
        /// The number of upgrades to be applied to the character. If the number of upgrades is 0, the character spawned is new.
        /// </summary>
        public int Levels { get; private set; }

        public CharacterUpgradeContainer(GameCharacter character, int levels)
        {
            Character = character;
            Levels = levels;
        }
    }
}

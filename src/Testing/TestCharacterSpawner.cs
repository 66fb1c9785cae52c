/*
 * Inspector-callable hooks that spawn player or enemy characters through CharacterSpawner for
 * manual testing.
 */
using System.Collections.Generic;
using Brisatix.BRAREVIO.Gameplay;
using UnityEngine;

namespace Brisatix.BRAREVIO.Testing
{
    public class TestCharacterSpawner : MonoBehaviour
    {
        [SerializeField]
        private GridGenerator _gridGenerator;

        /// <summary>
        /// Passes an empty option list with zero, zero and false straight to SpawnPlayerCharacters.
        /// </summary>
        public void SpawnCharacterViaShop()
        {
            CharacterSpawner.Instance.SpawnPlayerCharacters(new List<CharacterUpgradeContainer>(), 0, 0, false);
        }

        public void SpawnEnemyCharacter()
        {
            CharacterSpawner.Instance.SpawnEnemyCharacters(1);
        }
    }
}

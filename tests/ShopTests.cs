/*
 * Tests of the shop: buying new units and upgrades, a full bench, and the testing hooks that fill
 * the shop and add an enemy.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.Testing;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// The offers the shop shows now, as the spawner holds them.
        /// </summary>
        private static CharacterUpgradeContainer[] Offers() =>
            ((CharacterUpgradeContainer[])typeof(CharacterSpawner).GetField("_charsInShop", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CharacterSpawner.Instance)).ToArray();

        [Fact]
        public void BoughtUnitsGoToTheBenchAndTheShopClosesAfterTheLastPurchase()
        {
            Game game = new Game().Only(AttackPatternType.Melee).Start();
            game.Play("EasyButton", 0);
            GridElement[] bench = GridManager.Instance.PlayerBench;

            CharacterUpgradeContainer[] offers = Offers();
            game.Run("click ShopButton1");
            Assert.Same(offers[1].Character, bench[0].Character);
            // After one purchase, the two offers left unbought compare equal to null, so the
            // offers must be read again to see the new ones.
            Assert.True(offers[0].Character == null && offers[2].Character == null);
            Assert.Contains("[ShopMenu]", game.Show());

            offers = Offers();
            Assert.Contains("[ShopMenu]", game.Run("click ShopButton2", "show"));
            Assert.Same(offers[2].Character, bench[1].Character);
            // The third purchase closes the shop, and the three units fill the first three bench
            // cells.
            Assert.DoesNotContain("[ShopMenu]", game.Run("click ShopButton0", "show"));
            Assert.Equal(3, GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Bench).Count());
        }

        [Fact]
        public void BoughtUpgradeRaisesTheUnitsStatsByTheUpgradeTimesTheLevels()
        {
            Game game = new Game().Only(AttackPatternType.Melee);
            // With these settings, the test expects every offer after a round to be an upgrade of
            // two levels.
            game.Scene.Easy.Set("UpgradeProbabilities", new[] { new Vector2(0, 1) }).Set("PlayerUpgradeLevelsDistribution", new[] { 0, 100 });
            game.Start();
            game.Play("EasyButton", 3);

            // All three units stay on the bench, so the round ends without a fight, and the shop
            // opens with upgrade offers.
            game.Run("click StartFightButton");
            string output = game.WaitFor("[ShopMenu]");
            Assert.Equal(3, Regex.Matches(output, @"\[ShopMenu\] UpgradeShopLabel: Upgrade").Count);
            // Two levels at 24 health and 5 attack each give +48 and +10. Initiative does not
            // change with level.
            Assert.Contains("[ShopMenu] HealthStatUpgradeValue: +48", output);
            Assert.Contains("[ShopMenu] AttackStatUpgradeValue: +10", output);
            Assert.Contains("[ShopMenu] InitiativeStatUpgradeValue: +0", output);
            Assert.DoesNotContain("UnitShopLabel", output);

            GameCharacter upgraded = Offers()[0].Character;
            game.Run("click ShopButton0");
            Assert.Equal((168, 35, 4), (upgraded.GetMaxHealth(), upgraded.GetAttack(), upgraded.GetInitiative()));
            // An upgrade changes an existing unit's stats and adds no unit, so the bench still
            // holds three.
            Assert.Equal(3, GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Bench).Count());
        }

        [Fact]
        public void NewUnitIsNotPlacedWhenTheBenchIsFull()
        {
            Game game = new Game().Only(AttackPatternType.Melee);
            // Seven initial purchases allow buying to go on after the six bench cells are full.
            game.Scene.Easy.Set("InitialPlayerUnits", 7);
            game.Start();
            game.Play("EasyButton", 6);

            CharacterUpgradeContainer[] offers = Offers();
            // The seventh purchase prints the error. The bought offer's unit is gone anyway, and
            // the bench keeps its six units.
            Assert.Contains("Error: Cannot spawn new player character, the bench is full!", game.Run("click ShopButton0"));
            Assert.True(offers[0].Character == null);
            Assert.Equal(6, GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Bench).Count());
        }

        [Fact]
        public void TestingHooksFillTheShopAndAddAnEnemy()
        {
            Game game = new Game().Start();
            TestCharacterSpawner hooks = Object.FindAnyObjectByType<TestCharacterSpawner>();

            hooks.SpawnCharacterViaShop();
            // The hook fills the shop with three new-unit offers, which are printed after a short
            // wait.
            Assert.Equal(3, Regex.Matches(game.Run("wait 0.02"), @"\[ShopMenu\] UnitShopLabel: New Unit").Count);

            hooks.SpawnEnemyCharacter();
            GameCharacter enemy = GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy).Single();
            // The hook puts the single new enemy on the enemy grid's first cell, as an enemy unit.
            Assert.Same(enemy, GridManager.Instance.EnemyGrid[0].Character);
            Assert.False(enemy.IsPlayerCharacter);
        }
    }
}

/*
 * Tests of battles and rounds: results, area attacks, health bars, link effects, the game-speed
 * slider, and the damage and rewards after a round.
 */
using System.Linq;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BattleTests
    {
        [Theory]
        [InlineData(-30, 1, "You won this round!", 1, 0)]
        [InlineData(30, 1, "You lost this round!", 0, 1)]
        [InlineData(0, 0, "Draw!", 1, 1)]
        public void BattleEndsInTheResultTheUnitsDecideAndResetsTheBoard(int linkHealth, int playerColumn, string result, int playerSurvivors, int enemySurvivors)
        {
            Game game = Game.OneOnOne(playerColumn);
            GameCharacter player = Game.Cell(GridOwnerType.Player, 3, playerColumn).Character;
            GameCharacter enemy = Game.Cell(GridOwnerType.Enemy, 3, 1).Character;
            // A player unit's link effect changes the enemy it faces, so a weaker or stronger
            // opponent decides the duel.
            player.LinkEffect.Set("HealthModifier", linkHealth);

            Assert.Contains("StartFightButton: Battle ongoing (disabled)", game.Run("click StartFightButton", "show"));
            string output = game.WaitFor("RoundEndResult");

            Assert.Contains("[RoundEnd] RoundEndResult: " + result, output);
            Assert.Contains($"[RoundEnd] PlayerUnitsCount: {playerSurvivors}", output);
            Assert.Contains($"[RoundEnd] EnemyUnitsCount: {enemySurvivors}", output);
            Assert.Same(player, Game.Cell(GridOwnerType.Player, 3, playerColumn).Character);
            Assert.Same(enemy, Game.Cell(GridOwnerType.Enemy, 3, 1).Character);
            Assert.Equal(Game.Cell(GridOwnerType.Player, 3, playerColumn).transform.position, player.transform.position);
            Assert.Equal((120, 120, 120, 120), (player.GetCurrentHealth(), player.GetMaxHealth(), enemy.GetCurrentHealth(), enemy.GetMaxHealth()));
            string screen = game.Show();
            Assert.Contains("StartFightButton: Start Battle\n", screen);
            Assert.Contains("[RoundEnd] RoundEndResult: " + result, screen);
        }

        [Fact]
        public void AreaAttackHitsEveryEnemyInItsPatternWhileLinkEffectsLast()
        {
            Game game = Game.OneOnOne(1, AttackPatternType.MeleeAOE, 3);
            GameCharacter[] enemies = { Game.Cell(GridOwnerType.Enemy, 3, 0).Character, Game.Cell(GridOwnerType.Enemy, 3, 1).Character, Game.Cell(GridOwnerType.Enemy, 3, 2).Character };
            Game.Cell(GridOwnerType.Player, 3, 1).Character.LinkEffect.Set("HealthModifier", -20);

            string output = game.Run("click StartFightButton");

            Assert.Equal(new[] { 82, 62, 82 }, enemies.Select(e => e.GetCurrentHealth()));
            Assert.Equal(new[] { 100, 80, 100 }, enemies.Select(e => e.GetMaxHealth()));
            Assert.Equal(2, output.Split("HealthBarFill: [right 18%]").Length - 1);
            Assert.Contains("HealthBarFill: [right 22.5%]", output);

            game.WaitFor("RoundEndResult");
            Assert.Equal(new[] { 100, 100, 100 }, enemies.Select(e => e.GetMaxHealth()));
        }

        [Fact]
        public void GameSpeedSliderSetsTheDelayBetweenBattleActions()
        {
            Game game = Game.OneOnOne(1);

            game.Run("slide GameSpeedSlider 2");
            Assert.Equal(0.25f, BattleController.Instance.ActionDelay);

            // Nine attacks decide the duel: at a quarter second each it is over within four
            // seconds, which a one-second delay would take nine for.
            Assert.Contains("RoundEndResult", game.Run("click StartFightButton", "wait 4"));
        }

        /// <summary>
        /// After a draw of one survivor each, both sides lose health by the other's survivors,
        /// the enemy gets its reward as a new unit or an upgrade and is rearranged, and the
        /// player's shop opens after its delay for the round's purchases.
        /// </summary>
        [Theory]
        [InlineData(0f, "(3, 1) (3, 2)", 120)]
        [InlineData(1f, "(3, 1)", 144)]
        public void AfterARoundHealthDropsAndBothSidesAreRewarded(float upgradeProbability, string enemyCells, int upgradedHealth)
        {
            Game game = Game.OneOnOne(0);
            // The game reads its settings when the round ends, so they may change after the start.
            game.Scene.Easy.Set("UpgradeProbabilities", new[] { new Vector2(1, upgradeProbability) }).Set("EnemyUpgradeLevelsDistribution", new[] { 100 });
            GameCharacter enemy = Game.Cell(GridOwnerType.Enemy, 3, 1).Character;

            game.Run("slide GameSpeedSlider 2", "click StartFightButton");
            Assert.Contains("RoundEndResult: Draw!", game.WaitFor("RoundEndResult"));

            string screen = game.Show();
            Assert.Contains("[GameHUD] PlayerHealth: 11", screen);
            Assert.Contains("[GameHUD] EnemyHealth: 4", screen);
            Assert.Equal(enemyCells, string.Join(" ", GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy).Select(c => c.CurrentGridPosition.GamePosition.Coordinates)));
            Assert.Equal(upgradedHealth, enemy.GetMaxHealth());

            Assert.DoesNotContain("[ShopMenu]", game.Run("wait 2.8"));
            Assert.Contains("[ShopMenu] ShopButton0: Buy", game.Run("wait 0.4"));
            Assert.Contains("[ShopMenu]", game.Run("click ShopButton0", "show"));
            Assert.DoesNotContain("[ShopMenu]", game.Run("click ShopButton0", "show"));
        }
    }
}

/*
 * Tests of the menus: the main menu's views and buttons, starting a game at a difficulty, the
 * pause menu, and the game-over screen.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void MainMenuSwitchesViewsAndQuits()
        {
            Game game = new Game().Start();

            // Each button swaps views: the difficulty buttons appear and the start button is gone,
            // and the back button reverses this.
            Assert.Contains("[MainMenu] EasyButton: Easy", game.Run("click StartGameButton"));
            Assert.DoesNotContain("StartGameButton", game.Show());
            Assert.Contains("[MainMenu] StartGameButton: Start Game", game.Run("click BackToStartButton"));
            Assert.DoesNotContain("EasyButton", game.Show());

            // After QuitButton, a one-second wait leaves Time.time where it was, so the test reads
            // the click as having stopped the game's frames.
            float before = Time.time;
            game.Run("click QuitButton", "wait 1");
            Assert.Equal(before, Time.time);
        }

        [Fact]
        public void StartingAGameShowsHealthEnemiesAndThreeShopOffers()
        {
            Game game = new Game().Only(AttackPatternType.Melee);
            // The settings are changed before Start, with one enemy pattern and only melee
            // definitions, so every shop offer is a Knight.
            game.Scene.Medium.Set("EnemyPatterns", new[] { game.Scene.EnemyPatterns[0] });
            game.Start();

            game.Run("click StartGameButton", "click MediumButton");
            string screen = game.Show();

            Assert.Contains("[GameHUD] PlayerHealth: 10", screen);
            Assert.Contains("[GameHUD] EnemyHealth: 10", screen);
            Assert.Equal(3, Regex.Matches(screen, @"\[ShopMenu\] UnitShopLabel: New Unit").Count);
            // Each of the three offers must show the Knight's base stats in this order, with a
            // non-blank link effect value.
            Assert.Equal(3, Regex.Matches(screen, @"\[ShopMenu\] CharacterName: Knight\s+\[ShopMenu\] CharacterPreview: KnightPreview\s+\[ShopMenu\] HealthStatValue: 120\s+\[ShopMenu\] AttackStatValue: 25\s+\[ShopMenu\] InitiativeStatValue: 4\s+\[ShopMenu\] RangePatternValue: Meele\s+\[ShopMenu\] LinkEffectValue: \S").Count);
            Assert.DoesNotContain("UpgradeShopLabel", screen);
            Assert.Equal(3, GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy).Count());
        }

        /// <summary>
        /// Melee units take the pattern's front-row cells and ranged ones its back-row cells;
        /// those left over take the other row's remaining cells.
        /// </summary>
        [Theory]
        [InlineData(AttackPatternType.Melee, "(3, 1) (3, 2) (3, 0) (3, 3) (2, 1) (2, 2)")]
        [InlineData(AttackPatternType.Longrange, "(2, 1) (2, 2) (2, 0) (2, 3) (3, 1) (3, 2)")]
        public void InitialEnemiesStandWhereThePatternPutsThem(AttackPatternType attackPattern, string expected)
        {
            Game game = new Game().Only(attackPattern);
            // Six enemies on a single pattern fill the pattern's four cells and two more, which
            // tests the overflow rule.
            game.Scene.Hard.Set("InitialEnemyUnits", 6).Set("EnemyPatterns", new[] { game.Scene.EnemyPatterns[0] });
            game.Start();

            game.Run("click StartGameButton", "click HardButton");

            GridElement[] cells = GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy).Select(c => c.CurrentGridPosition).ToArray();
            Assert.All(cells, cell => Assert.Equal(GridOwnerType.Enemy, cell.GamePosition.GridOwner));
            // Splitting on ") " gives one piece per expected cell, here six. Six distinct
            // characters means no cell is counted twice.
            Assert.Equal(expected.Split(") ").Length, cells.Select(c => c.Character).Distinct().Count());
            // The actual cells are sorted by where each one's text appears in the expected string,
            // and the sorted list must reproduce that string. A cell missing from the expected
            // string would have index -1, sort first and break the match.
            Assert.Equal(expected, string.Join(" ", cells.Select(c => c.GamePosition.Coordinates).OrderBy(c => expected.IndexOf(c.ToString()))));
        }

        [Fact]
        public void PauseMenuStopsBoardInteractionAndCanReturnToTheMainMenuMidBattle()
        {
            Game game = new Game().Only(AttackPatternType.Melee).Start();
            game.Play("EasyButton", 3);
            GridElement cell = Game.Cell(GridOwnerType.Player, 3, 1);
            game.Drag(GridManager.Instance.PlayerBench[0], cell);
            // Clicking an empty cell clears the earlier selection, so the later clicks start with
            // nothing selected.
            game.Click(Game.Cell(GridOwnerType.Player, 0, 0));

            Assert.Contains("[PauseMenu] ContinueButton: Continue", game.Run("click PauseMenuButton"));
            // While paused, clicking a unit does not select it, so no stats view appears.
            Assert.DoesNotContain("CharacterStatsView", game.Click(cell));
            Assert.DoesNotContain("[PauseMenu]", game.Run("click ContinueButton", "show"));
            Assert.Contains("[GameHUD] CharacterStatsView: Knight", game.Click(cell));

            game.Run("click StartFightButton", "wait 0.5", "click PauseMenuButton");
            // Five seconds after leaving mid-battle, no round end has been printed. Every
            // character has been destroyed and the player grid is empty.
            string output = game.Run("click MainMenuButton", "wait 5");

            Assert.Contains("[MainMenu] StartGameButton: Start Game", output);
            Assert.DoesNotContain("[RoundEnd]", output);
            Assert.Null(Object.FindAnyObjectByType<GameCharacter>());
            Assert.Empty(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Player));
        }

        /// <summary>
        /// A side whose health runs out loses: the matching screen shows, the board is cleared
        /// and the music turns; the screen's button leads back to the main menu.
        /// </summary>
        [Theory]
        [InlineData(true, "You won!", "You lost!", "Win")]
        [InlineData(false, "You lost!", "You won!", "Defeat")]
        public void GameOverShowsTheOutcomeAndReturnsToTheMainMenu(bool playerWins, string shown, string hidden, string music)
        {
            Game game = new Game().Only(AttackPatternType.Melee);
            // For a win, the enemy has 1 health and no initial units, so one player unit on the
            // grid wins the round and empties the enemy's health. For a loss, the player has 1
            // health and the three bought units stay on the bench against two enemies.
            game.Scene.Easy.Set(playerWins ? "EnemyHealth" : "PlayerHealth", 1).Set("InitialEnemyUnits", playerWins ? 0 : 2);
            game.Start();
            game.Play("EasyButton", 3);
            if (playerWins)
            {
                game.Drag(GridManager.Instance.PlayerBench[0], Game.Cell(GridOwnerType.Player, 3, 1));
            }

            string output = game.Run("click StartFightButton", "wait 3");

            Assert.Contains("[WinLoseMenu] Label: " + shown, output);
            // Only the matching label is printed, never the other outcome's.
            Assert.DoesNotContain(hidden, output);
            Assert.Null(Object.FindAnyObjectByType<GameCharacter>());
            Assert.Contains($"[Music] {music} at volume", game.Show());

            output = game.Run("click MainMenuButton", "show");
            Assert.Contains("[MainMenu] StartGameButton: Start Game", output);
            // Back at the main menu, neither the game HUD nor the game-over screen is shown.
            Assert.DoesNotContain("[GameHUD]", output);
            Assert.DoesNotContain("[WinLoseMenu]", output);
        }
    }
}

/*
 * Tests of the board: the three grids, selecting and hovering cells, dragging units between
 * cells, the mouse and Escape input behind them, and a unit's upgrade rules.
 */
using System.Collections.Generic;
using System.Linq;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Core;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.Utility;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Reads the name of the material on the first SkinnedMeshRenderer under the cell. The
        /// tests compare it with "Selected", "AttackArea", "LinkEffect", "Hover" and "Default" to
        /// tell which highlight the cell shows.
        /// </summary>
        private static string Material(GridElement cell) => cell.GetComponentInChildren<SkinnedMeshRenderer>().material.name;

        [Fact]
        public void GridsHoldTheirCellsWithTheEnemyGridMirrored()
        {
            new Game().Start();
            GridGenerator generator = Object.FindAnyObjectByType<GridGenerator>();

            // The bench is a single row of six cells, and each battle grid holds sixteen cells.
            Assert.Equal(new[] { 6, 16, 16 }, new[] { generator.PlayerBench.Length, generator.PlayerGrid.Length, generator.EnemyGrid.Length });
            for (int i = 0; i < 16; i++)
            {
                // Turns the flat index i into the coordinates that the i-th cell of both grids
                // must carry, with four as the width argument.
                Vector2Int coordinates = GridCoordinatesUtility.GetGridCoordinates(i, 4);
                Assert.Equal(new GamePosition { GridOwner = GridOwnerType.Player, Coordinates = coordinates }, generator.PlayerGrid[i].GamePosition);
                Assert.Equal(new GamePosition { GridOwner = GridOwnerType.Enemy, Coordinates = coordinates }, generator.EnemyGrid[i].GamePosition);
                // Example for coordinates (3, 1): the player cell sits at (-2.25, 0, 6.75) and the
                // enemy cell at (-2.25, 0, 9.5 + 2.25 * 0) = (-2.25, 0, 9.5). The two front rows
                // therefore face each other 2.75 apart along z.
                Assert.Equal(new Vector3(0 - 2.25f * coordinates.y, 0, 2.25f * coordinates.x), generator.PlayerGrid[i].transform.position);
                // The enemy's row 0 lies farthest from the player grid.
                Assert.Equal(new Vector3(0 - 2.25f * coordinates.y, 0, 9.5f + 2.25f * (3 - coordinates.x)), generator.EnemyGrid[i].transform.position);
            }

            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(new GamePosition { GridOwner = GridOwnerType.Bench, Coordinates = new Vector2Int(0, i) }, generator.PlayerBench[i].GamePosition);
                // Example: bench cell 5 sits at x = 2.25 and bench cell 0 at x = 2.25 - 11.25 =
                // -9. All bench cells sit at z = -2.75, which is 2.75 behind the player grid's row
                // 0 at z = 0.
                Assert.Equal(new Vector3(2.25f - 2.25f * (5 - i), 0, -2.75f), generator.PlayerBench[i].transform.position);
            }

            GridElement old = generator.PlayerGrid[0];
            // Regenerating puts new cells in the arrays. The old cell still compares unequal to
            // null until a frame is stepped, so the test checks both sides of Engine.Step.
            generator.GenerateGrid();
            Assert.NotSame(old, generator.PlayerGrid[0]);
            Assert.True(old != null);
            Engine.Step();
            Assert.True(old == null);

            // The cells are gathered before deleting them. Unlike regeneration, the edit-mode
            // delete leaves every cell comparing equal to null with no frame stepped.
            GridElement[] cells = generator.PlayerBench.Concat(generator.PlayerGrid).Concat(generator.EnemyGrid).ToArray();
            generator.DeleteCurrentGridEditMode();
            Assert.All(cells, cell => Assert.True(cell == null));
        }

        [Fact]
        public void SelectingAUnitMarksItsCellAttackAreaAndLinkTarget()
        {
            Game game = new Game().Only(AttackPatternType.Melee).Start();
            game.Play("EasyButton", 3);
            GridElement cell = Game.Cell(GridOwnerType.Player, 2, 1);
            GridElement attackArea = Game.Cell(GridOwnerType.Player, 3, 1);
            GridElement linkTarget = Game.Cell(GridOwnerType.Enemy, 2, 1);
            // Only the first bought unit goes to the grid, so bench cell 1 still holds a unit to
            // click below.
            game.Drag(GridManager.Instance.PlayerBench[0], cell);

            game.Click(GridManager.Instance.PlayerBench[1]);
            Assert.Equal("Selected", Material(GridManager.Instance.PlayerBench[1]));
            // A selected bench unit marks its own cell, but no enemy cell gets the link-target
            // mark.
            Assert.DoesNotContain(GridManager.Instance.EnemyGrid, c => Material(c) == "LinkEffect");

            game.Click(cell);
            Assert.Contains($"[GameHUD] CharacterStatsView: {cell.Character}", game.Show());
            // For this melee unit at player cell (2, 1), the attack area is player cell (3, 1) and
            // the link target is enemy cell (2, 1). The previously selected bench cell falls back
            // to Default.
            Assert.Equal(new[] { "Selected", "AttackArea", "LinkEffect", "Default" }, new[] { cell, attackArea, linkTarget, GridManager.Instance.PlayerBench[1] }.Select(Material));

            GridElement empty = Game.Cell(GridOwnerType.Player, 0, 3);
            // Clicking an empty cell clears the selection and the stats view. That cell shows
            // Hover rather than Selected because the pointer still rests on it.
            game.Click(empty);
            Assert.Equal(new[] { "Default", "Default", "Default", "Hover" }, new[] { cell, attackArea, linkTarget, empty }.Select(Material));
            Assert.DoesNotContain("CharacterStatsView", game.Show());

            // Pointing alone, with no press, moves the hover mark and returns the previous hover
            // cell to Default.
            game.Run(Game.Point(GridManager.Instance.PlayerBench[5]));
            Assert.Equal(new[] { "Default", "Hover" }, new[] { empty, GridManager.Instance.PlayerBench[5] }.Select(Material));
        }

        [Fact]
        public void DraggingMovesSwapsOrReturnsAUnit()
        {
            Game game = new Game().Only(AttackPatternType.Melee).Start();
            game.Play("EasyButton", 3);
            GridElement[] bench = GridManager.Instance.PlayerBench;
            GameCharacter first = bench[0].Character;
            GameCharacter second = bench[1].Character;
            GameCharacter third = bench[2].Character;
            GridElement target = Game.Cell(GridOwnerType.Player, 3, 1);

            game.Drag(bench[0], target);
            Assert.Same(first, target.Character);
            Assert.Null(bench[0].Character);

            // Dropping onto an occupied cell swaps the two units. The displaced unit is moved to
            // the source bench cell, both in the grid data and in its transform.
            game.Drag(bench[1], target);
            Assert.Same(second, target.Character);
            Assert.Same(first, bench[1].Character);
            Assert.Equal(bench[1].transform.position, first.transform.position);

            // A unit dropped on an enemy cell stays on its own bench cell instead of moving there.
            game.Drag(bench[2], Game.Cell(GridOwnerType.Enemy, 3, 1));
            Assert.Same(third, bench[2].Character);
            Assert.Equal(bench[2].transform.position, third.transform.position);
            // Holding past the threshold and moving the pointer lifts the unit off its cell while
            // the button is down. Releasing it away from any cell it could take puts it back.
            game.Run(Game.Point(bench[2]), "press", "wait 0.5", "point 5 5", "wait 0.1");
            Assert.NotEqual(bench[2].transform.position, third.transform.position);
            game.Run("release");
            Assert.Equal(bench[2].transform.position, third.transform.position);

            // First and third are on the bench, so only second is on the player grid, and the
            // battle counts only that one unit.
            Assert.Equal(new[] { second }, GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Player));
            game.Run("click StartFightButton");
            Assert.Equal(1, BattleController.Instance.PlayerCharsCount);
        }

        [Fact]
        public void ShortPressClicksLongPressHoldsAndEscapeOpensTheMenu()
        {
            Game game = new Game().Start();
            List<string> events = new List<string>();
            InputsHandler.Instance.OnLeftMouseClicked += () => events.Add("click");
            InputsHandler.Instance.OnLeftMouseHeld += started => events.Add(started ? "hold" : "drop");
            InputsHandler.Instance.OnMenuPressed += () => events.Add("menu");

            // A 0.2 s press counts as a click, while a 0.3 s press counts as a hold followed by a
            // drop with no click. The hold threshold therefore lies between the two.
            game.Run("press", "wait 0.2", "release", "press", "wait 0.3", "release", "escape");

            Assert.Equal(new[] { "click", "hold", "drop", "menu" }, events);
        }

        [Fact]
        public void UpgradesAddLevelsAndDowngradesStopAtTheFirstLevel()
        {
            Game game = new Game().Only(AttackPatternType.Melee).Start();
            // No purchases are made, so the only units are the difficulty's initial enemies, and
            // the first of them is used.
            game.Play("EasyButton", 0);
            GameCharacter knight = GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy).First();

            // From the base 120 health, 25 attack and 4 initiative, each level adds 24 health and
            // 5 attack and leaves initiative unchanged. Two levels give 168/35/4.
            knight.Upgrade(2);
            Assert.Equal((168, 35, 4), (knight.GetMaxHealth(), knight.GetAttack(), knight.GetInitiative()));
            // Going three levels down from the third level would pass below the first level, so it
            // stops at base stats 120/25.
            knight.Upgrade(-3);
            Assert.Equal((120, 25), (knight.GetMaxHealth(), knight.GetAttack()));
            // One level up then gives 144/30, which shows the level was held at the first level
            // and not below it.
            knight.Upgrade(1);
            Assert.Equal((144, 30), (knight.GetMaxHealth(), knight.GetAttack()));
        }
    }
}

/*
 * Starts the game's scene as the example does and drives it with the console's commands, the way
 * a player would; it also finds grid cells and their screen points for those commands.
 */
using System;
using System.IO;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using Example;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// One game: its scene, assets and console.
    /// </summary>
    internal sealed class Game
    {
        private readonly StringWriter _output = new StringWriter();
        private PlayerConsole _console;

        public GameScene Scene { get; } = new GameScene();

        /// <summary>
        /// Keeps only the character definitions with the given attack pattern, so that every
        /// spawned unit is of that kind.
        /// </summary>
        public Game Only(AttackPatternType attackPattern)
        {
            Scene.CharacterDefinitions.RemoveAll(definition => definition.AttackPatternType != attackPattern);
            return this;
        }

        /// <summary>
        /// Starts an easy game of one unit kind against enemies in the wall pattern, with one unit
        /// bought and dragged to the player grid's front row; no link effects or enemy upgrades
        /// come by chance.
        /// </summary>
        public static Game OneOnOne(int playerColumn, AttackPatternType kind = AttackPatternType.Melee, int enemies = 1)
        {
            Game game = new Game().Only(kind);
            game.Scene.Easy.Set("InitialEnemyUnits", enemies).Set("InitialPlayerUnits", 1).Set("EnemyPatterns", new[] { game.Scene.EnemyPatterns[0] })
                .Set("NegativeLinkEffectPoints", 0).Set("UpgradeProbabilities", new[] { new Vector2(0, 0) });
            game.Start();
            game.Play("EasyButton", 1);
            game.Drag(GridManager.Instance.PlayerBench[0], Game.Cell(GridOwnerType.Player, 3, playerColumn));
            return game;
        }

        /// <summary>
        /// Loads the scene and runs its first frame, as the example does.
        /// </summary>
        public Game Start()
        {
            Scene.Load();
            Console.SetOut(_output);
            _console = new PlayerConsole(_output);
            Engine.Step();
            return this;
        }

        /// <summary>
        /// Starts a game at the difficulty and buys the first offer as many times as given.
        /// </summary>
        public string Play(string difficultyButton, int purchases)
        {
            string output = Run("click StartGameButton", "click " + difficultyButton);
            for (int i = 0; i < purchases; i++)
            {
                output += Run("click ShopButton0");
            }

            return output;
        }

        /// <summary>
        /// Executes the commands and returns what they printed.
        /// </summary>
        public string Run(params string[] commands)
        {
            int start = _output.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                _console.Execute(command);
            }

            return _output.ToString().Substring(start);
        }

        public string Show() => Run("show");

        /// <summary>
        /// Runs the game until the text is printed, or for at most the given time.
        /// </summary>
        public string WaitFor(string text, float seconds = 30)
        {
            string output = string.Empty;
            for (float waited = 0; waited < seconds && !output.Contains(text); waited += 0.1f)
            {
                output += Run("wait 0.1");
            }

            return output;
        }

        public string Click(GridElement cell) => Run(Point(cell), "press", "release");

        /// <summary>
        /// Holds the button over one cell past the hold threshold and releases it over another.
        /// </summary>
        public string Drag(GridElement from, GridElement to) => Run(Point(from), "press", "wait 0.5", Point(to), "release");

        public static GridElement Cell(GridOwnerType owner, int row, int column) =>
            GridManager.Instance.GetGridElementFromGamePosition(new GamePosition { GridOwner = owner, Coordinates = new Vector2Int(row, column) });

        public static string Point(GridElement cell)
        {
            Vector3 point = Camera.main.WorldToScreenPoint(cell.transform.position);
            return FormattableString.Invariant($"point {point.x:0} {point.y:0}");
        }
    }
}
